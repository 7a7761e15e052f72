/*
 * Checks that audProjectList saves projects to an XML file and loads them back. Also checks that
 * audRegistrySettings reads its values from a registry key under HKEY_LOCAL_MACHINE.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using rage;
using Xunit;

namespace Tests.Rage
{
    public class ProjectListTests
    {
        [Fact]
        public void CreatesRemembersSavesAndReopens()
        {
            // The GUID folder does not exist yet, so the list starts empty and Save is expected to
            // create it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "ProjectList.xml");
            var list = new audProjectList(path);
            Assert.Empty(list.Projects);

            var first = list.CreateProject();
            first.Name = "First";
            var second = list.CreateProject();
            second.Name = "Second";
            second.Password = "secret";
            second.GrabLatestPC = true;
            // Remembering by the lower-case name still finds Second and moves it to the front, so
            // the reopened order is Second, First.
            list.RemeberProject("second");
            list.Save();

            var reopened = new audProjectList(path);
            Assert.Equal(new[] { "Second", "First" }, reopened.Projects.Select(p => p.Name));
            Assert.Equal("secret", reopened.Projects[0].Password);
            Assert.True(reopened.Projects[0].GrabLatestPC);
            Assert.False(reopened.Projects[0].GrabLatestPS3);
            // A password that was never set reads back as null, not as an empty string.
            Assert.Null(reopened.Projects[1].Password);
            // A plain file name is taken from the current folder.
            Assert.Empty(new audProjectList(Guid.NewGuid() + ".xml").Projects);
        }

        [Fact]
        public void ReadsRegistrySettingsWhenTheKeyIsPresent()
        {
            const string keyPath = "SOFTWARE\\\\Solvitra Games\\\\RAGE Audio\\\\Build Manager";
            // Passing false as the second argument means the delete does not throw when the key is
            // absent, giving a known empty start. Writing under LocalMachine needs administrator
            // rights.
            Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            Assert.False(new audRegistrySettings().RegistryRead);

            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                // A DWORD of 2 is expected to come back as AssetManagerType.
                key.SetValue("AssetManagerType", 2, RegistryValueKind.DWord);
            }
            try
            {
                var settings = new audRegistrySettings();
                Assert.True(settings.RegistryRead);
                Assert.Equal(2, settings.AssetManagerType);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath);
            }
        }
    }
}
