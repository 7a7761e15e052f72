/*
 * Starts the editor: app_Startup opens the log, gets a project and asset manager from the project
 * loader, then runs LoadProject behind a splash screen before showing the main window. LoadProject
 * syncs object data, tools, build info and per-platform builds, checks the running build is
 * current, and then loads type definitions, generated metadata, templates and objects into shared
 * bank managers before computing references. State is shared through the static RaveInstance and
 * Configuration members, so the order matters: type definitions and the XmlBankCompiler must exist
 * before any bank manager is built. On exit, the remote control is stopped and the asset manager
 * is disconnected, but only if startup got far enough to create them.
 */
using System;
using System.Windows;
using rage;
using rage.ToolLib;
using rage.ToolLib.Logging;
using Rave.Metadata;
using Rave.Utils;
using Rave.Utils.DataTools;
using Rave.TypeDefinitions;
using Rave.Instance;
using ProjectLoader2;
using System.Collections.Generic;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Renderers;
using Rave.ObjectBrowser.Infrastructure;
using Rave.TemplateBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure;
using Rave.Plugins;
using Rave.RemoteControl;
using System.IO;
using Rave.Controls.Forms.Popups;
using Solvitra.AssetManager.Interfaces;
using System.Text;
using System.Linq;
using Rave.AssetManager.Infrastructure.Interfaces;
using System.Threading;
using System.Reflection;
using Rave.AssetManager;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Types;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Infrastructure.Enums;

namespace Rave
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the Startup event, so the assembly resolve hook and the static Instance are
        /// already in place before any project code runs.
        /// </summary>
        public App()
        {
            // Windows Forms dialogs such as the splash screen and project loader run inside this
            // WPF application, so visual styles must be turned on before any of them is created.
            System.Windows.Forms.Application.EnableVisualStyles();

            // Lets assemblies that normal probing cannot find be loaded from the configured
            // metadata compiler folders.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
            App.Instance = this;
            // Created here without a backing manager; app_Startup gives it the project loader's
            // asset manager through SetAssetManager.
            RaveInstance.RaveAssetManager = new RaveAssetManager();
        }

        /// <summary>
        /// Created only at the end of a successful LoadProject.
        /// </summary>
        private AutoSave.AutoSave autoSave;

        public static App Instance { get; private set; }

        /// <summary>
        /// Assigned only in LoadProject; app_Startup reads its window handle and shows it once
        /// loading succeeds.
        /// </summary>
        public MainWindow MainWindow { get; private set; }

        /// <summary>
        /// Get the latest build(s) based off the given platform, or "All Platforms" for everything
        /// </summary>
        /// <returns>Returns false if the users wants to cancel the operation</returns>
        public static bool GetLatestRuntimeData(string platform, out string result)
        {
            // Returns false at the first platform that fails and is not recovered. In that case,
            // result holds only that platform's error and the remaining platforms are not synced.
            ErrorManager.WriteToLog("Info", "Getting latest runtime data");

            result = String.Empty;

            foreach (PlatformSetting platformSetting in Configuration.PlatformSettings)
            {
                // A setting is processed if its tag equals platform, or if platform is "All
                // Platforms" and the setting has GetLatestEnabled. For example, "PC" syncs the PC
                // setting even when it is disabled and skips PS3, while "All Platforms" syncs only
                // the enabled settings.
                if (platformSetting.PlatformTag != platform
                        && ((!platformSetting.GetLatestEnabled) || platform != "All Platforms"))
                {
                    continue;
                }

                try
                {
                    RaveInstance.AssetManager.GetLatest(platformSetting.BuildOutput, false);

                    // On success a line is appended for each platform, so result collects one
                    // entry per synced platform.
                    result += platformSetting.PlatformTag + Environment.NewLine + " Get Latest Succeeded" + Environment.NewLine;
                }
                catch (Exception e)
                {
                    string errorString = platformSetting.PlatformTag + Environment.NewLine + e.Message + Environment.NewLine;

                    // On failure the user is asked whether to force sync; Yes is the default
                    // button.
                    MessageBoxResult forceRes
                        = MessageBox.Show(
                            string.Format("Failed to get the latest data from Perforce would you like to force sync?{0}{1}{2}",
                                            Environment.NewLine,
                                            Environment.NewLine,
                                            errorString),
                                            "Sync Failed",
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Error,
                                            MessageBoxResult.Yes);

                    if (forceRes == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // The forced sync is tried only once; if it throws, the method gives
                            // up.
                            RaveInstance.AssetManager.GetLatestForceErrors(platformSetting.BuildOutput);
                            result += platformSetting.PlatformTag + Environment.NewLine + " Get Latest Succeeded" + Environment.NewLine;
                        }
                        catch (Exception e2)
                        {
                            // This assigns rather than appends, so any earlier success lines are
                            // dropped and the caller sees only this platform's error.
                            result = platformSetting.PlatformTag + Environment.NewLine + e2.Message + Environment.NewLine;
                            return false;
                        }
                    }
                    else
                    {
                        // Declining the force sync returns the original error and stops processing
                        // the remaining platforms.
                        result = errorString;
                        return false;
                    }
                }
            }

            // Also returns true with an empty result when no setting matched the platform.
            return true;
        }

        public void GenerateMetadata()
        {
            frmSplashScreen.SetText("Generating auto-generated data");
            // Polling starts only after generation has been requested. The lock shows that
            // PendingMetadataFiles is shared with the generation work, so each emptiness check is
            // made under that lock.
            MetadataUtils.RunMetadataGeneration(true);
            while (true)
            {
                lock (MetadataUtils.PendingMetadataFiles)
                {
                    // The loop ends only when the pending collection is empty; if it never
                    // empties, startup waits here forever.
                    if (!MetadataUtils.PendingMetadataFiles.Any())
                    {
                        break;
                    }
                }

                // Pumps Windows Forms messages so the splash screen stays responsive, then waits
                // 50 ms before checking again.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public void LoadTypeDefinitions()
        {
            ErrorManager.WriteToLog("Info", "Loading object type definitions");
            frmSplashScreen.SetText("Loading object type definitions");

            // One TypeDefinitions entry is kept for each metadata type, keyed by the configured
            // type name.
            foreach (audMetadataType type in Configuration.MetadataTypes)
            {
                List<string> paths = new List<string>();

                foreach (audObjectDefinition objectDefinitionFile in type.ObjectDefinitions)
                {
                    // The paths are built by plain concatenation, so ObjectXmlPath must already
                    // end with a directory separator.
                    paths.Add(Configuration.ObjectXmlPath + objectDefinitionFile.DefinitionsFile);
                }

                if (RaveInstance.AllTypeDefinitions.ContainsKey(type.Type))
                {
                    // If this type is already registered, its existing instance reloads the files
                    // instead of being replaced.
                    RaveInstance.AllTypeDefinitions[type.Type].Load(paths.ToArray());
                }
                else
                {
                    // A new entry also takes the type's schema path.
                    var typeDefinitions = new TypeDefinitions.TypeDefinitions(paths.ToArray(), type.SchemaPath);
                    RaveInstance.AllTypeDefinitions.Add(type.Type, typeDefinitions);
                }
            }

            // Create an xml bank metadata compiler
            var log = new XmlLog(new NullLogWriter(), new ContextStack(), "MetadataCompilerOutput");
            // This compiler must exist before LoadTemplateData and LoadObjectData run, because
            // every XmlBankManager is built from its MetadataManagers. Its log goes to a
            // NullLogWriter.
            RaveInstance.XmlBankCompiler = new XmlBankMetaDataCompiler(log, Configuration.ProjectSettings);
        }

        public void OnObjectSelect(IObjectInstance objectInstance)
        {
            // A null selection is ignored.
            if (null != objectInstance)
            {
                // The type and name strings are wrapped in Hash values, and their Key values are
                // what the remote control receives.
                rage.ToolLib.Hash objectType = new rage.ToolLib.Hash { Value = objectInstance.Type };
                rage.ToolLib.Hash objectName = new rage.ToolLib.Hash { Value = objectInstance.Name };
                RaveInstance.RemoteControl.ViewObject(objectType.Key, objectName.Key);
            }
        }

        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // No configured paths means the hook does nothing and .NET reports the failure as
            // usual.
            var paths = Configuration.MetadataCompilerJitPaths;
            if (null != paths)
            {
                var assemblyName = new AssemblyName(args.Name);
                foreach (var root in paths)
                {
                    var path = Path.Combine(root, assemblyName.Name + ".dll");
                    if (File.Exists(path))
                    {
                        // The first root that holds a matching file wins, and it is loaded from
                        // that exact path.
                        return Assembly.LoadFile(path);
                    }
                }
            }
            // Returning null tells the runtime this handler could not supply the assembly.
            return null;
        }

        private static bool GetLatestLiveData(string platform, out string result)
        {
            // Uses the same platform filter as GetLatestRuntimeData, but with no force sync
            // prompt.
            result = String.Empty;

            foreach (PlatformSetting platformSetting in Configuration.PlatformSettings)
            {
                if (platformSetting.PlatformTag != platform
                    && ((!platformSetting.GetLatestEnabled) || platform != "All Platforms"))
                {
                    continue;
                }

                try
                {
                    ErrorManager.WriteToLog("Info", "Getting latest live data", platformSetting.Name);
                    // A platform with no LiveOutput is skipped without adding a line to result.
                    if (null != platformSetting.LiveOutput)
                    {
                        RaveInstance.AssetManager.GetLatest(platformSetting.LiveOutput, false);
                        result += platformSetting.PlatformTag + Environment.NewLine + " Get Latest Succeeded" + Environment.NewLine;
                    }
                }
                catch (Exception e)
                {
                    // The first failure replaces result with that platform's error and stops the
                    // loop.
                    result = platformSetting.PlatformTag + Environment.NewLine + e.Message + Environment.NewLine;
                    return false;
                }
            }

            return true;
        }

        private static void GrabLatestBuildByPlatform(string platform)
        {
            ErrorManager.WriteToLog("Info", "Getting latest build", platform);
            // Runtime data is synced before live data; if the runtime sync fails, live data is not
            // requested.
            frmSplashScreen.SetText("Getting latest runtime data for " + platform);

            string result;
            // A false result becomes an ApplicationException carrying the error text. It
            // propagates out of LoadProject to app_Startup, which logs it and exits with code 1.
            if (!GetLatestRuntimeData(platform, out result))
                throw new ApplicationException(result);

            frmSplashScreen.SetText("Getting latest live data for " + platform);
            if (!GetLatestLiveData(platform, out result))
                throw new ApplicationException(result);
        }

        /// <summary>
        /// Ensures the latest version of RAVE exists.
        /// </summary>
        /// <returns></returns>
        private static bool HaveLatestVersions()
        {
            ErrorManager.WriteToLog("Info", "Check RAVE version");
            frmSplashScreen.SetText("Checking RAVE version");

            IAssetManager assetManager = RaveInstance.AssetManager;

            // Get the path to the metadata compiler tool.
            string metadataCompilerFileName = Configuration.MetadataCompilerPath;

            // The compiler folder is force synced only when the compiler path is tracked by the
            // asset manager.
            if (assetManager.ExistsAsAsset(metadataCompilerFileName))
            {
                // Use the user's local machines metadata compiler folder name to put the downloaded build into.
                string buildFolder = Path.GetDirectoryName(metadataCompilerFileName) + "\\";

                // The local folder path, with a trailing backslash, is turned into a depot path
                // before the sync.
                buildFolder = assetManager.GetDepotPath(buildFolder);

                // Get the latest given path along with forcing the update.
                // This way custom build files will not override the latest.
                try
                {
                    assetManager.GetLatestForceErrors(buildFolder);
                }
                catch (Exception e)
                {
                    // A failed sync is reported but does not stop the version check.
                    ErrorManager.HandleError("Failed to get latest version of RAVE: " + e.Message);
                }
            }

            // Query the current path
            Uri currentAssemblyUri = new Uri(System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase);
            // CodeBase is a file URI, so LocalPath turns it back into a normal file system path.
            string currentAssemblyPath = currentAssemblyUri.LocalPath;

            // Check if the local build file exists on the server.
            if (assetManager.ExistsAsAsset(currentAssemblyPath))
            {
                string folderPath = Path.GetDirectoryName(currentAssemblyPath) + "\\";

                // Query the server to see if the local build matches the server's.
                if (!assetManager.HaveLatest(folderPath))
                {
                    // An outdated build only shows a message and returns false. LoadProject then
                    // returns false, and app_Startup shuts down.
                    ErrorManager.WriteToLog("Warning", "RAVE out of date");

                    StringBuilder versionMessage = new StringBuilder();
                    versionMessage.Append("There is a newer version of Rave available at:");
                    versionMessage.Append(Environment.NewLine);
                    versionMessage.Append(folderPath);
                    versionMessage.Append(Environment.NewLine);
                    versionMessage.Append(Environment.NewLine);
                    versionMessage.Append("Please get the latest version from Perforce...");

                    ErrorManager.HandleInfo(versionMessage.ToString());

                    // Let the user know the dated version of Rave to confirm intention.
                    return false;
                }
            }

            // Also returns true when the running build is not tracked as an asset, because no
            // comparison is possible.
            return true;
        }

        private void GrabLatestObjectData()
        {
            ErrorManager.WriteToLog("Info", "Getting latest object data");

            frmSplashScreen.SetText("Getting latest object data");
            // Any failure here is not caught, so it aborts LoadProject.
            RaveInstance.AssetManager.GetLatest(Configuration.ObjectXmlPath, false);
        }

        private void GrabLatestTools()
        {
            ErrorManager.WriteToLog("Info", "Getting latest tools");

            var toolPath = Configuration.WaveBuildToolsPath;
            // A project with no wave build tools path skips this step.
            if (null != toolPath)
            {
                frmSplashScreen.SetText("Getting latest build tools");
                RaveInstance.AssetManager.GetLatest(toolPath, false);
            }
        }

        private void GrabLatestBuildInfo()
        {
            // Unlike the per-platform build sync, this runs for every platform setting without
            // checking GetLatestEnabled.
            foreach (var platform in Configuration.PlatformSettings)
            {
                ErrorManager.WriteToLog("Info", "Getting latest build info for " + platform.Name);
                frmSplashScreen.SetText("Getting latest build info for " + platform.Name);
                try
                {
                    RaveInstance.AssetManager.GetLatest(platform.BuildInfo, false);
                }
                catch (Exception e)
                {
                    string errorString = platform.PlatformTag + Environment.NewLine + e.Message + Environment.NewLine;

                    MessageBoxResult result
                        = MessageBox.Show(
                            string.Format("Failed to get the latest data from Perforce would you like to force sync?{0}{1}{2}",
                                            Environment.NewLine,
                                            Environment.NewLine,
                                            errorString),
                                            "Sync Failed",
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Error);

                    if (result != MessageBoxResult.Yes)
                    {
                        // Declining the force sync throws a plain Exception with the error text.
                        // app_Startup catches it and exits with code 1.
                        throw new Exception(errorString);
                    }

                    try
                    {
                        RaveInstance.AssetManager.GetLatestForceErrors(platform.BuildInfo);
                    }
                    catch (Exception e2)
                    {
                        // A failed force sync also aborts startup, through an
                        // ApplicationException.
                        throw new ApplicationException(platform.PlatformTag + Environment.NewLine + e2.Message + Environment.NewLine);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the latest builds based off of the project settings.
        /// </summary>
        private void GrabLatestBuilds(audProjectEntry project)
        {
            // Each flag is checked on its own, so any combination of PS3, XBOX360 and PC is
            // synced, in that order.
            if (project.GrabLatestPS3)
            {
                GrabLatestBuildByPlatform("PS3");
            }

            if (project.GrabLatestX360)
            {
                GrabLatestBuildByPlatform("XBOX360");
            }

            if (project.GrabLatestPC)
            {
                GrabLatestBuildByPlatform("PC");
            }
        }

        /// <summary>
        /// Update  project settings based off of the given project.
        /// </summary>
        private bool LoadProject(audProjectEntry project)
        {
            frmSplashScreen.SetText("Loading Project Settings");

            ErrorManager.WriteToLog("Info", "Loading Project Settings");

            // The project must be initialised before its settings can be loaded. If loading the
            // settings fails, the method returns false before anything is synced.
            Configuration.InitProject(project);

            // Load all other project data now that perforce is set up
            if (!Configuration.LoadProjectSettings())
                return false;
            // All of these syncs run before any data is read from disk, so the loads below see the
            // synced files.
            GrabLatestObjectData();
            GrabLatestTools();

            GrabLatestBuildInfo();

            // Update the project build paths per platform. 
            GrabLatestBuilds(project);

            // load up the remote control
            RaveInstance.RemoteControl = new RemoteControl.RemoteControl();

            // Test we have the latest versions of RAVE.
            if (!HaveLatestVersions())
                return false;

            // Make sure we have a valid path to the plugin directory.
            if (null != Configuration.RavePlugins)
            {
                // Without a plugin path, PluginManager is not assigned here.
                RaveInstance.PluginManager = new PluginManager(Configuration.RavePlugins);
            }

            // Load type definitions for the current project.
            LoadTypeDefinitions();

            // Runs after the type definitions and the compiler are in place, and before any banks
            // are loaded.
            GenerateMetadata();

            // Templates are loaded first, so their bank managers sit under "_TEMPLATE" keys next
            // to the object managers added by LoadObjectData.
            LoadTemplateData();
            LoadObjectData();

            // Create the rolloff curve list first, as it's used to compute references
            ErrorManager.WriteToLog("Info", "Initializing rolloff curves list");
            if (RaveInstance.AllBankManagers.ContainsKey("CURVES"))
            {
                // If there is no CURVES manager, TypeUtils.RolloffCurves is left as it was.
                TypeUtils.RolloffCurves = RaveInstance.AllBankManagers["CURVES"].FindObjectBankByName("ROLLOFF_CURVES");
            }

            ErrorManager.WriteToLog("Info", "Computing bank references");
            // References are computed for every bank manager, template managers included.
            foreach (var kvp in RaveInstance.AllBankManagers)
            {
                var typeName = kvp.Key;
                var dataManager = kvp.Value;

                frmSplashScreen.SetText("Computing " + typeName + " references");
                dataManager.ComputeReferences();
            }
            // The main window is created only after all data and references are ready.
            MainWindow = new MainWindow();
            MainWindow.LoadProject(project);

            ErrorManager.WriteToLog("Info", "Starting remote control");
            // The remote control is created earlier so that version checks and loading can refer
            // to it, but it is started only after the main window exists.
            RaveInstance.RemoteControl.Start();

            autoSave = new AutoSave.AutoSave();
            // Any autosaved state is restored before periodic autosaving starts.
            autoSave.RunAutoRestore();
            autoSave.Start();

            return true;
        }

        private void LoadTemplateData()
        {
            foreach (audMetadataType type in Configuration.MetadataTypes)
            {
                // Types with no TemplatePath get no template bank manager.
                if (type.TemplatePath != null)
                {
                    ErrorManager.WriteToLog("Info", "Loading templates", type.Type);

                    frmSplashScreen.SetText("Loading " + type.Type + " templates");

                    // For example, type "Sounds" becomes "SOUNDS_TEMPLATE", so it does not clash
                    // with the "SOUNDS" key used for that type's objects.
                    string typeName = type.Type.ToUpper() + "_TEMPLATE";
                    var bankManager = new Rave.Types.ObjectBanks.XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers);
                    var path = Path.Combine(Configuration.ObjectXmlPath, type.TemplatePath);

                    // Initialize the bank manager with the object banks
                    bankManager.LoadBanks(path, string.Empty, type.Type.ToUpper(), RaveInstance.AllTypeDefinitions[type.Type], BankTypes.Template);
                    RaveInstance.AllBankManagers.Add(typeName, bankManager);

                    // Load the template data into the MDC
                    var metadataCompiler = RaveInstance.XmlBankCompiler.MetadataManagers[type.Type.ToUpper()].Compiler;

                    // start by clearing any previously loaded templates ...
                    metadataCompiler.ClearTemplates();
                    foreach (var bank in bankManager.Banks)
                    {
                        // Banks with no document or no root element are skipped; the others are
                        // converted to XDocument for the compiler.
                        if (null != bank.Document && null != bank.Document.DocumentElement)
                        {
                            metadataCompiler.LoadTemplates(bank.Document.ToXDoc());
                        }
                    }
                }
            }
        }

        private void LoadObjectData()
        {
            foreach (audMetadataFile file in Configuration.MetadataFiles)
            {
                // Files not shown in the browser get no lookup table and no banks.
                if (!file.ShowInBrowser)
                    continue;

                ErrorManager.WriteToLog("Info", "Loading objects", file.Type);

                frmSplashScreen.SetText("Loading " + file.Type + " objects");

                string typeName = file.Type.ToUpper();
                // Each lookup table is keyed by upper-cased type and episode. Names in it are
                // compared case-insensitively; this method registers it empty and does not fill
                // it.
                var objectLookupKey = new ObjectLookupId(typeName, file.Episode);
                Dictionary<string, IObjectInstance> objectLookupTable = new Dictionary<string, IObjectInstance>(StringComparer.InvariantCultureIgnoreCase);
                RaveInstance.ObjectLookupTables.Add(objectLookupKey, objectLookupTable);

                // Files of the same type share one bank manager, which is created on the first
                // file and reused for later ones.
                if (!RaveInstance.AllBankManagers.ContainsKey(typeName))
                {
                    RaveInstance.AllBankManagers.Add(typeName, new Rave.Types.ObjectBanks.XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers));
                }

                // Initialize the bank manager with the object banks
                RaveInstance.AllBankManagers[typeName].LoadBanks(Configuration.ObjectXmlPath + file.DataPath, file.Episode.ToUpper(),
                    typeName, RaveInstance.AllTypeDefinitions[typeName], BankTypes.Object);
            }
        }

        private void app_Startup(object sender, StartupEventArgs eventArgs)
        {
            // The log is set up first so every later step, including the project loader, can write
            // to it.
            ErrorManager.Init(Configuration.LogDirectoryPath);
            ErrorManager.WriteToLog("Info", "RAVE launched");

            audProjectEntry project;
            try
            {
                string projectListPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Rave\\ProjectList.xml";
                using (frmProjectLoader projectLoader = new frmProjectLoader(projectListPath))
                {
                    // The dialog is shown only when there is no remembered project or it has no
                    // stored password. Otherwise the remembered project is validated and the
                    // loader closes without user input.
                    if (null == projectLoader.Project || string.IsNullOrEmpty(projectLoader.Project.Password))
                    {
                        projectLoader.ShowDialog();
                    }
                    else
                    {
                        ErrorManager.WriteToLog("Info", "Project loader window closed", projectLoader.Project.Name);
                        projectLoader.ValidateAndClose();
                    }

                    if (projectLoader.IsCancelled)
                    {
                        ErrorManager.WriteToLog("Info", "RAVE shutdown");
                        // Cancelling ends the process at once with exit code 0.
                        Environment.Exit(0);
                    }

                    // Both the raw asset manager and the RaveAssetManager wrapper are given the
                    // loader's asset manager.
                    RaveInstance.AssetManager = projectLoader.AssetManager;
                    RaveInstance.RaveAssetManager.SetAssetManager(projectLoader.AssetManager);
                    project = projectLoader.Project;
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
                // A loader failure is logged and then treated the same as having no project.
                project = null;
            }

            if (null == project)
            {
                ErrorManager.HandleError("Project entry undefined");
                // At this point LoadProject has not run, so app_Shutdown finds no remote control
                // to stop.
                Shutdown();
                return;
            }

            frmSplashScreen.ShowSplashScreen();
            // From here on, simple input dialogs refuse empty input.
            frmSimpleInput.AllowEmptyInput = false;

            try
            {
                // A false result, from failed project settings or an outdated build, shuts down
                // normally. An exception instead ends the process with exit code 1.
                if (!LoadProject(project))
                {
                    frmSplashScreen.CloseForm();
                    Shutdown();
                    return;
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
                Environment.Exit(1);
            }

            frmSplashScreen.SetText("Performing .NET garbage collection");
            ErrorManager.WriteToLog("Info", "Performing .NET garbage collection");
            // The collection runs once, after all loading is done and before the main window
            // appears.
            GC.Collect();
            frmSplashScreen.CloseForm();

            // The handle is stored before Show so code that needs an owner window can use it.
            RaveInstance.ActiveWindow = MainWindow.WindowHandle;
            MainWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ErrorManager.WriteToLog("Info", "RAVE shutting down");
            // Application exit goes through the same cleanup as any other shutdown.
            app_Shutdown();
        }

        private void app_Shutdown()
        {
            // RemoteControl is created only inside LoadProject, and the asset manager once the
            // project loader passes, so either is null when startup stopped earlier.
            if (null != RaveInstance.RemoteControl)
            {
                RaveInstance.RemoteControl.Shutdown();
            }

            if (null != RaveInstance.AssetManager)
            {
                RaveInstance.AssetManager.Disconnect();
            }
        }
    }
}
