using System;
using System.IO;

namespace Tests.ToolClasses
{
    /// <summary>
    /// The stubs folder of the repository, found upwards from the test assembly, and its p4 and
    /// cmd stand-ins put on PATH for the tests that run them.
    /// </summary>
    public static class Stubs
    {
        public static string Folder
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(root, "stubs")))
                {
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                }
                return Path.Combine(root, "stubs");
            }
        }

        public static void PutOnPath()
        {
            string stubs = Folder;
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
            {
                Environment.SetEnvironmentVariable("PATH", stubs + "/Perforce:" + stubs + "/cmd:" + Environment.GetEnvironmentVariable("PATH"));
            }
        }
    }
}
