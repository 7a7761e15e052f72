/*
 * Event data holding a RichTextBox reference; the parameterless constructor leaves it null until
 * the RichTextBox property is set.
 */
using System;
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    public class rageSearchReplaceRichTextBoxEventArgs : EventArgs
    {
        private RichTextBox m_richTextBox;

        public rageSearchReplaceRichTextBoxEventArgs()
        {
        }

        public RichTextBox RichTextBox
        {
            get
            {
                return m_richTextBox;
            }
            set
            {
                m_richTextBox = value;
            }
        }
    }
}
