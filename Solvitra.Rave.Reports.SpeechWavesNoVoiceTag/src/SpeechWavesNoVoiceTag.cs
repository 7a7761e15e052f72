/*
 * Builds an HTML report that lists, for each selected built-waves pack file, the wave elements
 * whose nearest voice tag is missing or empty. The nearest tag is searched from the wave up to its
 * bank. Init reads the report name, depot path, pack list file name and lowercase include prefixes
 * from settings, and gets a Perforce asset manager; DisplayResults relies on that having run
 * first. DisplayResults syncs the depot folder, reads the pack list, scans each matching pack into
 * a dictionary keyed by pack file name, writes it to a temp HTML file and shows it in a report
 * form. Each stage reads fields set by the stage before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;

using Rave.Controls.Forms.Popups;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Solvitra.Rave.Reports.SpeechWavesNoVoiceTag
{
	/// <summary>
	/// Report to show all speech waves that don't have a voice definition, via their tags
	/// </summary>
	public class SpeechWavesNoVoiceTag : IRAVEReportPlugin
	{
		private string name;
		private string builtWavesDepotPath;
		private string builtWavesLocalPath;
		private string builtWavesPackListFileName;
		/// <summary>
		/// Holds lowercased prefixes; a pack is loaded only if its lowercased name starts with one
		/// of them, so an empty set means no packs are scanned.
		/// </summary>
		private HashSet<string> builtWavesIncludePacks;
		private HashSet<string> builtWavesPackFileNames;
		private IDictionary<string, HashSet<string>> wavesWithoutVoiceTags;
		private IAssetManager assetManager;

		//
		// IRAVEPlugin implementation
		//

		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// Children other than Name and BuiltWaves are ignored, and a repeated Name or DepotPath
		/// keeps the last value. Missing required values throw rather than returning false;
		/// PackListFileName is not checked here.
		/// </summary>
		public bool Init(XmlNode settings)
		{
			builtWavesIncludePacks = new HashSet<string>();

			foreach (XmlNode node in settings)
			{
				switch (node.Name)
				{
					case "Name":
						name = node.InnerText;
						break;
					case "BuiltWaves":
						foreach (XmlNode childNode in node.ChildNodes)
						{
							switch (childNode.Name)
							{
								case "DepotPath":
									builtWavesDepotPath = childNode.InnerText;
									break;
								case "PackListFileName":
									builtWavesPackListFileName = childNode.InnerText;
									break;
								case "Include":
									builtWavesIncludePacks.Add(childNode.InnerText.ToLower());
									break;
							}
						}
						break;
				}
			}

			if (string.IsNullOrEmpty(name)) throw new Exception("Report name required");
			if (string.IsNullOrEmpty(builtWavesDepotPath)) throw new Exception("Built waves depot path required");

			assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
			if (assetManager == null) throw new Exception("Failed to get instance of Perforce asset manager");

			return true;
		}

		//
		// IRAVEReportPlugin implementation
		//

		public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
		{
			if (!GetLatestData()) throw new Exception("Failed to get latest data required to generate report");
			
			LoadPackListNames();
			LoadData();
			DisplayResults();
		}

		//
		// Private methods
		//

		private bool GetLatestData()
		{
			string path = builtWavesDepotPath;
			// Appending "..." makes the Perforce wildcard for everything below the folder, e.g.
			// "//x/waves" becomes "//x/waves/...".
			if (!path.EndsWith("/")) path += "/";
			path += "...";

			// The local path is resolved only after a successful sync; false makes the caller
			// throw.
			if (!assetManager.GetLatest(path, false)) return false;
			builtWavesLocalPath = assetManager.GetLocalPath(builtWavesDepotPath);
			return true;
		}

		private void LoadPackListNames()
		{
			builtWavesPackFileNames = new HashSet<string>();

			string packListFile = Path.Combine(builtWavesLocalPath, builtWavesPackListFileName);
			if (!File.Exists(packListFile)) throw new Exception("Failed to find built waves pack list file: " + packListFile);
			
			XDocument document = XDocument.Load(packListFile);
			// Each PackFile element's text is taken as a file name relative to the local
			// built-waves folder; duplicates collapse in the set.
			foreach(XElement element in document.Descendants("PackFile"))
			{
				builtWavesPackFileNames.Add(element.Value);
			}
		}

		private void LoadData()
		{
			wavesWithoutVoiceTags = new Dictionary<string, HashSet<string>>();

			foreach (string packFileName in builtWavesPackFileNames)
			{
				// For example, the prefix "speech" matches "Speech_Pack1.xml" because the name is
				// lowercased before the comparison.
				bool load = builtWavesIncludePacks.Any(packFileName.ToLower().StartsWith);
				if (!load) continue;

				string packFilePath = Path.Combine(builtWavesLocalPath, packFileName);
				XDocument packDocument = XDocument.Load(packFilePath);

				HashSet<string> wavePaths = new HashSet<string>();
				// The entry is added before scanning, so a pack in which every wave has a voice
				// tag still appears in the report as "None".
				wavesWithoutVoiceTags.Add(packFileName, wavePaths);

				foreach (XElement waveElement in packDocument.Descendants("Wave"))
				{
					bool found = false;

					// Only the nearest voice tag counts; if its value is empty, a voice tag on a
					// higher ancestor does not make up for it.
					XElement voiceTagElement = GetVoiceTagElement(waveElement);
					if (voiceTagElement != null)
					{
						XAttribute valueAttribute = voiceTagElement.Attribute("value");
						if (valueAttribute != null && !string.IsNullOrEmpty(valueAttribute.Value))
						{
							found = true;
						}
					}

					if (!found)
					{
						string waveElementPath = GetElementPath(waveElement);
						wavePaths.Add(waveElementPath);
					}
				}
			}
		}

		private XElement GetVoiceTagElement(XElement element)
		{
			if (element == null) return null;
			foreach (XElement tagElement in element.Elements("Tag"))
			{
				// Each Tag is expected to carry a name attribute, which is matched
				// case-insensitively.
				string tagNameValue = tagElement.Attribute("name").Value;
				if (tagNameValue.ToLower() == "voice") return tagElement;
			}
			// Climbing stops after a Bank element has been checked, so tags above the bank are not
			// inherited. With no bank ancestor, the search climbs to the root, whose null Parent
			// ends it.
			return element.Name.LocalName.ToLower() != "bank" ? GetVoiceTagElement(element.Parent) : null;
		}

		private string GetElementPath(XElement element)
		{
			if (element == null) return string.Empty;
			XAttribute nameAttribute = element.Attribute("name");
			// Joins name attributes from the top down; an element without a name returns empty,
			// dropping everything above it. For example, Bank "b" under an unnamed root with Wave
			// "w" gives "b\w".
			return nameAttribute != null ? Path.Combine(GetElementPath(element.Parent), nameAttribute.Value) : string.Empty;
		}

		private void DisplayResults()
		{
			// The file is named after the report and overwritten on each run.
			string filePath = Path.Combine(Path.GetTempPath(), name + "_report.html");
			FileStream fs = new FileStream(filePath, FileMode.Create);
			StreamWriter sw = new StreamWriter(fs);

			sw.WriteLine("<html><head><title>Speech Waves With No Voice Tag</title></head><body>");
			foreach (KeyValuePair<string, HashSet<string>> keyValuePair in wavesWithoutVoiceTags)
			{
				string packFileName = keyValuePair.Key;
				HashSet<string> wavePaths = keyValuePair.Value;
				
				// Pack names and wave paths are written into the HTML as they are, without
				// escaping.
				sw.WriteLine("<h3>" + packFileName + "</h3>");
				if (!wavePaths.Any())
				{
					sw.WriteLine("<p>None</p>");
					continue;
				}

				sw.WriteLine("<ul>");
				foreach (string wavePath in wavePaths)
				{
					sw.WriteLine("<li>" + wavePath + "</li>");
				}
				sw.WriteLine("</ul>");
			}
			sw.WriteLine("</body></html>");

			sw.Close();
			fs.Close();

			frmReport report = new frmReport(name + " Report");
			report.SetURL(filePath);
			report.Show();
		}
	}
}
