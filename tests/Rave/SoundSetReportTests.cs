/*
 * Tests the sound set report: every loaded SoundSet is gathered from all the lookup tables and
 * written as an HTML file into a temp folder. The test checks the row of a field value and the
 * cells of referenced sounds, each shown with its type in brackets.
 */
using System.IO;
using System.Linq;
using Rave.Instance;
using Rave.Utils.Reports;
using Tests.ToolClasses;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class SoundSetReportTests
    {
        [Fact]
        public void TheReportListsEachSoundSetsFieldsAndTheTypesTheyReferTo()
        {
            using (var sample = new RaveSample())
            using (var folder = new TempFolder())
            {
                sample.Load();
                // All lookup tables are flattened, so a SoundSet in any table is included.
                var soundSets = RaveInstance.ObjectLookupTables.Values.SelectMany(table => table.Values).Where(o => o.TypeName == "SoundSet").ToList();
                string path = Path.Combine(folder.Path, "report.html");
                new SoundSetReport(path, soundSets, true).SaveReport();

                string report = File.ReadAllText(path);
                // A field row gives the sound set, its bank, the field name and its value.
                Assert.Contains("<tr><td>DOOR_SOUNDS</td><td>ScriptSounds</td><td>Category</td><td>SCRIPT</td></tr>", report);
                Assert.Contains("<td>Sound</td><td>GLASS_HARD (SimpleSound)</td>", report);
                Assert.Contains("<td>Sound</td><td>METAL_SCRAPE (MultitrackSound)</td>", report);
            }
        }
    }
}
