/*
 * Keeps a list of projects in an XML file whose root is a Projects element, loading it if the file
 * exists and starting an empty document otherwise. Each child of the root is wrapped in an
 * audProjectEntry and kept in Projects. Reordering and adding change only the in-memory document;
 * it is written to disk only when Save is called, at the path given at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Xml.XPath;

namespace rage {
    public class audProjectList
    {
        private readonly XmlDocument m_Document;
        private readonly string m_DocumentPath;
        private readonly List<audProjectEntry> m_Projects;

        public List<audProjectEntry> Projects
        {
            get
            {
                return m_Projects;
            }
        }

        public audProjectList(string filename)
        {
            this.m_Projects = new List<audProjectEntry>();
            this.m_Document = new XmlDocument();
            this.m_DocumentPath = filename;
            // The parent directory is created up front so a later Save to a new path has somewhere
            // to write.
            var root = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filename));
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            if (!File.Exists(filename))
            {
                // With no file yet, an empty Projects root is created in memory only; nothing is
                // written until Save.
                this.m_Document.AppendChild(this.m_Document.CreateElement("Projects"));
            }
            else
            {
                this.m_Document.Load(filename);
                foreach (XmlNode child in this.m_Document.DocumentElement.ChildNodes)
                {
                    this.Projects.Add(new audProjectEntry(child));
                }
            }
        }

        public void RemeberProject(string name)
        {
            // With zero or one project there is nothing to reorder.
            if (this.m_Document.DocumentElement.ChildNodes.Count > 1)
            {
                XmlNode item = null;
                foreach (XmlNode child in this.m_Document.DocumentElement.ChildNodes)
                {
                    // Names are compared ignoring case, and the first match wins.
                    if (String.Compare(child.Attributes["name"].Value, name, true) == 0)
                    {
                        item = child;
                        break;
                    }
                }

                if (item != null)
                {
                    // The matched node moves to the front of the XML, so after Save and a reload
                    // it is loaded first; the in-memory Projects list keeps its current order.
                    this.m_Document.DocumentElement.RemoveChild(item);
                    this.m_Document.DocumentElement.InsertBefore(item, this.m_Document.DocumentElement.ChildNodes[0]);
                }
            }
        }

        public audProjectEntry CreateProject()
        {
            // The new Project element goes last in both the document and Projects.
            XmlNode project = this.m_Document.CreateElement("Project");
            this.m_Document.DocumentElement.AppendChild(project);
            var item = new audProjectEntry(project);
            this.Projects.Add(item);
            return item;
        }

        public void Save()
        {
            this.m_Document.Save(this.m_DocumentPath);
        }
    }

}
