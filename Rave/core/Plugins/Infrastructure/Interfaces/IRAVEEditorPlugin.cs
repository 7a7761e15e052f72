namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// An editor plug-in, handed to the hierarchy viewer.
    /// </summary>
    public interface IRAVEEditorPlugin : IRAVEPlugin
    {
    }
}
