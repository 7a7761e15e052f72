using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Rave.Utils.DataTools
{
    /// <summary>
    /// A platform's pending wave changes, kept until a wave build takes them: a PendingWaves file
    /// of Wave elements, each with the bank's path (pack\bank), the wave's name, the action (add
    /// or remove) and, for an add, the wave's file below the wave input folder.
    /// </summary>
    public class PendingWaveList
    {
        public const string Add = "add";
        public const string Remove = "remove";

        private XDocument m_Document;

        /// <summary>
        /// Reads the list; throws when it cannot be read.
        /// </summary>
        public PendingWaveList(string path)
        {
            Path = path;
            m_Document = XDocument.Load(path);
        }

        public string Path { get; private set; }

        /// <summary>
        /// True from a change until the list is saved.
        /// </summary>
        public bool IsDirty { get; private set; }

        public IEnumerable<XElement> Waves
        {
            get { return m_Document.Root.Elements("Wave"); }
        }

        /// <summary>
        /// Writes an empty list at the path when there is none.
        /// </summary>
        public static void Create(string path)
        {
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                new XDocument(new XElement("PendingWaves")).Save(path);
            }
        }

        /// <summary>
        /// Replaces the wave's pending change with the action given (Add or Remove), or drops it
        /// when the action is null.
        /// </summary>
        public void Record(string bank, string wave, string action, string file)
        {
            Waves.Where(element => Is(element, bank, wave)).Remove();
            if (null != action)
            {
                m_Document.Root.Add(new XElement("Wave",
                                                 new XAttribute("bank", bank),
                                                 new XAttribute("name", wave),
                                                 new XAttribute("action", action),
                                                 null == file ? null : new XAttribute("file", file)));
            }
            IsDirty = true;
        }

        public void Save()
        {
            m_Document.Save(Path);
            IsDirty = false;
        }

        private static bool Is(XElement element, string bank, string wave)
        {
            return string.Equals((string)element.Attribute("bank"), bank, StringComparison.OrdinalIgnoreCase)
                   && string.Equals((string)element.Attribute("name"), wave, StringComparison.OrdinalIgnoreCase);
        }
    }
}
