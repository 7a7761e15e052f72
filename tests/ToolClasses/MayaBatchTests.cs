/*
 * Drives rageMayaBatch against the programs under Stubs.Folder, with batch files run through the
 * cmd on PATH. Each test gets a new instance: the constructor puts Stubs on PATH, points TEMP at a
 * fresh temp folder, sets the program and setup batch file, and writes the scene there. Dispose
 * deletes the folder. The tests cover converting and cleaning a scene, exporting it, packaging it,
 * and running MEL text with its errors.
 */
using System;
using System.IO;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    /// <summary>
    /// rageMayaBatch through the Maya stand-ins in stubs/Maya/bin, its batch files through the cmd
    /// stand-in. It reads TEMP and runs cmd from PATH, which the Perforce tests set too, so it
    /// shares their collection.
    /// </summary>
    [Collection("Perforce")]
    public class MayaBatchTests : IDisposable
    {
        /// <summary>
        /// An unknown node with a setAttr line sits between two plain nodes, so the cleaning step
        /// shows up as plugNode1 and its attribute going missing.
        /// </summary>
        private const string Scene = "//Maya ASCII 6.5 scene\ncreateNode transform -n \"cube1\";\ncreateNode unknown -n \"plugNode1\";\n\tsetAttr \".a\" 1;\ncreateNode mesh -n \"cubeShape1\" -p \"cube1\";\n";

        private readonly TempFolder m_temp = new TempFolder();
        private readonly rageMayaBatch m_maya = new rageMayaBatch();
        private readonly string m_scene;

        public MayaBatchTests()
        {
            string stubs = Stubs.Folder;
            Stubs.PutOnPath();
            // TEMP decides where ExportMayaFileToTemp writes, so pointing it at the temp folder
            // puts cube/entity.type where the test reads it.
            Environment.SetEnvironmentVariable("TEMP", m_temp.Path);
            m_maya.SetMayaPathAndFilename(stubs + "/Maya/bin/mayabatch.exe");
            m_maya.SetBatFileToSetupEnvironment(stubs + "/Maya/bin/SetupEnvironmentForRageAndMaya.bat");
            m_scene = m_temp.Write("scenes/cube.mb", Scene);
        }

        [Fact]
        public void CleansAndConvertsAnMbFile()
        {
            rageStatus status;
            // LogFile stays empty until a run.
            Assert.Equal("", m_maya.LogFile);
            m_maya.ConvertMbToMa(m_scene, out status);
            Assert.True(status.Success(), status.ErrorString);
            // The .ma is written beside the .mb with a header naming it. The cleaning also
            // rewrites the .mb itself, which loses its setAttr line.
            string ma = File.ReadAllText(m_temp.Path + "/scenes/cube.ma");
            Assert.StartsWith("//Maya ASCII scene\n//Name: cube.ma\n", ma);
            Assert.Contains("cubeShape1", ma);
            Assert.DoesNotContain("plugNode1", ma);
            Assert.DoesNotContain("setAttr", File.ReadAllText(m_scene));

            // A missing file and a file that does not end in .mb give different errors.
            m_maya.ConvertMbToMa(m_temp.Path + "/scenes/missing.mb", out status);
            Assert.Contains("Error: " + m_temp.Path + "/scenes/missing.mb does not exist.", status.ErrorString);
            m_maya.ConvertMbToMa(m_temp.Path + "/scenes/cube.ma", out status);
            Assert.Equal(m_temp.Path + "/scenes/cube.ma is not an mb file", status.ErrorString);
        }

        [Fact]
        public void ExportsToTempAndToAFolder()
        {
            rageStatus status;
            m_maya.ExportMayaFileToTemp(m_scene, out status);
            Assert.True(status.Success(), status.ErrorString);
            // Each kept createNode line appears without its keyword, and the unknown node is gone.
            // Carriage returns are stripped so that either line ending passes.
            Assert.Equal("transform -n \"cube1\"\nmesh -n \"cubeShape1\" -p \"cube1\"\n", File.ReadAllText(m_temp.Path + "/cube/entity.type").Replace("\r", ""));

            // The setup batch file is skipped, yet export still works. ExportMayaFile writes
            // beside its input, into a folder named after the file.
            m_maya.SetupEnvironmentFirst = false;
            m_maya.ExportMayaFileToFolder(m_scene, m_temp.Path + "/out", out status);
            Assert.True(File.Exists(m_temp.Path + "/out/cube/entity.type"));
            File.Copy(m_scene, m_temp.Path + "/scenes/plain.ma");
            m_maya.ExportMayaFile(m_temp.Path + "/scenes/plain.ma", out status);
            Assert.True(File.Exists(m_temp.Path + "/scenes/plain/entity.type"));
        }

        [Fact]
        public void PackagesAScene()
        {
            rageStatus status;
            m_maya.PackageMayaFile(m_scene, m_temp.Path + "/package", out status);
            Assert.True(status.Success(), status.ErrorString);
            // The package holds the scene byte for byte under its own name.
            Assert.Equal(Scene, File.ReadAllText(m_temp.Path + "/package/cube.mb"));

            m_maya.PackageMayaFile(m_temp.Path + "/scenes/missing.mb", m_temp.Path + "/package", out status);
            // A missing scene gives only this general message.
            Assert.Equal("Errors occurred during export", status.ErrorString);
        }

        [Fact]
        public void RunsMelAndReportsItsErrors()
        {
            rageStatus status;
            // Each \\\" becomes \" inside the MEL text, which opens the scene, renames it to .ma
            // and saves it as ASCII.
            m_maya.BatchExecuteMel("file -f -open \\\"" + m_scene + "\\\"; file -rename \\\"" + Path.ChangeExtension(m_scene, ".ma") + "\\\"; file -save -type \\\"mayaAscii\\\";", out status);
            Assert.True(status.Success(), status.ErrorString);
            Assert.True(File.Exists(m_temp.Path + "/scenes/cube.ma"));
            // The log holds the setup batch file's line, so by default setup runs before the MEL.
            Assert.Contains("Environment for rage and Maya set up.", m_maya.GetLogAsArray());

            m_maya.BatchExecuteMel("rageNoSuchProc", out status);
            // A procedure that does not exist fails the status with this message.
            Assert.Equal("Errors occurred during MEL execution", status.ErrorString);
        }

        public void Dispose()
        {
            // Only the temp folder is removed; PATH and TEMP keep the values set in the
            // constructor.
            m_temp.Dispose();
        }
    }
}
