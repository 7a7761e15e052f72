/*
 * Tests the report plug-ins. RunReport loads a fresh sample and calls the named plug-in's
 * DisplayResults as the main window does. It then closes the report window that opened and reads
 * the HTML file the plug-in wrote under the temp folder. Two tests check which rows the collision
 * category and mod synth reports list. A third builds a PluginManager from plug-in settings with
 * entries that fail, and checks that each failure brings up an error box and that only the working
 * plug-in is kept. FailingPlugin is the report plug-in in this assembly whose Init fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class ReportPluginTests
    {
        /// <summary>
        /// Runs the named report of the loaded sample as the main window's Report_Click does, and
        /// returns the report file it wrote; the report window it opened is closed. Prepare, when
        /// given, readies the sample's copy before it loads.
        /// </summary>
        internal static string RunReport(string name, Action<RaveSample> prepare = null)
        {
            // The sample copy is gone once this block ends, but the report file is written to the
            // temp folder rather than the sample folder, so it can still be read.
            using (var sample = new RaveSample())
            {
                if (null != prepare)
                {
                    prepare(sample);
                }
                sample.Load();
                // Single throws unless exactly one loaded report plug-in has the name; no wave
                // browser or object browsers are given.
                RaveInstance.PluginManager.ReportPlugins.Single(plugin => plugin.GetName() == name)
                    .DisplayResults(null, new Dictionary<string, IObjectBrowser>());
            }

            frmReport window = Application.OpenForms.OfType<frmReport>().Single();
            Assert.Equal(name + " Report", window.Text);
            window.Close();
            // Line endings are made bare newlines, so the assertions' newline-joined cells match
            // whatever endings the report was written with.
            return File.ReadAllText(Path.Combine(Path.GetTempPath(), name + "_report.html")).Replace("\r\n", "\n");
        }

        [Fact]
        public void CollisionCategoryFlagsSoundsOutsideCollisions()
        {
            string report = RunReport("CollisionCategory");

            // Only GLASS_SOFT and METAL_SCRAPE_LAYER are listed, each with its bank, type and
            // category; the sounds named below are not.
            Assert.Contains("<td>GLASS_SOFT</td>\n<td>Collisions</td>\n<td>SimpleSound</td>\n<td>AMBIENCE</td>\n<td>SoftImpact</td>", report);
            Assert.Contains("<td>METAL_SCRAPE_LAYER</td>\n<td>Collisions</td>\n<td>SimpleSound</td>\n<td>WEAPONS</td>\n<td></td>", report);
            Assert.DoesNotContain("<td>GLASS_HARD</td>", report);
            Assert.DoesNotContain("<td>METAL_SCRAPE</td>", report);
            Assert.DoesNotContain("<td>METAL_SCRAPE_TAIL</td>", report);
            Assert.DoesNotContain("<td>DEBRIS_BREAK</td>", report);
        }

        [Fact]
        public void ModSynthInvalidRefsFlagsReferencedSynthsNotExported()
        {
            string report = RunReport("ModSynthInvalidRefs");

            Assert.Contains("Synths.xml/TURBO_SYNTH</li>", report);
            Assert.Contains("Synths.xml/WIND_SYNTH</li>", report);
            // The trailing < matches ENGINE_SYNTH only as a whole name before a tag.
            Assert.DoesNotContain("ENGINE_SYNTH<", report);
            Assert.DoesNotContain("SPARE_SYNTH", report);
        }

        [Fact]
        public void PluginsThatFailToLoadOrInitialiseAreReportedAndLeftOut()
        {
            var document = new XmlDocument();
            // Three entries: this test assembly, where FailingPlugin's Init fails; an assembly
            // that does not exist; and the mod synth report assembly, whose expected name below is
            // the one in its Name element.
            document.LoadXml("<RAVEPlugins>"
                             + "<Plugin><Assembly>Tests.dll</Assembly></Plugin>"
                             + "<Plugin><Assembly>Missing.dll</Assembly></Plugin>"
                             + "<Plugin><Assembly>Solvitra.Rave.Reports.ModSynthInvalidRefs.dll</Assembly><Name>Synths</Name></Plugin>"
                             + "</RAVEPlugins>");

            using (var answer = new MessageBoxAnswer("OK"))
            {
                var pluginManager = new PluginManager(document.DocumentElement.ChildNodes.Cast<XmlNode>().ToArray());

                Assert.Equal(new[] { "Synths" }, pluginManager.ReportPlugins.Select(plugin => plugin.GetName()));
                Assert.Empty(pluginManager.EditorPlugins);
                // One error box for each entry left out: the missing assembly and the failed Init.
                Assert.Equal(new[] { "Error", "Error" }, answer.Captions);
            }
        }
    }

    /// <summary>
    /// A plug-in whose Init fails.
    /// </summary>
    public class FailingPlugin : IRAVEReportPlugin
    {
        public string GetName()
        {
            return "Failing";
        }

        public bool Init(XmlNode settings)
        {
            // A false Init marks the plug-in as failed, so the manager reports it and leaves it
            // out.
            return false;
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
        }
    }
}
