/*
 * Builds the main window of the audio tool and routes events between its docked panels. The
 * constructor creates the wave browser, the main properties editor, the asset manager, the shared
 * hierarchy viewer and the activity log, and wires their events to handlers here. LoadProject must
 * run afterwards: it creates the build manager, creates one hierarchy viewer or object browser per
 * configured metadata type (plus a template browser where one applies), and then builds the menus.
 * Those browsers are stored in dictionaries keyed by metadata type, and the find, audition and
 * selection handlers use these keys to send an object to the right panel. Window layouts are saved
 * as XML files under the local application data folder, and default.txt holds the path of the last
 * layout chosen from the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonDock;
using rage;
using rage.ToolLib;
using Rave.AssetBrowser;
using Rave.Controls.Forms.Popups;
using Rave.Controls.WPF.UXTimer;
using Rave.HierarchyBrowser;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.Instance;
using Rave.Metadata;
using Rave.ObjectBrowser;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.PropertiesEditor;
using Rave.PropertiesEditor.Editors;
using Rave.TemplateBrowser;
using Rave.TemplateBrowser.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.Utils;
using Rave.Utils.Popups;
using Rave.Utils.Reports;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.WaveBrowser;
using Rave.WaveBrowser.WaveBrowser.Search;
using Rave.Controls.Forms.Search;
using Rave.BuildManager;
using Rave.BuildManager.Infrastructure.Enums;
using Rave.BuildManager.Infrastructure.Interfaces;
using Rave.BuildManager.Popups;
using Rave.Controls.Forms;
using Rave.RemoteControl.Infrastructure.Interfaces;
using rage.ToolLib.Logging;

namespace Rave
{
	/// <summary>
	/// Rave Main Window
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Variables

		/// <summary>
		/// The single shared asset manager instance. It is refreshed after builds, saves and
		/// changelist changes so bank status stays current.
		/// </summary>
		readonly ctrlVisualAssetManager m_assetManager;
		/// <summary>
		/// Initial object browsers keyed by metadataType.Type, filled only in
		/// CreateMetadataBrowser's initial pass. OnFindObject looks up objectInstance.Type here,
		/// the sound set report reads the "SOUNDS" entry, and report plugins receive the whole
		/// dictionary.
		/// </summary>
		readonly Dictionary<string, IObjectBrowser> m_browsers;
		/// <summary>
		/// Template browsers keyed by metadataType.Type. An entry exists only for types that have a
		/// "&lt;TYPE&gt;_TEMPLATE" bank manager when the initial views are built.
		/// </summary>
		readonly IDictionary<string, ITemplateBrowser> templateBrowsers;
		/// <summary>
		/// Hierarchy viewers for the metadata types whose UseHeirarchy flag is set, keyed by type.
		/// OnFindObject uses this map when no object browser matches.
		/// </summary>
		readonly Dictionary<string, HierarchyBrowser.HierarchyBrowser> m_hierarchies;
		/// <summary>
		/// The shared hierarchy viewer in the middle pane. It shows the tree of whatever object or
		/// template was last selected in a browser.
		/// </summary>
		readonly HierarchyBrowser.HierarchyBrowser m_hierarchyBrowser;
		readonly PropertiesEditor2 m_propertiesEditor;
		readonly IWaveBrowser m_waveBrowser;

		/// <summary>
		/// Non-null while a get-latest sync is running. OnGetLatest uses it as a guard so only one
		/// sync runs at a time, and worker_RunWorkerCompleted clears it.
		/// </summary>
		private frmBusy m_GetLatestBusyForm;

		#endregion // Variables

		#region Commands

		/// <summary>
		/// Static layout shortcuts. InitCommands binds Alt+1 through Alt+9 to layouts 1–9 and Alt+0
		/// to layout 10, and each command's handler calls LoadLayout with its number.
		/// </summary>
		public static RoutedCommand LoadLayout1Command = new RoutedCommand();
		public static RoutedCommand LoadLayout2Command = new RoutedCommand();
		public static RoutedCommand LoadLayout3Command = new RoutedCommand();
		public static RoutedCommand LoadLayout4Command = new RoutedCommand();
		public static RoutedCommand LoadLayout5Command = new RoutedCommand();
		public static RoutedCommand LoadLayout6Command = new RoutedCommand();
		public static RoutedCommand LoadLayout7Command = new RoutedCommand();
		public static RoutedCommand LoadLayout8Command = new RoutedCommand();
		public static RoutedCommand LoadLayout9Command = new RoutedCommand();
		public static RoutedCommand LoadLayout10Command = new RoutedCommand();
		public static RoutedCommand ShowSaveDialogCommand = new RoutedCommand();

		/// <summary>
		/// Attaches the keyboard gestures to the static commands. The constructor calls this before
		/// InitializeComponent.
		/// </summary>
		void InitCommands()
		{
			LoadLayout1Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D1, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout2Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D2, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout3Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D3, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout4Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D4, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout5Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D5, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout6Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D6, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout7Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D7, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout8Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D8, System.Windows.Input.ModifierKeys.Alt ) );
			LoadLayout9Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D9, System.Windows.Input.ModifierKeys.Alt ) );
			// Alt+0 selects the tenth layout, because the 0 key follows 9 on the number row.
			LoadLayout10Command.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.D0, System.Windows.Input.ModifierKeys.Alt ) );
			// Ctrl+Shift+S opens the bank save/check-in prompt through ShowSaveDialog_Executed.
			ShowSaveDialogCommand.InputGestures.Add( new KeyGesture( System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift ) );
		}

		#endregion //Commands

		#region Events

		/// <summary>
		/// Builds and docks the panels that exist before any project is loaded. Project-specific
		/// browsers and menus are added later by LoadProject.
		/// </summary>
		public MainWindow()
		{
			InitCommands();
			InitializeComponent();

			// The temporary metadata compiler is given a log built on a NullLogWriter, and the
			// compiler is then published on RaveInstance.
			XmlLog log = new XmlLog( new NullLogWriter(), new ContextStack(), "RaveTempCompiler" );
			RaveInstance.TempCompiler = new XmlBankMetaDataCompiler( log, Configuration.ProjectSettings );

			m_browsers = new Dictionary<String, IObjectBrowser>();
			templateBrowsers = new Dictionary<String, ITemplateBrowser>();
			m_hierarchies = new Dictionary<String, HierarchyBrowser.HierarchyBrowser>();

			// create the sections
			m_waveBrowser = new ctrlWaveBrowser();
			// Publishes the wave browser globally before the other panels are created, so code
			// that reads RaveInstance.WaveBrowser can reach it.
			RaveInstance.WaveBrowser = m_waveBrowser;
			m_waveBrowser.ChangelistModified += OnChangeListModified;

			m_propertiesEditor = new PropertiesEditor2();
			m_assetManager = ctrlVisualAssetManager.Instance;
			m_hierarchyBrowser = new HierarchyBrowser.HierarchyBrowser();
			// The shared hierarchy viewer is initialised here and again in LoadHierarchyViewers,
			// where its editing permissions are also switched on.
			m_hierarchyBrowser.Init( "Hierarchy Viewer", RaveInstance.RemoteControl );
			m_hierarchyBrowser.Content.Title = "Hierarchy Viewer";
			m_hierarchyBrowser.Content.Name = "HierarchyViewer";
			m_hierarchyBrowser.AuditionObject += OnAuditionObject;
			m_hierarchyBrowser.StopAuditionObject += OnStopObjectAudition;
			m_hierarchyBrowser.FindObject += OnFindObject;
			m_hierarchyBrowser.FindTemplate += OnFindTemplateFromProxy;
			MiddlePane.Items.Add( m_hierarchyBrowser.Content );

			m_propertiesEditor.AuditionSound += OnAuditionObject;
			m_propertiesEditor.StopSoundAudition += OnStopObjectAudition;
			m_propertiesEditor.OnWaveRefClick += PropertiesEditor_OnWaveRefClick;
			m_propertiesEditor.OnWaveRefAudition += PropertiesEditor_OnWaveRefAudition;
			m_propertiesEditor.OnWaveBankRefClick += PropertiesEditor_OnWaveBankRefClick;
			m_propertiesEditor.OnObjectRefClick += OnFindObject;
			m_propertiesEditor.OnTemplateRefClick += OnFindTemplate;
			m_propertiesEditor.OnCreateFloatingEditorClick += m_propertiesEditor_OnCreateFloatingEditorClick;

			m_propertiesEditor.DockableContent.Name = "PropertiesEditor";
			// Every key press on the window is forwarded to the docked properties editor, not only
			// key presses while the editor has focus.
			this.KeyDown += m_propertiesEditor.PropertiesEditor_KeyDown;
			RightPane.Items.Add( m_propertiesEditor.DockableContent );

			m_assetManager.Content.Title = "Asset Manager";
			m_assetManager.Content.Name = "AssetManager";
			// The asset manager is docked through dockManager anchored to the left, while the
			// other panels are added straight into a pane's Items.
			m_assetManager.Content.Show( dockManager, AnchorStyle.Left );

			m_waveBrowser.GetLatest += OnGetLatest;
			// The field is typed as the interface, so it is cast back to ctrlWaveBrowser (the type
			// assigned above) to reach its dockable Content.
			LeftPane.Items.Add( ( (ctrlWaveBrowser)m_waveBrowser ).Content );

			// Exceptions on the Windows Forms message loop, which runs the hosted Forms controls,
			// go to Application_ThreadException.
			System.Windows.Forms.Application.ThreadException += Application_ThreadException;

			// activity log
			UXTimer timer = new UXTimer();
			timer.DockableContent.Title = "Activity Log";
			timer.DockableContent.Name = "ActivityLog";
			// The activity log opens as a floating window rather than in a pane.
			timer.DockableContent.ShowAsFloatingWindow( dockManager, true );
		}

		/// <summary>
		/// A new wrapper is created on every read. It is used as the owner window when Windows
		/// Forms dialogs are shown over this WPF window.
		/// </summary>
		public Wpf32Window WindowHandle { get { return new Wpf32Window( this ); } }

		/// <summary>
		/// Opens an extra properties editor for one object in a floating window. Unlike the docked
		/// editor, it is not subscribed to wave audition, template-reference or
		/// create-floating-editor events.
		/// </summary>
		public void CreateFloatingEditor( IObjectInstance objectToEdit )
		{
			PropertiesEditor2 editor = new PropertiesEditor2();
			editor.AuditionSound += OnAuditionObject;
			editor.StopSoundAudition += OnStopObjectAudition;
			editor.OnWaveRefClick += PropertiesEditor_OnWaveRefClick;
			editor.OnWaveBankRefClick += PropertiesEditor_OnWaveBankRefClick;
			editor.OnObjectRefClick += OnFindObject;
			
			editor.DockableContent.Title = "Properties - " + objectToEdit.Name;
			editor.EditObject( objectToEdit );
			editor.DockableContent.ShowAsFloatingWindow( dockManager, true );
		}

		/// <summary>
		/// Runs the project-dependent startup and updates the splash screen before each stage. It
		/// returns false only when the wave browser's Init fails; the later steps report no status.
		/// Pending wave lists are created before Init, and slot references are built only after it
		/// succeeds.
		/// </summary>
		public bool LoadProject( audProjectEntry project )
		{
			Title = "RAVE - " + Configuration.ProjectName;

			RaveInstance.RemoteControl.OnViewObject += OnFindObject;
			// The build manager needs the wave browser and forwards its save-all request to
			// OnSaveAllBanks.
			RaveInstance.BuildManager = new BuildManager.BuildManager(m_waveBrowser);
			RaveInstance.BuildManager.SaveAllBanks += OnSaveAllBanks;

			CreateReportMenu();

			frmSplashScreen.SetText( "Loading project " + Configuration.ProjectName );
			m_waveBrowser.CreatePendingWaveLists();
			frmSplashScreen.SetText( "Initializing wave browser" );
			if( !m_waveBrowser.Init() )
			{
				return false;
			}
			( (ctrlWaveEditorTreeView)m_waveBrowser.GetEditorTreeView() ).FindObject += OnFindObject;
			frmSplashScreen.SetText( "Building wave slot references" );
			ctrlWaveBrowser.BuildSlotRefs();

			// Creates the per-type viewers and browsers and fills m_browsers, templateBrowsers and
			// m_hierarchies. Later handlers depend on these maps.
			LoadHierarchyViewers();

			m_assetManager.BanksStatusChanged += AssetManager_OnBanksStatusChanged;
			m_assetManager.BankSelected += AssetManager_OnBankSelected;
			m_assetManager.BankStatusChangedStringList += AssetManager_OnBanksStatusChangedStringList;
			m_assetManager.ChangelistStatusChange += AssetManager_OnChangelistStatusChange;

			frmSplashScreen.SetText( "Loading asset manager browser" );
			m_assetManager.Init();

			frmSplashScreen.SetText( "Loading wave browser" );
			// Loads the wave lists with false. The changelist handler calls the same method with
			// true.
			m_waveBrowser.LoadWaveLists( false );

			frmSplashScreen.SetText( "Building menus" );
			// Menus are built last, so the window menu's list of dockable contents includes every
			// browser created above.
			CreateWindowMenu();
			CreateSearchMenu();
			CreateBuildMenus();

			return true;
		}

		/// <summary>
		/// Attempts to sync the database
		/// </summary>
		/// <param name="platform"></param>
		public void OnGetLatest( String platform )
		{
			if( m_GetLatestBusyForm != null )
			{
				return;
			}

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler( worker_DoWork );
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( worker_RunWorkerCompleted );
			worker.RunWorkerAsync( platform );

			m_GetLatestBusyForm = new frmBusy(false);
			m_GetLatestBusyForm.SetStatusText( "Getting Latest" );
			m_GetLatestBusyForm.SetUnknownDuration( true );
			// Progress -1 together with unknown duration shows an indeterminate busy indicator.
			m_GetLatestBusyForm.SetProgress( -1 );
			m_GetLatestBusyForm.Show( WindowHandle );
		}

		#endregion // Events

		#region Methods

		/// <summary>
		/// Callback from the asset manager to let us know a banks status has changed so we can update our views.
		/// </summary>
		private static void AssetManager_OnBanksStatusChanged()
		{
			// Asks the bank manager to refresh every bank's status. The string-list variant below
			// passes only the affected paths.
			XmlBankManager.UpdateBanksStatus();
		}

		private static void AssetManager_OnBanksStatusChangedStringList( List<string> paths )
		{
			XmlBankManager.UpdateBanksStatus( paths );
		}

		/// <summary>
		/// Returns the stored default layout, or null if none has been saved.
		/// </summary>
		/// <returns></returns>
		private static String GetDefaultLayout()
		{
			// default.txt holds the full path of a layout file, not the layout itself.
			// LoadLayout_Click writes that path, and Window_ContentRendered checks that the file
			// still exists before restoring it.
			String path = GetLayoutStorePath() + "\\default.txt";
			if( File.Exists( path ) )
			{
				StreamReader r = new StreamReader( path );
				String layout = r.ReadToEnd();
				r.Close();
				return layout;
			}
			return null;
		}

		/// <summary>
		/// Returns the path used to store layouts and defaults.
		/// </summary>
		/// <returns></returns>
		private static String GetLayoutStorePath()
		{
			StringBuilder layoutPath = new StringBuilder();
			// The result is the local application data folder followed by \Rave\AvLayouts. The
			// folder is created on first use, so callers can always list its files.
			layoutPath.Append( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) );
			layoutPath.Append( "\\Rave\\AvLayouts" );
			String layoutStore = layoutPath.ToString();
			if( !Directory.Exists( layoutStore ) )
			{
				Directory.CreateDirectory( layoutStore );
			}
			return layoutStore;
		}

		/// <summary>
		/// Called to preview an object
		/// </summary>
		private static void OnAuditionObject( IObjectInstance sound )
		{
			// A null object is ignored. Otherwise the sound is played by name, and the audition is
			// also registered using hash keys of the object's type and of its name.
			if( sound != null )
			{
				// Note: Okay with this being just a simple PlaySound as we will never get to this path if a mode is used.
				RaveInstance.RemoteControl.PlaySound( sound.Name );
				RaveInstance.RemoteControl.StartAuditioningObject( ( new Hash { Value = sound.Type } ).Key, ( new Hash { Value = sound.Name } ).Key );
			}
		}

		/// <summary>
		/// Called when we should save all the banks
		/// </summary>
		private static void OnSaveAllBanks()
		{
			try
			{
				// Failures are passed to ErrorManager and not rethrown to the build manager that
				// raised the event.
				XmlBankManager.SaveAllBanks( RaveInstance.AllBankManagers );
			}
			catch( Exception e )
			{
				ErrorManager.HandleError( e );
			}
		}

		/// <summary>
		/// Called to stop previewing an object
		/// </summary>
		private static void OnStopObjectAudition( IObjectInstance sound )
		{
			// Playback is stopped even for a null object. The hashed stop-auditioning call is made
			// only when an object is given, matching the keys used in OnAuditionObject.
			RaveInstance.RemoteControl.StopSound();
			if( sound != null )
			{
				RaveInstance.RemoteControl.StopAuditioningObject( ( new Hash { Value = sound.Type } ).Key, ( new Hash { Value = sound.Name } ).Key );
			}
		}

		/// <summary>
		/// Saves a new default layout to file.
		/// </summary>
		private static bool SaveDefaultLayout( string layout )
		{
			// Overwrites default.txt. Any exception turns into a false return, which
			// LoadLayout_Click ignores.
			try
			{
				String path = GetLayoutStorePath() + "\\default.txt";
				StreamWriter w = new StreamWriter( path, false );
				w.Write( layout );
				w.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Calls the close all build windows method of the build output window
		/// </summary>
		private static void mnuCloseAllBuildWindows_Click( object sender, RoutedEventArgs e )
		{
			frmBuildOutput.CloseAllBuildWindows();
		}

		/// <summary>
		/// Attempts to allow the application to continue after a "comon" exception
		/// </summary>
		private void Application_ThreadException( object sender, System.Threading.ThreadExceptionEventArgs e )
		{
			// One known ArgumentException from a hosted Forms control restoring focus is swallowed
			// silently. Any other exception is shown in full in a message box, and the application
			// carries on in both cases.
			if( !FailureFromFocusedChild( e.Exception ) )
			{
				// There is a problem with there being presentation threads from a previous App instance, 
				// but I am assuming this doesn't occur in practice because it
				// would only occur after an unhandled exception in Appis.
				MessageBox.Show( e.Exception.ToString() );
			}
		}

		/// <summary>
		/// Finds the first metadata file whose upper-cased object path is a prefix of bankPath,
		/// then shows that bank in the type's browser. StartsWith is case-sensitive, so bankPath
		/// must already be upper case to match. The loop ends at the first prefix match, whether or
		/// not a bank is found.
		/// </summary>
		private void AssetManager_OnBankSelected( string bankPath )
		{
			foreach( audMetadataFile metaFile in Configuration.MetadataFiles )
			{
				// Pre-process the datapath to track full paths
				var fullObjPath = ( Configuration.ObjectXmlPath + metaFile.DataPath ).ToUpper();
				if( bankPath.StartsWith( fullObjPath ) )
				{
					var type = metaFile.Type.ToUpper();
					var bankMan = RaveInstance.AllBankManagers[type];
					if( bankMan == null )
					{
						break;
					}
					var bank = bankMan.FindObjectBank( bankPath );
					if( bank == null )
					{
						break;
					}
					m_browsers[type].FindObjectBank( bank );
					break;
				}
			}
		}

		/// <summary>
		/// The changelist name is not used. Any change reloads the wave lists with true.
		/// </summary>
		private void AssetManager_OnChangelistStatusChange( string changelist )
		{
			m_waveBrowser.LoadWaveLists( true );
		}

		/// <summary>
		/// create Bank Build menus
		/// </summary>
		private void CreateBuildMenus()
		{
			// Only metadataMenu is cleared before it is rebuilt; the build-set items are appended
			// to buildMenu.
			metadataMenu.Items.Clear();
			
			var metadataCodeMenu = new MenuItem { Header = "Build Code" };
			metadataMenu.Items.Add( metadataCodeMenu );
			var metadataDataMenu = new MenuItem { Header = "Build Data" };
			metadataMenu.Items.Add( metadataDataMenu );
			foreach( var metaType in Configuration.MetadataTypes )
			{
				// Each metadata type gets one item under Build Code and one under Build Data. Both
				// carry the same type in Tag, which the click handlers read back.
				MenuItem menuitem = new MenuItem { Header = metaType.Type, Tag = metaType };
				menuitem.Click += MetadataBuildCode_Click;
				metadataCodeMenu.Items.Add( menuitem );

				menuitem = new MenuItem { Header = metaType.Type, Tag = metaType };
				menuitem.Click += MetadataBuildData_Click;
				metadataDataMenu.Items.Add( menuitem );
			}
			metadataMenu.Items.Add( new Separator() );

			var reloadTDItem = new MenuItem {Header = "Reload type definitions"};
			reloadTDItem.Click += mnuLoadTypeDefs_Click;
			metadataMenu.Items.Add( reloadTDItem );

			var closeWindowsItem = new MenuItem { Header = "Close Build Windows" };
			closeWindowsItem.Click += mnuCloseAllBuildWindows_Click;
			metadataMenu.Items.Add( closeWindowsItem );

			// The wave browser adds its own build entries first, followed by a separator and then
			// one submenu per build set.
			m_waveBrowser.InitMainMenu( mnuWaveBrowser, buildMenu );
			buildMenu.Items.Add( new Separator() );
			foreach( audBuildSet bat in Configuration.BuildSets )
			{
				// Each build set gets an "All Platforms" item plus one item per build-enabled
				// platform. For example, with PC enabled and another platform disabled, the set
				// lists "All Platforms" and "PC". mnuBatchBuild_Click passes the header text as
				// the platform.
				MenuItem item = new MenuItem { Header = "All Platforms", Tag = bat };
				item.Click += mnuBatchBuild_Click;
				MenuItem buildSetMenu = new MenuItem { Header = bat.Name };
				buildSetMenu.Items.Add( item );
				foreach( PlatformSetting platform in Configuration.PlatformSettings )
				{
					if( platform.BuildEnabled )
					{
						item = new MenuItem { Header = platform.PlatformTag, Tag = bat };
						item.Click += mnuBatchBuild_Click;
						buildSetMenu.Items.Add( item );
					}
				}
				buildMenu.Items.Add( buildSetMenu );
			}
		}

		/// <summary>
		/// Create sub menu that allows loading and saving of view layouts.
		/// </summary>
		private void CreateLoadViewMenu()
		{
			// Lists every *.xml file in the layout store. The header is the file name and Tag is
			// the full path that LoadLayout_Click restores.
			loadLayoutMenu.Items.Clear();

			String layoutStore = GetLayoutStorePath();
			List<String> viewPaths = new List<String> { layoutStore };

			foreach( String path in viewPaths )
			{
				// look for layout files in the store
				if( System.IO.Directory.Exists( path ) )
				{
					DirectoryInfo info = new DirectoryInfo( path );
					foreach( FileInfo subFile in info.GetFiles( "*.xml" ) )
					{
						MenuItem item = new MenuItem { Header = subFile.Name, Tag = subFile.FullName };
						item.Click += LoadLayout_Click;
						loadLayoutMenu.Items.Add( item );
					}
				}
			}
		}

		/// <summary>
		/// Creates one metadata browser (tab in 'windows' main menu tab) 
		/// </summary>
		/// <param name="metadataType">the metadata type from the configuration</param>
		/// <param name="isInitialView">indicates whether or not this was called on initialization</param>
		private void CreateMetadataBrowser( audMetadataType metadataType, bool isInitialView )
		{
			// A template browser is made only on the initial pass and only if a bank manager named
			// "<TYPE>_TEMPLATE" exists. For example, type "Sounds" needs "SOUNDS_TEMPLATE".
			// Dictionary.Add throws if a type appears twice.
			if( isInitialView )
			{
				if( RaveInstance.AllBankManagers.ContainsKey( metadataType.Type.ToUpper() + "_TEMPLATE" ) )
				{
					var templateBrowser = new ctrlTemplateBrowser();
					templateBrowser.Init( RaveInstance.AllBankManagers[metadataType.Type.ToUpper() + "_TEMPLATE"], metadataType.TemplatePath, metadataType.Type.ToUpper(), RaveInstance.AllTypeDefinitions[metadataType.Type] );
					templateBrowser.TemplateSelected += TemplateBrowser_OnTemplateSelected;
					templateBrowser.ChangeListModified += OnChangeListModified;
					templateBrowser.FindObject += OnFindObject;
					templateBrowser.TemplateDeleted += OnTemplateDeleted;

					templateBrowser.Content.Title = metadataType.TypeNotUpper + " Templates";
					templateBrowser.Content.Name = metadataType.Type + "TemplateBrowser";
					templateBrowser.Content.Show( dockManager );
					templateBrowsers.Add( metadataType.Type, templateBrowser );
				}
			}

			// Every call creates a new object browser. Only initial browsers are stored in
			// m_browsers and docked; browsers opened later from the menu float and are not reached
			// by the find handlers.
			var browser = new ctrlObjectBrowser();
			browser.Init( metadataType.Type, metadataType.DataPath, RaveInstance.AllBankManagers[metadataType.Type], RaveInstance.AllTypeDefinitions[metadataType.Type] );
			browser.CanAudition = metadataType.CanAudition;
			browser.AllowMultiCheckout = metadataType.AllowMultiCheckout;
			browser.CanViewHierarchy = metadataType.CanViewHeirarchy;
			browser.ChangelistModified += OnChangeListModified;
			browser.AuditionSound += OnAuditionObject;
			browser.StopSoundAudition += OnStopObjectAudition;
			browser.DeleteObject += OnDeleteObject;
			// Types with hierarchy viewing also show the selected object in the shared hierarchy
			// viewer; the others only update the properties editor.
			if( browser.CanViewHierarchy )
			{
				browser.OnSoundSelect += browser_OnObjectSelect;
			}
			else
			{
				browser.OnSoundSelect += browser_OnSoundSelect_No_Heirarchy;
			}
			browser.Content.Title = metadataType.TypeNotUpper + " Browser";
			if( isInitialView )
			{
				browser.Content.Name = metadataType.TypeNotUpper + "Browser";
				// Registering the browser uses Add, so a repeated metadata type in the
				// configuration would throw here.
				m_browsers.Add( metadataType.Type, browser );
			}
			if( isInitialView )
			{
				browser.Content.Show( dockManager );
			}
			else
			{
				browser.Content.ShowAsFloatingWindow( dockManager, true );
			}
		}

		/// <summary>
		/// Builds the Reports menu from plugin names split on '.', reusing existing submenus by
		/// case-insensitive header match. For example, "Audio.Levels" then "audio.Peaks" gives one
		/// Audio submenu with two leaves. A name whose last part matches an existing leaf reports
		/// an error and returns, so later plugins and the SoundSet item are then not added.
		/// </summary>
		private void CreateReportMenu()
		{
            // no reports for you
            if (RaveInstance.PluginManager == null)
            {
                return;
            }

            foreach ( IRAVEReportPlugin plugin in RaveInstance.PluginManager.ReportPlugins )
            {
                string name = plugin.GetName();
                
                // Split the plugin name by "."  This allows the user of the plugin to
                // create submenu's by naming the plugin "sub1.Test Report.subby2"
                // and get three menu items.
                string[] NameSection = name.Split( '.' );
                MenuItem currentMenu = reportsMenu;
                for ( int index=0; index < NameSection.Length; ++index )
                {
                    string lowerSection = NameSection[index].ToLower();
                    bool bPresent = false;
                    foreach ( MenuItem menuItem in currentMenu.Items )
                    {
                        if ( ( (string)menuItem.Header ).ToLower().Equals( lowerSection ) )
                        {
                            if ( !menuItem.HasItems && ( index == NameSection.Length -1 ) )
                            {
                                ErrorManager.HandleError( "Duplicate report name detected - unable to create menu: " + name );
                                return;
                            }
                            currentMenu = menuItem;
                            bPresent = true;
                            break;
                        }
                    }
                    if ( !bPresent ) 
                    {
                        MenuItem newMenu = new MenuItem {Header = NameSection[index]};
                        currentMenu.Items.Add( newMenu );                 
                        currentMenu = newMenu;
                    }

                    // If last one add the click handler
                    if( index == NameSection.Length-1 )
                    {
                        // The leaf's Tag stores the full dotted plugin name, which Report_Click
                        // compares against each plugin's GetName().
                        currentMenu.Click += new RoutedEventHandler(Report_Click);
                        currentMenu.Tag = name;
                    }
                }
            }

            // Added after the plugin items. It is not reached when there is no plugin manager or
            // when a duplicate name stopped the method early.
            var soundReportMenu = new MenuItem { Header = "SoundSet Report" };
            soundReportMenu.Click += SoundSetReportMenuItem_Click;
            reportsMenu.Items.Add( soundReportMenu );
		}

        /// <summary>
        /// Reads the "SOUNDS" browser by indexer, so the handler requires that entry. It collects
        /// every SoundSet under the SCRIPT_TRIGGERED tree node and writes the report as
        /// sound_set_report.html in the temp folder, replacing any earlier report.
        /// </summary>
        private void SoundSetReportMenuItem_Click( object sender, RoutedEventArgs e )
        {
            ObjectBrowser.Infrastructure.Interfaces.IObjectBrowser soundBrowser = m_browsers["SOUNDS"];
            System.Windows.Forms.TreeNode scriptTrigNode = ctrlObjectBrowser.FindTreeNode( soundBrowser.GetTreeView(), "SCRIPT_TRIGGERED" );
            if ( scriptTrigNode == null )
            {
                ErrorManager.HandleInfo( "Failed to get sound SCRIPT_TRIGGERED node - unable to generate report" );
                return;
            }

            IList<IObjectInstance> soundSetList = SoundSetReportHelper( scriptTrigNode );
            string outputFilePath = Path.Combine( Path.GetTempPath(), "sound_set_report.html" );
            SoundSetReport report = new SoundSetReport( outputFilePath, soundSetList, true );
            report.SaveReport();
            MessageBox.Show( "Report saved to " + outputFilePath, "Success", MessageBoxButton.OK );
        }

        /// <summary>
        /// Walks the subtree depth-first, adding each descendant SoundNode whose TypeName is
        /// exactly "SoundSet". The root node itself is never tested, only the nodes below it.
        /// </summary>
        private IList<IObjectInstance> SoundSetReportHelper( System.Windows.Forms.TreeNode root )
        {
            List<IObjectInstance> ret = new List<IObjectInstance>();
            foreach ( System.Windows.Forms.TreeNode node in root.Nodes )
            {
                SoundNode current = node as SoundNode;
                if ( current != null && current.ObjectInstance.TypeName.Equals( "SoundSet" ) )
                {
                    ret.Add( current.ObjectInstance );
                }
                ret.AddRange( SoundSetReportHelper( node ) );
            }
            return ret;
        }

		/// <summary>
		/// Create search menu.
		/// </summary>
		private void CreateSearchMenu()
		{
			foreach( var type in Configuration.MetadataTypes )
			{
				// The header is the type name as configured; SearchObjects_Click passes this
				// header to the search form.
				var menuItem = new MenuItem { Header = type.TypeNotUpper };
				menuItem.Click += SearchObjects_Click;
				FindObjectsMenu.Items.Add(menuItem);
			}
		}

		// Create the windows menu, which displays all the other floating docs
		// so they can be reloaded after being closed.
		private void CreateWindowMenu()
		{
			// The Show menu records the dockable contents present when LoadProject reaches this
			// point. Only types without a hierarchy viewer get a Create Browser item.
			CreateLoadViewMenu();

			foreach ( var dc in dockManager.DockableContents )
			{
				MenuItem item = new MenuItem { Header = dc.Title, Tag = dc };
				item.Click += showMenuItem_Click;
				showMenu.Items.Add( item );
			}

			foreach ( var metaType in Configuration.MetadataTypes )
			{
				if ( !metaType.UseHeirarchy )
				{
					var menuItem = new MenuItem { Header = metaType.TypeNotUpper, Tag = metaType };
					menuItem.Click += createBrowserItem_Click;
					createBrowserMenu.Items.Add( menuItem );
				}
			}
		}

		/// <summary>
		/// True only for an ArgumentException whose source is System.Windows.Forms and whose stack
		/// trace contains WindowsFormsHost.RestoreFocusedChild, compared ordinally.
		/// </summary>
		private bool FailureFromFocusedChild( Exception e )
		{
			string stackTrace = e.StackTrace;
			return
					(e is ArgumentException) &&
					e.Source == "System.Windows.Forms" &&
					(
						(stackTrace.IndexOf( "System.Windows.Forms.Integration.WindowsFormsHost.RestoreFocusedChild", StringComparison.Ordinal ) >= 0)
					);
		}

		private void FindSpeechWaves_Click( object sender, RoutedEventArgs e )
		{
			// The search form is modeless and owned by this window.
			var search = new frmSpeechWaveSearch( m_waveBrowser );
			search.Show( WindowHandle );
		}

		private void FindWaves_Click( object sender, RoutedEventArgs e )
		{
			var search = new frmWaveSearch( m_waveBrowser );
			search.Show( WindowHandle );
		}

		/// <summary>
		/// Opens a node in the hierarchy browser or editor.
		/// </summary>
		/// <param name="node">single node</param>
		private void HierarchyBrowserNodeSelected( HeirarchyNode node )
		{
			ObjectNode soundNode = node as ObjectNode;
			ObjectRefNode refNode = node as ObjectRefNode;
			TemplateNode templateNode = node as TemplateNode;

			IObjectInstance inst = null;
			if( refNode != null )
			{
				inst = refNode.ObjectInstance;
			}
			else if( soundNode != null )
			{
				inst = soundNode.ObjectInstance;
			}

			if( inst != null )
			{
				App.Instance.OnObjectSelect( inst );
				m_propertiesEditor.EditObject( inst );
			}
			else if( templateNode != null )
			{
				if( templateNode.ProxyObject.Type == templateNode.ProxyObject.Template.TemplateBank.Type )
				{
					m_propertiesEditor.EditObject( templateNode.ProxyObject );
				}
				else
				{
					m_propertiesEditor.Reset();
				}
			}
		}

		/// <summary>
		/// Loads all the hierarchy viewer objects.
		/// </summary>
		private void LoadHierarchyViewers()
		{
			// Types with UseHeirarchy get a sorted, editable hierarchy viewer; all other types get
			// an initial object browser. Editor plugins are passed only for the exact type
			// "CATEGORIES" when a plugin manager exists, and other viewers get an empty list.
			foreach( var type in Configuration.MetadataTypes )
			{
				if( type.UseHeirarchy )
				{
					HierarchyBrowser.HierarchyBrowser viewer = new HierarchyBrowser.HierarchyBrowser { SortTree = true };

					// Create a shallow list of editor plugins until we support hierarchy creation
					var editorPlugins = RaveInstance.PluginManager != null
						&& string.Compare( type.Type, "CATEGORIES" ) == 0 ?
						RaveInstance.PluginManager.EditorPlugins : new List<IRAVEEditorPlugin>();

					viewer.Init( editorPlugins, type.Type + " Viewer", RaveInstance.RemoteControl );
					viewer.ShouldExpandAll = true;
					viewer.CanLocalCheckOut = true;
					viewer.CanCheckInOut = true;
					viewer.CanDelete = true;
					viewer.NodeSelected += HierarchyBrowserNodeSelected;
					viewer.ChangeListModified += OnChangeListModified;
					viewer.Content.Title = type.TypeNotUpper;
					viewer.Content.Name = type.TypeNotUpper + "View";
					m_hierarchies.Add( type.Type, viewer );
					viewer.Content.Show( dockManager );

					// show that categories (for now)
					var lookup = new ObjectLookupId( type.Type, "BASE" );
					// If the type's "BASE" lookup table holds an object named "BASE", that
					// object's tree is shown straight away.
					if( RaveInstance.ObjectLookupTables[lookup].ContainsKey( "BASE" ) )
					{
						viewer.ShowHierarchy( RaveInstance.ObjectLookupTables[lookup]["BASE"], true );
					}
				}
				else
				{
					CreateMetadataBrowser( type, true );
				}
			}

			frmSplashScreen.SetText( "Initializing object hierarchy viewer" );
			// Initialises the shared viewer again and turns on navigation, local copies, wrappers,
			// audition, reference removal and find-in-browser, which the constructor left unset.
			m_hierarchyBrowser.Init( "Hierarchy Viewer", RaveInstance.RemoteControl );
			m_hierarchyBrowser.ShouldAppendType = true;
			m_hierarchyBrowser.CanNavigate = true;
			m_hierarchyBrowser.CanMakeLocal = true;
			m_hierarchyBrowser.CanInsertWrapper = true;
			m_hierarchyBrowser.CanAudition = true;
			m_hierarchyBrowser.CanRemoveReference = true;
			m_hierarchyBrowser.CanFindInBrowser = true;
			m_hierarchyBrowser.NodeSelected += HierarchyBrowserNodeSelected;
		}

		/// <summary>
		/// Loads the layout based on a command ID
		/// </summary>
		/// <param name="commandId"></param>
		private void LoadLayout( int commandId )
		{
			// zero based layout selection
			int layoutIndex = commandId - 1;
			DirectoryInfo directory = new DirectoryInfo( GetLayoutStorePath() );
			FileInfo[] fileInfo = directory.GetFiles( "*.xml" );
			if( fileInfo.Count() > layoutIndex )
			{
				String fileName = fileInfo[layoutIndex].FullName;
				if( File.Exists( fileName ) )
				{
					dockManager.RestoreLayout( fileName );
				}
			}
		}

		private void LoadLayout10Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 10 );
		}

		private void LoadLayout1Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 1 );
		}

		private void LoadLayout2Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 2 );
		}

		private void LoadLayout3Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 3 );
		}

		private void LoadLayout4Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 4 );
		}

		private void LoadLayout5Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 5 );
		}

		private void LoadLayout6Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 6 );
		}

		private void LoadLayout7Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 7 );
		}

		private void LoadLayout8Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 8 );
		}

		private void LoadLayout9Command_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			LoadLayout( 9 );
		}

		/// <summary>
		/// called when a layout is going to be loaded.
		/// </summary>
		private void LoadLayout_Click( object sender, RoutedEventArgs e )
		{
			// Restores the chosen layout and records its path as the default for the next start. A
			// failed write to default.txt is ignored.
			MenuItem mi = sender as MenuItem;
			String fileName = mi.Tag as String;
			if( File.Exists( fileName ) )
			{
				dockManager.RestoreLayout( fileName );
				SaveDefaultLayout( fileName );
			}
		}

		/// <summary>
		/// Calls the bank manager to build a bank's code
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MetadataBuildCode_Click( object sender, RoutedEventArgs e )
		{
			MenuItem clicked = sender as MenuItem;
			audMetadataType metaInfo = clicked.Tag as audMetadataType;

			// Builds code for the type stored in the menu item's Tag, then refreshes the asset
			// manager so bank status reflects the build.
			RaveInstance.BuildManager.Build( MetadataBuildType.Code, metaInfo );
			m_assetManager.RefreshView();
		}

		/// <summary>
		/// Calls the bank manager to build a bank's data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MetadataBuildData_Click( object sender, RoutedEventArgs e )
		{
			MenuItem clicked = sender as MenuItem;
			audMetadataType metaInfo = clicked.Tag as audMetadataType;

			RaveInstance.BuildManager.Build( MetadataBuildType.Data, metaInfo );
			m_assetManager.RefreshView();
		}

		/// <summary>
		/// event handler for when wave info change so we can update views if needed.
		/// </summary>
		private void OnChangeListModified()
		{
			// Both panels show checkout and changelist state, so both are refreshed after any
			// change.
			m_assetManager.RefreshView();
			m_propertiesEditor.RefreshView();
		}

		private void OnDeleteObject( IObjectInstance objectInstance )
		{
			// Removes the deleted object from the shared hierarchy viewer and clears the editor,
			// which may have been showing it.
			m_hierarchyBrowser.DeleteObjectInstance( objectInstance );
			m_propertiesEditor.Reset();
		}

		private void OnTemplateDeleted( ITemplate template )
		{
			m_hierarchyBrowser.DeleteTemplate( template );
			m_propertiesEditor.Reset();
		}

		/// <summary>
		/// Nulls are ignored. If a type has both an object browser and a hierarchy viewer, the
		/// object browser wins; types with neither are ignored.
		/// </summary>
		private void OnFindObject( IObjectInstance objectInstance )
		{
			if( objectInstance == null )
			{
				return;
			}
			if( m_browsers.ContainsKey( objectInstance.Type ) )
			{
				m_browsers[objectInstance.Type].FindObject( objectInstance );
			}
			else if( m_hierarchies.ContainsKey( objectInstance.Type ) )
			{
				m_hierarchies[objectInstance.Type].Activate();
				m_hierarchies[objectInstance.Type].ShowNode( objectInstance );
			}
		}

		/// <summary>
		/// Finds a template given a proxy object.
		/// </summary>
		/// <param name="proxyObject"></param>
		private void OnFindTemplateFromProxy( ITemplateProxyObject proxyObject )
		{
			if( proxyObject == null )
			{
				return;
			}
			OnFindTemplate( proxyObject.Template );
		}

		/// <summary>
		/// Finds a template in the browser.
		/// </summary>
		/// <param name="template"></param>
		private void OnFindTemplate( ITemplate template )
		{
			if( template == null )
			{
				return;
			}
			// Templates whose bank type has no template browser are ignored.
			if( templateBrowsers.ContainsKey( template.TemplateBank.Type ) )
			{
				templateBrowsers[template.TemplateBank.Type].FindTemplate( template );
			}
		}

		private void m_propertiesEditor_OnCreateFloatingEditorClick( IObjectInstance objectInstance )
		{
			CreateFloatingEditor( objectInstance );
		}

		/// <summary>
		/// Called before the window is closed.
		/// </summary>
		private bool PromptForSave()
		{
			// Returns the bank manager's answer to the exit prompt; a false result makes
			// Window_Closing cancel the close. The asset view is refreshed in either case.
			bool result = XmlBankManager.PromptOnExit( RaveInstance.AllBankManagers, true );
			m_assetManager.RefreshView();
			return result;
		}

		/// <summary>
		/// opens the wave editor to the selected bank
		/// </summary>
		private void PropertiesEditor_OnWaveBankRefClick( string bank )
		{
			( m_waveBrowser as DockableWFControl ).Activate();
			// Selects the bank node with a null wave. The wave-click handler passes both the bank
			// and the wave.
			m_waveBrowser.GetEditorTreeView().SelectNode( bank, null );
		}

		/// <summary>
		/// Audition a wave
		/// </summary>
		private void PropertiesEditor_OnWaveRefAudition( string bank, string wave )
		{
			m_waveBrowser.GetEditorTreeView().AuditionWave( bank, wave );
		}

		/// <summary>
		/// opens the wave editor and selects a node
		/// </summary>
		private void PropertiesEditor_OnWaveRefClick( string bank, string wave )
		{
			( m_waveBrowser as DockableWFControl ).Activate();
			m_waveBrowser.GetEditorTreeView().SelectNode( bank, wave );
		}

		/// <summary>
		/// Triggers a report to be created.
		/// </summary>
		/// <param name="sender"></param>
		private void Report_Click( object sender, RoutedEventArgs e )
		{
			// Calls the first plugin whose name equals the Tag set in CreateReportMenu, passing
			// the wave browser and the object browser map.
			string pluginName = ( sender as MenuItem ).Tag.ToString();
			foreach ( IRAVEReportPlugin plugin in RaveInstance.PluginManager.ReportPlugins )
			{
				if ( plugin.GetName() == pluginName )
				{
					plugin.DisplayResults( m_waveBrowser, m_browsers );
					break;
				}
			}
		}

		/// <summary>
		/// saves the current layout state as a new layout to file.
		/// </summary>
		private void SaveLayout_Click( object sender, RoutedEventArgs e )
		{
			// The entered text is used directly as the file name in the layout store. The load
			// menu is rebuilt even when the input is cancelled or empty.
			string layoutName = frmSimpleInput.GetInput( null, "Please enter a name for the layout", true );
			if( !string.IsNullOrEmpty( layoutName ) )
			{
				String layoutFile = String.Format( "{0}\\{1}.xml", GetLayoutStorePath(), layoutName );
				dockManager.SaveLayout( layoutFile );
			}
			CreateLoadViewMenu();
		}

		/// <summary>
		/// Saves only the checked-out banks marked dirty, reporting each failure separately. For
		/// example, three dirty banks with one failure give one error and "Saved changes to 2
		/// bank(s)"; no summary appears when nothing was saved.
		/// </summary>
		private void Save_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			List<IXmlBank> checkedOutBanks = RaveInstance.CheckedOutBanks;
			int numSaved = 0;
			foreach( IXmlBank bank in checkedOutBanks )
			{
				if( bank.IsDirty )
				{
					if( !bank.Save() )
					{
						ErrorManager.HandleError( "Failed to save bank: " + bank.Name );
					}
					else
					{
						numSaved++;
					}
				}
			}

			if( numSaved > 0 )
			{
				MessageBox.Show( "Saved changes to " + numSaved + " bank(s)" );
			}
		}

		private void SaveCheckInProject_Click( object sender, RoutedEventArgs e )
		{
			// Same prompt as on exit but with false, and the result is ignored because nothing is
			// being closed.
			XmlBankManager.PromptOnExit( RaveInstance.AllBankManagers, false );
			m_assetManager.RefreshView();
		}

		private void ShowSaveDialog_Executed( object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
		{
			XmlBankManager.PromptOnExit( RaveInstance.AllBankManagers, false );
			m_assetManager.RefreshView();
		}

		/// <summary>
		/// Opens a search dialog.
		/// </summary>
		private void SearchObjects_Click( object sender, RoutedEventArgs e )
		{
			var menu = sender as MenuItem;
			var search = new frmSearch( menu.Header.ToString(), menu.Header.ToString(), null );
			search.FindObject += OnFindObject;
			search.Show( WindowHandle );
		}

		/// <summary>
		/// Selects a template and its properties.
		/// </summary>
		/// <param name="template"></param>
		private void TemplateBrowser_OnTemplateSelected( ITemplate template )
		{
			// Selecting a template shows its tree and opens its Parent in the properties editor,
			// not the template itself.
			m_hierarchyBrowser.ShowHierarchy( template, true );
			m_propertiesEditor.EditObject( template.Parent );
		}

		/// <summary>
		/// Tidys-up before closing the window.
		/// </summary>
		private void Window_Closing( object sender, CancelEventArgs e )
		{
			// Asks about unsaved banks first, then lets the wave browser veto; either refusal
			// cancels the close. An exception is reported, Cancel is left unset, and the window
			// closes without the explicit Shutdown.
			try
			{
				if( !PromptForSave() )
				{
					e.Cancel = true;
					return;
				}

				if( !m_waveBrowser.OnClose() )
				{
					e.Cancel = true;
					return;
				}

				Application.Current.Shutdown();
			}
			catch( Exception ex )
			{
				ErrorManager.HandleError( ex );
			}
		}

		private void Window_ContentRendered( object sender, EventArgs e )
		{
			// Restores the layout whose path was last saved as default, skipping it if that file
			// no longer exists.
			String layout = GetDefaultLayout();
			if( layout != null )
			{
				if( File.Exists( layout ) )
				{
					dockManager.RestoreLayout( layout );
				}
			}
		}

		/// <summary>
		/// Opens a matching object in the hierarchy editor and opens the node in the editor.
		/// </summary>
		/// <param name="objectInstance">the obejct selected</param>
		private void browser_OnObjectSelect( IObjectInstance objectInstance )
		{
			App.Instance.OnObjectSelect( objectInstance );
			m_hierarchyBrowser.ShowHierarchy( objectInstance, true );
			m_propertiesEditor.EditObject( objectInstance );
		}

		private void browser_OnSoundSelect_No_Heirarchy( IObjectInstance objectInstance )
		{
			App.Instance.OnObjectSelect( objectInstance );
			m_propertiesEditor.EditObject( objectInstance );
		}

		/// <summary>
		/// opens the metadata browser
		/// </summary>
		private void createBrowserItem_Click( object sender, RoutedEventArgs e )
		{
			MenuItem item = sender as MenuItem;
			if( item != null )
			{
				audMetadataType metadataType = item.Tag as audMetadataType;
				if( metadataType != null )
				{
					CreateMetadataBrowser( metadataType, false );
				}
			}
		}


        /// <summary>
        /// Builds all the banks for the selected platform.
        /// </summary>
        private void mnuBatchBuild_Click(object sender, RoutedEventArgs e)
        {
            // The header becomes the platform name, so the "All Platforms" item passes that text
            // literally, while the other items pass a platform tag.
            MenuItem item = sender as MenuItem;
            String platform = item.Header.ToString();
            audBuildSet bat = item.Tag as audBuildSet;
            RaveInstance.BuildManager.Build(bat, platform, null);

            m_assetManager.RefreshView();
        }
		
		private void mnuEditClipboard_Click( object sender, RoutedEventArgs e )
		{
			// The clipboard editor opens only when an object is on the clipboard and the form's
			// Init returns true.
			if( TypeUtils.ObjectClipboard != null )
			{
				var form = new frmClipboardEditor();
				if( form.Init( TypeUtils.ObjectClipboard ) == true )
				{
					form.Show( WindowHandle );
				}
			}
		}

		private void mnuFileExit_Click( object sender, RoutedEventArgs e )
		{
			Close();
		}

		private void mnuHelpAbout_Click( object sender, RoutedEventArgs e )
		{
			var frmAbout = new frmAbout { Opacity = 1.0 };
			frmAbout.ShowDialog( WindowHandle );
		}

		/// <summary>
		/// Calls a method on the app to reload type definitions
		/// </summary>
		private void mnuLoadTypeDefs_Click( object sender, RoutedEventArgs e )
		{
			// Reloads type definitions app-wide, then redraws the editor so its fields match the
			// new definitions.
			App.Instance.LoadTypeDefinitions();
			m_propertiesEditor.UpdateDisplay();
		}

		private void mnuReconnect_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				RaveInstance.AssetManager.Reconnect();
				// The success message appears only if Reconnect returned without throwing.
				ErrorManager.HandleInfo( "Reconnect Successful" );
			}
			catch( Exception ex )
			{
				ErrorManager.HandleError( ex );
			}
		}

		/// <summary>
		/// Restores a minimized floating window
		/// </summary>
		private void showMenuItem_Click( object sender, RoutedEventArgs e )
		{
			MenuItem item = sender as MenuItem;
			if( item != null )
			{
				// Tag holds a dockable content captured in CreateWindowMenu; Show puts it back in
				// the dock manager after it was closed.
				var content = item.Tag as ManagedContent;
				if( content != null )
				{
					content.Show( dockManager );
				}
			}
		}

		private void worker_DoWork( object sender, DoWorkEventArgs e )
		{
			// Runs on the worker thread with the platform passed to RunWorkerAsync, and reports
			// the sync output through ErrorManager as info or as an error.
			String platformToSync = e.Argument as String;
			String output;

			// Call the application to do the work, as we need to perform similar operation
			// elsewhere within RAVE
			if( App.GetLatestRuntimeData( platformToSync, out output ) )
			{
				ErrorManager.HandleInfo( output );
			}
			else
			{
				ErrorManager.HandleError( output );
			}
		}

		private void worker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			// Runs back on the UI thread. It closes the busy form and clears the guard so
			// OnGetLatest can start another sync.
			m_GetLatestBusyForm.Close();
			m_GetLatestBusyForm = null;
		}

		#endregion // Methods
	}
}
