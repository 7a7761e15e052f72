/*
 * Reads a named set of build elements from XML. Each "BuildElement" child is wrapped in an
 * audBuildElement, and other children are ignored.
 */
using System.Collections.Generic;
using System.Xml;

namespace rage
{
    public class audBuildSet
    {
        public audBuildSet()
        {
            BuildElements = new List<audBuildElement>();
        }

        /// <summary>
        /// Chains to this() so the list exists before children are added. Name comes from the
        /// node's "name" attribute.
        /// </summary>
        public audBuildSet(XmlNode n) : this()
        {
            Name = n.Attributes["name"].InnerText;
            foreach (XmlNode s in n.ChildNodes)
            {
                if (s.Name == "BuildElement")
                {
                    BuildElements.Add(new audBuildElement(s));
                }
            }
        }

        public List<audBuildElement> BuildElements { get; private set; }

        public string Name { get; set; }
    }
}
