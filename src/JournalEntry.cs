/*
 * Holds one journal page's chapter button, page number and text; the constructor leaves isUnlocked
 * at false.
 */
using UnityEngine;

public class JournalEntry
{
    public GameObject chapterButton;
    public int pageNumber;
    public string content;
    public bool isUnlocked;

    public JournalEntry(GameObject chapterButton, int pageNumber, string content){
        this.chapterButton = chapterButton;
        this.pageNumber = pageNumber;
        this.content = content;
    }
}
