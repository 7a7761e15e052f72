using System;
using System.IO;
using System.Xml;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    /// <summary>
    /// The project "Proj" on a server folder of the alienbrain stand-in in a temp folder, logged
    /// on as bob, its working path ws/Proj, with art/a.txt and art/sub/b.txt imported.
    /// </summary>
    public sealed class AlienbrainProject : IDisposable
    {
        public readonly TempFolder Temp = new TempFolder();

        public AlienbrainProject()
        {
            Environment.SetEnvironmentVariable("ALIENBRAIN_SERVER", Server);
            Directory.CreateDirectory(Server + "/Proj");
            rageStatus status;
            rageNXN.LogonToProject("abserver", "Proj", "bob", out status);
            Assert.True(status.Success(), status.ErrorString);
            rageNXN.SetWorkingPath(@"\Workspace\Proj", Local(""), out status);
            Import("art/a.txt", "a1");
            Import("art/sub/b.txt", "b1");
        }

        public string Server
        {
            get { return Temp.Path + "/server"; }
        }

        public string Local(string relativePath)
        {
            return Temp.Path + "/ws/Proj/" + relativePath;
        }

        public void Import(string relativePath, string text)
        {
            rageStatus status;
            rageNXN.Import("Proj/" + relativePath, Temp.Write("ws/Proj/" + relativePath, text), "Added " + relativePath, out status);
            Assert.True(status.Success(), status.ErrorString);
        }

        /// <summary>
        /// Labels the latest version of a file on the server, as the label fields of its History
        /// (no rageNXN call sets labels).
        /// </summary>
        public void Label(string relativePath, string label)
        {
            string items = Server + "/Proj/Main/Items.xml";
            XmlDocument doc = new XmlDocument();
            doc.Load(items);
            XmlElement version = (XmlElement)doc.SelectSingleNode("//Item[@Path='" + relativePath + "']/Version[last()]");
            version.SetAttribute("Label_Name", label);
            version.SetAttribute("Label_User", "bob");
            version.SetAttribute("Label_Time", "2026-12-01 10:00:00");
            version.SetAttribute("Label_Comment", "Release " + label);
            doc.Save(items);
        }

        public void Dispose()
        {
            rageStatus status;
            rageNXN.LogoffFromProject("Proj", out status);
            Temp.Dispose();
        }
    }
}
