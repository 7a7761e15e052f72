/*
 * Declares a handler signature pairing a sender with rageSearchReplaceRichTextBoxEventArgs.
 */
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    public delegate void rageSearchReplaceRichTextBoxEventHandler(object sender, rageSearchReplaceRichTextBoxEventArgs e);
}
