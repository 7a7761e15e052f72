namespace Rave.Types.Infrastructure.Interfaces.Objects.Templates
{
    /// <summary>
    /// An object inside a template.
    /// </summary>
    public interface ITemplateProxyObject : IObjectInstance
    {
        ITemplate Template { get; }
    }
}
