using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Structs;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Solvitra.Rave.Reports.CollisionCategory
{
    public class CollisionCategory : IRAVEReportPlugin
    {
        #region Variables

        /// <summary>
        /// collisions category
        /// </summary>
        private const string CollisionsCategory = "COLLISIONS";

        /// <summary>
        /// plugin name
        /// </summary>
        private string name;

        /// <summary>
        /// dictionary of field def names
        /// </summary>
        private IDictionary<string, IList<string>> fieldDefNames;

        /// <summary>
        /// list of sound objects
        /// </summary>
        private IList<KeyValuePair<IObjectInstance, string>> soundObjects;

        /// <summary>
        /// hashset of non collisions category sound
        /// </summary>
        private HashSet<KeyValuePair<IObjectInstance, string>> nonCollisionsCategorySounds;

        #endregion Variables

        #region Functions

        /// <summary>
        /// Get the name of the plugin to be shown in the main RAVE menu
        /// </summary>
        /// <return>Plugin name</return>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Initialises a plugin. This is only called once when RAVE starts
        /// </summary>
        /// <param name="settings">Plugin settings</param>
        /// <returns>True if success, false if an error occured</returns>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    default:
                        break;
                }
            }

            //initialize fieldDefNames
            fieldDefNames = new Dictionary<string, IList<string>>();
            // These type names and field names must match the game object type names and the
            // reference node names exactly, because the matching in InitSoundsList is
            // case-sensitive.
            fieldDefNames["TrailerAudioSettings"] = new List<string>();
            fieldDefNames["TrailerAudioSettings"].Add("BumpSound");
            fieldDefNames["CollisionMaterialSettings"] = new List<string>();
            fieldDefNames["CollisionMaterialSettings"].Add("HardImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("SolidImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("SoftImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("ScrapeSound");
            fieldDefNames["CollisionMaterialSettings"].Add("BreakSound");
            fieldDefNames["ModelAudioCollisionSettings"] = new List<string>();
            fieldDefNames["ModelAudioCollisionSettings"].Add("BreakSound");
            fieldDefNames["ModelAudioCollisionSettings"].Add("UprootSound");
            fieldDefNames["ModelAudioCollisionSettings"].Add("EntityResonance");
            fieldDefNames["VehicleCollisionSettings"] = new List<string>();
            fieldDefNames["VehicleCollisionSettings"].Add("ImpactDebris");

            return true;
        }

        /// <summary>
        /// Display the results of the report to the user
        /// </summary>
        /// <param name="waveBrowser">WaveBrowser</param>
        /// <param name="browsers">List of opened ObjectBrowsers</param>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<String, IObjectBrowser> browsers)
        {
            //fail if couldn't initialize sounds list
            if (!InitSoundsList())
            {
                // Both init methods rebuild their collections on every call, so each report starts
                // from the current object tables.
                throw new Exception("Failed to initialize list of sound objects");
            }

            //fail if couldn't initialize invalid categories list
            if (!InitInvalidCategoriesList())
            {
                throw new Exception("Failed to initialize list of invalid categories");
            }

            // This overload writes and shows the file. It relies on nonCollisionsCategorySounds
            // having been filled just above.
            DisplayResults();
        }

        /// <summary>
        /// initialize list of sound objects
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        private bool InitSoundsList()
        {
            soundObjects = new List<KeyValuePair<IObjectInstance, string>>();

            //get the GameObjects lookup tables
            IEnumerable<KeyValuePair<ObjectLookupId, Dictionary<string, IObjectInstance>>> gameObjectsLookupTables =
                RaveInstance.ObjectLookupTables.Where(lookupTable => lookupTable.Key.Type.ToLower().Equals("gameobjects"));

            foreach(var lookupTable in gameObjectsLookupTables)
            {
                 //iterate over all game object instances
                Dictionary<string, IObjectInstance>.ValueCollection gameObjectInstances = 
                    lookupTable.Value.Values;

                // Only types that Init registered in fieldDefNames are scanned, so Init must run
                // first or fieldDefNames is null here.
                foreach(var gameObjectInstance in gameObjectInstances.Where(
                    obj => fieldDefNames.ContainsKey(obj.TypeName)))
                {
                    IList<string> currentFieldDefNames = fieldDefNames[gameObjectInstance.TypeName];
                    foreach (ObjectRef objectRef in gameObjectInstance.References)
                    {
                        IObjectInstance refObject = objectRef.ObjectInstance;
                        // Only references whose XML node name is one of the field names listed for
                        // this type are kept. The sound named NULL_SOUND is skipped in any letter
                        // case.
                        if (refObject != null && refObject.Name.ToUpper() !="NULL_SOUND" 
                            && currentFieldDefNames.Contains(objectRef.Node.Name))
                        {
                            // The same sound can be added several times when it is referenced from
                            // several objects or fields. Each entry is walked again later, but the
                            // hash set keeps each object and field pair only once.
                            soundObjects.Add(new KeyValuePair<IObjectInstance, string>(refObject, objectRef.Node.Name));
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// initialize list of non collisions category sounds
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        private bool InitInvalidCategoriesList()
        {
            nonCollisionsCategorySounds = new HashSet<KeyValuePair<IObjectInstance, string>>();

            // look in the xml for any reference to any sound object that doesn't have the COLLISIONS category
            foreach (KeyValuePair<IObjectInstance, string> soundObject in soundObjects)
            {
                IObjectInstance obj = soundObject.Key;
                string fieldName = soundObject.Value;

                if (!InitInvalidCategoriesListHelper(obj, true, fieldName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// helper function for InitInvalidCategoriesList
        /// </summary>
        /// <param name="objectInstance">object instance</param>
        /// <param name="topInstance">top instance</param>
        /// <param name="fieldName">field name</param>
        /// <returns>true if success, false otherwise</returns>
        private bool InitInvalidCategoriesListHelper(IObjectInstance objectInstance, bool topInstance = false, 
            string fieldName = null)
        {
            //search for Category node
            XmlNode categoryNode = objectInstance.Node.SelectSingleNode("Category");

            //found category node
            if(categoryNode != null)
            {
                string category = categoryNode.InnerText;

                //if top instance, category shouldn't be empty
                //if not empty, category must be the collisions category
                if((topInstance && String.IsNullOrEmpty(category)) 
                    || (!String.IsNullOrEmpty(category) && !category.Equals(CollisionCategory.CollisionsCategory)))
                {
                    // Nested sounds reached by recursion are added with a null field name, so the
                    // same object can appear once with its top-level field and once with null. The
                    // report prints null as an empty cell.
                    nonCollisionsCategorySounds.Add(new KeyValuePair<IObjectInstance,string>(objectInstance, fieldName));
                }
            }

            //iterate over references and recurse
            foreach (ObjectRef objectRef in objectInstance.References)
            {
                IObjectInstance refObject = objectRef.ObjectInstance;
                if (refObject != null)
                {
                    // Nested calls pass topInstance as false, so an empty category below the top
                    // level is accepted. No visited set is kept: a shared child is walked once per
                    // path, and a reference cycle would recurse until the stack overflows.
                    if (!InitInvalidCategoriesListHelper(refObject))
                    {
                        return false;
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// display results
        /// </summary>
        private void DisplayResults()
        {
            // The file name comes from the plugin name read in Init. If the settings have no Name
            // node, the name is null and the file is called _report.html. Each run overwrites the
            // previous file.
            String file = Path.Combine(Path.GetTempPath(), name + "_report.html");

            FileStream fileStream = new FileStream(file, FileMode.Create);
            StreamWriter streamWriter = new StreamWriter(fileStream);

            streamWriter.WriteLine("<html><head><title>Game Object Category Report</title></head><body>");

            streamWriter.WriteLine("<h2>Objects with non-COLLISIONS category</h2>");

            if (!nonCollisionsCategorySounds.Any())
            {
                streamWriter.WriteLine("<p>None</p>");
            }
            else
            {
                streamWriter.WriteLine("<table>");
                streamWriter.WriteLine("<tr>");
                streamWriter.WriteLine("<th>Object Name</th>");
                streamWriter.WriteLine("<th>Bank Name</th>");
                streamWriter.WriteLine("<th>Object Type</th>");
                streamWriter.WriteLine("<th>Category</th>");
                streamWriter.WriteLine("<th>Field Name</th>");
                streamWriter.WriteLine("</tr>");

                foreach (KeyValuePair<IObjectInstance, string> nonCollisionsCategorySound in nonCollisionsCategorySounds)
                {
                    IObjectInstance obj = nonCollisionsCategorySound.Key;

                    string fieldName = nonCollisionsCategorySound.Value;

                    // The category is read again here so the table shows its current text. An
                    // empty cell means the node is missing or empty.
                    XmlNode catNode = obj.Node.SelectSingleNode("Category");

                    string catNodeValue = string.Empty;

                    if (catNode != null)
                    {
                        catNodeValue = catNode.InnerText;
                    }

                    streamWriter.WriteLine("<tr>");
                    // Names and categories are written without HTML escaping, so characters such
                    // as < in a value become part of the markup.
                    streamWriter.WriteLine("<td>" + obj.Name + "</td>");
                    // This cast assumes every bank holding a sound is an IXmlBank, and it throws
                    // otherwise.
                    streamWriter.WriteLine("<td>" + ((IXmlBank)obj.Bank).Name + "</td>");
                    streamWriter.WriteLine("<td>" + obj.TypeName + "</td>");
                    streamWriter.WriteLine("<td>" + catNodeValue + "</td>");
                    streamWriter.WriteLine("<td>" + (fieldName ?? String.Empty) + "</td>");

                    streamWriter.WriteLine("</tr>");
                }

                streamWriter.WriteLine("</table>");
            }


            streamWriter.WriteLine("</body></html>");

            // Closing the writer flushes the buffered text before the report window loads the
            // file. If a write throws before this, the file stays open.
            streamWriter.Close();
            fileStream.Close();

            frmReport report = new frmReport(this.name + " Report");
            report.SetURL(file);
            report.Show();
        }

        #endregion Functions
    }
}
