/*
 * Runs report plug-ins on the sample depot through ReportPluginTests.RunReport and checks the HTML
 * each one writes. Items cuts out one headed section of that HTML and returns its list entries.
 * RunAgain runs the plug-in that is still loaded a second time and reads the file it wrote, so a
 * test can change the depot or the wiki page between runs and see whether the report follows.
 * Changes made to the shared depot are reverted, or left harmless, for the tests that come after.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Tests.Rave;
using Xunit;

namespace Tests.Assets
{
    /// <summary>
    /// The reports that read the depot, each run on the sample depot as the Reports menu runs it.
    /// </summary>
    [Collection("Rave")]
    public class AssetReportTests : IClassFixture<SampleDepot>
    {
        /// <summary>
        /// Shared by all tests of the class, like the depot in AssetManagerTests.
        /// </summary>
        private readonly SampleDepot m_Depot;

        public AssetReportTests(SampleDepot depot)
        {
            m_Depot = depot;
        }

        private string RunReport(string name)
        {
            // m_Depot.Prepare is handed over for RunReport to apply to the sample it runs the
            // report on.
            return ReportPluginTests.RunReport(name, m_Depot.Prepare);
        }

        /// <summary>
        /// The list items of the report's section under the heading, up to the next heading.
        /// </summary>
        private static string[] Items(string report, string heading)
        {
            // The heading is matched as exact text. The heading text is also the assert's message,
            // so a failing test names the missing section.
            int start = report.IndexOf(heading);
            Assert.True(start >= 0, heading);
            // The section ends at the next tag that starts with "<h" after the heading, or at the
            // end of the report. For example, in "<h2>A</h2><li>x</li><h2>B</h2>", Items(report,
            // "<h2>A</h2>") sees only "<li>x</li>".
            int end = report.IndexOf("<h", start + heading.Length);
            string section = report.Substring(start, (end < 0 ? report.Length : end) - start);
            // The lazy ".*?" takes each <li> on its own, and a section with no <li> gives an empty
            // array.
            return Regex.Matches(section, "<li>(.*?)</li>").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Runs the loaded plug-in again, as a second Generate Report does (the plug-in stays loaded
        /// between runs of the Reports menu), and returns its report.
        /// </summary>
        private static string RunAgain(string name)
        {
            // Single throws unless exactly one loaded plug-in has this name.
            RaveInstance.PluginManager.ReportPlugins.Single(plugin => plugin.GetName() == name)
                .DisplayResults(null, new Dictionary<string, IObjectBrowser>());
            // Closes the report window this run opened; Single also fails if no frmReport, or more
            // than one, is open.
            Application.OpenForms.OfType<frmReport>().Single().Close();
            // The report file in the temp folder, named after the plug-in, is read back with CRLF
            // turned into LF.
            return System.IO.File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "_report.html")).Replace("\r\n", "\n");
        }

        [Fact]
        public void CutsceneWavesFlagsWavesWithoutWavExtensionOrChannelSuffix()
        {
            string report = RunReport("CutsceneWaves");

            // The two waves flagged, in the order the report lists them.
            Assert.Equal(new[] { @"CUTSCENE\CS_INTRO\INTRO_MUSIC\INTRO_SUB.WAV", @"CUTSCENE\CS_INTRO\INTRO_MUSIC\INTRO_CENTRE.AIFF" },
                         Items(report, "<h2>Invalid Cutscene Waves</h2>"));
        }

        [Fact]
        public void LipsyncOldAnimsFlagsAnimsWithoutWaveOrOlderThanIt_AndRunsAgain()
        {
            string report = RunReport("LipsyncOldAnims");

            // Sorted first, because the order in which missing waves are listed is not fixed.
            Assert.Equal(new[] { "//depot/Anims/Custom/BYE_01.anim", "//depot/Anims/Custom/GONE_01.anim" },
                         Items(report, "<h2>Missing Waves</h2>").OrderBy(item => item));
            Assert.Equal(new[] { "//depot/Anims/Custom/HELLO_01.anim" }, Items(report, "<h2>Out of Date Custom Anim Files</h2>"));
            Assert.Empty(Items(report, "<h2>General Errors</h2>"));

            // A newer wave of the same name in another folder leaves the report as it was.
            string wave = System.IO.Path.Combine(m_Depot.Workspace, "Audio", "Waves", "Archive", "HELLO_01.wav");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(wave));
            System.IO.File.WriteAllText(wave, "HELLO_01 archived");
            m_Depot.P4("add " + wave);
            m_Depot.P4("submit -c " + m_Depot.P4("change -i", "Change: new\nDescription:\n\tArchive\nFiles:\n\t//depot/...\n").Split(' ')[1]);
            // A newer wave of the same name is submitted in another folder, and the second run's
            // report must still equal the first one word for word.
            Assert.Equal(report, RunAgain("LipsyncOldAnims"));
        }

        [Fact]
        public void PedUnusedAssetsCrossChecksPedsGameObjectsAndPacks()
        {
            string report = RunReport("PedUnusedAssets");

            Assert.Contains("<li>Total Voices: 3</li>", report);
            Assert.Equal(new[] { "lamar" }, Items(report, "<h3>Unreferenced Voices</h3>"));
            Assert.Equal(new[] { "a_m_y_genstreet_02" }, Items(report, "<h3>Invalid PVG Voice Referencers</h3>"));
            Assert.Equal(new[] { "pvg_spare" }, Items(report, "<h3>Unreferenced PVGs</h3>"));
            Assert.Equal(new[] { "pvg_missing" }, Items(report, "<h3>Invalid PedRaceToPVG PVG Referencers</h3>"));
            Assert.Equal(new[] { "spare_r2pvg" }, Items(report, "<h3>Unreferenced PedRaceToPVGs</h3>"));
            Assert.Equal(new[] { "pvg_farmer" }, Items(report, "<h3>Invalid PVG Referencers</h3>"));
            Assert.Equal(new[] { "lamar_r2pvg" }, Items(report, "<h3>Invalid PedRaceToPVG Referencers</h3>"));
        }

        [Fact]
        public void PedWikiDiffListsPedsOnOneSideOnly()
        {
            string report = RunReport("PedWikiDiff");

            Assert.Contains("<li>Peds in Wiki: 4</li>", report);
            Assert.Contains("<li>Peds in Game: 4</li>", report);
            Assert.Equal(new[] { "s_m_y_cop_01" }, Items(report, "<h2>Peds in Game but not in Wiki</h2>"));
            Assert.Equal(new[] { "u_m_y_retired_01" }, Items(report, "<h2>Peds in Wiki but not in Game</h2>"));

            // A second run reads the page anew: the peds of the first run are gone.
            string wiki = System.IO.Path.Combine(m_Depot.Folder, "Wiki", "Peds.html");
            // The wiki now names the game's only extra ped in place of the wiki's only extra one,
            // so both lists must come out empty.
            System.IO.File.WriteAllText(wiki, System.IO.File.ReadAllText(wiki).Replace("U_M_Y_Retired_01", "S_M_Y_Cop_01"));
            report = RunAgain("PedWikiDiff");
            Assert.Empty(Items(report, "<h2>Peds in Game but not in Wiki</h2>"));
            Assert.Empty(Items(report, "<h2>Peds in Wiki but not in Game</h2>"));

            // Names with markup characters are listed as text, from the game data and the wiki alike.
            string peds = System.IO.Path.Combine(m_Depot.Workspace, "Game", "Data", "peds.meta");
            m_Depot.P4("edit " + peds);
            // In both peds.meta and the wiki page the name gains an escaped tag, and each side
            // gets a different ending.
            System.IO.File.WriteAllText(peds, System.IO.File.ReadAllText(peds).Replace("S_M_Y_Cop_01", "S_M_Y_&lt;i&gt;Cop_01"));
            System.IO.File.WriteAllText(wiki, System.IO.File.ReadAllText(wiki).Replace("S_M_Y_Cop_01", "S_M_Y_&lt;i&gt;Cop_02"));
            report = RunAgain("PedWikiDiff");
            // Reverted only after the run, so the report reads the edited peds.meta, and the
            // shared depot gets its file back for later tests.
            m_Depot.P4("revert " + peds);
            // Expected lower-cased with the escape kept, so the name shows as text and not as an
            // italic tag.
            Assert.Equal(new[] { "s_m_y_&lt;i&gt;cop_01" }, Items(report, "<h2>Peds in Game but not in Wiki</h2>"));
            Assert.Equal(new[] { "s_m_y_&lt;i&gt;cop_02" }, Items(report, "<h2>Peds in Wiki but not in Game</h2>"));
        }

        [Fact]
        public void SpeechWavesNoVoiceTagListsUntaggedWavesOfIncludedPacks()
        {
            string report = RunReport("SpeechWavesNoVoiceTag");

            // Each included pack gets its own heading with its untagged waves; SFX_MISC must not
            // show up anywhere in the report.
            Assert.Equal(new[] { "SPEECH_PEDS/PED_FEMALE_01/GREET_02.WAV" }, Items(report, "<h3>SPEECH_PEDS.xml</h3>"));
            Assert.Equal(new[] { "SPEECH_SCRIPTED/MISSION_INTRO/LINE_01.WAV" }, Items(report, "<h3>SPEECH_SCRIPTED.xml</h3>"));
            Assert.DoesNotContain("SFX_MISC", report);
        }
    }
}
