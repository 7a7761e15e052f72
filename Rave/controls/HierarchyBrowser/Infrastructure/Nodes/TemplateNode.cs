using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// An object of a template.
    /// </summary>
    public class TemplateNode : HeirarchyNode
    {
        public TemplateNode(ITemplateProxyObject proxyObject, string text) : base(text)
        {
            ProxyObject = proxyObject;
        }

        /// <summary>
        /// Set only by the constructor; the node's text goes to the base.
        /// </summary>
        public ITemplateProxyObject ProxyObject { get; private set; }
    }
}
