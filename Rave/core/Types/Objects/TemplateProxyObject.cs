/*
 * An object read from a template's child element that also keeps its template, so code holding the
 * object can reach the template and its bank.
 */
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.ObjectBanks;

namespace Rave.Types.Objects
{
    /// <summary>
    /// An object inside a template.
    /// </summary>
    public class TemplateProxyObject : ObjectInstance, ITemplateProxyObject
    {
        public TemplateProxyObject(XmlNode node, XmlBank bank, ITemplate template) : base(node, bank)
        {
            Template = template;
        }

        public ITemplate Template { get; private set; }
    }
}
