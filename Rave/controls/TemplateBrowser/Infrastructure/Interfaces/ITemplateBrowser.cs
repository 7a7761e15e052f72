using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.TemplateBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// A browser of the templates of one metadata type, shown as a tree.
    /// </summary>
    public interface ITemplateBrowser
    {
        /// <summary>
        /// Selects the template's node and shows it.
        /// </summary>
        void FindTemplate(ITemplate template);
    }
}
