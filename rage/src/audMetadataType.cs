/*
 * Reads a metadata type description from XML: its type name, namespace, code and data paths, class
 * factory details, boolean options and object definitions. Each recognised child element fills one
 * readonly field, and the boolean ones go through audProjectSettings.ParseBoolValue. Each
 * "ObjectDefinition" child becomes an audObjectDefinition, kept in document order. Unknown
 * elements are ignored, and fields whose element is missing keep their default of null or false.
 */
using System.Collections;
using System.Xml;

namespace rage
{
    public class audMetadataType
    {
        public audMetadataType(XmlNode node)
        {
            // Definitions are gathered in an untyped list because their count is not known until
            // the loop ends. The typed array is built once, afterwards.
            ArrayList defs = new ArrayList();
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "Type":
                        // Type is stored upper-cased using the current culture, so "Sounds"
                        // becomes "SOUNDS". TypeNotUpper keeps the original casing for uses that
                        // need it.
                        Type = n.InnerText.ToUpper();
                        TypeNotUpper = n.InnerText;
                        break;

                    case "NameSpace":
                        NameSpaceName = n.InnerText;
                        break;

                    case "CodePath":
                        CodePath = n.InnerText;
                        break;

                    case "ObjectDefinition":
                        defs.Add(new audObjectDefinition(n));
                        break;

                    case "ClassFactoryFunctionName":
                        ClassFactoryFunctionName = n.InnerText;
                        break;

                    case "ClassFactoryFunctionReturnType":
                        ClassFactoryFunctionReturnType = n.InnerText;
                        break;

                    case "ClassFactoryCodePath":
                        ClassFactoryCodePath = n.InnerText;
                        break;

                    case "BuildOnCheckIn":
                        // The element is matched as "BuildOnCheckIn" with a capital I, while the
                        // field is BuildOnCheckin. Matching is case-sensitive, so the XML must use
                        // the element's spelling.
                        BuildOnCheckin = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "SideBySideVersioning":
                        SideBySideVersioning = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "UsesBucketAllocator":
                        UsesBucketAllocator = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "Guid":
                        Guid = n.InnerText;
                        break;

                    case "DataPath":
                        DataPath = n.InnerText;
                        break;

                    case "CanAudition":
                        CanAudition = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "UseHeirarchy":
                        UseHeirarchy = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "CanViewHeirarchy":
                        CanViewHeirarchy = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "IconPath":
                        IconPath = n.InnerText;
                        break;

                    case "TemplatePath":
                        TemplatePath = n.InnerText;
                        break;

                    case "SchemaPath":
                        SchemaPath = n.InnerText;
                        break;

                    case "DisableAutoCheckOut":
                        DisableAutoCheckOut = audProjectSettings.ParseBoolValue(n);
                        break;

                    case "AllowMultiCheckout":
                        AllowMultiCheckout = audProjectSettings.ParseBoolValue(n);
                        break;

                    default:
                        break;
                }
            }

            // Passing the element type makes ToArray yield an audObjectDefinition[]. With no
            // "ObjectDefinition" children, the result is an empty array, never null.
            ObjectDefinitions = (audObjectDefinition[])defs.ToArray(typeof(audObjectDefinition));
        }

        /// <summary>
        /// A repeated scalar element overwrites its earlier value, so the last occurrence wins.
        /// ObjectDefinitions is the only field that collects repeats.
        /// </summary>
        public readonly bool AllowMultiCheckout;
        public readonly bool BuildOnCheckin;

        public readonly bool CanAudition;
        public readonly bool CanViewHeirarchy;
        public readonly string ClassFactoryCodePath;
        public readonly string ClassFactoryFunctionName;
        public readonly string ClassFactoryFunctionReturnType;
        public readonly string CodePath;
        public readonly string DataPath;
        public readonly bool DisableAutoCheckOut;
        public readonly string Guid;
        public readonly string IconPath;
        public readonly string NameSpaceName;
        public readonly audObjectDefinition[] ObjectDefinitions;
        public readonly string SchemaPath;
        public readonly bool SideBySideVersioning;
        public readonly string TemplatePath;
        /// <summary>
        /// Type and TypeNotUpper are both null when no "Type" element appears, since they are only
        /// set together in that case.
        /// </summary>
        public readonly string Type;
        public readonly string TypeNotUpper;
        public readonly bool UseHeirarchy;
        public readonly bool UsesBucketAllocator;
    }
}
