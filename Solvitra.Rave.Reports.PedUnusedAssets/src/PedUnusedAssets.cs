/*
 * Builds an HTML report that cross-checks ped voice data across three sources: the ped game data
 * file, the game object XML files and the built wave pack files. Init reads the settings and gets
 * a Perforce asset manager. DisplayResults then syncs the files, fills the name sets in a fixed
 * order, compares them and opens the report. The loaders share state through instance fields, and
 * LoadPackListNames and LoadVoiceData rely on earlier steps having set builtWavesLocalPath and
 * builtWavesPackFileNames. Ped, PVG and voice names are lowercased before they are stored, so the
 * set comparisons ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Controls.Forms.Popups;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.Rave.Reports.PedUnusedAssets
{
    /// <summary>
    /// Init must succeed before DisplayResults. The name sets are recreated on every DisplayResults
    /// call, so running the report again does not reuse data from the last run.
    /// </summary>
    public class PedUnusedAssets : IRAVEReportPlugin
    {
        private String name;
        private String gameObjectsDepotPath;
        private String pedGameDataDepotPath;
        private String builtWavesDepotPath;
        /// <summary>
        /// Resolved by GetLatestData from builtWavesDepotPath and null until then. It is the base
        /// folder for both the pack list file and every pack file.
        /// </summary>
        private String builtWavesLocalPath;
        private String builtWavesPackListFileName;
        /// <summary>
        /// Lowercased pack-name prefixes taken from Skip settings. LoadVoiceData skips any pack
        /// whose lowercased file name starts with one of these.
        /// </summary>
        private HashSet<String> builtWavesSkipPacks;

        private IAssetManager assetManager;

        /// <summary>
        /// Pack file names as written in the pack list, not lowercased. LoadVoiceData lowercases
        /// them only for the skip test, and uses the original text to build the file path.
        /// </summary>
        private HashSet<String> builtWavesPackFileNames;
        
        /// <summary>
        /// Names defined by the name attribute of PedVoiceGroups elements in any game object file.
        /// </summary>
        private HashSet<String> pvgs;
        /// <summary>
        /// Names defined by the name attribute of PedRaceToPVG elements in any game object file.
        /// </summary>
        private HashSet<String> pedRaceToPedPvgs;
        /// <summary>
        /// Voice names collected from the value attribute of Tag elements named voice in the built
        /// wave packs. Skipped packs contribute nothing.
        /// </summary>
        private HashSet<String> voices;

        /// <summary>
        /// PedVoiceGroup values from the ped game data that lack the _r2pvg suffix.
        /// </summary>
        private HashSet<String> pvgsReferencedByPeds;
        /// <summary>
        /// PedVoiceGroup values from the ped game data that end with _r2pvg. These are compared
        /// against PedRaceToPVG names, not PVG names.
        /// </summary>
        private HashSet<String> pedRaceToPvgsReferencedByPeds;

        /// <summary>
        /// VoiceName element values found under PedVoiceGroups elements.
        /// </summary>
        private HashSet<String> voicesReferencedByPvgs;
        /// <summary>
        /// Text of each direct child of a PedRaceToPVG element, treated as a PVG name.
        /// </summary>
        private HashSet<String> pvgsReferencedByPedRaceToPvgs;

        #region Interface Methods

        /// <summary>
        /// Returns the plugin name
        /// </summary>
        public String GetName()
        {
            return name;
        }

        /// <summary>
        /// Initializes the report plugin.
        /// </summary>
        /// <param name="settings">The xml node containing the report plugin settings</param>
        /// <returns>True upon success</returns>
        public Boolean Init(XmlNode settings)
        {
            // Created fresh on each Init, so Skip entries from an earlier Init are discarded
            // rather than merged.
            builtWavesSkipPacks = new HashSet<String>();

            // Only direct children of the settings node are read. Unknown element names match no
            // case and are ignored, so a misspelt setting shows up only as the matching "required"
            // exception below.
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;
                    case "GameObjectsDepotPath":
                        gameObjectsDepotPath = node.InnerText;
                        break;
                    case "PedGameDataDepotPath":
                        pedGameDataDepotPath = node.InnerText;
                        break;
                    case "BuiltWaves":
                        // DepotPath, PackListFileName and Skip are read only inside BuiltWaves.
                        // Skip may repeat, and each occurrence adds one prefix.
                        foreach (XmlNode builtWavesNode in node.ChildNodes)
                        {
                            switch (builtWavesNode.Name)
                            {
                                case "DepotPath":
                                    builtWavesDepotPath = builtWavesNode.InnerText;
                                    break;
                                case "PackListFileName":                                    
                                    builtWavesPackListFileName = builtWavesNode.InnerText;
                                    break;
                                case "Skip":
                                    // Lowercased because LoadVoiceData tests against the
                                    // lowercased pack file name.
                                    builtWavesSkipPacks.Add(builtWavesNode.InnerText.ToLower());
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                }
            }

            // Perform some validation
            if (String.IsNullOrEmpty(name))
                throw new Exception("Report name required");

            // Each missing or empty setting throws. Init therefore never returns false, and its
            // result is true whenever it returns.
            if (String.IsNullOrEmpty(gameObjectsDepotPath))
                throw new Exception("Game object depot path required");

            if (String.IsNullOrEmpty(pedGameDataDepotPath))
                throw new Exception("Ped game data depot path required");

            if (String.IsNullOrEmpty(builtWavesDepotPath))
                throw new Exception("Built waves depot path required");

            if (String.IsNullOrEmpty(builtWavesPackListFileName))
                throw new Exception("Built waves pack list file name required");

            // A null manager throws, so the later steps can call assetManager without checking it.
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (assetManager == null)
                throw new Exception("Failed to get instance of Perforce asset manager");

            return true;
        }

        /// <summary>
        /// This will get latest and process the ped data to determine unreferenced ped game data.
        /// </summary>
        /// <param name="waveBrowser">The wave browser</param>
        /// <param name="browsers">All the browsers</param>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<String, IObjectBrowser> browsers)
        {
            // GetLatestData throws on a ped data failure and returns false on the other two. Both
            // cases end the report here before any set is filled.
            if (!GetLatestData())
                throw new Exception("Failed to get latest data required to generate report");

            // Order matters: LoadPackListNames needs builtWavesLocalPath from GetLatestData, and
            // LoadVoiceData needs the names LoadPackListNames collects. All sets must be filled
            // before the report is written.
            LoadPedGameData();
            LoadPackListNames();
            LoadVoiceData();
            if (!LoadGameObjectDoc())
                throw new Exception("Failed to initialize game object XDocument");

            // Calls the parameterless private overload. The browser arguments are not used by this
            // report.
            DisplayResults();
        }
        #endregion // Interface Methods

        #region Private Methods

        /// <summary>
        /// The ped data path is synced as a single file, while the game object and built wave paths
        /// are synced as whole folder trees using the Perforce "..." wildcard.
        /// </summary>
        private Boolean GetLatestData()
        {
            // Ped game data
            if (!assetManager.GetLatest(pedGameDataDepotPath, false))
                throw new Exception("Failed to get latest ped game data: " + pedGameDataDepotPath);

            // Game objects
            String gameObjectsDepotPathFolderSearch = gameObjectsDepotPath;
            // The trailing slash keeps the wildcard inside the folder. For example, "a/b" and
            // "a/b/" both become "a/b/...".
            if (!gameObjectsDepotPathFolderSearch.EndsWith("/"))
                gameObjectsDepotPathFolderSearch += "/";
            gameObjectsDepotPathFolderSearch += "...";
            if (!assetManager.GetLatest(gameObjectsDepotPathFolderSearch, false))
                return false;

            // Built waves
            String builtWavesDepotPathFolderSearch = builtWavesDepotPath;
            if (!builtWavesDepotPathFolderSearch.EndsWith("/"))
                builtWavesDepotPathFolderSearch += "/";
            builtWavesDepotPathFolderSearch += "...";
            if (!assetManager.GetLatest(builtWavesDepotPathFolderSearch, false))
                return false;

            // Resolved from the plain depot folder, without the wildcard, so it is a folder that
            // pack names can be joined onto.
            builtWavesLocalPath = assetManager.GetLocalPath(builtWavesDepotPath);
            return true;
        }

        /// <summary>
        /// Expects the root CPedModelInfo__InitDataList, then InitDatas, then Item elements.
        /// Element returns null when a level is missing, so a missing root or InitDatas throws a
        /// NullReferenceException rather than giving empty sets.
        /// </summary>
        private void LoadPedGameData()
        {
            pvgsReferencedByPeds = new HashSet<String>();
            pedRaceToPvgsReferencedByPeds = new HashSet<String>();

            String pedGameDataLocalPath = assetManager.GetLocalPath(pedGameDataDepotPath);
            if (String.IsNullOrEmpty(pedGameDataLocalPath))
                throw new Exception("Failed to get local path for game file: " + pedGameDataDepotPath);

            XDocument pedGameDataXDoc = XDocument.Load(pedGameDataLocalPath);
            XElement cPedModelInfoInitDataListElem = pedGameDataXDoc.Element("CPedModelInfo__InitDataList");
            XElement cPedModelInfoInitDataListInitDatasElem = cPedModelInfoInitDataListElem.Element("InitDatas");
            IEnumerable<XElement> cPedModelInfoInitDataListInitDatasItemElems = cPedModelInfoInitDataListInitDatasElem.Elements("Item");
            
            foreach (XElement cPedModelInfoInitDataListInitDatasItemElem in cPedModelInfoInitDataListInitDatasItemElems)
            {
                XElement cPedModelInfoInitDataListInitDatasItemPedVoiceGroupElem = cPedModelInfoInitDataListInitDatasItemElem.Element("PedVoiceGroup");
                // Items without a PedVoiceGroup child are skipped and take no part in any
                // comparison.
                if (cPedModelInfoInitDataListInitDatasItemPedVoiceGroupElem == null)
                    continue;

                String pedVoiceGroupValue = cPedModelInfoInitDataListInitDatasItemPedVoiceGroupElem.Value.ToLower();
                // Example: "Gang_R2PVG" lowercases to "gang_r2pvg" and goes to the race set, while
                // "Male_Cop" becomes "male_cop" in the PVG set.
                if (pedVoiceGroupValue.EndsWith("_r2pvg"))
                {
                    pedRaceToPvgsReferencedByPeds.Add(pedVoiceGroupValue);
                }
                else
                {
                    pvgsReferencedByPeds.Add(pedVoiceGroupValue);
                }
            }
        }

        /// <summary>
        /// Reads the pack list from the synced built waves folder and collects every PackFile
        /// element anywhere in the document. A missing list file throws.
        /// </summary>
        private void LoadPackListNames()
        {
            builtWavesPackFileNames = new HashSet<String>();

            String packsFileName = Path.Combine(builtWavesLocalPath, builtWavesPackListFileName);
            if (!File.Exists(packsFileName))
                throw new Exception("Failed to find built waves pack list file: " + packsFileName);

            XDocument packsFileNameXDoc = XDocument.Load(packsFileName);
            IEnumerable<XElement> packFileElems = packsFileNameXDoc.Descendants("PackFile");
            // Duplicate names collapse in the set. Names differing only in case stay separate, and
            // each such pack is loaded.
            foreach (XElement packFileElem in packFileElems)
                builtWavesPackFileNames.Add(packFileElem.Value);
        }

        private void LoadVoiceData()
        {
            voices = new HashSet<String>();
            foreach (String packFileName in builtWavesPackFileNames)
            {
                // Uses StartsWith as a predicate over the skip prefixes. For example, the prefix
                // "sfx" skips "SFX_Street.xml", because "sfx_street.xml" starts with it.
                if (builtWavesSkipPacks.Any(packFileName.ToLower().StartsWith))
                    continue;

                // Pack names are relative to the built waves folder. XDocument.Load throws if a
                // listed pack file is absent, which aborts the report.
                String pack = Path.Combine(builtWavesLocalPath, packFileName);
                XDocument packXDoc = XDocument.Load(pack);
                IEnumerable<XElement> tagElems = packXDoc.Descendants("Tag");
                foreach (XElement tagElem in tagElems)
                {
                    XAttribute tagElemNameAttrib = tagElem.Attribute("name");
                    // The tag name test is case-insensitive through ToLower. A voice tag without a
                    // value attribute is ignored.
                    if (tagElemNameAttrib == null || !tagElemNameAttrib.Value.ToLower().Equals("voice"))
                        continue;

                    XAttribute tagElemValueAttrib = tagElem.Attribute("value");
                    if (tagElemValueAttrib != null)
                        voices.Add(tagElemValueAttrib.Value.ToLower());
                }
            }
        }

        /// <summary>
        /// Loads every .xml file under the local game objects folder, including subfolders. Each
        /// file must have an Objects root. The first file without one returns false and leaves the
        /// remaining files unread, and DisplayResults then throws.
        /// </summary>
        private Boolean LoadGameObjectDoc()
        {
            pvgs = new HashSet<String>();
            pedRaceToPedPvgs = new HashSet<String>();
            voicesReferencedByPvgs = new HashSet<string>();
            pvgsReferencedByPedRaceToPvgs = new HashSet<string>();

            String gameObjectsLocalPath = assetManager.GetLocalPath(gameObjectsDepotPath);
            String[] gameObjectFileNames = Directory.GetFiles(gameObjectsLocalPath, "*.xml", SearchOption.AllDirectories);
            foreach (String gameObjectFileName in gameObjectFileNames)
            {
                XDocument gameObjectXDoc = XDocument.Load(gameObjectFileName);

                XElement objectsElem = gameObjectXDoc.Element("Objects");
                if (objectsElem == null)
                    return false;

                // Descendants finds PedVoiceGroups at any depth below Objects, not only as direct
                // children.
                IEnumerable<XElement> pedVoiceGroupsElems = objectsElem.Descendants("PedVoiceGroups");
                foreach (XElement pedVoiceGroupsElem in pedVoiceGroupsElems)
                {
                    XAttribute pedVoiceGroupNameAttrib = pedVoiceGroupsElem.Attribute("name");
                    if (pedVoiceGroupNameAttrib != null)
                        pvgs.Add(pedVoiceGroupNameAttrib.Value.ToLower());

                    // VoiceName elements at any depth inside the group count as references. A
                    // group without a name attribute still contributes its voice references.
                    IEnumerable<XElement> voiceNameElems = pedVoiceGroupsElem.Descendants("VoiceName");
                    foreach (XElement voiceNameElem in voiceNameElems)
                        voicesReferencedByPvgs.Add(voiceNameElem.Value.ToLower());
                }

                // PedRaceToPVG elements are also searched at any depth. An unnamed one still adds
                // its children as PVG references.
                IEnumerable<XElement> pedRaceToPVGElems = objectsElem.Descendants("PedRaceToPVG");
                foreach (XElement pedRaceToPVGElem in pedRaceToPVGElems)
                {
                    XAttribute pedRaceToPVGElemAttrib = pedRaceToPVGElem.Attribute("name");
                    if (pedRaceToPVGElemAttrib != null)
                        pedRaceToPedPvgs.Add(pedRaceToPVGElemAttrib.Value.ToLower());

                    // Every direct child counts regardless of its element name. Value concatenates
                    // all nested text, so a child with inner elements yields their joined text as
                    // one name.
                    foreach (XElement pedRaceToPVGElemItemElem in pedRaceToPVGElem.Elements())
                    {
                        pvgsReferencedByPedRaceToPvgs.Add(pedRaceToPVGElemItemElem.Value.ToLower());
                    }
                }
                
            }

            return true;
        }

        /// <summary>
        /// Writes the report to the temp folder as name_report.html, replacing any earlier copy
        /// because of FileMode.Create. Each section is a set difference built with Except, then
        /// sorted, and is printed as "None" when it is empty.
        /// </summary>
        private void DisplayResults()
        {
            String reportFileName = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream reportFileStream = new FileStream(reportFileName, FileMode.Create);
            StreamWriter writer = new StreamWriter(reportFileStream);
            writer.WriteLine("<html><head><title>Ped Unused Assets</title></head><body>");

            // Totals
            writer.WriteLine("<h3>Totals</h3>");
            writer.WriteLine("<ul>");
            writer.WriteLine("<li>Total Voices: " + voices.Count + "</li>");
            writer.WriteLine("<li>Total PVGs: " + pvgs.Count + "</li>");
            writer.WriteLine("<li>Total PedRaceToPVGs: " + pedRaceToPedPvgs.Count + "</li>");
            writer.WriteLine("<li>Total PVGs referenced in peds.meta: " + pvgsReferencedByPeds.Count + "</li>");
            writer.WriteLine("<li>Total PedRaceToPVGs referenced in peds.meta: " + pedRaceToPvgsReferencedByPeds.Count + "</li>");
            writer.WriteLine("</ul>");

            // Unreferenced Voices
            writer.WriteLine("<h3>Unreferenced Voices</h3>");
            writer.WriteLine("<p><b>Definition: Any voices that are not referenced by a PVG.</b></p>");
            // Example: with voices {a, b} and voicesReferencedByPvgs {b, c}, this section lists
            // [a] and the next section lists [c].
            List<string> voicesNotReferencedByPvgs = voices.Except(voicesReferencedByPvgs).ToList();
            voicesNotReferencedByPvgs.Sort();
            if (!voicesNotReferencedByPvgs.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + voicesNotReferencedByPvgs.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String voiceNotReferenced in voicesNotReferencedByPvgs)
                {
                    writer.WriteLine("<li>" + voiceNotReferenced + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Invalid PVG Referencers
            writer.WriteLine("<h3>Invalid PVG Voice Referencers</h3>");
            writer.WriteLine("<p><b>Definition: Any voices that are referenced by a PVG, but where the voice doesn't exist.</b></p>");
            // The reverse difference: voice names used by a PVG that no processed pack tags. This
            // includes voices that exist only in skipped packs.
            List<string> voicesPvgReferencersNotReal = voicesReferencedByPvgs.Except(voices).ToList();
            voicesPvgReferencersNotReal.Sort();
            if (!voicesPvgReferencersNotReal.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + voicesPvgReferencersNotReal.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String voicesReferenceNotReal in voicesPvgReferencersNotReal)
                {
                    writer.WriteLine("<li>" + voicesReferenceNotReal + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Unreferenced PVGs
            writer.WriteLine("<h3>Unreferenced PVGs</h3>");
            writer.WriteLine("<p><b>Definition: Any PVGs that are not referenced by a PedRaceToPVG (unless referenced directly by peds.meta).</b></p>");
            // A PVG is listed only if both Excepts leave it. Example: pvgs {p1, p2, p3},
            // PedRaceToPVG references {p1} and peds references {p2} give [p3].
            List<string> pvgsNotReferencedByPedRaceToPvgsOrPeds = pvgs.Except(pvgsReferencedByPedRaceToPvgs).Except(pvgsReferencedByPeds).ToList();
            pvgsNotReferencedByPedRaceToPvgsOrPeds.Sort();
            if (!pvgsNotReferencedByPedRaceToPvgsOrPeds.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pvgsNotReferencedByPedRaceToPvgsOrPeds.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String pvgNotReferenced in pvgsNotReferencedByPedRaceToPvgsOrPeds)
                {
                    writer.WriteLine("<li>" + pvgNotReferenced + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Invalid PedRaceToPVG PVG Referencers
            writer.WriteLine("<h3>Invalid PedRaceToPVG PVG Referencers</h3>");
            writer.WriteLine("<p><b>Definition: Any PVGs that are referenced by a PedRaceToPVG, but where the PVG doesn't exist.</b></p>");
            // Child values of PedRaceToPVG elements that match no PedVoiceGroups name.
            List<string> pvgsPedRaceToPvgReferencersNotReal = pvgsReferencedByPedRaceToPvgs.Except(pvgs).ToList();
            pvgsPedRaceToPvgReferencersNotReal.Sort();
            if (!pvgsPedRaceToPvgReferencersNotReal.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pvgsPedRaceToPvgReferencersNotReal.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String pvgReferenceNotReal in pvgsPedRaceToPvgReferencersNotReal)
                {
                    writer.WriteLine("<li>" + pvgReferenceNotReal + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Unreferenced PedRaceToPVGs
            writer.WriteLine("<h3>Unreferenced PedRaceToPVGs</h3>");
            writer.WriteLine("<p><b>Definition: Any PedRaceToPVGs not referenced anywhere in peds.meta.</b></p>");
            // Only peds references ending in _r2pvg are compared here. A PedRaceToPVG reached in
            // any other way still counts as unreferenced.
            List<string> pedRaceToPvgsNotReferencedByPedsMeta = pedRaceToPedPvgs.Except(pedRaceToPvgsReferencedByPeds).ToList();
            pedRaceToPvgsNotReferencedByPedsMeta.Sort();
            if (!pedRaceToPvgsNotReferencedByPedsMeta.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pedRaceToPvgsNotReferencedByPedsMeta.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String pedRaceToPvgNotReferenced in pedRaceToPvgsNotReferencedByPedsMeta)
                {
                    writer.WriteLine("<li>" + pedRaceToPvgNotReferenced + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Invalid PVG Referencers
            writer.WriteLine("<h3>Invalid PVG Referencers</h3>");
            writer.WriteLine("<p><b>Definition: Any PVGs that are referenced in peds.meta, but where the PVG doesn't exist.</b></p>");
            // Peds references without the _r2pvg suffix that match no PedVoiceGroups name.
            List<string> pvgsReferencedInPedsMetaNotReal = pvgsReferencedByPeds.Except(pvgs).ToList();
            pvgsReferencedInPedsMetaNotReal.Sort();
            if (!pvgsReferencedInPedsMetaNotReal.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pvgsReferencedInPedsMetaNotReal.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String pvgReferenceNotReal in pvgsReferencedInPedsMetaNotReal)
                {
                    writer.WriteLine("<li>" + pvgReferenceNotReal + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            // Invalid PedRaceToPVG Referencers
            writer.WriteLine("<h3>Invalid PedRaceToPVG Referencers</h3>");
            writer.WriteLine("<p><b>Definition: Any PedRaceToPVGs that are referenced in peds.meta, but where the PedRaceToPVG doesn't exist.</b></p>");
            // Peds references with the _r2pvg suffix that match no PedRaceToPVG name.
            List<string> pedRaceToPvgsReferencedInPedMetaNotReal = pedRaceToPvgsReferencedByPeds.Except(pedRaceToPedPvgs).ToList();
            pedRaceToPvgsReferencedInPedMetaNotReal.Sort();
            if (!pedRaceToPvgsReferencedInPedMetaNotReal.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<p>Count: " + pedRaceToPvgsReferencedInPedMetaNotReal.Count + "</p>");
                writer.WriteLine("<ul>");
                foreach (String pedRaceToPvgReferenceNotReal in pedRaceToPvgsReferencedInPedMetaNotReal)
                {
                    writer.WriteLine("<li>" + pedRaceToPvgReferenceNotReal + "</li>");
                }
                writer.WriteLine("</ul>");
            }

            writer.WriteLine("</body></html>");
            // Closing the writer flushes its buffered text into the file before the popup loads
            // it. Without this, the report could appear truncated.
            writer.Close();
            reportFileStream.Close();

            // The popup displays the generated file by its local path, titled with the configured
            // report name.
            frmReport popup = new frmReport(name + " Report");
            popup.SetURL(reportFileName);
            popup.Show();
        }

        #endregion // Private Methods
    }
}
