/*
 * Drives the two wave search forms against the wave browser started from a RaveSample, working
 * only through their Windows Forms controls. The helper types criteria into the form's text boxes,
 * clicks its button and reads the result list back as folder\file strings. The tests compare those
 * strings, and for the name search they also check that choosing a result selects that wave in the
 * browser tree.
 */
using System.Linq;
using System.Windows.Forms;
using Rave.WaveBrowser.WaveBrowser;
using Rave.WaveBrowser.WaveBrowser.Search;
using Xunit;

namespace Tests.Rave
{
    /// <summary>
    /// The wave searches over the sample's wave browser.
    /// </summary>
    [Collection("Rave")]
    public class WaveSearchTests
    {
        /// <summary>
        /// Fills the search's boxes in order, presses Search and gives the waves listed.
        /// </summary>
        private static string[] Find(Form search, params string[] criteria)
        {
            // Single() throws unless the form holds exactly one FlowLayoutPanel and the panel
            // exactly one Button, so a changed layout fails here instead of typing into the wrong
            // boxes.
            FlowLayoutPanel panel = search.Controls.OfType<FlowLayoutPanel>().Single();
            TextBox[] boxes = panel.Controls.OfType<TextBox>().ToArray();
            // Criteria fill the boxes in the panel's control order. Passing fewer criteria leaves
            // the later boxes as they were, and passing more than there are boxes throws.
            for (int i = 0; i < criteria.Length; i++)
            {
                boxes[i].Text = criteria[i];
            }
            panel.Controls.OfType<Button>().Single().PerformClick();
            // Subitems 1 and 2 of each row are joined with a backslash, so a row with DOORS and
            // DOOR_SLAM_01.WAV gives "DOORS\DOOR_SLAM_01.WAV".
            return search.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text + "\\" + item.SubItems[2].Text).ToArray();
        }

        [Fact]
        public void TheWaveSearchFindsWavesByNameAndSelectsTheOneChosen()
        {
            using (var sample = new RaveSample())
            using (ctrlWaveBrowser browser = WaveBrowserTests.Start(sample))
            using (var search = new frmWaveSearch(browser))
            {
                search.Show();
                // The lower-case "door" matches upper-case wave names.
                Assert.Equal(new[] { "DOORS\\DOOR_CREAK_01.WAV", "DOORS\\DOOR_SLAM_01.WAV" }, Find(search, "door"));

                // Selecting the second row, the slam wave, is what moves the browser's tree
                // selection checked on the next line.
                search.Controls.OfType<ListView>().Single().Items[1].Selected = true;

                Assert.Equal("DOOR_SLAM_01.WAV", WaveBrowserTests.Tree(browser).SelectedNode.Text);
            }
        }

        [Fact]
        public void TheSpeechSearchFindsSpeechWavesByVoiceAndContext()
        {
            using (var sample = new RaveSample())
            using (ctrlWaveBrowser browser = WaveBrowserTests.Start(sample))
            using (var search = new frmSpeechWaveSearch(browser))
            {
                search.Show();
                // The first box takes the voice and the second the context, and both must match:
                // "genstreet" with "GENERIC_HI" finds two waves.
                Assert.Equal(new[] { "A_M_Y_GENSTREET_01\\GENERIC_HI_01.WAV", "A_M_Y_GENSTREET_01\\GENERIC_HI_02.WAV" }, Find(search, "genstreet", "GENERIC_HI"));
                Assert.Empty(Find(search, "TOURIST", "BYE"));
                // An empty voice box finds nothing, even though "01" appears in wave names.
                // Likewise "DOORS" below finds nothing, because it names a folder of plain waves
                // rather than a voice.
                Assert.Empty(Find(search, "", "01"));
                Assert.Empty(Find(search, "DOORS", ""));
            }
        }
    }
}
