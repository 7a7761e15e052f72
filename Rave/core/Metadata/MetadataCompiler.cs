using System.Collections.Generic;
using System.Xml.Linq;
using rage.ToolLib.Logging;

namespace Rave.Metadata
{
    /// <summary>
    /// Compiles the objects of one metadata type; holds the templates objects are compiled with.
    /// </summary>
    public class MetadataCompiler
    {
        private readonly XmlLog m_Log;
        private readonly Dictionary<string, XElement> m_Templates = new Dictionary<string, XElement>();

        public MetadataCompiler(XmlLog log)
        {
            m_Log = log;
        }

        /// <summary>
        /// The loaded Template elements by name.
        /// </summary>
        public IDictionary<string, XElement> Templates
        {
            get { return m_Templates; }
        }

        public void ClearTemplates()
        {
            m_Templates.Clear();
        }

        /// <summary>
        /// Adds the Template elements of a template bank; one without a name is logged and skipped,
        /// one without objects is logged, and a name loaded again replaces the earlier template.
        /// </summary>
        public void LoadTemplates(XDocument templateBank)
        {
            foreach (XElement template in templateBank.Root.Elements("Template"))
            {
                XAttribute name = template.Attribute("name");
                if (null == name)
                {
                    m_Log.Error("Template without a name attribute skipped");
                    continue;
                }
                m_Log.ContextStack.Push(name.Value);
                if (!template.HasElements)
                {
                    m_Log.Error("Template holds no object");
                }
                m_Log.ContextStack.Pop();
                m_Templates[name.Value] = template;
            }
        }
    }
}
