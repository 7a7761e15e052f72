using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Utils;
using Solvitra.AssetManager.Interfaces;

namespace Rave.Types.ObjectBanks
{
    /// <summary>
    /// One bank file: an XML document whose root is Objects. In an object bank the root's
    /// children are objects, entered in the lookup table of the bank's type and episode; in a
    /// template bank they are Template elements.
    /// </summary>
    public class XmlBank : IXmlBank
    {
        private readonly List<ObjectInstance> m_Objects = new List<ObjectInstance>();
        private readonly List<Template> m_Templates = new List<Template>();

        public XmlBank(string filePath, string episode, string type, ITypeDefinitions typeDefinitions, BankTypes bankType)
        {
            FilePath = filePath;
            Episode = episode;
            Type = type;
            TypeDefinitions = typeDefinitions;
            BankType = bankType;
            Load();
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FilePath); }
        }

        public string FilePath { get; private set; }

        public string Episode { get; private set; }

        public string Type { get; private set; }

        public BankTypes BankType { get; private set; }

        public ITypeDefinitions TypeDefinitions { get; private set; }

        public XmlDocument Document { get; private set; }

        public bool IsDirty { get; private set; }

        public bool IsCheckedOut
        {
            get
            {
                lock (RaveInstance.CheckedOutBanks)
                {
                    return RaveInstance.CheckedOutBanks.Contains(this);
                }
            }
        }

        public IEnumerable<IObjectInstance> Objects
        {
            get { return m_Objects; }
        }

        public IEnumerable<Template> Templates
        {
            get { return m_Templates; }
        }

        public bool Save()
        {
            try
            {
                Document.Save(FilePath);
                IsDirty = false;
                return true;
            }
            catch (Exception e)
            {
                ErrorManager.WriteToLog("Error", "Failed to save bank: " + e.Message, FilePath);
                return false;
            }
        }

        /// <summary>
        /// Reads the file again, replacing the bank's objects, and finds their references.
        /// </summary>
        public void Reload()
        {
            Load();
            ComputeReferences();
        }

        public void ComputeReferences()
        {
            foreach (ObjectInstance objectInstance in m_Objects)
            {
                objectInstance.ComputeReferences();
            }
        }

        /// <summary>
        /// Throws, naming them, when other workspaces have the bank open and allowMultiCheckout is
        /// not set.
        /// </summary>
        public void CheckOut(bool allowMultiCheckout)
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            IList<string> others = assetManager.GetOtherOpeners(FilePath);
            if (others.Any() && !allowMultiCheckout)
            {
                throw new ApplicationException(Name + " is checked out by " + string.Join(", ", others));
            }
            assetManager.CheckOut(FilePath, assetManager.CreateChangelist("Rave: " + Name));
            UpdateStatus();
        }

        public void CheckIn()
        {
            if (IsDirty && !Save())
            {
                throw new ApplicationException("Failed to save bank: " + FilePath);
            }
            RaveInstance.AssetManager.Submit(RaveInstance.AssetManager.GetChangelist(FilePath));
            UpdateStatus();
        }

        public void Revert()
        {
            RaveInstance.AssetManager.Revert(RaveInstance.AssetManager.GetChangelist(FilePath));
            Reload();
            UpdateStatus();
        }

        /// <summary>
        /// A bank whose file is writable counts as checked out, as the asset manager leaves files
        /// read-only until they are opened for edit; RaveInstance.CheckedOutBanks follows it.
        /// </summary>
        public void UpdateStatus()
        {
            bool checkedOut = File.Exists(FilePath) && !new FileInfo(FilePath).IsReadOnly;
            List<IXmlBank> checkedOutBanks = RaveInstance.CheckedOutBanks;
            lock (checkedOutBanks)
            {
                checkedOutBanks.Remove(this);
                if (checkedOut)
                {
                    checkedOutBanks.Add(this);
                }
            }
        }

        /// <summary>
        /// Adds an object element, made by this bank's document, to the end of the document, to
        /// the bank's objects and to the lookup table of its type and episode.
        /// </summary>
        public IObjectInstance AddObject(XmlElement node)
        {
            Document.DocumentElement.AppendChild(node);
            var objectInstance = new ObjectInstance(node, this);
            m_Objects.Add(objectInstance);
            RaveInstance.ObjectLookupTables[new ObjectLookupId(Type, Episode)].Add(objectInstance.Name, objectInstance);
            return objectInstance;
        }

        /// <summary>
        /// Takes an object out of the bank's document (the bank becomes dirty), its objects and its
        /// lookup table.
        /// </summary>
        public void DeleteObject(IObjectInstance objectInstance)
        {
            objectInstance.Node.ParentNode.RemoveChild(objectInstance.Node);
            m_Objects.Remove((ObjectInstance)objectInstance);
            RaveInstance.ObjectLookupTables[new ObjectLookupId(Type, Episode)].Remove(objectInstance.Name);
        }

        /// <summary>
        /// Takes a template and its objects out of the bank's document (the bank becomes dirty) and
        /// its lists.
        /// </summary>
        public void DeleteTemplate(Template template)
        {
            template.Node.ParentNode.RemoveChild(template.Node);
            m_Templates.Remove(template);
            foreach (TemplateProxyObject proxyObject in template.ProxyObjects)
            {
                m_Objects.Remove(proxyObject);
            }
        }

        private void Load()
        {
            Dictionary<string, IObjectInstance> lookupTable = null;
            if (BankType == BankTypes.Object)
            {
                lookupTable = RaveInstance.ObjectLookupTables[new ObjectLookupId(Type, Episode)];
                foreach (ObjectInstance objectInstance in m_Objects)
                {
                    lookupTable.Remove(objectInstance.Name);
                }
            }
            m_Objects.Clear();
            m_Templates.Clear();

            var document = new XmlDocument();
            document.Load(FilePath);
            foreach (XmlElement node in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                if (BankType == BankTypes.Template)
                {
                    var template = new Template(node, this);
                    m_Templates.Add(template);
                    m_Objects.AddRange(template.ProxyObjects);
                }
                else
                {
                    var objectInstance = new ObjectInstance(node, this);
                    m_Objects.Add(objectInstance);
                    lookupTable.Add(objectInstance.Name, objectInstance);
                }
            }

            document.NodeChanged += Document_Changed;
            document.NodeInserted += Document_Changed;
            document.NodeRemoved += Document_Changed;
            Document = document;
            IsDirty = false;
        }

        private void Document_Changed(object sender, XmlNodeChangedEventArgs e)
        {
            IsDirty = true;
        }
    }
}
