/*
 * Finds and highlights a keyword in a RichTextBox. Search steps from match to match, starting
 * forward searches at lastIndex and backward searches just before the current selection.
 * HighlightAll paints every match with a background colour, and ClearHighlights paints the whole
 * text back to the box's own BackColor. Both keep the user's selection as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelviNix
{
    public class LogSearchHelper
    {
        private readonly RichTextBox logBox;
        /// <summary>
        /// Where the next forward search starts. It is 0 at first and again after a miss, so
        /// forward searching wraps to the top.
        /// </summary>
        private int lastIndex = 0;

        public LogSearchHelper(RichTextBox txtLog)
        {
            logBox = txtLog;
        }

        /// <summary>
        /// Выполняет поиск ключевого слова вперёд или назад.
        /// </summary>
        public void Search(string keyword, bool forward = true)
        {
            if (string.IsNullOrWhiteSpace(keyword))
                return;

            // Backward searches use the caret, not lastIndex. For example, with the selection at
            // 50 and "err", the range is 0..46, searched in reverse.
            int searchStart = forward ? lastIndex : Math.Max(0, logBox.SelectionStart - keyword.Length - 1);
            int searchEnd = forward ? logBox.TextLength : 0;

            RichTextBoxFinds options = forward ? RichTextBoxFinds.None : RichTextBoxFinds.Reverse;
            int index = forward
                ? logBox.Find(keyword, searchStart, searchEnd, options)
                : logBox.Find(keyword, 0, searchStart, options);

            if (index >= 0)
            {
                logBox.SelectionStart = index;
                logBox.SelectionLength = keyword.Length;
                logBox.ScrollToCaret();

                // Moving past the match stops a forward search from finding the same text again.
                lastIndex = forward ? index + keyword.Length : index;
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
                MessageBox.Show($"🔍 Не найдено: \"{keyword}\"", "Поиск",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // After a miss, the next forward search starts again from the beginning.
                lastIndex = 0;
            }
        }

        /// <summary>
        /// Подсвечивает все вхождения ключевого слова.
        /// </summary>
        public void HighlightAll(string keyword)
        {
            // Old highlights are cleared first, so only matches of the new keyword stay coloured.
            ClearHighlights();

            if (string.IsNullOrWhiteSpace(keyword))
                return;

            int index = 0;
            var original = logBox.SelectionStart;
            var originalLength = logBox.SelectionLength;

            // Moving on by the keyword's length skips overlapping matches. For example, "aa" in
            // "aaa" is coloured once.
            while ((index = logBox.Find(keyword, index, RichTextBoxFinds.None)) != -1)
            {
                logBox.SelectionStart = index;
                logBox.SelectionLength = keyword.Length;
                logBox.SelectionBackColor = Color.DarkGoldenrod;
                index += keyword.Length;
            }

            // Восстановим исходное выделение
            logBox.SelectionStart = original;
            logBox.SelectionLength = originalLength;
            logBox.ScrollToCaret();
        }

        /// <summary>
        /// Сбрасывает состояние поиска.
        /// </summary>
        public void Clear()
        {
            lastIndex = 0;
            logBox.SelectionLength = 0;
        }

        /// <summary>
        /// Очищает все подсветки текста.
        /// </summary>
        public void ClearHighlights()
        {
            int pos = logBox.SelectionStart;
            int len = logBox.SelectionLength;

            // Every character's background is reset in one step, and then the saved selection is
            // put back.
            logBox.SelectAll();
            logBox.SelectionBackColor = logBox.BackColor;

            logBox.SelectionStart = pos;
            logBox.SelectionLength = len;
        }
    }
}
