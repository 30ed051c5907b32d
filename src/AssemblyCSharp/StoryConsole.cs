/*
 * Runs the journal console: it caches its UI objects by name, builds chapter buttons and numbered
 * pages from a text asset, and handles paging, settings and unlocking. InitializeFields must run
 * before LoadStoryContent, which needs the chapter template and layout, and both must run before
 * any handler, ResetConsole or UnlockNewEntry. Objects and the page list sit in static fields
 * shared by all instances, while the sprites are per-instance. Button state is not stored
 * separately: each handler compares a button's current sprite with its enabled sprite to decide
 * whether it may act.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AssemblyCSharp
{
    public class StoryConsole : MonoBehaviour
    {
        // Buttons.
        public static Collider consoleButton;
        public static GameObject consoleExpandedButton;

        // Vertical layout.
        public static GameObject chapterVerticalLayout;

        // Vertical layout.
        public static GameObject settingsVerticalLayout;

        // Chapters.
        private static List<GameObject> chapters;

        // Prefabs.
        private static GameObject chapterButtonPrefab;

        // Journal entry.
        private static List<JournalEntry> journalEntries;
        /// <summary>
        /// Scroll view that shows one page; its ScrollRect is set back to the top whenever a page
        /// is shown or the console is reset.
        /// </summary>
        private static GameObject journalEntryScroll;
        private static GameObject journalEntryTitle;
        private static GameObject journalEntryContent;
        private static GameObject journalEntryBackButton;
        private static GameObject journalEntryPreviousButton;
        private static GameObject journalEntryNextButton;
        private static GameObject journalEntrySettingsButton;
        /// <summary>
        /// Hidden until OnEraseDataClicked, so erasing saved data takes two clicks.
        /// </summary>
        private static GameObject confirmEraseDataButton;
        /// <summary>
        /// Shown only on the page whose number equals LevelManager.NUM_PUZZLES; Previous, Next and
        /// Back hide it before doing anything else.
        /// </summary>
        private static GameObject cannonSurpriseButton;
        private static GameObject journalEntryCloseImage;

        // Buttons (that change sprites).
        [SerializeField] private Sprite disabledBackButtonSprite;
        /// <summary>
        /// Handlers compare the current Image sprite by reference against these, so a button's
        /// enabled and disabled sprites must be different assets.
        /// </summary>
        [SerializeField] private Sprite backButtonSprite;
        [SerializeField] private Sprite disabledPreviousButtonSprite;
        [SerializeField] private Sprite previousButtonSprite;
        [SerializeField] private Sprite disabledNextButtonSprite;
        [SerializeField] private Sprite nextButtonSprite;
        [SerializeField] private Sprite settingsButtonSprite;
        [SerializeField] private Sprite disabledSettingsButtonSprite;

        // Paging system.
        private static JournalEntry previousEntry;
        /// <summary>
        /// Both neighbours are set by HandleJournalEntryDisplay only when that page is unlocked.
        /// Otherwise they keep an older page, but the matching button then shows its disabled
        /// sprite and its handler does not use them.
        /// </summary>
        private static JournalEntry nextEntry;

        // Story content.
        [SerializeField] private TextAsset storyContent;

        // Initializes components.
        public static void InitializeFields()
        {
            // Buttons.
            consoleButton = GameObject.Find("consoleImage").GetComponent<Collider>();
            consoleExpandedButton = GameObject.Find("consoleExpandedButton");

            // Chapters.
            chapterVerticalLayout = GameObject.Find("chapterVerticalLayout");

            // Prefabs.
            chapterButtonPrefab = GameObject.Find("chapterButtonPrefab");
            // GameObject.Find only returns active objects, so each object is found while still
            // active and hidden afterwards. The template is hidden so that only its clones, made
            // in LoadStoryContent, appear in the layout.
            chapterButtonPrefab.SetActive(false);

            // Journal entry.
            journalEntryTitle = GameObject.Find("journalEntryTitle");
            journalEntryContent = GameObject.Find("journalEntryContent");
            cannonSurpriseButton = GameObject.Find("cannonSurpriseButton");
            cannonSurpriseButton.SetActive(false);
            journalEntryScroll = GameObject.Find("journalEntryScroll");
            journalEntryScroll.SetActive(false);
            journalEntryBackButton = GameObject.Find("journalEntryBackButton");
            journalEntryPreviousButton = GameObject.Find("journalEntryPreviousButton");
            journalEntryNextButton = GameObject.Find("journalEntryNextButton");
            journalEntrySettingsButton = GameObject.Find("journalEntrySettingsButton");
            journalEntryCloseImage = GameObject.Find("journalEntryClose");

            // Settings menu.
            confirmEraseDataButton = GameObject.Find("confirmEraseDataButton");
            confirmEraseDataButton.SetActive(false);

            // Load in saved font size.
            if (PlayerPrefs.HasKey("fontSize"))
            {
                var fontSize = PlayerPrefs.GetInt("fontSize");
                journalEntryContent.GetComponent<TMPro.TextMeshProUGUI>().fontSize = fontSize;
                // This is the inverse of OnFontSliderClicked's size = 10 + 2 × value, using
                // integer division: a saved size of 16 sets the slider to 3, and so does 17.
                GameObject.Find("fontSlider").GetComponent<Slider>().value = (fontSize - 10) / 2;
            }

            // Set volume to 100% whenever starting scene.
            LevelManager.volume = 1f;
            // Load in saved volume.
            if (PlayerPrefs.HasKey("volume"))
            {
                var volume = PlayerPrefs.GetFloat("volume");
                GameObject.Find("soundSlider").GetComponent<Slider>().value = volume;
                LevelManager.volume = volume;
                AudioListener.volume = volume;
            }

            settingsVerticalLayout = GameObject.Find("settingsVerticalLayout");
            settingsVerticalLayout.SetActive(false);
        }

        // Loads the story content.
        public void LoadStoryContent()
        {
            // Grab content between #start and #end.
            var text = storyContent.text;
            if (text != null)
            {
                // Keeps everything from the first #start up to the last #end; the #start marker
                // stays in the text and #end is cut off. If either marker is missing, IndexOf
                // returns -1 and Substring throws.
                var startIndex = text.IndexOf("#start", StringComparison.Ordinal);
                var endIndex = text.LastIndexOf("#end", StringComparison.Ordinal);
                text = text.Substring(startIndex, endIndex - startIndex);
            }
            else
            {
                throw new Exception("Unable to parse story content.");
            }

            // First, fill the chapter buttons.
            chapters = new List<GameObject>();
            // Titles are the lines between #startChapters and #endChapters, split on \r\n with
            // blank lines dropped, so each title must sit on its own CRLF-ended line. The order of
            // the titles is matched to the order of the #chapter sections below.
            var chaptersStartIndex = text.IndexOf("#startChapters", StringComparison.Ordinal) +
                                     "#startChapters".Length;
            var chaptersEndIndex = text.IndexOf("#endChapters", StringComparison.Ordinal);
            var chapterItems = text.Substring(chaptersStartIndex, chaptersEndIndex - chaptersStartIndex)
                .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var chapterItem in chapterItems)
            {
                GameObject chapter = Instantiate(chapterButtonPrefab);
                chapter.transform.SetParent(chapterVerticalLayout.transform, false);

                // Get text mesh pro component and change text.
                chapter.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = chapterItem;

                // Change name.
                chapter.name = chapterItem;

                // Bind on click method for button.
                chapter.GetComponent<Button>().onClick.AddListener(OnChapterButtonClicked);

                // Set active.
                chapter.SetActive(false);

                // Add to chapter list.
                chapters.Add(chapter);
            }

            // Fill world chapters based on tag.
            var chapterList = text
                .Split(new[] { "#chapter" }, StringSplitOptions.None)
                .Skip(1)
                .ToArray();
            var pageNumber = 0;
            journalEntries = new List<JournalEntry>();
            // Text before the first #chapter is skipped, and section i is paired with title i.
            // There must be at least as many titles as #chapter sections, or chapters[i] throws.
            for (var i = 0; i < chapterList.Length; i++)
            {
                var chapterEntries = chapterList[i]
                    .Split(new[] { "#entry" }, StringSplitOptions.None)
                    .Skip(1)
                    .ToArray();

                // Grab the chapter.
                var button = chapters[i];

                // Fill entries.
                for (var j = 0; j < chapterEntries.Length; j++)
                {
                    // Page numbers run on across chapters and start at 1, so journalEntries[k]
                    // always holds page k + 1. HandleJournalEntryDisplay and UnlockNewEntry index
                    // the list by this rule.
                    pageNumber++;

                    // Add to journal entries.
                    var entry = chapterEntries[j].Split('\n')
                        .Select(item => item.Trim())
                        .Where(item => !String.IsNullOrEmpty(item));
                    // Each line is trimmed, which also strips \r, and blank lines are removed; the
                    // rest are joined with blank lines between them. Example: the lines " Rain
                    // \r", "\r" and "fell" become "Rain\n\nfell".
                    var content = string.Join("\n\n", entry.ToArray());

                    journalEntries.Add(new JournalEntry(button, pageNumber, content));
                }
            }
        }

        // Console button methods
        public void OnSettingsButtonClicked()
        {
            // The click sound is picked before any state changes: a disabled settings sprite means
            // the menu is already open.
            if (journalEntrySettingsButton.GetComponent<Image>().sprite == disabledSettingsButtonSprite)
            {
                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleDeactivateSFX);
            }
            else
            {
                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleActivateSFX);
            }

            // ResetConsole clears the chapters and any open page. Setting the settings sprite to
            // its disabled form marks the menu as open until OnBackButtonClicked restores it, and
            // the back button is enabled as the way out.
            if (LevelManager.inputEnabled && journalEntrySettingsButton.GetComponent<Image>().sprite == settingsButtonSprite)
            {
                ResetConsole();

                // Change button sprite colors.
                journalEntryBackButton.GetComponent<Image>().sprite = backButtonSprite;
                journalEntryPreviousButton.GetComponent<Image>().sprite = disabledPreviousButtonSprite;
                journalEntryNextButton.GetComponent<Image>().sprite = disabledNextButtonSprite;
                journalEntrySettingsButton.GetComponent<Image>().sprite = disabledSettingsButtonSprite;

                // Hide confirm erase button.
                confirmEraseDataButton.SetActive(false);

                // Show settings menu.
                settingsVerticalLayout.SetActive(true);
            }
        }

        /// <summary>
        /// Shows the first page in list order that belongs to the clicked chapter, whether or not
        /// that page is unlocked. If no page matches, the chapters are still hidden and no page is
        /// shown.
        /// </summary>
        public void OnChapterButtonClicked()
        {
            // Only execute of animation not currently active.
            if (LevelManager.inputEnabled)
            {
                // Change button sprite colors.
                journalEntryBackButton.GetComponent<Image>().sprite = backButtonSprite;
                journalEntryPreviousButton.GetComponent<Image>().sprite = disabledPreviousButtonSprite;
                journalEntryNextButton.GetComponent<Image>().sprite = disabledNextButtonSprite;

                // Close chapters.
                foreach (var chapter in chapters)
                {
                    chapter.SetActive(false);
                }

                // Get current selected chapter button.
                var chapterButton = EventSystem.current.currentSelectedGameObject;

                // Match current selected chapter button to journal entry.
                foreach (var journalEntry in journalEntries)
                {
                    if (journalEntry.chapterButton == chapterButton)
                    {
                        HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleOpenJournalSFX);
                        HandleJournalEntryDisplay(journalEntry);
                        break;
                    }
                }
            }
        }

        public void OnPreviousButtonClicked()
        {
            // Only execute if listener active.
            if (LevelManager.inputEnabled && journalEntryPreviousButton.GetComponent<Image>().sprite == previousButtonSprite)
            {
                // Hide cannon button.
                cannonSurpriseButton.SetActive(false);

                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleOpenJournalSFX);
                HandleJournalEntryDisplay(previousEntry);
            }
            else
            {
                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleDeactivateSFX);
            }
        }

        public void OnNextButtonClicked()
        {
            // Only execute if listener active.
            if (LevelManager.inputEnabled && journalEntryNextButton.GetComponent<Image>().sprite == nextButtonSprite)
            {
                // Hide cannon button.
                cannonSurpriseButton.SetActive(false);

                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleOpenJournalSFX);
                HandleJournalEntryDisplay(nextEntry);
            }
            else
            {
                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleDeactivateSFX);
            }
        }

        public void OnBackButtonClicked()
        {
            // Only execute if listener active.
            if (LevelManager.inputEnabled && journalEntryBackButton.GetComponent<Image>().sprite == backButtonSprite)
            {
                // Hide cannon button.
                cannonSurpriseButton.SetActive(false);

                // Hide disabled settings menu.
                if (journalEntrySettingsButton.GetComponent<Image>().sprite == disabledSettingsButtonSprite)
                {
                    settingsVerticalLayout.SetActive(false);

                    // Reset settings menu state.
                    journalEntrySettingsButton.GetComponent<Image>().sprite = settingsButtonSprite;
                }

                journalEntryPreviousButton.GetComponent<Image>().sprite = disabledPreviousButtonSprite;
                journalEntryNextButton.GetComponent<Image>().sprite = disabledNextButtonSprite;

                // Hide journal entry scroll.
                journalEntryScroll.SetActive(false);

                // Change sprite so it is disabled.
                journalEntryBackButton.GetComponent<Image>().sprite = disabledBackButtonSprite;

                // Activate chapters written so far.
                foreach (var entry in journalEntries)
                {
                    // A chapter button is shown if any of its pages is unlocked; a chapter with
                    // several unlocked pages has its button set active once for each of them.
                    if (entry.isUnlocked)
                        entry.chapterButton.SetActive(true);
                }

                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleActivateSFX);
            }
            else
            {
                HubScreenEffects.audioSource.PlayOneShot(HubScreenEffects.instance.consoleDeactivateSFX);
            }
        }

        // Handle journal entry display.
        private void HandleJournalEntryDisplay(JournalEntry journalEntry)
        {
            // Change button sprite colors.
            journalEntryBackButton.GetComponent<Image>().sprite = backButtonSprite;
            journalEntryPreviousButton.GetComponent<Image>().sprite = disabledPreviousButtonSprite;
            journalEntryNextButton.GetComponent<Image>().sprite = disabledNextButtonSprite;
            // All navigation starts disabled and is re-enabled below only for unlocked neighbours.
            journalEntrySettingsButton.GetComponent<Image>().sprite = settingsButtonSprite;

            // Activate navigations.
            if (journalEntry.pageNumber - 2 >= 0)
            {
                // Page p sits at index p - 1, so its previous page is at index p - 2 and its next
                // page at index p. Example: page 5 looks at index 3 (page 4) and index 5 (page 6).
                // Page 1 has no previous page, and the last page, whose number equals the count,
                // has no next page. Neighbours may belong to another chapter, so paging crosses
                // chapter boundaries.
                var previousJournalEntry = journalEntries[journalEntry.pageNumber - 2];
                if (previousJournalEntry != null && previousJournalEntry.isUnlocked)
                {
                    // Switch sprite to active previous button state.
                    journalEntryPreviousButton.GetComponent<Image>().sprite = previousButtonSprite;
                    previousEntry = previousJournalEntry;
                }
            }
            if (journalEntry.pageNumber < journalEntries.Count)
            {
                var nextJournalEntry = journalEntries[journalEntry.pageNumber];
                if (nextJournalEntry != null && nextJournalEntry.isUnlocked)
                {
                    // Switch sprite to active next button state.
                    journalEntryNextButton.GetComponent<Image>().sprite = nextButtonSprite;
                    nextEntry = nextJournalEntry;
                }
            }

            // Close chapters.
            foreach (var chapter in chapters)
            {
                chapter.SetActive(false);
            }

            // Fill journal entry texts.
            journalEntryTitle.GetComponent<TMPro.TextMeshProUGUI>().text =
                journalEntry.pageNumber + ": " +
                journalEntry.chapterButton.name + "\n\n";
            journalEntryContent.GetComponent<TMPro.TextMeshProUGUI>().text =
                journalEntry.content;

            // Turn on journal entry scroll object.
            journalEntryScroll.SetActive(true);
            // Vector2.up, which is (0, 1), scrolls the view back to the top of the new page.
            journalEntryScroll.GetComponent<ScrollRect>().normalizedPosition = Vector2.up;

            // Turn on cannon button for the last puzzle's page, 37.
            if (journalEntry.pageNumber == LevelManager.NUM_PUZZLES)
            {
                cannonSurpriseButton.SetActive(true);
            }
            else
            {
                cannonSurpriseButton.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the page view, the settings menu and the chapter list without touching the button
        /// sprites. Callers set the sprites they need afterwards, as OnSettingsButtonClicked does.
        /// </summary>
        public static void ResetConsole()
        {
            // Hide buttons.
            cannonSurpriseButton.SetActive(false);

            // Hide settings menu.
            settingsVerticalLayout.SetActive(false);

            // Close chapters.
            foreach (var chapter in chapters)
            {
                chapter.SetActive(false);
            }

            // Hide journal entry components.
            journalEntryScroll.SetActive(false);
            journalEntryScroll.GetComponent<ScrollRect>().normalizedPosition = Vector2.up;
            journalEntryTitle.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
            journalEntryContent.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
        }

        /// <summary>
        /// Shows or hides the navigation buttons and the close image together; AnimateJournalEntry
        /// shows them again once its text effects end.
        /// </summary>
        public static void ShowHideButtons(bool active)
        {
            journalEntryBackButton.SetActive(active);
            journalEntryPreviousButton.SetActive(active);
            journalEntryNextButton.SetActive(active);
            journalEntrySettingsButton.SetActive(active);
            journalEntryCloseImage.SetActive(active);
        }

        // Helpers
        public void AnimateJournalEntry(JournalEntry journalEntry)
        {
            // Turn on journal entry scroll object.
            journalEntryScroll.SetActive(true);

            // Fade in journal entry text.
            StartCoroutine(TextWriter.WriteTextLetterByLetter(journalEntryTitle.GetComponent<TMPro.TextMeshProUGUI>(),
                journalEntry.pageNumber + ": " + journalEntry.chapterButton.name + "\n\n", 0.02f, 0.3f, () =>
                {
                    // The title is typed at 0.02 s per letter after a 0.3 s wait, and then the
                    // content fades in after 0.5 s. Only when both finish are the buttons shown,
                    // the page displayed with its navigation, and LevelManager.inputEnabled set
                    // back to true.
                    StartCoroutine(TextWriter.FadeTextIn(journalEntryContent.GetComponent<TMPro.TextMeshProUGUI>(),
                        journalEntry.content, 0.5f, (() =>
                        {
                            ShowHideButtons(true);

                            HandleJournalEntryDisplay(journalEntry);

                            // Reenable input.
                            LevelManager.inputEnabled = true;
                        })));
                }));
        }

        /// <summary>
        /// Index numLevelsComplete holds page numLevelsComplete + 1, so with 0 levels complete the
        /// first page is unlocked and its chapter button is shown at once. An index at or past the
        /// page count throws.
        /// </summary>
        public static JournalEntry UnlockNewEntry(int numLevelsComplete)
        {
            // Unlock journal entry
            var journalEntry = journalEntries[numLevelsComplete];
            journalEntry.isUnlocked = true;

            // Change to interactable.
            journalEntry.chapterButton.SetActive(true);

            // Return journal entry.
            return journalEntry;
        }

        // Settings Menu.
        public void OnFontSliderClicked(Slider slider)
        {
            // The size is 10 + 2 × slider value, truncated to an int, so a value of 3 gives 16. It
            // is saved so that InitializeFields can restore both the size and the slider position.
            var fontSize = (int)(10 + slider.value * 2);
            journalEntryContent.GetComponent<TMPro.TextMeshProUGUI>().fontSize = fontSize;
            PlayerPrefs.SetInt("fontSize", fontSize);
        }

        public void OnEraseDataClicked()
        {
            confirmEraseDataButton.SetActive(true);
        }

        /// <summary>
        /// PlayerPrefs.DeleteAll also removes the saved font size and volume, so reloading Main
        /// starts with default settings and the volume reset to 1.
        /// </summary>
        public void OnConfirmEraseDataClicked()
        {
            // Delete user data.
            PlayerPrefs.DeleteAll();

            // Reload scene.
            SceneManager.LoadScene("Main");
        }

        public void OnCannonSurpriseButtonClicked()
        {
            LevelManager.playOrbitalCutsceneOnConsoleClose = true;
            LevelManager.instance.StartCoroutine(HubScreenEffects.ZoomConsoleSelect(HubScreenEffects.ZoomConsoleOptions.CloseConsole));
        }

        public void OnExitButtonClicked()
        {
            // Exit game.
            Application.Quit();
        }

        public void OnVolumeSliderClicked(Slider slider)
        {
            // The value is saved and applied both to LevelManager.volume and to the global
            // AudioListener, matching what InitializeFields restores on load.
            PlayerPrefs.SetFloat("volume", slider.value);
            LevelManager.volume = slider.value;
            AudioListener.volume = slider.value;
        }
    }
}
