/*
 * Holds the text to find, the replacement text and the search flags for a rich text box search.
 * The four flags are packed into one RichTextBoxFinds value. Each bool property reads or flips a
 * single bit of that value, and Finds hands out the combined value in the form RichTextBox.Find
 * takes as its options argument.
 */
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    public class rageRichTextBoxSearchReplaceOptions
    {
        string m_findString = string.Empty;
        string m_replaceString = string.Empty;
        /// <summary>
        /// Starts at zero, which is RichTextBoxFinds.None, so every flag property reads false until
        /// it is set.
        /// </summary>
        RichTextBoxFinds m_finds = new RichTextBoxFinds();

        public rageRichTextBoxSearchReplaceOptions()
        {
        }

        public string FindText
        {
            get
            {
                return m_findString;
            }
            set
            {
                m_findString = value;
            }
        }

        public string ReplaceText
        {
            get
            {
                return m_replaceString;
            }
            set
            {
                m_replaceString = value;
            }
        }

        public bool MatchCase
        {
            get
            {
                return ((m_finds & RichTextBoxFinds.MatchCase) != 0);
            }
            set
            {
                // Setting ORs the bit in and clearing ANDs with its complement, so the other flags
                // are untouched; for example, setting MatchCase and then WholeWord gives MatchCase
                // | WholeWord, and clearing MatchCase afterwards leaves only WholeWord.
                if (value)
                    m_finds |= RichTextBoxFinds.MatchCase;
                else
                    m_finds &= ~RichTextBoxFinds.MatchCase;
            }
        }

        public bool NoHighlight
        {
            get
            {
                return ((m_finds & RichTextBoxFinds.NoHighlight) != 0);
            }
            set
            {
                if (value)
                    m_finds |= RichTextBoxFinds.NoHighlight;
                else
                    m_finds &= ~RichTextBoxFinds.NoHighlight;
            }
        }

        public bool Reverse
        {
            get
            {
                return ((m_finds & RichTextBoxFinds.Reverse) != 0);
            }
            set
            {
                if (value)
                    m_finds |= RichTextBoxFinds.Reverse;
                else
                    m_finds &= ~RichTextBoxFinds.Reverse;
            }
        }

        public bool WholeWord
        {
            get
            {
                return ((m_finds & RichTextBoxFinds.WholeWord) != 0);
            }
            set
            {
                if (value)
                    m_finds |= RichTextBoxFinds.WholeWord;
                else
                    m_finds &= ~RichTextBoxFinds.WholeWord;
            }
        }

        /// <summary>
        /// This property is read-only, so XmlSerializer writes the four bool properties instead of
        /// this combined value, and on load the flags are restored through their setters.
        /// </summary>
        public RichTextBoxFinds Finds
        {
            get
            {
                return m_finds;
            }
        }
    }
}
