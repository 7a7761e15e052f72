using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using AvalonDock;
using rage;
using Rave.Controls.Forms;
using Rave.Controls.Forms.WaveBrowser;
using Rave.Instance;
using Rave.Utils;
using Rave.Utils.DataTools;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// The project's waves for the current platform: the built wave lists of the platform's
    /// BuildInfo folder (Packs.xml naming the pack files beside it) with the pending changes of
    /// its pending list (PendingWaves.xml there). Adding waves to a bank or removing them is
    /// recorded in every platform's pending list, checked out through the asset manager, and
    /// written when saved.
    /// </summary>
    public class ctrlWaveBrowser : DockableWFControl, IWaveBrowser
    {
        private const string PackListFileName = "Packs.xml";
        private const string PendingListFileName = "PendingWaves.xml";

        private static readonly Dictionary<string, string> m_BankSlots = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly ctrlWaveEditorTreeView m_TreeView;
        private List<XElement> m_Packs = new List<XElement>();
        private Dictionary<string, PendingWaveList> m_PendingLists = new Dictionary<string, PendingWaveList>();

        public ctrlWaveBrowser()
        {
            m_TreeView = new ctrlWaveEditorTreeView(this) { Dock = DockStyle.Fill };
            var toolStrip = new ToolStrip();
            toolStrip.Items.Add("Save Pending Changes", null, (sender, e) => Save());
            Controls.Add(m_TreeView);
            Controls.Add(toolStrip);
        }

        public event Action ChangelistModified;

        public event Action<string> GetLatest;

        /// <summary>
        /// The browser's dockable content, titled "Wave Browser" and named "WaveBrowser".
        /// </summary>
        public new DockableContent Content
        {
            get
            {
                DockableContent content = base.Content;
                if (string.IsNullOrEmpty(content.Title))
                {
                    content.Title = "Wave Browser";
                    content.Name = "WaveBrowser";
                }
                return content;
            }
        }

        /// <summary>
        /// The wave slot of each bank (pack\bank) that a slot holds, as BuildSlotRefs read them.
        /// </summary>
        internal static IDictionary<string, string> BankSlots
        {
            get { return m_BankSlots; }
        }

        /// <summary>
        /// The settings' wave input folder, where added waves come from.
        /// </summary>
        internal string WaveInputFolder
        {
            get { return Path.GetFullPath(Configuration.ProjectPath(Configuration.ProjectSettings.GetWaveInputPath())).TrimEnd('/', '\\') + Path.DirectorySeparatorChar; }
        }

        private PendingWaveList CurrentPendingList
        {
            get { return m_PendingLists[Configuration.ProjectSettings.GetPlatformTag()]; }
        }

        /// <summary>
        /// Reads the wave slot settings (GetWaveSlotSettings, for the current platform): a
        /// WaveSlots file of Slot elements, each with its Name and, when it holds a bank, its
        /// StaticBank (pack\bank).
        /// </summary>
        public static void BuildSlotRefs()
        {
            m_BankSlots.Clear();
            string setting = Configuration.ProjectSettings.GetWaveSlotSettings();
            if (null == setting)
            {
                return;
            }
            string path = Configuration.ProjectPath(Regex.Replace(setting, "{platform}", Configuration.ProjectSettings.GetPlatformTag(), RegexOptions.IgnoreCase));
            if (!File.Exists(path))
            {
                ErrorManager.WriteToLog("Warning", "No wave slot settings at " + path);
                return;
            }
            foreach (XElement slot in XDocument.Load(path).Root.Elements("Slot").Where(slot => null != slot.Element("StaticBank")))
            {
                m_BankSlots[slot.Element("StaticBank").Value] = (string)slot.Element("Name");
            }
        }

        /// <summary>
        /// Writes an empty pending list for each platform that has none.
        /// </summary>
        public void CreatePendingWaveLists()
        {
            foreach (PlatformSetting platform in Configuration.PlatformSettings)
            {
                PendingWaveList.Create(PendingListPath(platform));
            }
        }

        /// <summary>
        /// Reads the current platform's built wave lists; false, after telling the user, when
        /// they cannot be read.
        /// </summary>
        public bool Init()
        {
            try
            {
                string folder = BuildInfoFolder(Configuration.ProjectSettings.GetCurrentPlatform());
                m_Packs = XDocument.Load(Path.Combine(folder, PackListFileName)).Root.Elements("PackFile")
                                   .SelectMany(packFile => XDocument.Load(Path.Combine(folder, packFile.Value)).Descendants("Pack")).ToList();
                return true;
            }
            catch (Exception e)
            {
                ErrorManager.HandleError("Failed to read the built wave lists: " + e.Message);
                return false;
            }
        }

        public IWaveEditorTreeView GetEditorTreeView()
        {
            return m_TreeView;
        }

        /// <summary>
        /// Reads every platform's pending list, dropping changes not saved, and shows the waves;
        /// after a changelist update the selected bank or wave stays selected.
        /// </summary>
        public void LoadWaveLists(bool changelistUpdate)
        {
            try
            {
                m_PendingLists = Configuration.PlatformSettings.ToDictionary(platform => platform.PlatformTag,
                                                                             platform => new PendingWaveList(PendingListPath(platform)));
            }
            catch (Exception e)
            {
                ErrorManager.HandleError("Failed to read the pending wave lists: " + e.Message);
                return;
            }
            m_TreeView.Fill(m_Packs, CurrentPendingList, changelistUpdate);
        }

        /// <summary>
        /// Adds Get Latest items for each platform whose get-latest is enabled and for all
        /// platforms to the wave browser menu, and a wave build for each build-enabled platform to
        /// the build menu.
        /// </summary>
        public void InitMainMenu(object waveBrowserMenu, object buildMenu)
        {
            foreach (PlatformSetting platform in Configuration.PlatformSettings.Where(platform => platform.GetLatestEnabled))
            {
                AddMenuItem((MenuItem)waveBrowserMenu, "Get Latest " + platform.PlatformTag, platform.PlatformTag, RequestLatest);
            }
            AddMenuItem((MenuItem)waveBrowserMenu, "Get Latest All Platforms", "All Platforms", RequestLatest);
            foreach (PlatformSetting platform in Configuration.PlatformSettings.Where(platform => platform.BuildEnabled))
            {
                AddMenuItem((MenuItem)buildMenu, "Build Waves " + platform.PlatformTag, platform.PlatformTag, BuildWaves);
            }
        }

        /// <summary>
        /// Asks whether to save pending changes not yet saved; false on Cancel.
        /// </summary>
        public bool OnClose()
        {
            if (!m_PendingLists.Values.Any(list => list.IsDirty))
            {
                return true;
            }
            DialogResult result = MessageBox.Show(RaveInstance.ActiveWindow, "Save the pending wave changes?", "Wave Browser",
                                                  MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                Save();
            }
            return result != DialogResult.Cancel;
        }

        /// <summary>
        /// Adds the wave files, which must be in the wave input folder, to the bank (pack\bank).
        /// </summary>
        public void AddWaves(string bank, IEnumerable<string> files)
        {
            string waveInput = WaveInputFolder;
            List<string> paths = files.Select(Path.GetFullPath).ToList();
            string outside = paths.FirstOrDefault(path => !path.StartsWith(waveInput, StringComparison.OrdinalIgnoreCase));
            if (null != outside)
            {
                throw new ApplicationException(outside + " is not in the wave input folder " + waveInput);
            }
            Record(list => paths.ForEach(path => list.Record(bank, Path.GetFileName(path).ToUpper(), PendingWaveList.Add, path.Substring(waveInput.Length))));
        }

        /// <summary>
        /// Removes a built wave from the bank (pack\bank), or drops a wave's pending add.
        /// </summary>
        public void RemoveWave(string bank, string wave)
        {
            bool isBuilt = m_TreeView.Waves.Any(node => node.IsBuilt && string.Equals(node.Bank.Path, bank, StringComparison.OrdinalIgnoreCase)
                                                        && string.Equals(node.WaveName, wave, StringComparison.OrdinalIgnoreCase));
            Record(list => list.Record(bank, wave, isBuilt ? PendingWaveList.Remove : null, null));
        }

        /// <summary>
        /// Checks out the pending lists not yet open, in a changelist of their own, records the
        /// change in each and shows it.
        /// </summary>
        private void Record(Action<PendingWaveList> change)
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            int changelist = -1;
            foreach (PendingWaveList list in m_PendingLists.Values.Where(list => -1 == assetManager.GetChangelist(list.Path)))
            {
                if (-1 == changelist)
                {
                    changelist = assetManager.CreateChangelist("Rave: pending wave changes");
                }
                assetManager.CheckOut(list.Path, changelist);
            }
            foreach (PendingWaveList list in m_PendingLists.Values)
            {
                change(list);
            }
            m_TreeView.Fill(m_Packs, CurrentPendingList, true);
            if (null != ChangelistModified)
            {
                ChangelistModified();
            }
        }

        private void Save()
        {
            try
            {
                foreach (PendingWaveList list in m_PendingLists.Values.Where(list => list.IsDirty))
                {
                    list.Save();
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
            }
        }

        private void RequestLatest(string platform)
        {
            if (null != GetLatest)
            {
                GetLatest(platform);
            }
        }

        /// <summary>
        /// Builds, for the platform, the wave packs that the project's build sets name; after a
        /// build that succeeded the built lists are got and read again.
        /// </summary>
        private void BuildWaves(string platformTag)
        {
            var buildSet = new audBuildSet { Name = "Waves" };
            buildSet.BuildElements.AddRange(Configuration.BuildSets.SelectMany(set => set.BuildElements)
                                                         .Where(element => element.Type == audBuildElementType.Waves)
                                                         .GroupBy(element => element.Name, StringComparer.OrdinalIgnoreCase)
                                                         .Select(elements => elements.First()));
            if (!buildSet.BuildElements.Any())
            {
                ErrorManager.HandleInfo("The project's build sets name no wave packs to build");
                return;
            }
            RaveInstance.BuildManager.Build(buildSet, platformTag, succeeded =>
                {
                    if (succeeded && platformTag == Configuration.ProjectSettings.GetPlatformTag())
                    {
                        BeginInvoke(new Action(ReloadBuiltLists));
                    }
                });
        }

        private void ReloadBuiltLists()
        {
            RaveInstance.AssetManager.GetLatest(BuildInfoFolder(Configuration.ProjectSettings.GetCurrentPlatform()), false);
            if (Init())
            {
                m_TreeView.Fill(m_Packs, CurrentPendingList, true);
            }
        }

        private static void AddMenuItem(MenuItem menu, string header, string platform, Action<string> action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (sender, e) => action(platform);
            menu.Items.Add(item);
        }

        /// <summary>
        /// The platform's BuildInfo folder, ending in a separator.
        /// </summary>
        private static string BuildInfoFolder(PlatformSetting platform)
        {
            return Configuration.ProjectPath(platform.BuildInfo).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        }

        private static string PendingListPath(PlatformSetting platform)
        {
            return Path.Combine(BuildInfoFolder(platform), PendingListFileName);
        }
    }
}
