/*
 * Tests the properties editor on the loaded sample. Rows finds the field editors for a field name
 * among the editor's controls and their children, and Click presses a button in the first such
 * row, as a user would. One test checks that typing into a row writes to the object's XML and
 * marks its bank dirty only while the bank file is writable. Another checks that each kind of
 * reference link raises its own event with what it names. A third checks that Ctrl+C copies the
 * edited object to the clipboard without touching the object or its bank. Sound comes from
 * HierarchyBrowserTests through the static import.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.PropertiesEditor;
using Rave.PropertiesEditor.Editors;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;
using Xunit;
using static Tests.Rave.HierarchyBrowserTests;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class PropertiesEditorTests
    {
        /// <summary>
        /// The rows of the field, in a window showing the editor.
        /// </summary>
        private static FieldEditor[] Rows(PropertiesEditor2 editor, string field)
        {
            // The first call puts the editor in a new shown form, so its controls are created as
            // they are on screen; later calls find a parent and reuse that form.
            if (null == editor.Parent)
            {
                new Form { Controls = { editor } }.Show();
            }
            IEnumerable<Control> all = editor.Controls.Cast<Control>();
            // Only two levels are searched, the editor's own controls and their children, so a row
            // nested deeper is not found.
            return all.Concat(all.SelectMany(control => control.Controls.Cast<Control>())).OfType<FieldEditor>().Where(row => row.Field.Name == field).ToArray();
        }

        private static void Click(PropertiesEditor2 editor, string field, string text = null)
        {
            // Clicks the first button of the first row; with no text given, any button matches, as
            // for the single link of Bank or Template.
            Rows(editor, field)[0].Controls.OfType<Button>().First(link => null == text || link.Text == text).PerformClick();
        }

        [Fact]
        public void AnEditChangesTheBanksDocumentOnlyWhileTheBankIsCheckedOut()
        {
            using (var sample = new RaveSample())
            using (var editor = new PropertiesEditor2())
            {
                sample.Load();
                IObjectInstance handle = Sound("DOOR_OPEN_HANDLE");
                var bank = (XmlBank)handle.Bank;
                editor.EditObject(handle);
                TextBox category = Rows(editor, "Category").Single().Controls.OfType<TextBox>().Single();

                // Setting the text is the edit: it reaches the object's node at once and marks the
                // bank dirty.
                category.Text = "UI";
                Assert.True(bank.IsDirty);
                Assert.Equal("UI", handle.Node["Category"].InnerText);

                bank.Save();
                // A read-only bank file, once UpdateStatus and RefreshView have seen it, makes the
                // row's box read-only.
                File.SetAttributes(bank.FilePath, FileAttributes.ReadOnly);
                bank.UpdateStatus();
                editor.RefreshView();
                Assert.True(category.ReadOnly);
                category.Text = "AMBIENCE";
                // The edit is refused: the box keeps UI and the saved bank stays clean.
                Assert.Equal("UI", category.Text);
                Assert.False(bank.IsDirty);
            }
        }

        [Fact]
        public void AReferenceLinkRaisesTheEventOfItsKindWithWhatItNames()
        {
            using (var sample = new RaveSample())
            using (var editor = new PropertiesEditor2())
            {
                sample.Load();
                var raised = new List<object>();
                // Object, template and wave bank links pass one value, which is added as it is;
                // wave links pass bank and wave, which are joined into one string.
                editor.OnObjectRefClick += raised.Add;
                editor.OnTemplateRefClick += raised.Add;
                editor.OnWaveBankRefClick += raised.Add;
                editor.OnWaveRefClick += (bank, wave) => raised.Add(bank + " " + wave);
                editor.OnWaveRefAudition += (bank, wave) => raised.Add("Audition " + bank + " " + wave);

                editor.EditObject(Sound("DOOR_OPEN_SWING"));
                Click(editor, "Bank");
                Click(editor, "Sound");
                editor.EditObject(Sound("DOOR_OPEN_HANDLE"));
                Click(editor, "Wave", "SFX_SCRIPT/DOORS/DOOR_SLAM_01.WAV");
                Click(editor, "Wave", "Audition");
                editor.EditObject(Sound("DOOR_SLAM"));
                Click(editor, "Template");
                editor.EditObject(Sound("DOOR_OPEN"));
                // The button of the third SoundRef row of DOOR_OPEN.
                Rows(editor, "SoundRef")[2].Controls.OfType<Button>().Single().PerformClick();

                // Five entries for six clicks: Bank gives the bank path, Sound gives DOOR_SLAM,
                // the wave and Audition links give bank and wave, and Template gives
                // COLLISION_IMPACT; the click on DOOR_OPEN's SoundRef row adds nothing.
                Assert.Equal(new object[] { "SFX_SCRIPT/DOORS", Sound("DOOR_SLAM"), "SFX_SCRIPT/DOORS DOOR_SLAM_01.WAV", "Audition SFX_SCRIPT/DOORS DOOR_SLAM_01.WAV",
                                     XmlBankManager.FindTemplate("SOUNDS", "COLLISION_IMPACT") }, raised);
            }
        }

        [Fact]
        public void CtrlCCopiesTheEditedObjectApartFromItsBank()
        {
            using (var sample = new RaveSample())
            using (var editor = new PropertiesEditor2())
            {
                sample.Load();
                IObjectInstance handle = Sound("DOOR_OPEN_HANDLE");
                editor.EditObject(handle);

                // C without Control is not handled, so HandleKey returns false.
                Assert.False(editor.HandleKey(Keys.C));
                Assert.True(editor.HandleKey(Keys.Control | Keys.C));
                // The clipboard's copy is changed here; the handle keeping DOORS and its bank
                // staying clean show that the copy is apart from the bank's node.
                TypeUtils.ObjectClipboard.Node["Category"].InnerText = "UI";
                Assert.Equal("DOOR_OPEN_HANDLE", TypeUtils.ObjectClipboard.Name);
                Assert.Equal("DOORS", handle.Node["Category"].InnerText);
                Assert.False(((XmlBank)handle.Bank).IsDirty);
            }
        }
    }
}
