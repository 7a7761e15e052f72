using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Utils.Reports
{
    /// <summary>
    /// An HTML page listing SoundSet objects with their fields, a row a field; a field that names
    /// another object also gives that object's type, or "missing" when no loaded object has the
    /// name.
    /// </summary>
    public class SoundSetReport
    {
        private readonly string m_Path;
        private readonly IList<IObjectInstance> m_SoundSets;
        private readonly bool m_Overwrite;

        /// <summary>
        /// The report is written to path; an existing file there is replaced only when overwrite
        /// is set.
        /// </summary>
        public SoundSetReport(string path, IList<IObjectInstance> soundSets, bool overwrite)
        {
            m_Path = path;
            m_SoundSets = soundSets;
            m_Overwrite = overwrite;
        }

        public void SaveReport()
        {
            using (var writer = new StreamWriter(new FileStream(m_Path, m_Overwrite ? FileMode.Create : FileMode.CreateNew)))
            {
                writer.WriteLine("<html><head><title>SoundSet Report</title></head><body>");
                writer.WriteLine("<h2>SoundSets</h2>");
                if (!m_SoundSets.Any())
                {
                    writer.WriteLine("<p>None</p>");
                }
                else
                {
                    writer.WriteLine("<table>");
                    writer.WriteLine("<tr><th>SoundSet</th><th>Bank</th><th>Field</th><th>Value</th></tr>");
                    foreach (IObjectInstance soundSet in m_SoundSets)
                    {
                        foreach (XmlElement field in soundSet.Node.ChildNodes.OfType<XmlElement>())
                        {
                            string value = field.InnerText;
                            foreach (ObjectRef reference in soundSet.References.Where(reference => reference.Node == field))
                            {
                                value += null == reference.ObjectInstance ? " (missing)" : " (" + reference.ObjectInstance.TypeName + ")";
                            }
                            writer.WriteLine("<tr>" + Cell(soundSet.Name) + Cell(Path.GetFileNameWithoutExtension(soundSet.Bank.FilePath))
                                             + Cell(field.Name) + Cell(value) + "</tr>");
                        }
                    }
                    writer.WriteLine("</table>");
                }
                writer.WriteLine("</body></html>");
            }
        }

        private static string Cell(string text)
        {
            return "<td>" + WebUtility.HtmlEncode(text) + "</td>";
        }
    }
}
