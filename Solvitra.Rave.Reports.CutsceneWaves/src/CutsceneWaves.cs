/*
 * Reads a built-waves XML file, flags each Wave element whose name lacks a .WAV extension or an
 * accepted suffix before it, and shows the flagged waves in an HTML report. Init must run first:
 * it reads the report name and the depot path from the settings and gets an asset manager. The
 * public DisplayResults maps the depot path to a local file and fills invalidWaveElems. The
 * private overload then writes the HTML to the temp folder and opens it in a report window.
 * Neither browser argument is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;


namespace Solvitra.Rave.Reports.CutsceneWaves
{
    public class CutsceneWaves :
        IRAVEReportPlugin
    {
        #region Member data

        string name;

        string cutsceneBuiltWavesDepotPath;

        IAssetManager assetManager;

        /// <summary>
        /// Replaced on each public DisplayResults call and read by the private overload.
        /// </summary>
        IList<XElement> invalidWaveElems;

        #endregion

        #region IRAVEPlugin interface methods

        public String GetName()
        {
            return (name);
        }

        /// <summary>
        /// Unknown child elements are ignored, and a repeated element overwrites the earlier value.
        /// A missing depot path or asset manager throws rather than returning false.
        /// </summary>
        public Boolean Init(XmlNode settings)
        {
            foreach (XmlNode child in settings)
            {
                switch (child.Name)
                {
                    case "Name":
                        name = child.InnerText;
                        break;

                    case "CutsceneBuiltWavesDepotPath":
                        cutsceneBuiltWavesDepotPath = child.InnerText;
                        break;
                }
            }

            if (String.IsNullOrEmpty(cutsceneBuiltWavesDepotPath))
            {
                throw new Exception("Cutscene built waves depot path required");
            }

            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (assetManager == null)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }

            return (true);
        }

        #endregion

        #region IRAVEReportPlugin interface methods

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            string cutsceneBuiltWavesPath = assetManager.GetLocalPath(cutsceneBuiltWavesDepotPath);

            XDocument cutsceneBuiltWavesXml = XDocument.Load(cutsceneBuiltWavesPath);
            invalidWaveElems = new List<XElement>();

            IEnumerable<XElement> waveElems = cutsceneBuiltWavesXml.Descendants("Wave");
            foreach (XElement waveElem in waveElems)
            {
                // Upper-casing makes the extension and suffix checks ignore case. A Wave with no
                // name attribute throws here.
                string path = waveElem.Attribute("name").Value.ToUpper();
                if (path.EndsWith(".WAV"))
                {
                    // For example, "DOOR_LEFT.WAV" becomes "DOOR_LEFT", which matches "_LEFT" and
                    // is valid, while "DOOR.WAV" becomes "DOOR" and is flagged.
                    string pathWithoutExtension = path.Substring(0, path.Length - 4);
                    if (!ValidSuffixes.Any(pathWithoutExtension.EndsWith))
                    {
                        invalidWaveElems.Add(waveElem);
                    }
                }
                else
                {
                    invalidWaveElems.Add(waveElem);
                }
            }

            DisplayResults();
        }

        #endregion

        #region Internal methods

        void DisplayResults()
        {
            // If Name was never configured, the null concatenates as empty, giving "_report.html".
            string filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "_report.html");
            System.IO.FileStream outFile = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            System.IO.StreamWriter stream = new System.IO.StreamWriter(outFile);

            stream.WriteLine("<html><head><title>Invalid Cutscene Waves</title></head><body>");

            stream.WriteLine("<h2>Invalid Cutscene Waves</h2>");
            if (invalidWaveElems.Any())
            {
                stream.WriteLine("<ul>");
                foreach (XElement invalidWaveElem in invalidWaveElems)
                {
                    string path = string.Empty;
                    XElement currentElem = invalidWaveElem;

                    // Prepends each ancestor's name, separated by backslashes, up to the root. For
                    // example, "A.WAV" under "Bank1" under "Root" gives Root\Bank1\A.WAV. Every
                    // ancestor needs a name attribute or this throws.
                    while (currentElem != null)
                    {
                        string name = currentElem.Attribute("name").Value;
                        path = name + (!string.IsNullOrEmpty(path) ? @"\" : string.Empty) + path;
                        currentElem = currentElem.Parent;
                    }
                    stream.WriteLine("<li>" + path + "</li>");
                }
                stream.WriteLine("</ul>");
            }
            else
            {
                stream.WriteLine("<p>None</p>");
            }


            stream.WriteLine("</body></html>");
            // Closing the writer flushes buffered text so the file is complete before the window
            // loads it.
            stream.Close();

            outFile.Close();

            {
                global::Rave.Controls.Forms.Popups.frmReport report = new global::Rave.Controls.Forms.Popups.frmReport(name + " Report");
                report.SetURL(filename);
                report.Show();
            }
        }

        /// <summary>
        /// Matched against the upper-cased name with ".WAV" removed, so entries must stay
        /// upper-case to match.
        /// </summary>
        static readonly string[] ValidSuffixes = new[]{
                "_LEFT",
                "_RIGHT",
                "_CENTRE",
                "_CENTER",
                ".L",
                ".R",
                ".C",
                ".LF",
                ".RF",
                ".LS",
                ".RS",
                ".MONO",
            };
        #endregion
    }
}
