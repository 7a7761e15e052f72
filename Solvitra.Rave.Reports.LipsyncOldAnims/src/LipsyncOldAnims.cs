/*
 * Builds an HTML report of custom lipsync anim files in one Perforce folder whose matching wave is
 * missing or newer than the anim. Init reads the plugin name and two folder paths from the
 * settings and keeps the Perforce request handler. DisplayResults resets the shared wave-time
 * dictionary and error groups, then runs InitWaveList before CheckAnimFiles, because the anim
 * check looks up waves in the dictionary the wave pass fills. The collected groups are then
 * written to a temporary HTML file, which is shown in a report window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Controls.Forms.Popups;

using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Perforce;
using Solvitra.AssetManager.Perforce.Interfaces;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.Rave.Reports.LipsyncOldAnims
{
    public class LipsyncOldAnims : IRAVEReportPlugin
    {
        #region Constants ---------------------------------------------------------------------

        private const string AnimExtension = ".anim";
        private const string WaveExtension = ".wav";

        #endregion // Constants

        private string name = null;
        private IAssetManager assetManager = null;
        private IP4RequestHandler requestHandler = null;
        private string customAnimsPath = null;
        private string wavesPath = null;

        /// <summary>
        /// Maps a lower-cased wave file name, with no folder, to its Perforce time string; it is
        /// rebuilt on every DisplayResults call.
        /// </summary>
        private Dictionary<string, string> waveTimestamps = null;
        /// <summary>
        /// Maps a report heading to its entries; each key becomes a heading in the HTML output.
        /// </summary>
        private Dictionary<string, IList<string>> errors = null;

        #region Interface methods ---------------------------------------------------------------------
        
        /// <summary>
        /// Initialise the plugin (pass in the XmlNode that describes
        /// the plugin contents from the xml file)
        /// </summary>
        /// <returns>True if everything is okay, otherwise false.</returns>
        public bool Init(XmlNode settings)
        {
            // Create asset manager instance
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            // A missing asset manager makes Init throw rather than return false.
            if (null == assetManager)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }
            // The direct cast throws InvalidCastException if the handler is not an
            // IP4RequestHandler.
            requestHandler = (IP4RequestHandler)assetManager.RequestHandler;

            // Element names other than the three below are ignored, and a repeated element
            // overwrites the earlier value; a path that is never given stays null.
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    case "CustomAnimsPath":
                        // Paths from the settings pass through GetDepotPath, so the Perforce files
                        // commands receive the converted form.
                        customAnimsPath = assetManager.GetDepotPath(node.InnerText);
                        break;

                    case "WavesPath":
                        wavesPath = assetManager.GetDepotPath(node.InnerText);
                        break;
                }
            }

            // Success depends only on a non-empty Name; the two paths are not checked here.
            return !String.IsNullOrEmpty(name);
        }

        /// <summary>
        /// Returns the plugin name.
        /// </summary>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Builds the report and displays it.
        /// </summary>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // A new dictionary on each call keeps entries from an earlier run out of this report.
            waveTimestamps = new Dictionary<string, string>();

            // CheckAnimFiles adds to these exact keys by indexer, so a key renamed here but not
            // there throws KeyNotFoundException.
            errors = new Dictionary<string, IList<string>>();
            errors["Missing Waves"] = new List<string>();
            errors["Out of Date Custom Anim Files"] = new List<string>();
            errors["General Errors"] = new List<string>();

            // The order is required, because CheckAnimFiles reads the wave times that InitWaveList
            // stores.
            InitWaveList();
            CheckAnimFiles();
            DisplayResults();
        }

        #endregion // Interface methods

        #region Private methods ---------------------------------------------------------------------
        
        private void InitWaveList()
        {
            // Get wave files from perforce
            P4RunCmdRequest request = new P4RunCmdRequest("files", new string[] { wavesPath });
            requestHandler.ActionRequest(request);

            // A failed listing throws, so no report file is written or shown.
            if (request.Status == RequestStatus.Failed)
            {
                throw new Exception("Failed to get wave file list: " + request.FormattedErrors);
            }

            foreach (P4API.P4Record record in request.RecordSet)
            {
                string action = record.Fields["action"].ToLower();
                // Waves whose latest action is delete are left out, so an anim that points to one
                // is reported as missing.
                if (!action.Equals("delete"))
                {
                    string depotFile = record.Fields["depotFile"];
                    string depotFilename = Path.GetFileName(depotFile).ToLower();
                    if (depotFilename.ToLower().EndsWith(WaveExtension))
                    {
                        // Keyed by lower-cased file name only, with the depot folder dropped, so
                        // an anim matches a wave of the same name in any subfolder. The time is
                        // kept as the raw Perforce string and parsed only when an anim is
                        // compared. Of waves with the same name, the last one listed counts.
                        waveTimestamps[depotFilename] = record.Fields["time"];
                    }
                }
            }
        }

        private void CheckAnimFiles()
        {
            // Get anim files from custom anims folder
            P4RunCmdRequest request = new P4RunCmdRequest("files", new string[] { customAnimsPath });
            requestHandler.ActionRequest(request);

            if (request.Status == RequestStatus.Failed)
            {
                throw new Exception("Failed to get custom anim file list: " + request.FormattedErrors);
            }

            // Each record is one depot file from the files command, and its fields are read by
            // name.
            foreach (P4API.P4Record record in request.RecordSet)
            {
                // Ignore the file if it's flagged for delete
                string action = record.Fields["action"].ToLower();
                if (!action.Equals("delete"))
                {
                    // Get the file extension
                    string depotFileName = record.Fields["depotFile"];
                    string extension = Path.GetExtension(depotFileName);
                    // Only files ending in .anim, in any letter case, are checked; any other file
                    // in the folder is skipped.
                    if (null != extension && extension.ToLower().Equals(AnimExtension))
                    {
                        // The asset name should be the same as the wav file
                        string assetName = Path.GetFileNameWithoutExtension(depotFileName).ToLower();
                        string waveName = assetName + WaveExtension;
                        string animFileTimestamp = record.Fields["time"];
                        
                        string waveFileTimestamp;
                        if (!waveTimestamps.TryGetValue(waveName, out waveFileTimestamp))
                        {
                            // The entry is the anim's full depot path, not the wave name.
                            errors["Missing Waves"].Add(depotFileName);
                        }
                        else
                        {
                            // Check the timestamps
                            uint animTime;
                            // An anim time that can't be parsed is logged under General Errors,
                            // and that anim gets no age check.
                            if (!UInt32.TryParse(animFileTimestamp, out animTime))
                            {
                                errors["General Errors"].Add("Failed to parse timestamp for custom anim file: " + depotFileName);
                                continue;
                            }

                            uint waveTime;
                            if (!UInt32.TryParse(waveFileTimestamp, out waveTime))
                            {
                                errors["General Errors"].Add("Failed to parse timestamp for wave file: " + waveName);
                            }

                            // Check if the anim timestamp is older than the wav
                            if (animTime < waveTime)
                            {
                                // Only a strictly earlier anim time is flagged. For example, anim
                                // 1000 and wave 1005 is flagged, but equal times are not.
                                errors["Out of Date Custom Anim Files"].Add(depotFileName);
                            }
                        }
                    }
                }
            }
        }

        private void DisplayResults()
        {
            // The file sits in the user's temp folder under the plugin name, and FileMode.Create
            // overwrites the previous run's report.
            string path = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream fileStream = new FileStream(path, FileMode.Create);
            StreamWriter tw = new StreamWriter(fileStream);

            tw.WriteLine("<html><head><title>Old Lipsync Anim Files</title></head><body>");

            // Every group gets a heading even when it is empty, so the report always lists all
            // three groups.
            foreach (KeyValuePair<string, IList<string>> kvp in errors)
            {
                tw.WriteLine("<h2>" + kvp.Key + "</h2>");
                if (kvp.Value.Any())
                {
                    tw.WriteLine("<ul>");
                    foreach (string line in kvp.Value)
                    {
                        tw.WriteLine("<li>" + line + "</li>");
                    }
                    tw.WriteLine("</ul>");
                }
                else
                {
                    // An empty group shows None instead of an empty list.
                    tw.WriteLine("<p>None</p>");
                }
            }

            tw.WriteLine("</body></html>");
            // Closing the writer flushes its buffer before the report window loads the file.
            tw.Close();
            fileStream.Close();

            // The window title reuses the plugin name, and Show returns without waiting for the
            // window to close.
            frmReport report = new frmReport(name + " Report");
            report.SetURL(path);
            report.Show();
        }

        #endregion // Private methods
    }
}
