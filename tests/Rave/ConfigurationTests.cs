/*
 * Checks that loading the sample's settings fills the static configuration. It also checks that
 * loading fails, with one Error message box, when the settings file has been deleted.
 */
using System.IO;
using System.Linq;
using Rave.Utils;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class ConfigurationTests
    {
        [Fact]
        public void LoadsTheSampleProject()
        {
            using (var sample = new RaveSample())
            {
                sample.Load();

                Assert.Equal("RaveSample", Configuration.ProjectName);
                Assert.Equal(Path.Combine(sample.Folder, "Objects/"), Configuration.ObjectXmlPath);
                Assert.Equal(new[] { "SOUNDS", "GAMEOBJECTS" }, Configuration.MetadataTypes.Select(t => t.Type));
                Assert.Equal(2, Configuration.MetadataFiles.Length);
                Assert.Equal("PC", Configuration.PlatformSettings.Single().PlatformTag);
                Assert.Equal(7, Configuration.RavePlugins.Length);
            }
        }

        [Fact]
        public void MissingSettingsFileIsReportedAndFails()
        {
            // The answer is set up before the call, so the error box is dismissed and its caption
            // recorded.
            using (var sample = new RaveSample())
            using (var answer = new MessageBoxAnswer("OK"))
            {
                File.Delete(sample.SettingsPath);

                // LoadProject reports the missing file by returning false rather than throwing.
                Assert.False(RaveReportHost.ProjectLoading.LoadProject(sample.SettingsPath));
                Assert.Equal(new[] { "Error" }, answer.Captions);
            }
        }
    }
}
