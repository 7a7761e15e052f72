/*
 * Holds one object definition read from XML: the definitions file, the class prefix and the class
 * include path, each taken from the matching child element's inner text.
 */
using System.Xml;

namespace rage
{
    public class audObjectDefinition
    {
        public audObjectDefinition(XmlNode node)
        {
            // Unknown children are ignored, absent ones leave their field null, and a repeated
            // element overwrites the earlier value.
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "DefinitionsFile":
                        DefinitionsFile = n.InnerText;
                        break;

                    case "ClassPrefix":
                        ClassPrefix = n.InnerText;
                        break;

                    case "ClassIncludePath":
                        ClassIncludePath = n.InnerText;
                        break;

                    default:
                        break;
                }
            }
        }

        public readonly string ClassIncludePath;
        public readonly string ClassPrefix;

        public readonly string DefinitionsFile;
    }
}
