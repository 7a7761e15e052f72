using System.Xml;

namespace rage
{
    /// <summary>
    /// One step of the build pipeline (a PreBuilder, Builder or PostBuilder element). The node is
    /// kept, and its content is read by the builder that runs it.
    /// </summary>
    public class audBuildComponent
    {
        public audBuildComponent(XmlNode node)
        {
            // The name attribute is required, as for build sets.
            Name = node.Attributes["name"].Value;
            Node = node;
        }

        public string Name { get; private set; }

        public XmlNode Node { get; private set; }
    }
}
