/*
 * Animates a TextMeshPro text by rewriting its rich text at each step, either letter by letter or
 * as a fade-in. Each coroutine sets isActive, waits the optional delay, animates, writes the plain
 * content, clears isActive and calls onComplete.
 */
using System.Collections;
using UnityEngine;

namespace AssemblyCSharp
{
    public class TextWriter : MonoBehaviour
    {
        // Text effects that write text letter by letter or fade it in.

        public delegate void OnComplete();

        public static bool isActive = false;

        private const float PUNCTUATION_SPEED = 0.2f;
        private const float FADE_SPEED = 0.01f;

        public static IEnumerator WriteTextLetterByLetter(TMPro.TextMeshProUGUI target, string content, float textSpeed, float delay, OnComplete onComplete)
        {
            isActive = true;
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            for (int index = 0; index < content.Length;)
            {
                // The rest is wrapped in an alpha=#00 tag, so it stays invisible but keeps its
                // place, and the lines do not reflow as letters appear.
                target.text = content.Substring(0, index) + "<alpha=#00>" + content.Substring(index, content.Length - index) + "</alpha>";
                // The wait before a letter appears depends on that letter: for "Hi." the waits are
                // textSpeed, textSpeed, then 0.2 s.
                if (char.IsPunctuation(content[index++]))
                {
                    yield return new WaitForSeconds(PUNCTUATION_SPEED);
                }
                else
                {
                    yield return new WaitForSeconds(textSpeed);
                }
            }
            target.text = content;
            isActive = false;
            onComplete();
        }

        public static IEnumerator FadeTextIn(TMPro.TextMeshProUGUI target, string content, float delay, OnComplete onComplete)
        {
            isActive = true;
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            for (float alpha = 0; alpha <= 1;)
            {
                // Alpha rises by 0.01 after each 0.01 s wait, about 100 steps in all. The text is
                // white while fading and takes back its own color when the plain content is set.
                target.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(new Color(1, 1, 1, alpha)) + ">" + content + "</color>";
                yield return new WaitForSeconds(FADE_SPEED);
                alpha += FADE_SPEED;
            }
            target.text = content;
            isActive = false;
            onComplete();
        }
    }
}
