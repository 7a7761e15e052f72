/*
 * Finds ModularSynth objects that a ModularSynthSound references but whose ExportForGame child is
 * not "yes", writes them as an HTML list to a file in the temp folder, and shows that file in a
 * report window. Init must run before DisplayResults, because the report's file name and window
 * title are built from the name that Init reads from the settings. DisplayResults scans the shared
 * object lookup tables, gathers the offending synths into a set, and then writes and displays the
 * page.
 */
using System;
using System.Xml;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.Instance;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Controls.Forms.WaveBrowser;
using System.Windows.Forms;
using System.Collections.Generic;
using Rave.Types.Infrastructure.Interfaces.Objects;
using System.IO;
using Rave.Types.Infrastructure.Structs;
using Rave.Controls.Forms.Popups;
using System.Linq;

namespace Solvitra.Rave.Reports.ModSynthInvalidRefs
{
    public class ModSynthInvalidRefs : IRAVEReportPlugin
    {
        // local members
        private string name;

        // --------------------------
        //       interface  impl
        // --------------------------

        #region Rave.Plugin.Infrastructure Members

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Only child elements named exactly "Name" are read. If there are several, the last one
        /// wins; if there are none, name stays null. The method returns true in every case.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name =  node.InnerText;
                        break;
                }
            }
            return true;
        }

        #endregion

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary <string, IObjectBrowser > browsers)
        {

            // Takes objects from every lookup table whose key type is "sounds", then keeps those
            // whose type name is ModularSynthSound. Both tests ignore letter case.
            var ModularSynthSounds = RaveInstance.ObjectLookupTables
                .Where(lookupTable => lookupTable.Key.Type.ToLower().Equals("sounds"))
                .SelectMany(l => l.Value.Values)
                .Where(p => p.TypeName.ToLower().Equals("modularsynthsound"));

            // A set, so a synth referenced by several sounds is listed once.
            HashSet<IObjectInstance> invalidObjects = new HashSet<IObjectInstance>();

            foreach (var modularSynthSound in ModularSynthSounds)
            {
                // References with no resolved object instance are skipped rather than reported.
                var modularSynths = modularSynthSound.References
                    .Select(r => r.ObjectInstance)
                    .Where(r => r != null)
                    .Where(r => r.TypeName.ToLower().Equals("modularsynth"));

                foreach (var modularSynth in modularSynths)
                {
                    // FirstOrDefault yields false when the element is missing, so a synth with no
                    // ExportForGame child counts as invalid, as does any text other than "yes" in
                    // any letter case.
                    var exportForGame = modularSynth.Node.ChildNodes.Cast<XmlNode>()
                        .Where(node => node.Name.ToLower().Equals("exportforgame"))
                        .Select(node => node.InnerText.ToLower().Equals("yes"))
                        .FirstOrDefault();

                    if (!exportForGame)
                    {
                        invalidObjects.Add(modularSynth);
                    }
                }
            }

            // FileMode.Create overwrites an earlier report of the same name. If name is null, the
            // file is simply "_report.html".
            string path = Path.Combine(Path.GetTempPath(), name + "_report.html");
            using (FileStream fs = new FileStream(path, System.IO.FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    writer.WriteLine("<html><head><title>Invalid ModularSynth References</title></head><body>");
                    writer.WriteLine("<h2>Invalid ModularSynth Objects</h2>");
                    writer.WriteLine("<p>Description: ModularSynth objects that are referenced by ModularSynthSounds but do not have the ExportForGame flag set.");

                    if (invalidObjects.Any())
                    {
                        writer.WriteLine("<ul>");

                        foreach (var invalidObject in invalidObjects)
                        {
                            writer.WriteLine("<li>" + invalidObject.Bank.FilePath + "/" + invalidObject.Name + "</li>");
                        }

                        writer.WriteLine("</ul>");
                    }
                    else
                    {
                        writer.WriteLine("<p>None</p>");
                    }

                    writer.WriteLine("</body></html>");

                    // Closing the writer flushes the page to disk before the form loads it from
                    // the path.
                    writer.Close();
                    fs.Close();

                    frmReport frmReport = new frmReport(name +" Report");
                    frmReport.SetURL(path);
                    frmReport.Show();
                }
            }
        }
    }
}
