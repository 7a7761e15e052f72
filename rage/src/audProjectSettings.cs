using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using System.Xml.XPath;

namespace rage {
    /// <summary>
    /// Selects which kind of build element is meant: metadata or waves.
    /// </summary>
    public enum audBuildElementType
    {
        Metadata,
        Waves
    }

    /// <summary>
    /// Settings for one target platform, filled from a Platform element in the project settings
    /// file. Elements that are not given keep their defaults: null strings, zero numbers, false for
    /// IsBigEndian, and true for both enable flags.
    /// </summary>
    public class PlatformSetting
    {
        public string Name { get; set; }
        public bool IsBigEndian { get; set; }
        public string PlatformTag { get; set; }
        public string BuildOutput { get; set; }
        public string LiveOutput { get; set; }
        public string BuildInfo { get; set; }
        public int AlignmentSamples { get; set; }
        public string Encoder { get; set; }
        public int StreamingPacketBytes { get; set; }
        public int MaxWaveMemory { get; set; }
        /// <summary>
        /// Defaults to true, so a platform without a GetLatestEnabled element is still included.
        /// </summary>
        public bool GetLatestEnabled
        {
            get { return getLatestEnabled; }
            set { getLatestEnabled = value;  }
        }
        /// <summary>
        /// Defaults to true, so a platform without a BuildEnabled element is still built.
        /// </summary>
        public bool BuildEnabled
        {
            get { return buildEnabled; }
            set { buildEnabled = value;  }
        }
        /// <summary>
        /// Returns the platform name, so lists and combo boxes that hold PlatformSetting objects
        /// show that name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        bool buildEnabled = true;
        bool getLatestEnabled = true;
    }

    /// <summary>
    /// Contains project configuration that is parsed from a project settings XML file.
    /// </summary>
    public class audProjectSettings
    {
        /// <summary>
        /// Initializes the project settings data with contents parsed from the given
        /// project settings file.
        /// </summary>
        /// <param name="projectSettingsPath">The absolute path to the project settings file to parse</param>
        public audProjectSettings(string projectSettingsPath)
        {
            // BatchBuilds is set before loading so it is an empty list, not null, when the file
            // has no BatchBuilds element.
            this.BatchBuilds = new List<audBuildSet>();
            // LoadSettings returns false only when the root element is not ProjectSettings or has
            // no name attribute. Errors while reading or parsing the file propagate from here as
            // their own exceptions.
            if (!this.LoadSettings(projectSettingsPath))
            {
                throw new Exception("Couldn't load project settings from " + projectSettingsPath);
            }
        }

        /// <summary>
        /// The absolute path on the local machine to the project settings file from which these settings are derived.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Extra modules that are passed to the wavebank builder tool
        /// </summary>
        public XmlNode[] BuildModules
        {
            get;
            private set;
        }

        /// <summary>
        /// The path to the root wave input directory that is specified in the project settings.
        /// </summary>
        public string GetWaveInputPath()
        {
            return this.m_waveInput;
        }

        /// <summary>
        /// Stays null unless the file has a StaticWaveSlotSettings element, so callers of
        /// GetStaticWaveSlotPaths must handle null.
        /// </summary>
        private Dictionary<string, string> m_staticWaveSlotSettings = null;

        /// <summary>
        /// A mapping of platforms to wave slot file paths for the static builds.
        /// </summary>
        public Dictionary<string, string> GetStaticWaveSlotPaths()
        {
            return m_staticWaveSlotSettings;
        }

        /// <summary>
        /// Whether this game uses three byte indexes into its sound name table
        /// </summary>
        public bool Use3ByteNameTableOffset()
        {
            return m_use3ByteNameTableOffset;
        }

        /// <summary>
        /// The global variables list given in the project settings.
        /// </summary>
        public string GlobalVariablesList
        {
            get;
            private set;
        }

        public audDataBuilderSettings AudioDataBuilderSettings
        {
            get;
            private set;
        }

        public string FailBuildAtStage { get; private set; }

        /// <summary>
        /// Returns the Wave Gesture Context List given in the project settings.
        /// </summary>
        public string WaveGestureContextList
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the path for p4v.exe
        /// </summary>
        public string P4vPath
        {
            get;
            private set;
        }

        public WaveSlotCheckerSettings WaveSlotCheckerSettings { get; private set; }

        public IList<IList<string>> WavePackGroups { get; private set; }

        /// <summary>
        /// The URL of the asset server.
        /// </summary>
        private string m_assetServer;
        /// <summary>
        /// The root remote path where this game's audio assets can be found on the asset server.
        /// </summary>
        private string m_assetProject;
        /// <summary>
        /// The local working directory containing XML GameObject files.
        /// </summary>
        private string m_soundXml;
        /// <summary>
        /// The local working directory for audio input source marked assets.
        /// </summary>
        private string m_waveInput;
        /// <summary>
        /// The local working directory where build results are output.
        /// </summary>
        private string m_buildPath;
        /// <summary>
        /// The local working directory where development tools and scripts exist for the build server.
        /// </summary>
        private string m_buildToolsPath;
        private string m_backupWorkingPath;
        /// <summary>
        /// The path to the wave slot settings file.
        /// </summary>
        private string m_waveSlotSettings;
        /// <summary>
        /// The name of the game project, as given in the project settings.
        /// </summary>
        private string m_projectName;
        /// <summary>
        /// The network host name of the build server.
        /// </summary>
        private string m_serverHost;
        /// <summary>
        /// The network port number through which jobs can be queued on the server.
        /// </summary>
        private int m_serverPort;
        /// <summary>
        /// The username to connect to the asset server with.
        /// </summary>
        private string m_buildAssetUser;
        /// <summary>
        /// The password to connect to the asset server with.
        /// </summary>
        private string m_buildAssetPassword;
        /// <summary>
        /// The client strin to connect to the asset server with.
        /// </summary>
        private string m_buildAssetClient;
        /// <summary>
        /// A flag indicating whether build data should be encrypted before output.
        /// </summary>
        private bool m_shouldEncrypt;
        /// <summary>
        /// The local working directory where metadata taken from GameObject XML is temporarily output.
        /// </summary>
        private string m_metadataCompilerPath;
        /// <summary>
        /// An array of settings for metadata files output during the build process.
        /// </summary>
        private audMetadataFile[] m_metadataSettings;
        /// <summary>
        /// An array of settings for metadata types output during the build process.
        /// </summary>
        private audMetadataType[] m_metatdataTypes;
        /// <summary>
        /// An array of strings used for assembling per-platform wave output paths.
        /// </summary>
        private string[] m_waveAttributes;
        /// <summary>
        /// An ordered list of build pipeline builders that are used to prepare
        /// the project wavebank for consumption in-game.
        /// </summary>
        private ArrayList m_builderList;
        /// <summary>
        /// An ordered list of builders that are used prior to the build process.
        /// </summary>
        private ArrayList m_preBuilderList;
        /// <summary>
        /// An ordered list of builders that are run after the build process.
        /// </summary>
        private ArrayList m_postBuilderList;
        /// <summary>
        /// A list of settings for each platform that can be targeted by the audio build process for this game.
        /// </summary>
        private ArrayList m_platformSettings;
        /// <summary>
        /// The platform settings that are set as default for this project.
        /// </summary>
        private PlatformSetting m_currentPlatform;
        /// <summary>
        /// Whether this game uses three byte indices for sound names.
        /// </summary>
        private bool m_use3ByteNameTableOffset = true;
        /// <summary>
        /// An array of RAVE plugin DLLs that are loaded in the audio development tools for this project.
        /// </summary>
        private XmlNode[] m_ravePlugins;
        /// <summary>
        /// A path to a .xml file used for creating preset packs in rageAudioFileX.
        /// </summary>
        private string m_presetPath;
        /// <summary>
        /// A list of path elements in soundxml/waveref elements that should be excluded from asset manager calls.
        /// </summary>
        private List<string> m_waveRefsToSkip;

        /// <summary>
        /// Keeps its previous value (null after construction) when the MetadataCompilerJitPaths
        /// element has no MetadataCompilerJitPath children.
        /// </summary>
        public string[] MetadataCompilerJitPaths { get; private set; }

        public string DefaultModelPath { get; set; }

        /// <summary>
        /// Returns an array of settings for the runtime speaker .dat files that are output during the build process.
        /// </summary>
        /// <returns></returns>
        public audMetadataFile[] GetMetadataSettings()
        {
            return this.m_metadataSettings;
        }

        /// <summary>
        /// The URL of the out-of-process metadata compiler executable.
        /// </summary>
        /// <returns></returns>
        public string GetMetadataCompilerPath()
        {
            return this.m_metadataCompilerPath;
        }

        /// <summary>
        /// An array of settings for uncompressed MetadataTypes output during the build process.
        /// </summary>
        /// <returns></returns>
        public audMetadataType[] GetMetadataTypes()
        {
            return this.m_metatdataTypes;
        }

        private List<audPedVoiceSettings> m_pedVoiceSettings;

        /// <summary>
        /// An ordered list of settings for each ped voice
        /// </summary>
        /// <returns></returns>
        public List<audPedVoiceSettings> GetPedVoiceSettings()
        {
            // Created on first request, so this never returns null even when the file has no
            // PedVoiceSettings element.
            return this.m_pedVoiceSettings ?? (this.m_pedVoiceSettings = new List<audPedVoiceSettings>());
        }

        public List<audBuildSet> BatchBuilds
        {
            get;
            private set;
        }

        public audPlaceholderSpeechGenerationSettings PlaceholderSpeechGenerationSettings { get; private set; }

        /// <summary>
        /// Returns the path for the temporary directory where the game's speaker list file will be output.
        /// </summary>
        /// <returns></returns>
        public string GetBackupWorkingPath()
        {
            return this.m_backupWorkingPath;
        }

        /// <summary>
        /// Returns the path to a directory where the wave slots file, SpeakerList files and other
        /// audio assets will be placed after the build process.
        /// </summary>
        /// <returns></returns>
        public string GetBuildPath()
        {
            return this.m_buildPath;
        }

        /// <summary>
        /// Returns a temporary directory where build viewer information will be copied
        /// </summary>
        public string GetBuildInfoPath()
        {
            // Depends on the current platform. This throws if no PlatformSettings element was
            // parsed, because m_currentPlatform is then null.
            return this.m_currentPlatform.BuildInfo;
        }

        /// <summary>
        /// Returns a temporary directory where Platform waves and metadata will be copied
        /// </summary>
        public string GetBuildOutputPath()
        {
            // Depends on the current platform, the same as GetBuildInfoPath.
            return this.m_currentPlatform.BuildOutput;
        }

        /// <summary>
        /// Returns the path to a network directory containing audio development tools
        /// and scripts to be invoked by the build server over the network.
        /// </summary>
        /// <returns></returns>
        public string GetBuildToolsPath()
        {
            return this.m_buildToolsPath;
        }

        /// <summary>
        /// Returns the asset manager URL for the game's remote asset storage
        /// </summary>
        /// <returns></returns>
        public string GetAssetProject()
        {
            return this.m_assetProject;
        }

        /// <summary>
        /// Returns the network host name of the remote asset storage machine.
        /// </summary>
        /// <returns></returns>
        public string GetAssetServer()
        {
            return this.m_assetServer;
        }

        /// <summary>
        /// Returns the username that is used when connecting to the server.
        /// </summary>
        /// <returns></returns>
        public string GetBuildAssetUser()
        {
            return this.m_buildAssetUser;
        }

        /// <summary>
        /// Returns the password that is used when connecting to the server.
        /// </summary>
        /// <returns></returns>
        public string GetBuildAssetPassword()
        {
            return this.m_buildAssetPassword;
        }

        /// <summary>
        /// Returns the client string that is used when connecting to the server.
        /// </summary>
        /// <returns></returns>
        public string GetBuildAssetClient()
        {
            return this.m_buildAssetClient;
        }

        /// <summary>
        /// Returns a flag inidicating whether or not to encrypt build data upon build completion.
        /// </summary>
        /// <returns></returns>
        public bool ShouldEncrypt()
        {
            return this.m_shouldEncrypt;
        }

        /// <summary>
        /// Returns the network host name of the build server.
        /// </summary>
        /// <returns></returns>
        public string GetServerHost()
        {
            return this.m_serverHost;
        }

        /// <summary>
        /// Returns the network port number on which the build server listens for job requests.
        /// </summary>
        /// <returns></returns>
        public int GetServerPort()
        {
            return this.m_serverPort;
        }

        /// <summary>
        /// Returns a list of the platforms configured for use with this game.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetPlatformSettings()
        {
            return this.m_platformSettings;
        }

        /// <summary>
        /// Returns the currently selected platform settings for use with this game.
        /// </summary>
        /// <returns></returns>
        public PlatformSetting GetCurrentPlatform()
        {
            return this.m_currentPlatform;
        }

        /// <summary>
        /// Returns an ordered list of builders used to construct the final wavebank to be used in-game
        /// and converts the XML configuration into a data structure used by the build process.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetBuilders()
        {
            return this.m_builderList;
        }

        /// <summary>
        /// Returns an ordered list of builders used to pre-process the project wavebank
        /// prior to building, and converts the XML configuration into a data structure used by the build process.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetPreBuilders()
        {
            return this.m_preBuilderList;
        }

        /// <summary>
        /// Returns an ordered list of builders used to post-process the final project wavebank
        /// prior to building further, and converts the XML configuration into a data structure used by the build process.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetPostBuilders()
        {
            return this.m_postBuilderList;
        }

        /// <summary>
        /// Returns the value of the given XML node as a boolean, throwing a FormatException
        /// if the element does not contain "yes" or "no" as its text value.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>TRUE if the node text value is "yes", FALSE if the node text value is no</returns>
        public static bool ParseBoolValue(XmlNode node)
        {
            // The comparison ignores case, so "Yes", "YES" and "yes" all give true. Text is not
            // trimmed, so " yes" with a leading space fails.
            if (String.Compare(node.InnerText, "yes", true) == 0)
            {
                return true;
            }
            else if (String.Compare(node.InnerText, "no", true) == 0)
            {
                return false;
            }
            // Empty text, "true", "1" and any other value are rejected. Because of this, a
            // malformed flag stops the whole settings load instead of quietly defaulting.
            throw new FormatException(string.Format("Invalid value for boolean field {0} ({1}): expected yes or no",
                node.Name, node.InnerText));
        }

        /// <summary>
        /// An array of valid wave attributes.
        /// </summary>
        /// <returns></returns>
        public string[] GetWaveAttributes()
        {
            return this.m_waveAttributes;
        }

        /// <summary>
        /// Returns the name of the game for this project, as given in the project settings.
        /// </summary>
        /// <returns></returns>
        public string GetProjectName()
        {
            return this.m_projectName;
        }

        /// <summary>
        /// Returns the path to a file in which compiled wave slot information for this game will be stored.
        /// </summary>
        /// <returns></returns>
        public string GetWaveSlotSettings()
        {
            return this.m_waveSlotSettings;
        }

        /// <summary>
        /// Returns an array of XML nodes with specify Rage plugins to load with Audio
        /// </summary>
        /// <returns></returns>
        public System.Xml.XmlNode[] GetRavePlugins()
        {
            return this.m_ravePlugins;
        }

        /// <summary>
        /// Returns the local path of game Object XML for this project
        /// </summary>
        /// <returns></returns>
        public string GetSoundXmlPath()
        {
            return this.m_soundXml;
        }

        /// <summary>
        /// Returns the path to a preset XML that should be loaded in the RAVE asset manager to configure wave slots.
        /// </summary>
        /// <returns></returns>
        public string GetPresetPath()
        {
            return this.m_presetPath;
        }

        /// <summary>
        /// Returns a list of path elements in waverefs that should be excluded from asset manager calls.
        /// </summary>
        /// <returns></returns>
        public List<string> WaveRefsToSkip()
        {
            return this.m_waveRefsToSkip;
        }

        /// <summary>
        /// Constructs an audPlatformSetting from configuration data stored in the given XML node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static PlatformSetting ParsePlatformSetting(XmlNode node)
        {
            // Each case assigns its property, so a repeated child element overwrites the earlier
            // value. Unknown child elements are ignored.
            PlatformSetting setting = new PlatformSetting();
            // The name attribute is required. Without it, the indexer returns null and .Value
            // throws.
            setting.Name = node.Attributes["name"].Value;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Tag":
                        setting.PlatformTag = childNode.InnerText;
                        break;
                    case "BigEndian":
                        setting.IsBigEndian = ParseBoolValue(childNode);
                        break;
                    case "BuildOutput":
                        setting.BuildOutput = childNode.InnerText;
                        break;
                    case "LiveOutput":
                        setting.LiveOutput = childNode.InnerText;
                        break;
                    case "BuildInfo":
                        setting.BuildInfo = childNode.InnerText;
                        break;
                    case "WaveMemory":
                        // int.Parse throws FormatException on empty or non-numeric text, and
                        // OverflowException above Int32.MaxValue.
                        setting.MaxWaveMemory = int.Parse(childNode.InnerText);
                        break;
                    case "BuildEnabled":
                        setting.BuildEnabled = ParseBoolValue(childNode);
                        break;
                    case "GetLatestEnabled":
                        setting.GetLatestEnabled = ParseBoolValue(childNode);
                        break;
                    case "AlignmentSamples":
                        setting.AlignmentSamples = int.Parse(childNode.InnerText);
                        break;
                    case "Encoder":
                        setting.Encoder = childNode.InnerText;
                        break;
                    case "StreamingPacketBytes":
                        setting.StreamingPacketBytes = int.Parse(childNode.InnerText);
                        break;

                }
            }
            return setting;
        }

        /// <summary>
        /// Parses the given XmlNode that contains server path configuration data, and
        /// sets local variables for the paths values as appropriate.
        /// </summary>
        /// <param name="node"></param>
        private void ParseAssetPaths(XmlNode node)
        {
            // Elements that are not given leave their fields null. A repeated element keeps the
            // last value in document order.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "AssetServer":
                        this.m_assetServer = childNode.InnerText;
                        break;
                    case "AssetProject":
                        this.m_assetProject = childNode.InnerText;
                        break;
                    case "SoundXml":
                        this.m_soundXml = childNode.InnerText;
                        break;
                    case "WaveInput":
                        this.m_waveInput = childNode.InnerText;
                        break;
                    case "WaveSlotSettings":
                        this.m_waveSlotSettings = childNode.InnerText;
                        break;
                    default:
                        break;
                }
            }
        }

        private void ParseBatchBuilds(XmlNode node)
        {
            // Creating the list again means a second BatchBuilds element replaces the earlier one
            // instead of being merged with it.
            BatchBuilds = new List<audBuildSet>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "BuildSet")
                {
                    BatchBuilds.Add(new audBuildSet(childNode));
                }
            }
        }

        private void ParseBuildModules(XmlNode node)
        {
            // Only direct BuildModule children are kept. The nodes themselves are stored, and
            // their content is read later by the consumer.
            BuildModules = node.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "BuildModule").ToArray();
        }

        /// <summary>
        /// Parses an XML node containing build pipeline configuration data and initializes the
        /// local variables that control the build process.
        /// </summary>
        /// <param name="node"></param>
        private void ParseBuildPipeline(XmlNode node)
        {
            // All three lists are recreated, so they are empty rather than null when the pipeline
            // element has no builders. Within each list, builders keep their document order, and
            // that order is the order in which they run.
            this.m_preBuilderList = new ArrayList();
            this.m_builderList = new ArrayList();
            this.m_postBuilderList = new ArrayList();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "PreBuilder":
                        {
                            this.m_preBuilderList.Add(new audBuildComponent(childNode));
                            break;
                        }
                    case "Builder":
                        {
                            this.m_builderList.Add(new audBuildComponent(childNode));
                            break;
                        }
                    case "PostBuilder":
                        {
                            this.m_postBuilderList.Add(new audBuildComponent(childNode));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Parses an XML node containing local path and build server configuration data
        /// and initializes the local variables that control the build process.
        /// </summary>
        /// <param name="node"></param>
        private void ParseBuildServer(XmlNode node)
        {
            // The last value wins for repeated elements. ServerPort stays 0 and EnableEncryption
            // stays false when they are absent.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Path":
                        {
                            this.m_buildPath = childNode.InnerText;
                        }
                        break;
                    case "BuildToolsPath":
                        {
                            this.m_buildToolsPath = childNode.InnerText;
                        }
                        break;
                    case "ServerHost":
                        {
                            this.m_serverHost = childNode.InnerText;
                        }
                        break;
                    case "ServerPort":
                        {
                            // Throws on non-numeric text. The value is not checked against the
                            // valid TCP port range of 0 to 65535.
                            this.m_serverPort = int.Parse(childNode.InnerText);
                        }
                        break;
                    case "AssetUser":
                        {
                            this.m_buildAssetUser = childNode.InnerText;
                        }
                        break;
                    case "AssetPassword":
                        {
                            this.m_buildAssetPassword = childNode.InnerText;
                        }
                        break;
                    case "AssetClient":
                        {
                            this.m_buildAssetClient = childNode.InnerText;
                        }
                        break;
                    case "EnableEncryption":
                        {
                            this.m_shouldEncrypt = ParseBoolValue(childNode);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void ParseMetadataCompilerJitPaths(XmlNode node)
        {
            var metadataCompilerJitPaths = node.ChildNodes.Cast<XmlNode>()
                .Where(childNode => childNode.Name == "MetadataCompilerJitPath")
                .Select(childNode => childNode.InnerText).ToArray();
            // Assigned only when at least one path was found, so an empty element does not clear
            // paths set by an earlier MetadataCompilerJitPaths element.
            if (metadataCompilerJitPaths.Length > 0)
                MetadataCompilerJitPaths = metadataCompilerJitPaths;
        }

        /// <summary>
        /// Parses an XML node containing speaker and dialogue metadata settings.
        /// </summary>
        /// <param name="node"></param>
        private void ParseMetadataSettings(XmlNode node)
        {
            // The lists are local, so the arrays exposed later are always non-null after this
            // runs, even when they are empty.
            List<audMetadataFile> metadataList = new List<audMetadataFile>();
            List<audMetadataType> typeList = new List<audMetadataType>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "MetadataFile":
                        {
                            metadataList.Add(new audMetadataFile(childNode));
                            break;
                        }
                    case "MetadataType":
                        {
                            typeList.Add(new audMetadataType(childNode));
                            break;
                        }
                    case "MetadataCompilerPath":
                        {
                            this.m_metadataCompilerPath = childNode.InnerText;
                            break;
                        }
                    case "BackupWorkingPath":
                        {
                            this.m_backupWorkingPath = childNode.InnerText;
                            break;
                        }
                    // JIT paths are nested one level deeper and are handled by their own parser.
                    case "MetadataCompilerJitPaths":
                        ParseMetadataCompilerJitPaths(childNode);
                        break;
                }
            }
            this.m_metadataSettings = metadataList.ToArray();
            this.m_metatdataTypes = typeList.ToArray();
        }

        private void ParsePedVoices(XmlNode node)
        {
            // The list is appended to, not replaced, so several PedVoiceSettings elements add up
            // in document order.
            if (this.m_pedVoiceSettings == null)
            {
                this.m_pedVoiceSettings = new List<audPedVoiceSettings>();
            }
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // Every child node is taken, whatever its name. Comments and text nodes inside the
                // element also become entries whose fields are null.
                this.m_pedVoiceSettings.Add(new audPedVoiceSettings(childNode));
            }
        }

        private void ParsePlaceholderSpeechGeneration(XmlNode node)
        {
            // Either path stays null when its element is missing. A second
            // PlaceholderSpeechGenerationSettings element replaces the whole settings object.
            string outputPath = null;
            string characterVoiceConfigPath = null;

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "DialoguePath":
                        outputPath = child.InnerText;
                        break;
                    case "CharacterVoiceConfig":
                        characterVoiceConfigPath = child.InnerText;
                        break;
                }
            }

            PlaceholderSpeechGenerationSettings = new audPlaceholderSpeechGenerationSettings(outputPath, characterVoiceConfigPath);
        }

        private void ParseRavePlugins(XmlNode node)
        {
            // Only direct Plugin children are kept, and they keep their document order.
            this.m_ravePlugins = node.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "Plugin").ToArray();
        }

        /// <summary>
        /// Parses a set of XML nodes containing wave attributes and their valid values, and
        /// initializes local variables with the parsed values.
        /// </summary>
        /// <param name="node"></param>
        private void ParseWaveAttributes(XmlNode node)
        {
            List<string> waveAttributeList = new List<string>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    // The order of wave attributes follows the document. GetWaveAttributes returns
                    // an empty array when the element has none.
                    case "WaveAttribute":
                        waveAttributeList.Add(childNode.InnerText);
                        break;
                    case "PresetPath":
                        try
                        {
                            this.m_presetPath = childNode.InnerText;
                        }
                        catch (Exception)
                        {

                        }
                        break;
                    default:
                        break;
                }
            }
            this.m_waveAttributes = waveAttributeList.ToArray();
        }

        /// <summary>
        /// Parses a list of path elements in waverefs that should be excluded from asset manager calls
        /// </summary>
        /// <param name="node"></param>
        private void ParseWaveRefs(XmlNode node)
        {
            // The list is recreated, so only the last WaveRefs element counts. The list is null
            // when there is no WaveRefs element at all.
            this.m_waveRefsToSkip = new List<string>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == "Skip")
                {
                    this.m_waveRefsToSkip.Add(childNode.InnerText);
                }
            }
        }

        private void ParseWaveSlotSettings(XmlNode node)
        {
            // Every child must carry a platform attribute. A missing attribute throws
            // NullReferenceException, and a repeated platform makes Dictionary.Add throw
            // ArgumentException.
            m_staticWaveSlotSettings = new Dictionary<string, string>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                m_staticWaveSlotSettings.Add(childNode.Attributes["platform"].Value, childNode.InnerText);
            }
        }

        private void ParseWavePackGroupsSettings(XmlNode node)
        {
            // Each child is one group, and each grandchild's text is one member. For example, two
            // children holding 3 and 2 items give [[a,b,c],[d,e]]. Item element names are not
            // checked.
            WavePackGroups = new List <IList<string>>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                var items = new List<string>();
                // The group is added before it is filled. Because the list is added by reference,
                // the order has no effect on the result.
                WavePackGroups.Add(items);
                items.AddRange(childNode.ChildNodes.Cast<XmlNode>().Select((itemNode) => itemNode.InnerText));           
            }
        }

        /// <summary>
        /// Parses a set of XML nodes containing platform setting values and instantiates a platform setting using the
        /// parsed values.
        /// </summary>
        /// <param name="node"></param>
        private void ParsePlatformSettings(XmlNode node)
        {
            this.m_platformSettings = new ArrayList();
            // Children that are not Platform elements, including comments, are skipped.
            foreach (XmlNode childNode in node)
            {
                if (childNode.Name == "Platform")
                {
                    this.m_platformSettings.Add(ParsePlatformSetting(childNode));
                }
            }
            // The first Platform in document order becomes the default. With no Platform element,
            // indexing the empty list throws ArgumentOutOfRangeException and the load fails.
            this.m_currentPlatform = (PlatformSetting)this.m_platformSettings[0];
        }

        /// <summary>
        /// Replaces occurances of the {PLATFORM} variable in the given path with the tag for the currently
        /// set platform, and returns the transformed path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string ResolvePath(string path)
        {
            string resolvedPath = path;
            // The token match ignores case, but when the token is found the whole returned path is
            // upper-cased. For example, "x/{platform}/y" with tag "PS3" becomes "X/PS3/Y". Paths
            // without the token come back unchanged, with their case kept.
            if (resolvedPath.ToUpper().Contains("{PLATFORM}"))
            {
                resolvedPath = resolvedPath.ToUpper().Replace("{PLATFORM}", this.m_currentPlatform.PlatformTag);
            }
            return resolvedPath;
        }

        /// <summary>
        /// Sets the platform settings to use as default for the tool.
        /// </summary>
        /// <param name="s"></param>
        public void SetCurrentPlatform(PlatformSetting s)
        {
            this.m_currentPlatform = s;
        }

        /// <summary>
        /// Sets the current platform setting to the platform that has the given tag value.
        /// </summary>
        /// <param name="platformTag">A platform tag used to identify a platform to target with the current build.</param>
        /// <returns>TRUE if the platform tag is a valid one set in the platform settings, FALSE if it is not</returns>
        public bool SetCurrentPlatformByTag(string platformTag)
        {
            // The tag comparison is exact and case-sensitive. On a miss, the current platform is
            // left as it was.
            foreach (PlatformSetting setting in this.m_platformSettings)
            {
                if (setting.PlatformTag == platformTag)
                {
                    this.SetCurrentPlatform(setting);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Discovers valid project settings and parses them from the XML file at the given settings file path,
        /// and initializes the local variables with project configuration values.
        /// </summary>
        /// <param name="projectSettingsPath">Path to the project settings file containing the project configuration.</param>
        /// <returns>TRUE if settings are found for the given file name, FALSE otherwise.</returns>
        public bool LoadSettings(string projectSettingsPath)
        {
            // Path is recorded before loading, so it is set even when the load fails or throws.
            this.Path = projectSettingsPath;

            XmlDocument document = new XmlDocument();
            // XmlDocument.Load throws on a missing file or malformed XML. Those exceptions are not
            // turned into a false return.
            document.Load(projectSettingsPath);
            if (document.DocumentElement.Name != "ProjectSettings" || document.DocumentElement.Attributes["name"] == null)
            {
                return false;
            }
            this.m_projectName = document.DocumentElement.Attributes["name"].Value;

            // Sections are handled in document order, and unknown elements are ignored. A section
            // that appears twice is parsed again. Depending on its parser, it either replaces the
            // earlier result or adds to it.
            foreach (XmlNode childNode in document.DocumentElement.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "PlatformSettings":
                        ParsePlatformSettings(childNode);
                        break;

                    case "AssetPaths":
                        ParseAssetPaths(childNode);
                        break;

                    case "StaticWaveSlotSettings":
                        ParseWaveSlotSettings(childNode);
                        break;

                    case "BuildServer":
                        ParseBuildServer(childNode);
                        break;

                    case "BuildPipeline":
                        ParseBuildPipeline(childNode);
                        break;

                    case "WaveAttributes":
                        ParseWaveAttributes(childNode);
                        break;

                    case "MetadataSettings":
                        ParseMetadataSettings(childNode);
                        break;

                    case "RAVEPlugins":
                        ParseRavePlugins(childNode);
                        break;
                    case "BuildModules":
                        ParseBuildModules(childNode);
                        break;
                    case "WaveRefs":
                        ParseWaveRefs(childNode);
                        break;
                    case "Use3ByteNameTableOffset":
                        // This defaults to true when the element is absent, so the element is
                        // needed only to turn three-byte offsets off.
                        m_use3ByteNameTableOffset = ParseBoolValue(childNode);
                        break;
                    case "DefaultModelPath":
                        DefaultModelPath = childNode.InnerText;
                        break;
                    case "PedVoiceSettings":
                        ParsePedVoices(childNode);
                        break;
                    case "BatchBuilds":
                        ParseBatchBuilds(childNode);
                        break;

                    case "PlaceholderSpeechGenerationSettings":
                        ParsePlaceholderSpeechGeneration(childNode);
                        break;

                    case "GlobalVariablesList":
                        GlobalVariablesList = childNode.InnerText;
                        break;

                    case "AudioDataBuilderSettings":
                        AudioDataBuilderSettings = new audDataBuilderSettings(childNode);
                        break;
                    case "FailBuildAtStage":
                        FailBuildAtStage = childNode.InnerText;
                        break;
					case "WaveGestureContextList":
                        WaveGestureContextList = childNode.InnerText;
                        break;
                    case "P4vPath":
                        P4vPath = childNode.InnerText;
                        break;
                    case "WaveSlotChecker":
                        WaveSlotCheckerSettings = new WaveSlotCheckerSettings(childNode);
                        break;
                    case "WavePackGroups":
                        ParseWavePackGroupsSettings(childNode);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// With ConditionalAttribute, calls to these methods are removed unless DEBUG is defined
        /// where they are called.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugPrintSettings()
        {
        }

        [Conditional("DEBUG")]
        public void DebugPrintPlatformSettings()
        {
            foreach (PlatformSetting setting in this.m_platformSettings)
            {
            }
        }

        [Conditional("DEBUG")]
        public void DebugPrintBuildServer()
        {
        }

        [Conditional("DEBUG")]
        public void DebugPrintAssetPaths()
        {
        }

        /// <summary>
        /// Returns a flag inidicating whether or not the current platform build is using wav files in big endian format.
        /// </summary>
        /// <returns></returns>
        public bool IsBigEndian()
        {
            return this.m_currentPlatform.IsBigEndian;
        }

        /// <summary>
        /// Returns the platform tag of the current platform settings
        /// </summary>
        /// <returns></returns>
        public string GetPlatformTag()
        {
            return this.m_currentPlatform.PlatformTag;
        }

    }
}
