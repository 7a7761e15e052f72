using System;
using System.IO;

namespace Tests.ToolClasses
{
    /// <summary>
    /// A fresh folder under the temp folder, its name lowercase, removed again on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path;

        public TempFolder() : this(System.IO.Path.GetTempPath())
        {
        }

        /// <summary>
        /// A fresh folder under the parent folder given.
        /// </summary>
        public TempFolder(string parent)
        {
            Path = System.IO.Path.Combine(parent, "ragetests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Writes a file under the folder, making its folders, and returns its full path.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            string full = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path))
            {
                foreach (string file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(Path, true);
            }
        }
    }
}
