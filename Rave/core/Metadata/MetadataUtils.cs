using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using rage;
using Rave.Utils;

namespace Rave.Metadata
{
    /// <summary>
    /// Generates the auto-generated object banks. Each GenerateMetadata element of a metadata file
    /// names a bank (its bank attribute, below the file's data path) and holds the objects written
    /// to it.
    /// </summary>
    public static class MetadataUtils
    {
        /// <summary>
        /// The metadata files whose banks are being generated. Lock the list to read or change it.
        /// </summary>
        public static readonly List<audMetadataFile> PendingMetadataFiles = new List<audMetadataFile>();

        /// <summary>
        /// Starts generating, on worker threads, the banks of every metadata file that has
        /// GenerateMetadata elements; each file leaves PendingMetadataFiles when done. Banks that
        /// exist are written again only when forceRegeneration is set.
        /// </summary>
        public static void RunMetadataGeneration(bool forceRegeneration)
        {
            foreach (audMetadataFile file in Configuration.MetadataFiles)
            {
                if (null == file.GenerateMetadataElements)
                {
                    continue;
                }

                lock (PendingMetadataFiles)
                {
                    PendingMetadataFiles.Add(file);
                }
                audMetadataFile pendingFile = file;
                ThreadPool.QueueUserWorkItem(state => GenerateMetadata(pendingFile, forceRegeneration));
            }
        }

        private static void GenerateMetadata(audMetadataFile file, bool forceRegeneration)
        {
            try
            {
                foreach (XElement element in file.GenerateMetadataElements)
                {
                    string bankPath = Configuration.ObjectXmlPath + file.DataPath + element.Attribute("bank").Value;
                    if (forceRegeneration || !File.Exists(bankPath))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(bankPath));
                        new XDocument(new XElement("Objects", element.Elements())).Save(bankPath);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorManager.WriteToLog("Error", "Failed to generate metadata: " + e.Message, file.Name);
            }
            finally
            {
                lock (PendingMetadataFiles)
                {
                    PendingMetadataFiles.Remove(file);
                }
            }
        }
    }
}
