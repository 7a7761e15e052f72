/*
 * Wraps one template element: each child element becomes a TemplateProxyObject that points back to
 * this template, built once at construction, and Parent is the first of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.ObjectBanks;

namespace Rave.Types.Objects
{
    /// <summary>
    /// A Template element of a template bank. Its child elements are objects; the first is the
    /// template's parent.
    /// </summary>
    public class Template : ITemplate
    {
        private readonly XmlBank m_Bank;

        public Template(XmlNode node, XmlBank bank)
        {
            m_Bank = bank;
            Node = node;
            // Only element children count, so comments and text nodes between objects are skipped;
            // later edits to the node do not change this list.
            ProxyObjects = node.ChildNodes.OfType<XmlElement>().Select(child => new TemplateProxyObject(child, bank, this)).ToList();
        }

        public IList<TemplateProxyObject> ProxyObjects { get; private set; }

        public XmlNode Node { get; private set; }

        public string Name
        {
            // The name attribute is required; without it this throws.
            get { return Node.Attributes["name"].Value; }
        }

        public IXmlBank TemplateBank
        {
            get { return m_Bank; }
        }

        public IObjectInstance Parent
        {
            // Null when the template has no child elements.
            get { return ProxyObjects.FirstOrDefault(); }
        }
    }
}
