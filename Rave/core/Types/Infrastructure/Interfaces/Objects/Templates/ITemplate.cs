using Rave.Types.Infrastructure.Interfaces.ObjectBanks;

namespace Rave.Types.Infrastructure.Interfaces.Objects.Templates
{
    /// <summary>
    /// A template of a template bank; its parent is the template's top object.
    /// </summary>
    public interface ITemplate
    {
        IXmlBank TemplateBank { get; }

        IObjectInstance Parent { get; }
    }
}
