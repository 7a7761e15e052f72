using System;
using System.Xml;

namespace rage
{
    /// <summary>
    /// One BuildElement of a build set: what it builds, metadata or waves, named by its type
    /// attribute, and the name of the item it builds.
    /// </summary>
    public class audBuildElement
    {
        public audBuildElement(XmlNode node)
        {
            // Both attributes are required, as the build set's own name is.
            Name = node.Attributes["name"].Value;
            Type = (audBuildElementType)Enum.Parse(typeof(audBuildElementType), node.Attributes["type"].Value, true);
        }

        public string Name { get; private set; }

        public audBuildElementType Type { get; private set; }
    }
}
