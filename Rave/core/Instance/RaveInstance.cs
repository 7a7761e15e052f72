using System.Collections.Generic;
using System.Windows.Forms;
using Rave.AssetManager.Infrastructure.Interfaces;
using Rave.BuildManager.Infrastructure.Interfaces;
using Rave.Metadata;
using Rave.Plugins;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;

namespace Rave.Instance
{
    /// <summary>
    /// What the running Rave shares between its parts: the loaded type definitions, banks and
    /// objects, the compilers and the main window.
    /// </summary>
    public static class RaveInstance
    {
        static RaveInstance()
        {
            AllTypeDefinitions = new Dictionary<string, TypeDefinitions.TypeDefinitions>();
            AllBankManagers = new Dictionary<string, XmlBankManager>();
            ObjectLookupTables = new Dictionary<ObjectLookupId, Dictionary<string, IObjectInstance>>();
            CheckedOutBanks = new List<IXmlBank>();
        }

        /// <summary>
        /// Type definitions by metadata type.
        /// </summary>
        public static Dictionary<string, TypeDefinitions.TypeDefinitions> AllTypeDefinitions { get; private set; }

        /// <summary>
        /// Bank managers by upper-case metadata type; template bank managers by type + "_TEMPLATE".
        /// </summary>
        public static Dictionary<string, XmlBankManager> AllBankManagers { get; private set; }

        /// <summary>
        /// Objects by name, one table per metadata type and episode.
        /// </summary>
        public static Dictionary<ObjectLookupId, Dictionary<string, IObjectInstance>> ObjectLookupTables { get; private set; }

        /// <summary>
        /// The banks open for edit. Lock the list while reading or changing it.
        /// </summary>
        public static List<IXmlBank> CheckedOutBanks { get; private set; }

        public static XmlBankMetaDataCompiler XmlBankCompiler { get; set; }

        public static XmlBankMetaDataCompiler TempCompiler { get; set; }

        /// <summary>
        /// The project's plug-ins; null when the project lists none.
        /// </summary>
        public static PluginManager PluginManager { get; set; }

        public static IWaveBrowser WaveBrowser { get; set; }

        /// <summary>
        /// The connection to the running game.
        /// </summary>
        public static IRemoteControl RemoteControl { get; set; }

        public static IBuildManager BuildManager { get; set; }

        /// <summary>
        /// The asset manager the project loader connected.
        /// </summary>
        public static IAssetManager AssetManager { get; set; }

        public static IRaveAssetManager RaveAssetManager { get; set; }

        /// <summary>
        /// The owner of dialogs; null until the main window shows.
        /// </summary>
        public static IWin32Window ActiveWindow { get; set; }
    }
}
