/*
 * Tests the project loader dialog through DialogSteps, which act on the dialog in the order given
 * while it is shown. The first test writes a two-entry project list, picks the second entry, fills
 * in a password, ticks PC and presses OK. It then opens a second loader on the same list to check
 * that the choice, password and PC option were kept and that the project validates without input.
 * The second test lists one project whose settings file does not exist and one whose settings name
 * an unknown asset client. It checks that each OK brings up an error box, the dialog only closes
 * on Cancel, and the list file is left as written.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProjectLoader2;
using rage;
using Tests.Assets;
using Xunit;

namespace Tests.Rave
{
    /// <summary>
    /// The project loader over a project list naming the sample project, submitted in the sample
    /// depot's workspace, and projects that fail.
    /// </summary>
    [Collection("Rave")]
    public class ProjectLoaderTests : IClassFixture<SampleDepot>
    {
        /// <summary>
        /// The class fixture shared by both tests; its SubmittedSample gives a sample copy already
        /// submitted in a workspace, which the depot path and asset manager checks need.
        /// </summary>
        private readonly SampleDepot m_Depot;

        public ProjectLoaderTests(SampleDepot depot)
        {
            m_Depot = depot;
        }

        /// <summary>
        /// Writes a project list holding the projects given as name and settings file.
        /// </summary>
        private static string WriteList(RaveSample sample, params string[] projects)
        {
            string path = Path.Combine(sample.Folder, "Projects.xml");
            var list = new audProjectList(path);
            // The projects are read in pairs, name then settings path, so ("Other", a,
            // "RaveSample", b) makes two entries; an odd count reads past the end at index + 1 and
            // throws.
            for (int index = 0; index < projects.Length; index += 2)
            {
                audProjectEntry entry = list.CreateProject();
                entry.Name = projects[index];
                entry.ProjectSettings = projects[index + 1];
            }
            // The saved file, Projects.xml in the sample folder, is what frmProjectLoader is
            // given.
            list.Save();
            return path;
        }

        [Fact]
        public void TheChosenProjectIsValidatedRememberedAndLoadedNextTimeWithoutTheDialog()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            {
                // Other.xml is never written, so only the second entry, RaveSample, has a settings
                // file that can be validated.
                string listPath = WriteList(sample, "Other", Path.Combine(sample.Folder, "Other.xml"), "RaveSample", sample.SettingsPath);
                using (var loader = new frmProjectLoader(listPath))
                using (new DialogSteps(dialog => DialogSteps.Find<ComboBox>(dialog).SelectedIndex = 1,
                                       dialog => DialogSteps.Find<TextBox>(dialog).Text = "secret",
                                       dialog => DialogSteps.Find<CheckBox>(dialog, box => box.Text == "PC").Checked = true,
                                       dialog => DialogSteps.Click(dialog, "OK")))
                {
                    // Before the dialog is shown, the loader already holds the first entry of the
                    // list.
                    Assert.Equal("Other", loader.Project.Name);
                    // While the dialog is shown, the steps run in turn: select the second entry,
                    // type the password, tick PC, press OK.
                    loader.ShowDialog();

                    Assert.False(loader.IsCancelled);
                    Assert.Equal("RaveSample", loader.Project.Name);
                    // The asset manager maps the local settings file under the depot root named
                    // after the sample's folder, so a folder named X gives
                    // //depot/X/ProjectSettings.xml.
                    Assert.Equal("//depot/" + Path.GetFileName(sample.Folder) + "/ProjectSettings.xml", loader.AssetManager.GetDepotPath(sample.SettingsPath));
                }

                // The second loader reads the list the first one saved, so the password and PC
                // option it reports can only come from the earlier OK.
                using (var loader = new frmProjectLoader(listPath))
                using (new DialogSteps(dialog => DialogSteps.Click(dialog, "Cancel")))
                {
                    Assert.Equal("secret", loader.Project.Password);
                    Assert.True(loader.Project.GrabLatestPC);
                    // ValidateAndClose loads the remembered project without any input, leaving the
                    // loader not cancelled and with an asset manager.
                    loader.ValidateAndClose();
                    Assert.False(loader.IsCancelled);
                    Assert.NotNull(loader.AssetManager);
                }
            }
        }

        [Fact]
        public void AProjectWithoutItsSettingsFileOrWorkspaceIsRefusedAndTheDialogStaysUntilCancelled()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            using (var errors = new MessageBoxAnswer("OK"))
            {
                string wrong = Path.Combine(sample.Folder, "Wrong.xml");
                // Wrong.xml is the sample's settings with its asset client renamed to Nobody, so
                // its workspace cannot be found.
                File.WriteAllText(wrong, File.ReadAllText(sample.SettingsPath).Replace("<AssetClient>RaveSample<", "<AssetClient>Nobody<"));
                string listPath = WriteList(sample, "Missing", Path.Combine(sample.Folder, "Missing.xml"), "Wrong", wrong);
                // The list is read before the dialog, so the last assertion can show that refused
                // projects are not saved back.
                string list = File.ReadAllText(listPath);
                using (var loader = new frmProjectLoader(listPath))
                using (new DialogSteps(dialog => DialogSteps.Click(dialog, "OK"),
                                       dialog => DialogSteps.Find<ComboBox>(dialog).SelectedIndex = 1,
                                       dialog => DialogSteps.Click(dialog, "OK"),
                                       dialog => DialogSteps.Click(dialog, "Cancel")))
                {
                    // The steps press OK on Missing, which is refused, select Wrong, press OK
                    // again, which is refused, then press Cancel; each error box is answered by
                    // the MessageBoxAnswer.
                    loader.ShowDialog();

                    Assert.True(loader.IsCancelled);
                    Assert.Null(loader.AssetManager);
                }
                // One error box for each refused project, in order.
                Assert.Equal(new[] { "Error", "Error" }, errors.Captions);
                Assert.Equal(list, File.ReadAllText(listPath));
            }
        }
    }
}
