using System.Xml;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// What every plug-in listed in the project's RAVEPlugins section offers.
    /// </summary>
    public interface IRAVEPlugin
    {
        /// <summary>
        /// The name shown in Rave's menus; dots make nested menus.
        /// </summary>
        string GetName();

        /// <summary>
        /// Called once when Rave starts, with the plug-in's Plugin node; false when it failed.
        /// </summary>
        bool Init(XmlNode settings);
    }
}
