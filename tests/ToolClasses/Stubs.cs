using System;
using System.IO;

namespace Tests.ToolClasses
{
    /// <summary>
    /// The stubs folder of the repository, found upwards from the test assembly.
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
    }
}
