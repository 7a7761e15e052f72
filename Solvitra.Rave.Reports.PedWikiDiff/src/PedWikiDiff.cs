using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Solvitra.AssetManager.Interfaces;
using Rave.Controls.Forms.Popups;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Main;
using HtmlAgilityPack;

namespace Solvitra.Rave.Reports.PedWikiDiff
{
    public class PedWikiDiff : IRAVEReportPlugin
    {
        private string name;
        
        /// <summary>
        /// The configured URI for the ped wiki
        /// </summary>
        private string pedWikiUri;

        /// <summary>
        /// The configured depot path in perforce for the game data file mapping peds
        /// </summary>
        private string pedGameDataDepotPath;

        /// <summary>
        /// List of peds parsed from the wiki
        /// </summary>
        private HashSet<string> pedsInWiki;

        /// <summary>
        /// List of peds parsed from the game data
        /// </summary>
        private HashSet<string> pedsInGame;

        /// <summary>
        /// List of file prefixes that should be omitted from results
        /// </summary>
        private readonly List<string> ignoreList = new List<string> { "a_c", "cs", "ig", "z_z" };

        /// <summary>
        /// Instance of Perforce asset manager
        /// </summary>
        private IAssetManager assetManager;

        /// <summary>
        /// Called by Rave to retrieve the human readable string identifying
        /// this plugin. This is used in the list of reports to display to
        /// the end user.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Called by Rave when the plugin is loaded. Used to parse the unique
        /// configuration node found in the settings file. 
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;
                    case "PedWikiUri":
                        // Init does not reject a missing or empty PedWikiUri; only Name and
                        // PedGameDataDepotPath are checked below.
                        pedWikiUri = node.InnerText;
                        break;
                    case "PedGameDataDepotPath":
                        pedGameDataDepotPath = node.InnerText;
                        break;
                }
            }

            if (string.IsNullOrEmpty(name))
                throw new Exception("Report name required");

            if (string.IsNullOrEmpty(pedGameDataDepotPath))
                throw new Exception("Ped game data path required");

            assetManager = AssetManagerFactory.GetInstance(Solvitra.AssetManager.Infrastructure.Enums.AssetManagerType.Perforce);
            if (assetManager == null)
                throw new Exception("Failed to get instance of Perforce asset manager");
            
            return true;
        }

        /// <summary>
        /// Called by Rave when the user clicks Generate Report.
        /// </summary>
        /// <param name="waveBrowser"></param>
        /// <param name="browsers"></param>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            pedsInWiki = new HashSet<string>();
            pedsInGame = new HashSet<string>();
            LoadPedWikiData();
            LoadPedGameData();
            DisplayResults();
        }

        private void LoadPedWikiData()
        {
            HtmlWeb web = new HtmlWeb();
            HtmlAgilityPack.HtmlDocument document = web.Load(pedWikiUri);

            // This is the xpath to get to the names of the peds in the wiki table
            var nameNodes = document.DocumentNode.SelectNodes("//p[@class=\"name\"]");
            // SelectNodes gives null, not an empty list, when nothing matches. The wiki set then
            // stays empty and every game ped shows as missing from the wiki.
            if (nameNodes == null)
                return;

            // iterate through the list of p nodes and insert the name into the hash set
            foreach (HtmlNode node in nameNodes)
            {
                // InnerText is still HTML (entities as written), so it is decoded to the name.
                string name = HtmlEntity.DeEntitize(node.InnerText).Trim();
                if (!string.IsNullOrEmpty(name))
                    pedsInWiki.Add(name.ToLower());
            }
        }

        private void LoadPedGameData()
        {
            // The file is synced from Perforce before it is read, so the report uses the latest
            // data and not a stale local copy.
            if (!assetManager.GetLatestForceErrors(pedGameDataDepotPath))
                throw new Exception("Failed to get latest ped game data: " + pedGameDataDepotPath);

            string localPath = assetManager.GetLocalPath(pedGameDataDepotPath);
            if (string.IsNullOrEmpty(localPath))
                throw new Exception("Failed to get local path for game file: " + pedGameDataDepotPath);
            
            XDocument gameDataDoc = XDocument.Load(localPath);
            
            // This is the path to the xml nodes that contain a list of peds
            XElement initDataListElem = gameDataDoc.Element("CPedModelInfo__InitDataList");
            // Each Element call returns null if the node is absent, so a file without this root or
            // InitDatas throws a NullReferenceException.
            XElement initDatasElem = initDataListElem.Element("InitDatas");
            IEnumerable<XElement> itemElems = initDatasElem.Elements("Item");

            // Iterate through the list of ped nodes in the xml file and add non-ignored peds to hash set
            foreach (XElement item in itemElems)
            {
                XElement elPedType = item.Element("Pedtype");

                // An Item with no Pedtype or Name child makes Element return null and the loop
                // throws. Case is ignored, so "Animal" is skipped as well.
                if (elPedType.Value.ToLower().Equals("animal"))
                    continue;

                XElement elName = item.Element("Name");
                string itemName = elName.Value.ToLower();

                // Filter out items that match the ignore list
                if (ignoreList.Any(itemName.StartsWith))
                    continue;

                // Both sources are lowercased before they go into the sets, so "Foo" in the wiki
                // and "foo" in the game count as the same ped.
                pedsInGame.Add(elName.Value.ToLower());
            }
        }

        /// <summary>
        /// Iterate through the hash sets loaded from the Wiki and the game to determine the items that don't match.
        /// Output the results to an HTML file and display it to the user.
        /// </summary>
        private void DisplayResults()
        {
            List<string> pedsInWikiList = pedsInWiki.ToList();
            List<string> pedsInGameList = pedsInGame.ToList();

            // Sort the lists
            pedsInWikiList.Sort();
            pedsInGameList.Sort();

            // The name comes from the settings, and each run overwrites the same file in the temp
            // folder. Characters that are invalid in a path make Combine or FileStream throw.
            string filename = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream fs = new FileStream(filename, FileMode.Create);
            StreamWriter writer = new StreamWriter(fs);

            writer.WriteLine("<html><head><title>Ped in Wiki / Game Diff</title></head><body>");
            writer.WriteLine("<h2>Totals</h2>");
            writer.WriteLine("<ul>");
            writer.WriteLine("<li>Peds in Wiki: " + pedsInWikiList.Count + "</li>");
            writer.WriteLine("<li>Peds in Game: " + pedsInGameList.Count + "</li>");
            writer.WriteLine("</ul>");

            writer.WriteLine("<h2>Peds in Game but not in Wiki</h2>");
            // Contains on a List is a linear scan, so this is quadratic in the number of peds. The
            // HashSet could answer the same test in constant time.
            List<string> inGameButNotInWiki = pedsInGameList.Where(pedName => !pedsInWikiList.Contains(pedName)).ToList();
            if (inGameButNotInWiki.Any())
            {
                writer.WriteLine("<p>Count: " + inGameButNotInWiki.Count + "</p>");

                writer.WriteLine("<ul>");
                foreach (string item in inGameButNotInWiki)
                {
                    writer.WriteLine("<li>" + WebUtility.HtmlEncode(item) + "</li>");
                }
                writer.WriteLine("</ul>");
            }
            else
                writer.WriteLine("<p>None</p>");

            writer.WriteLine("<h2>Peds in Wiki but not in Game</h2>");
            List<string> inWikiButNotInGame = pedsInWikiList.Where(pedName => !pedsInGameList.Contains(pedName)).ToList();
            if (inWikiButNotInGame.Any())
            {
                writer.WriteLine("<p>Count: " + inWikiButNotInGame.Count + "</p>");

                writer.WriteLine("<ul>");
                foreach (string item in inWikiButNotInGame)
                {
                    writer.WriteLine("<li>" + WebUtility.HtmlEncode(item) + "</li>");
                }
                writer.WriteLine("</ul>");
            }
            else
                writer.WriteLine("<p>None</p>");

            writer.WriteLine("<h2>Ignore List</h2>");
            // This text is hard-coded, so it must be changed along with the "animal" test in
            // LoadPedGameData.
            writer.WriteLine("<p>Ignoring all peds of type 'animal' and peds with name starting with:");
            writer.WriteLine("<ul>");
            foreach (string item in ignoreList)
            {
                writer.WriteLine("<li>" + item + "</li>");
            }
            writer.WriteLine("</ul></p>");

            writer.WriteLine("</body></html>");

            // Closing the writer first flushes its buffer into the stream. Closing only the stream
            // would lose the buffered text.
            writer.Close();
            fs.Close();

            // The form is shown modeless and reads the file only after it has been closed above.
            frmReport report = new frmReport(name + " Report");
            report.SetURL(filename);
            report.Show();
        }
    }
}
