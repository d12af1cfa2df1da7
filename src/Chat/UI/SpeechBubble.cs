using System;
using System.Collections;
using System.Collections.Generic;
using MyBlocks.UI;
using TMPro;
using UnityEngine;

namespace MyBlocks.Chat.UI
{
    /// <summary>
    /// Chat text anchored above a world target. It hides itself after a delay and reports that
    /// through Disabled so it can be pooled.
    /// </summary>
    [RequireComponent(typeof(UIWorldAnchor))]
    public class SpeechBubble : MonoBehaviour
    {
        public event Action Disabled = () => { };
        public UIWorldAnchor WorldAnchor => _worldAnchor;

        private UIWorldAnchor _worldAnchor;
        [SerializeField] private TextMeshProUGUI _text;
        private Coroutine _disableCoroutine;

        private const int CropLineCount = 4;
        private const int MaxCharsPerLine = 32;

        private void Awake()
        {
            _worldAnchor = GetComponent<UIWorldAnchor>();
        }

        private void OnDisable()
        {
            // Resetting the text and target here means a pooled bubble comes back blank and
            // unattached.
            StopAllCoroutines();
            _text.SetText(null);
            _worldAnchor.SetTarget(null);
            Disabled?.Invoke();
        }

        public void SetTarget(Transform target, Vector3 offset)
        {
            _worldAnchor.SetTarget(target, offset);
        }

        public void SetText(string text)
        {
            _text.SetText(FormatText(text));
        }

        public void AppendText(string text)
        {
            // The new message is wrapped and top-cropped on its own, then joined to the old text,
            // and the oldest lines are dropped so the latest stays visible.
            text = FormatText(text);

            if (!string.IsNullOrEmpty(_text.text))
            {
                text = _text.text + "\n" + text;
            }

            text = LimitLinesFromBottom(text);
            _text.SetText(text);
        }

        public void DisableAfterTime(float time)
        {
            // Restarting the timer means each new message extends the bubble's life to the full
            // time again.
            if (_disableCoroutine != null)
            {
                StopCoroutine(_disableCoroutine);
                _disableCoroutine = null;
            }

            _disableCoroutine = StartCoroutine(DisableAfterTimeCoroutine(time));
        }

        /// <summary>
        /// Splits the given string into lines based on character count and word breaks.
        ///
        /// The purpose of this method is to format any long unbroken chains of characters.
        /// TextMeshPro does not wrap text based on character length, only words and spaces,
        /// so all input is formatted here to prevent UI overflow.
        /// </summary>
        /// <param name="input">Message text.</param>
        /// <returns>Formatted message.</returns>
        private static string FormatStringToLines(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // Word length is checked only when a space ends the word; a word longer than 42 is
            // then split every MaxCharsPerLine characters.
            const int wordLimit = 42; // limit at which word will be force-split by hyphens

            var result = new System.Text.StringBuilder();
            int currentCount = 0; // characters in current line
            int lastSpaceIndex = -1;
            int wordStart = -1;

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                result.Append(c);
                currentCount++;

                // reset line length based on last space or manual \n
                if (c == ' ')
                {
                    if (wordStart != -1 && result.Length - 1 - wordStart > wordLimit)
                    {
                        EvaluateWordSplit(result, ref wordStart, ref currentCount);
                    }
                    wordStart = -1;
                    // Taken after the split, whose hyphens move the space along.
                    lastSpaceIndex = result.Length - 1;
                }
                else if (c == '\n')
                {
                    lastSpaceIndex = -1;
                    currentCount = 0;
                    wordStart = -1;
                }
                else if (wordStart == -1)
                {
                    wordStart = result.Length - 1;
                }

                // Wraps at the last space once the line reaches 32. Example: a 32-char buffer with
                // its last space at index 29 turns that space into \n, and the count restarts at
                // 32 - 29 - 1 = 2.
                if (currentCount >= MaxCharsPerLine && lastSpaceIndex != -1)
                {
                    // replace last space with linebreak
                    result[lastSpaceIndex] = '\n';

                    // reset count to chars since space
                    currentCount = result.Length - lastSpaceIndex - 1;
                    lastSpaceIndex = -1;
                }
            }

            // The final word uses the lower MaxCharsPerLine threshold rather than wordLimit.
            if (wordStart != -1)
            {
                if (result.Length - wordStart > MaxCharsPerLine)
                {
                    EvaluateWordSplit(result, ref wordStart, ref currentCount);
                }
            }

            return result.ToString();
        }

        // splits words longer than MaxCharsPerLine with hyphens
        private static void EvaluateWordSplit(System.Text.StringBuilder result, ref int wordStart, ref int currentCount)
        {
            // loop while word is required to be split by hyphen
            while (result.Length - wordStart > MaxCharsPerLine)
            {
                // Example: a 70-char word starting at index 0 gets "-\n" at 32 (wordStart 34, 38
                // left), then at 66 (wordStart 68, 6 left), giving lines of 32, 32 and 6
                // characters.
                int evalIndex = wordStart + MaxCharsPerLine;

                // word split at last char anyway, exit
                if (evalIndex >= result.Length)
                    break;

                // Each insert adds two characters, which is why wordStart skips ahead by 2.
                result.Insert(evalIndex, "-\n");

                // reset count to current characters
                wordStart = evalIndex + 2;
                currentCount = result.Length - wordStart;
            }
        }

        /// <summary>
        /// At the maxLines-th newline the rest is cut and "..." is added. Example with 4: six lines
        /// keep the first four, then "...".
        /// </summary>
        private static string LimitLinesFromTop(string input, int maxLines = CropLineCount)
        {
            int lineCount = 0;

            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\n')
                {
                    lineCount++;

                    if (lineCount >= maxLines)
                    {
                        return input.Remove(i) + "...";
                    }
                }
            }

            return input;
        }

        /// <summary>
        /// Counts newlines from the end and keeps the text after the maxLines-th one, leaving at
        /// most maxLines lines. Example with 4: six lines keep the last four.
        /// </summary>
        private static string LimitLinesFromBottom(string input, int maxLines = CropLineCount)
        {
            int lineCount = 0;

            for (int i = input.Length - 1; i >= 0; i--)
            {
                if (input[i] == '\n')
                {
                    lineCount++;

                    if (lineCount >= maxLines)
                    {
                        if (i < input.Length - 1)
                            return input.Substring(i + 1);

                        return input.Substring(i);
                    }
                }
            }

            return input;
        }

        private static string FormatText(string input)
        {
            input = FormatStringToLines(input);
            input = LimitLinesFromTop(input);
            return input;
        }

        private IEnumerator DisableAfterTimeCoroutine(float time)
        {
            yield return new WaitForSeconds(time);

            gameObject.SetActive(false);
        }
    }
}
