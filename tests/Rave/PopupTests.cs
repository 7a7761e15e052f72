/*
 * Checks two popups: the simple input dialog, driven by queued DialogSteps actions, and the
 * clipboard editor, which edits the fields of an object's XML element in place.
 */
using System.Windows.Forms;
using System.Xml;
using Rave.Controls.Forms.Popups;
using Rave.Types.Objects;
using Rave.Utils.Popups;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class PopupTests
    {
        [Fact]
        public void SimpleInputRefusesAnEmptyAnswerUnlessAllowed()
        {
            // AllowEmptyInput is static, so each half of the test sets it before opening the
            // dialog.
            frmSimpleInput.AllowEmptyInput = false;
            // OK is pressed on an empty box, then on whitespace, and the dialog stays open both
            // times; only "Mixing" lets it close.
            using (new DialogSteps(dialog => DialogSteps.Click(dialog, "OK"),
                                   dialog => DialogSteps.Find<TextBox>(dialog).Text = "  ",
                                   dialog => DialogSteps.Click(dialog, "OK"),
                                   dialog => DialogSteps.Find<TextBox>(dialog).Text = "Mixing",
                                   dialog => DialogSteps.Click(dialog, "OK")))
            {
                Assert.Equal("Mixing", frmSimpleInput.GetInput(null, "Layout name", true));
            }

            frmSimpleInput.AllowEmptyInput = true;
            // With empty input allowed, OK on the empty box returns an empty string, and Cancel on
            // the second dialog returns null.
            using (new DialogSteps(dialog => DialogSteps.Click(dialog, "OK"), dialog => DialogSteps.Click(dialog, "Cancel")))
            {
                Assert.Equal(string.Empty, frmSimpleInput.GetInput(null, "Layout name", true));
                Assert.Null(frmSimpleInput.GetInput(null, "Layout name", true));
            }
        }

        [Fact]
        public void ClipboardEditorEditsTheFieldsOfTheCopiedObject()
        {
            var document = new XmlDocument();
            document.LoadXml("<SimpleSound name=\"GLASS\"><Category>COLLISIONS</Category><Curve><Point>1</Point></Curve></SimpleSound>");
            using (var editor = new frmClipboardEditor())
            {
                Assert.True(editor.Init(new ObjectInstance(document.DocumentElement, null)));

                DataGridView fields = DialogSteps.Find<DataGridView>(editor);
                // There is one row, for Category, which is edited below; the Curve element with
                // nested content gives no row.
                Assert.Equal(1, fields.Rows.Count);
                fields.Rows[0].Cells[1].Value = "WEAPONS";
                // Editing the cell writes straight into the XML document.
                Assert.Equal("WEAPONS", document.SelectSingleNode("//Category").InnerText);
            }

            document.LoadXml("<SimpleSound name=\"EMPTY\" />");
            using (var editor = new frmClipboardEditor())
            {
                // Init returns false when the element has no fields to edit.
                Assert.False(editor.Init(new ObjectInstance(document.DocumentElement, null)));
            }
        }
    }
}
