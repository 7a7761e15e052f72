/*
 * Wraps a RichTextBox to pick the word under the caret and to run find and replace on it. FindNext
 * and ReplaceNext turn the current selection into a start offset and pass it to FindNextInternal,
 * which searches one way, retries over the rest of the text on a miss, selects any match and
 * reports wrap flags. FindAll and ReplaceAll scan from offset 0 on their own. Each search method
 * temporarily overwrites Reverse and/or NoHighlight on the passed options object and puts the old
 * values back before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    internal class SearchRichTextBox
    {
        private RichTextBox m_richTextBox;

        public SearchRichTextBox(RichTextBox rtb)
        {
            m_richTextBox = rtb;
        }

        public RichTextBox RichTextBox
        {
            get
            {
                return m_richTextBox;
            }
        }

        /// <summary>
        /// Returns the selection if it has no newline and null if it has one; with no selection it
        /// returns the run of letters, digits, symbols and underscores around offset, or null.
        /// Example: in "foo bar" with offset 3 (the space), start and end step back to 2, start
        /// walks down to -1, end walks up to 3, giving Substring(0, 3) = "foo".
        /// </summary>
        public string GetSelectedText(int offset)
        {
            string selText = m_richTextBox.SelectedText;
            if (!string.IsNullOrEmpty(selText))
            {
                if (selText.Contains("\n"))
                {
                    return null;
                }
                return selText;
            }
            int start = offset;
            int end = start;
            if (start > m_richTextBox.TextLength)
            {
                return null;
            }
            // A caret just after a word, at the end of the text or before whitespace, steps back
            // one so that word is picked; with empty text start becomes -1 and the next test
            // returns null.
            if ((start == m_richTextBox.TextLength) || (Char.IsWhiteSpace(m_richTextBox.Text[start])))
            {
                start--;
                end--;
            }
            if ((m_richTextBox.TextLength > 0) && (start >= 0))
            {
                if ((!Char.IsLetterOrDigit(m_richTextBox.Text[start])) && (!Char.IsSymbol(m_richTextBox.Text[start])) && (m_richTextBox.Text[start] != '_'))
                {
                    return null;
                }

                // Leaves start on the character before the word, or -1, which is why the Substring
                // below begins at start + 1.
                while (start >= 0)
                {
                    if ((!Char.IsLetterOrDigit(m_richTextBox.Text[start])) && (!Char.IsSymbol(m_richTextBox.Text[start])) && (m_richTextBox.Text[start] != '_'))
                    {
                        break;
                    }
                    start--;
                }

                // end stops on the first character after the word, so end - start - 1 is the
                // word's length.
                while ((end < m_richTextBox.TextLength) && ((Char.IsLetterOrDigit(m_richTextBox.Text[end])) || (Char.IsSymbol(m_richTextBox.Text[end])) || (m_richTextBox.Text[end] == '_')))
                {
                    end++;
                }

                return m_richTextBox.Text.Substring(start + 1, end - start - 1);
            }
            return null;
        }

        /// <summary>
        /// Forward searches begin after the current selection so a selected match is not found
        /// again; reverse searches keep the selection start as their upper bound.
        /// </summary>
        public rageSearchReplaceResultData FindNext(rageRichTextBoxSearchReplaceOptions options)
        {
            int startPoint = m_richTextBox.SelectionStart;
            if ((!options.Reverse) && (m_richTextBox.SelectionLength > 0))
            {
                startPoint += m_richTextBox.SelectionLength;
            }
            return FindNextInternal(options, startPoint);
        }

        /// <summary>
        /// Unlike FindNext, the bound includes the current selection, so an already selected match
        /// is found again and selected by FindNextInternal; the SelectedText assignment then
        /// replaces exactly that match.
        /// </summary>
        public rageSearchReplaceResultData ReplaceNext(rageRichTextBoxSearchReplaceOptions options)
        {
            int startPoint = m_richTextBox.SelectionStart;
            if ((options.Reverse) && (m_richTextBox.SelectionLength > 0))
            {
                startPoint += m_richTextBox.SelectionLength;
            }
            rageSearchReplaceResultData searchResult = FindNextInternal(options, startPoint);
            if (searchResult.Found)
            {
                m_richTextBox.SelectedText = options.ReplaceText;
                int beginOffset = searchResult.Offset;
                int endOffset = searchResult.Offset + options.ReplaceText.Length;
                // Looks for the following match from the end of the replacement; the returned
                // result keeps the replaced offset as Offset and the next match's end as EndOffset.
                searchResult = FindNextInternal(options, options.Reverse ? endOffset - options.ReplaceText.Length : endOffset);
                return new rageSearchReplaceResultData(beginOffset, true, searchResult.PastStartOfSearch, searchResult.PastEndOfFile, searchResult.EndOffset);
            }
            return searchResult;
        }

        /// <summary>
        /// Collects every non-overlapping match forward from offset 0, each search starting at the
        /// end of the previous match, so "aa" in "aaa" yields only offset 0. EndOffset is the match
        /// end, and only the last result has PastEndOfFile set.
        /// </summary>
        public List<rageSearchReplaceResultData> FindAll(rageRichTextBoxSearchReplaceOptions options)
        {
            List<rageSearchReplaceResultData> resultList = new List<rageSearchReplaceResultData>();

            bool prevReverse = options.Reverse;
            options.Reverse = false;
            bool prevNoHighlight = options.NoHighlight;
            options.NoHighlight = true;

            int startPoint = 0;
            int offset = -1;
            while (true)
            {
                offset = m_richTextBox.Find(options.FindText, startPoint, options.Finds);
                if (offset == -1)
                    break;

                startPoint = offset + options.FindText.Length;
                resultList.Add(new rageSearchReplaceResultData(offset, true, false, false, startPoint));
            }

            if (resultList.Count > 0)
            {
                rageSearchReplaceResultData lastResult = resultList[resultList.Count - 1];
                rageSearchReplaceResultData newLastResult = new rageSearchReplaceResultData(lastResult.Offset, lastResult.Found, false, true, lastResult.EndOffset);
                resultList[resultList.Count - 1] = newLastResult;
            }
            options.Reverse = prevReverse;
            options.NoHighlight = prevNoHighlight;

            return resultList;
        }

        /// <summary>
        /// Resumes after the inserted text, so replacement text is never searched again; replacing
        /// "a" with "aa" in "a" gives "aa" and one result whose EndOffset is 2, the only result
        /// with PastEndOfFile set.
        /// </summary>
        public List<rageSearchReplaceResultData> ReplaceAll(rageRichTextBoxSearchReplaceOptions options)
        {
            List<rageSearchReplaceResultData> resultList = new List<rageSearchReplaceResultData>();

            bool prevReverse = options.Reverse;
            options.Reverse = false;
            bool prevNoHighlight = options.NoHighlight;
            options.NoHighlight = true;

            int startPoint = 0;
            int offset = -1;
            while(true)
            {
                offset = m_richTextBox.Find(options.FindText, startPoint, options.Finds);
                if (offset == -1)
                    break;

                // Selecting the match first makes the SelectedText assignment replace exactly that
                // span.
                m_richTextBox.SelectionStart = offset;
                m_richTextBox.SelectionLength = options.FindText.Length;
                m_richTextBox.SelectedText = options.ReplaceText;
                startPoint = offset + options.ReplaceText.Length;
                resultList.Add(new rageSearchReplaceResultData(offset, true, false, false, startPoint));
            }

            if (resultList.Count > 0)
            {
                rageSearchReplaceResultData lastResult = resultList[resultList.Count - 1];
                rageSearchReplaceResultData newLastResult = new rageSearchReplaceResultData(lastResult.Offset, lastResult.Found, false, true, lastResult.EndOffset);
                resultList[resultList.Count - 1] = newLastResult;
            }
            options.Reverse = prevReverse;
            options.NoHighlight = prevNoHighlight;

            return resultList;
        }

        /// <summary>
        /// Searches one way from startOffset and, on a miss, once more over the other part of the
        /// text. Found results have no wrap flags; a miss after the retry sets PastStartOfSearch,
        /// while a forward miss from 0, where the whole text was already searched, sets
        /// PastEndOfFile instead.
        /// </summary>
        public rageSearchReplaceResultData FindNextInternal(rageRichTextBoxSearchReplaceOptions options, int startOffset)
        {
            bool prevNoHighlight = options.NoHighlight;
            options.NoHighlight = false;

            int result = -1;

            if (options.Reverse)
            {
                // Reverse searches cover only the range from 0 up to startOffset.
                result = m_richTextBox.Find(options.FindText, 0, startOffset, options.Finds);
            }
            else
            {
                result = m_richTextBox.Find(options.FindText, startOffset, options.Finds);
            }

            if (result != -1)
            {
                // Selected here too, as Find selects the match on Windows but not under Mono.
                m_richTextBox.Select(result, options.FindText.Length);
                options.NoHighlight = prevNoHighlight;
                return new rageSearchReplaceResultData(result, true, false, false, result + options.FindText.Length);
            }

            if (options.Reverse)
            {
                // A reverse start of -1 or at or past the end leaves no text to retry, so the miss
                // has no flags and EndOffset 0.
                if ((startOffset == -1) || (startOffset >= m_richTextBox.TextLength))
                {
                    options.NoHighlight = prevNoHighlight;
                    return new rageSearchReplaceResultData(-1, false, false, false, 0);
                }

                if (startOffset != 0)
                {
                    // Retries from startOffset to the end of the text (an end of -1 means the
                    // end); here EndOffset is the match start, not its end.
                    result = m_richTextBox.Find(options.FindText, startOffset, -1, options.Finds);
                    if (result != -1)
                    {
                        m_richTextBox.Select(result, options.FindText.Length);
                        options.NoHighlight = prevNoHighlight;
                        return new rageSearchReplaceResultData(result, true, false, false, result);
                    }
                }

                options.NoHighlight = prevNoHighlight;
                return new rageSearchReplaceResultData(-1, false, true, false, startOffset);
            }

            if (startOffset == 0)
            {
                options.NoHighlight = prevNoHighlight;
                return new rageSearchReplaceResultData(-1, false, false, true, m_richTextBox.TextLength);
            }

            if (0 != startOffset)
            {
                // Retries over the whole text from 0, so this match may lie before startOffset.
                result = m_richTextBox.Find(options.FindText, 0, options.Finds);
                if (result != -1)
                {
                    m_richTextBox.Select(result, options.FindText.Length);
                    options.NoHighlight = prevNoHighlight;
                    return new rageSearchReplaceResultData(result, true, false, false, result + options.FindText.Length);
                }
            }

            options.NoHighlight = prevNoHighlight;

            return new rageSearchReplaceResultData(-1, false, true, false, startOffset);
        }
    }
}
