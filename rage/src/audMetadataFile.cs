/*
 * Describes one metadata file entry read from XML child elements: its name, type, output and data
 * paths, plugin paths and any "GenerateMetadata" blocks. Unknown child names are skipped. String
 * values stay null when absent, and the two flags default to true unless the XML overrides them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace rage
{
    public class audMetadataFile
    {
        public audMetadataFile(XmlNode node)
        {
            // These defaults are set before the loop, so an absent element leaves the flag true,
            // while an element that is present overrides it.
            ShouldTransform = true;
            ShowInBrowser = true;

            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "Name":
                        Name = n.InnerText;
                        break;

                    case "Type":
                        Type = n.InnerText;
                        break;

                    case "OutputFile":
                        OutputFile = n.InnerText;
                        break;

                    case "DataPath":
                        DataPath = n.InnerText;
                        break;

                    case "Episode":
                        Episode = n.InnerText;
                        break;

                    case "Plugins":
                    {
                        // A fresh list is created for each "Plugins" element, so a second such
                        // element replaces the paths from the first rather than adding to them.
                        // Without any "Plugins" element, PluginPaths stays null.
                        PluginPaths = new List<string>();

                        foreach (XmlNode s in n.ChildNodes)
                        {
                            if (s.Name == "Path")
                            {
                                PluginPaths.Add(s.InnerText);
                            }
                        }
                    }
                        break;

                    case "TransformedXmlPath":
                        TransformedXmlPath = n.InnerText;
                        break;

                    case "ShouldTransform":
                        // Boolean.Parse accepts only "true" or "false" in any case, with
                        // surrounding whitespace allowed. Other text, such as "1", throws a
                        // FormatException.
                        ShouldTransform = Boolean.Parse(n.InnerText);
                        break;

                    case "ShowInBrowser":
                        ShowInBrowser = Boolean.Parse(n.InnerText);
                        break;

                    case "GenerateMetadata":
                    {
                        // Unlike Plugins, multiple "GenerateMetadata" elements accumulate, each
                        // converted to an XElement in document order. The list stays null when
                        // none appear.
                        if (GenerateMetadataElements == null)
                        {
                            GenerateMetadataElements = new List<XElement>();
                        }

                        GenerateMetadataElements.Add(ToolLib.Utility.ToXElement(n));
                    }
                        break;

                    default:
                        break;
                }
            }
        }

        public string DataPath { get; private set; }

        public string Episode { get; private set; }

        public string Name { get; private set; }

        public string OutputFile { get; private set; }

        public string TransformedXmlPath { get; private set; }

        public bool ShouldTransform { get; private set; }

        public bool ShowInBrowser { get; private set; }

        public List<string> PluginPaths { get; private set; }

        public string Type { get; private set; }

        public List<XElement> GenerateMetadataElements { get; private set; }
    }
}
