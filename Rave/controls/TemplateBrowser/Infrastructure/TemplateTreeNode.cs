using System.Windows.Forms;
using Rave.Types.Objects;

namespace Rave.TemplateBrowser.Infrastructure
{
    /// <summary>
    /// A template of the template browser, named after it, below its bank's node.
    /// </summary>
    public class TemplateTreeNode : TreeNode
    {
        public TemplateTreeNode(Template template) : base(template.Name)
        {
            Template = template;
        }

        public Template Template { get; private set; }
    }
}
