using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.Types.ObjectBanks
{
    /// <summary>
    /// The banks of one metadata type (or of its templates): one bank per XML file below the
    /// folders it loads.
    /// </summary>
    public class XmlBankManager
    {
        private readonly List<XmlBank> m_Banks = new List<XmlBank>();

        /// <summary>
        /// Made with the metadata managers, by type, of the compiler the banks are compiled with.
        /// </summary>
        public XmlBankManager(IDictionary<string, IMetadataManager> metadataManagers)
        {
        }

        public IEnumerable<IXmlBank> Banks
        {
            get { return m_Banks; }
        }

        /// <summary>
        /// Loads every .xml file below path, in name order, as a bank of the given type and episode.
        /// </summary>
        public void LoadBanks(string path, string episode, string type, ITypeDefinitions typeDefinitions, BankTypes bankType)
        {
            foreach (string file in Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                var bank = new XmlBank(file, episode, type, typeDefinitions, bankType);
                bank.UpdateStatus();
                m_Banks.Add(bank);
            }
        }

        public IXmlBank FindObjectBank(string path)
        {
            return m_Banks.FirstOrDefault(bank => string.Equals(bank.FilePath, path, StringComparison.OrdinalIgnoreCase));
        }

        public IXmlBank FindObjectBankByName(string name)
        {
            return m_Banks.FirstOrDefault(bank => string.Equals(bank.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void ComputeReferences()
        {
            foreach (XmlBank bank in m_Banks)
            {
                bank.ComputeReferences();
            }
        }

        /// <summary>
        /// The loaded object of the given metadata type and name, from any episode; null if none.
        /// </summary>
        public static IObjectInstance FindObject(string type, string name)
        {
            foreach (var lookupTable in RaveInstance.ObjectLookupTables)
            {
                IObjectInstance objectInstance;
                if (string.Equals(lookupTable.Key.Type, type, StringComparison.OrdinalIgnoreCase)
                    && lookupTable.Value.TryGetValue(name, out objectInstance))
                {
                    return objectInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// The loaded objects of the given metadata type, from every episode.
        /// </summary>
        public static IEnumerable<IObjectInstance> FindObjects(string type)
        {
            return RaveInstance.ObjectLookupTables.Where(lookupTable => string.Equals(lookupTable.Key.Type, type, StringComparison.OrdinalIgnoreCase))
                               .SelectMany(lookupTable => lookupTable.Value.Values);
        }

        /// <summary>
        /// The template of the given metadata type with the given name (ignoring case); null if
        /// none.
        /// </summary>
        public static ITemplate FindTemplate(string type, string name)
        {
            XmlBankManager templateManager;
            if (!RaveInstance.AllBankManagers.TryGetValue(type.ToUpper() + "_TEMPLATE", out templateManager))
            {
                return null;
            }
            return templateManager.m_Banks.SelectMany(bank => bank.Templates)
                                  .FirstOrDefault(template => string.Equals(template.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static void UpdateBanksStatus()
        {
            foreach (XmlBank bank in AllBanks(RaveInstance.AllBankManagers))
            {
                bank.UpdateStatus();
            }
        }

        public static void UpdateBanksStatus(List<string> paths)
        {
            foreach (XmlBank bank in AllBanks(RaveInstance.AllBankManagers))
            {
                if (paths.Contains(bank.FilePath, StringComparer.OrdinalIgnoreCase))
                {
                    bank.UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Saves every changed bank; throws on the first that fails.
        /// </summary>
        public static void SaveAllBanks(IDictionary<string, XmlBankManager> bankManagers)
        {
            foreach (XmlBank bank in AllBanks(bankManagers).Where(bank => bank.IsDirty))
            {
                if (!bank.Save())
                {
                    throw new ApplicationException("Failed to save bank: " + bank.FilePath);
                }
            }
        }

        /// <summary>
        /// Lists the checked-out banks, changed or not, and on Yes saves the changed ones and
        /// checks them all in. When exiting the user may also cancel, and false is returned. True
        /// when no bank is checked out.
        /// </summary>
        public static bool PromptOnExit(IDictionary<string, XmlBankManager> bankManagers, bool isExiting)
        {
            List<XmlBank> checkedOutBanks = AllBanks(bankManagers).Where(bank => bank.IsCheckedOut).ToList();
            if (!checkedOutBanks.Any())
            {
                return true;
            }

            DialogResult result = MessageBox.Show(RaveInstance.ActiveWindow,
                                                  "Save and check in " + checkedOutBanks.Count + " checked-out bank(s)?" + Environment.NewLine + Environment.NewLine
                                                  + string.Join(Environment.NewLine, checkedOutBanks.Select(bank => bank.Name + (bank.IsDirty ? " (changed)" : string.Empty))),
                                                  "Check In Banks",
                                                  isExiting ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo,
                                                  MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return false;
            }
            if (result == DialogResult.Yes)
            {
                checkedOutBanks.ForEach(bank => bank.CheckIn());
            }
            return true;
        }

        private static IEnumerable<XmlBank> AllBanks(IDictionary<string, XmlBankManager> bankManagers)
        {
            return bankManagers.Values.SelectMany(bankManager => bankManager.m_Banks);
        }
    }
}
