/*
 * Wires a TrackerComponent to a TrackingStreamReader that parses a chosen file on a background
 * thread. Each line read is queued into the messages list through BeginInvoke, while the tracker's
 * events fill the reports list. Choosing a report redraws the overview and allocations views from
 * the tracker. The property grid edits a settings snapshot of one view, which ApplySettings copies
 * back before a redraw. The views' settings and the two tool strips' docks and places are read
 * from a per-user file when the form is built and written back when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MemTrackerControls;

namespace MemTracker
{
	/// <summary>
	/// The main window: a TrackerComponent fed from tracking files read on a background thread,
	/// the list of its reports, the lines read, and the overview and allocations of the chosen
	/// report. The views' settings and the tool strips' places are kept in a settings file.
	/// </summary>
	class MainForm : Form
	{
		/// <summary>
		/// Kept per user under the application-data folder, in a MemTracker subfolder that
		/// SaveSettings creates when it is missing.
		/// </summary>
		static readonly string SettingsFilename = Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "MemTracker" ), "MemTracker.settings" );

		public MainForm()
		{
			InitializeComponent();
			// The reader needs m_tracker, which is only assigned inside InitializeComponent, so
			// that call must come first; every line the reader handles is passed on to
			// reader_LineRead.
			m_reader = new TrackingStreamReader( m_tracker );
			m_reader.LineRead += reader_LineRead;
			// LoadSettings must come last: it applies saved settings to the views and joins the
			// tool strips to the container, all of which InitializeComponent makes.
			LoadSettings();
		}

		#region Tracker events

		void tracker_ReportAdded( object sender, ReportChangedEventArgs e )
		{
			m_reportsListBox.Items.Add( e.Report );
			// Selecting the new report raises the list's SelectedIndexChanged, whose handler
			// redraws both views for it through ShowReport.
			m_reportsListBox.SelectedItem = e.Report;
		}

		void tracker_ReportRemoved( object sender, ReportChangedEventArgs e )
		{
			m_reportsListBox.Items.Remove( e.Report );
		}

		/// <summary>
		/// Asks whether to overwrite the block, and if so whether to overwrite every later
		/// duplicate without asking; the answer stays Overwrite unless the user says otherwise.
		/// </summary>
		void tracker_DuplicateAllocation( object sender, DuplicateAllocationEventArgs e )
		{
			string text = string.Format( "0x{0:X8} ({1} bytes) is allocated again. Overwrite it?", e.TheAllocation.DecimalAddress, e.TheAllocation.Size );
			// A No to the first question ignores the new block and skips the second question.
			if ( MessageBox.Show( this, text, "Duplicate Allocation", MessageBoxButtons.YesNo ) == DialogResult.No )
				e.ActionToTake = DuplicateAllocationAction.Ignore;
			else if ( MessageBox.Show( this, "Overwrite every later duplicate without asking?", "Duplicate Allocation", MessageBoxButtons.YesNo ) == DialogResult.Yes )
				e.ActionToTake = DuplicateAllocationAction.OverwriteAll;
		}

		#endregion

		#region Commands

		void openButton_Click( object sender, EventArgs e )
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Tracking files (*.txt)|*.txt|All files (*.*)|*.*";
			if ( dialog.ShowDialog( this ) != DialogResult.OK )
				return;
			string filename = dialog.FileName;
			// A file holds a whole session, from its header on.
			m_tracker.Reset();
			// The reports list is emptied along with the tracker, and ShowReport then draws the
			// views with nothing selected; the lines list is not cleared, so each file's lines
			// follow the previous file's.
			m_reportsListBox.Items.Clear();
			ShowReport();
			// Reading runs off the UI thread, and IsBackground keeps an unfinished read from
			// holding the process open after the window closes.
			Thread thread = new Thread( () => ReadFile( filename ) );
			thread.IsBackground = true;
			thread.Start();
		}

		void ReadFile( string filename )
		{
			try
			{
				m_reader.ReadFile( filename );
			}
			catch ( Exception ex )
			{
				// This runs on the reading thread, so the error box is queued onto the UI thread
				// with BeginInvoke; nothing read before the failure is undone here.
				BeginInvoke( (MethodInvoker)delegate { MessageBox.Show( this, ex.Message, "Error reading " + filename ); } );
			}
		}

		void reader_LineRead( MessageLine line )
		{
			// Called on the reading thread; BeginInvoke queues each add onto the UI thread without
			// waiting, in the order the lines are read, because the list box may only be touched
			// from the thread that created it.
			BeginInvoke( (MethodInvoker)delegate { m_messagesListBox.Items.Add( line ); } );
		}

		// Save Report writes the chosen report, Save All every action.
		void saveButton_Click( object sender, EventArgs e )
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Tracking files (*.txt)|*.txt|All files (*.*)|*.*";
			// Save Report with no report chosen also passes null, since SelectedItem is then null.
			if ( dialog.ShowDialog( this ) == DialogResult.OK )
				m_tracker.SaveReport( dialog.FileName, sender == m_saveAllButton ? null : m_reportsListBox.SelectedItem as ReportItem );
		}

		void undoButton_Click( object sender, EventArgs e )
		{
			m_tracker.RemoveLastAction();
			// Redraws both views so they reflect the tracker once the last action is removed.
			ShowReport();
		}

		void ShowReport()
		{
			// When nothing is selected, a null report is handed to both views.
			ReportItem report = m_reportsListBox.SelectedItem as ReportItem;
			m_overview.ShowReport( m_tracker, report );
			m_allocations.ShowReport( m_tracker, report );
		}

		// Start and end lines of a file are drawn in colour.
		void messagesListBox_DrawItem( object sender, DrawItemEventArgs e )
		{
			e.DrawBackground();
			// Index is -1 when there is no item to draw, as with an empty list, so only the
			// background is painted.
			if ( e.Index < 0 )
				return;
			MessageLine line = (MessageLine)m_messagesListBox.Items[e.Index];
			Color color = line.IsStartFile ? Color.DarkGreen : (line.IsEndFile ? Color.DarkRed : e.ForeColor);
			// SingleLine keeps a long line on one row of the fixed item height.
			TextRenderer.DrawText( e.Graphics, line.ToString(), e.Font, e.Bounds, color, TextFormatFlags.SingleLine );
		}

		#endregion

		#region Settings

		void overviewSettingsButton_Click( object sender, EventArgs e )
		{
			// The grid edits a fresh settings object built from the view's current values; those
			// edits reach the view only through propertyGrid_PropertyValueChanged.
			m_propertyGrid.SelectedObject = new OverviewListControlSettings( m_overview.Name, 0, m_overview );
		}

		void allocationsSettingsButton_Click( object sender, EventArgs e )
		{
			m_propertyGrid.SelectedObject = new AllocationsTreeListControlSettings( m_allocations.Name, 0, m_allocations );
		}

		void propertyGrid_PropertyValueChanged( object sender, PropertyValueChangedEventArgs e )
		{
			// Copies the edited values back to the view the object was made from, refreshes the
			// grid to show them, then redraws so the change shows in the report.
			ApplySettings( (MemTrackerControlSettings)m_propertyGrid.SelectedObject );
			m_propertyGrid.Refresh();
			ShowReport();
		}

		void ApplySettings( MemTrackerControlSettings settings )
		{
			// Overview settings are copied and the method returns; any other object is cast to
			// allocations settings, so a third kind would throw InvalidCastException.
			OverviewListControlSettings overview = settings as OverviewListControlSettings;
			if ( overview != null )
			{
				m_overview.ShowBy = overview.ShowBy;
				m_overview.ShowEmptyItems = overview.ShowEmptyItems;
				m_overview.ShowAllocations = overview.ShowAllocations;
				m_overview.VisibleStacks = overview.VisibleStacks;
				m_overview.ShowUnassignedStack = overview.ShowUnassignedStack;
				m_overview.VisibleDatatypes = overview.VisibleDatatypes;
				m_overview.ShowNativeDatatypes = overview.ShowNativeDatatypes;
				m_overview.ShowClassDatatypes = overview.ShowClassDatatypes;
				m_overview.ShowStructureDatatypes = overview.ShowStructureDatatypes;
				m_overview.ShowUnknownDatatypes = overview.ShowUnknownDatatypes;
				return;
			}
			AllocationsTreeListControlSettings allocations = (AllocationsTreeListControlSettings)settings;
			m_allocations.GroupBy = allocations.GroupBy;
			m_allocations.MinSize = allocations.MinSize;
			m_allocations.MaxSize = allocations.MaxSize;
			m_allocations.ShowAllocations = allocations.ShowAllocations;
			m_allocations.MultiSelect = allocations.MultiSelect;
			m_allocations.VisibleStacks = allocations.VisibleStacks;
			m_allocations.ShowUnassignedStack = allocations.ShowUnassignedStack;
			m_allocations.VisibleDatatypes = allocations.VisibleDatatypes;
			m_allocations.ShowNativeDatatypes = allocations.ShowNativeDatatypes;
			m_allocations.ShowClassDatatypes = allocations.ShowClassDatatypes;
			m_allocations.ShowStructureDatatypes = allocations.ShowStructureDatatypes;
			m_allocations.ShowUnknownDatatypes = allocations.ShowUnknownDatatypes;
			m_allocations.VisibleMemoryTypes = allocations.VisibleMemoryTypes;
			m_allocations.ShowUndeterminedMemory = allocations.ShowUndeterminedMemory;
			m_allocations.ShowGameVirtualMemory = allocations.ShowGameVirtualMemory;
			m_allocations.ShowResourceVirtualMemory = allocations.ShowResourceVirtualMemory;
			m_allocations.ShowGamePhysicalMemory = allocations.ShowGamePhysicalMemory;
			m_allocations.ShowResourcePhysicalMemory = allocations.ShowResourcePhysicalMemory;
			m_allocations.ShowConsoleSpecificMemory = allocations.ShowConsoleSpecificMemory;
		}

		/// <summary>
		/// The settings file holds one line per view, as its settings Serialize it (the view's
		/// name is the guid), and one line per tool strip: ToolStrip;name;dock;x;y.
		/// </summary>
		void LoadSettings()
		{
			// Defaults: the file strip takes ToolStripLocation's own defaults, and the view strip
			// sits at the top just right of the file strip; matching lines in the file replace
			// these.
			List<ToolStripLocation> locations = new List<ToolStripLocation>();
			locations.Add( new ToolStripLocation( m_fileToolStrip ) );
			locations.Add( new ToolStripLocation( m_viewToolStrip, DockStyle.Top, new Point( m_fileToolStrip.PreferredSize.Width, 0 ) ) );
			if ( File.Exists( SettingsFilename ) )
			{
				foreach ( string line in File.ReadAllLines( SettingsFilename ) )
				{
					// The first field names a view or is the word ToolStrip; lines that match
					// neither are skipped.
					string[] parts = line.Split( ';' );
					MemTrackerControlSettings settings = null;
					if ( parts[0] == m_overview.Name )
						settings = new OverviewListControlSettings();
					else if ( parts[0] == m_allocations.Name )
						settings = new AllocationsTreeListControlSettings();
					// Settings are applied only when Deserialize accepts the line, so a rejected
					// line leaves that view as it was.
					if ( settings != null && settings.Deserialize( line ) )
						ApplySettings( settings );
					foreach ( ToolStripLocation location in locations )
					{
						// Every line is checked against both strips, so a later line for the same
						// strip wins; for example, ToolStrip;viewToolStrip;Left;0;40 puts the view
						// strip in the left panel at (0, 40).
						if ( parts[0] == "ToolStrip" && parts[1] == location.Strip.Name )
						{
							// A ToolStrip line needs all five fields, a DockStyle name and two
							// integers; otherwise the parse throws out of the form's constructor.
							location.Dock = (DockStyle)Enum.Parse( typeof( DockStyle ), parts[2] );
							location.Location = new Point( int.Parse( parts[3] ), int.Parse( parts[4] ) );
						}
					}
				}
			}
			// Runs whether or not the file exists, so the strips are joined to the container
			// either way.
			LayOutToolStrips( locations );
		}

		/// <summary>
		/// Joins each strip to the tool-strip panel of its edge at its place there, in the order
		/// of their places, so that no strip pushes aside one placed before it.
		/// </summary>
		void LayOutToolStrips( List<ToolStripLocation> locations )
		{
			// Suspended, so the places set here stand until the strips are sorted.
			SuspendLayout();
			List<ToolStrip> horizontal = new List<ToolStrip>();
			List<ToolStrip> vertical = new List<ToolStrip>();
			Dictionary<ToolStrip, DockStyle> docks = new Dictionary<ToolStrip, DockStyle>();
			foreach ( ToolStripLocation location in locations )
			{
				docks[location.Strip] = location.Dock;
				// The place set here is read back below as the point at which the strip is joined.
				location.Strip.Location = location.Location;
				// Only Left and Right count as vertical; Top, Bottom and any other dock go with
				// the horizontal strips.
				if ( location.Dock == DockStyle.Left || location.Dock == DockStyle.Right )
					vertical.Add( location.Strip );
				else
					horizontal.Add( location.Strip );
			}
			horizontal.Sort( new ToolStripHorizontalSortComparer() );
			vertical.Sort( new ToolStripVerticalSortComparer() );
			// Horizontal strips are joined before vertical ones, each group in its sorted order.
			horizontal.AddRange( vertical );
			foreach ( ToolStrip strip in horizontal )
			{
				// Bottom, Left and Right pick their own panels; any other dock, including None or
				// Fill, lands in the top panel.
				ToolStripPanel panel = docks[strip] == DockStyle.Bottom ? m_toolStripContainer.BottomToolStripPanel
					: docks[strip] == DockStyle.Left ? m_toolStripContainer.LeftToolStripPanel
					: docks[strip] == DockStyle.Right ? m_toolStripContainer.RightToolStripPanel : m_toolStripContainer.TopToolStripPanel;
				panel.Join( strip, strip.Location );
			}
			ResumeLayout();
		}

		void SaveSettings()
		{
			List<string> lines = new List<string>();
			lines.Add( new OverviewListControlSettings( m_overview.Name, 0, m_overview ).Serialize() );
			lines.Add( new AllocationsTreeListControlSettings( m_allocations.Name, 0, m_allocations ).Serialize() );
			foreach ( ToolStrip strip in new[] { m_fileToolStrip, m_viewToolStrip } )
			{
				// strip.Parent is the edge panel the strip sits in, and that panel's Dock names
				// its edge; Location is the strip's place within that panel.
				ToolStripLocation location = new ToolStripLocation( strip, strip.Parent.Dock, strip.Location );
				// For example, ToolStrip;fileToolStrip;Top;0;0, which has the same five fields
				// LoadSettings parses.
				lines.Add( string.Format( "ToolStrip;{0};{1};{2};{3}", location.Strip.Name, location.Dock, location.Location.X, location.Location.Y ) );
			}
			// WriteAllLines does not create folders, so the MemTracker folder is made first;
			// CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory( Path.GetDirectoryName( SettingsFilename ) );
			File.WriteAllLines( SettingsFilename, lines.ToArray() );
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			// Saved before base raises FormClosing, so the file is written even if a handler then
			// cancels the close.
			SaveSettings();
			base.OnFormClosing( e );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The names given to the overview, the allocations view and both strips are the keys of
		/// the settings file's lines, so renaming any of them leaves its saved line unmatched.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			m_tracker = new TrackerComponent( components );
			m_tracker.ParentControl = this;
			m_tracker.ReportAdded += tracker_ReportAdded;
			m_tracker.ReportRemoved += tracker_ReportRemoved;
			m_tracker.DuplicateAllocation += tracker_DuplicateAllocation;

			m_fileToolStrip = new ToolStrip();
			m_fileToolStrip.Name = "fileToolStrip";
			m_fileToolStrip.Items.Add( "Open...", null, openButton_Click );
			m_fileToolStrip.Items.Add( "Save Report...", null, saveButton_Click );
			m_saveAllButton = m_fileToolStrip.Items.Add( "Save All...", null, saveButton_Click );
			m_fileToolStrip.Items.Add( "Undo", null, undoButton_Click );

			m_viewToolStrip = new ToolStrip();
			m_viewToolStrip.Name = "viewToolStrip";
			m_viewToolStrip.Items.Add( "Overview Settings", null, overviewSettingsButton_Click );
			m_viewToolStrip.Items.Add( "Allocations Settings", null, allocationsSettingsButton_Click );

			m_reportsListBox = new ListBox();
			m_reportsListBox.Dock = DockStyle.Fill;
			m_reportsListBox.IntegralHeight = false;
			m_reportsListBox.SelectedIndexChanged += delegate { ShowReport(); };

			m_messagesListBox = new ListBox();
			m_messagesListBox.Dock = DockStyle.Fill;
			m_messagesListBox.IntegralHeight = false;
			m_messagesListBox.HorizontalScrollbar = true;
			m_messagesListBox.DrawMode = DrawMode.OwnerDrawFixed;
			m_messagesListBox.DrawItem += messagesListBox_DrawItem;

			m_overview = new OverviewListControl();
			m_overview.Name = "overview";
			m_overview.Dock = DockStyle.Fill;

			m_allocations = new AllocationsTreeListControl();
			m_allocations.Name = "allocations";
			m_allocations.Dock = DockStyle.Fill;

			m_propertyGrid = new PropertyGrid();
			m_propertyGrid.Dock = DockStyle.Fill;
			m_propertyGrid.PropertyValueChanged += propertyGrid_PropertyValueChanged;

			SplitContainer listsSplit = NewSplit( Orientation.Horizontal, m_reportsListBox, m_messagesListBox );
			SplitContainer viewsSplit = NewSplit( Orientation.Horizontal, m_overview, m_allocations );
			SplitContainer rightSplit = NewSplit( Orientation.Vertical, viewsSplit, m_propertyGrid );
			m_mainSplit = NewSplit( Orientation.Vertical, listsSplit, rightSplit );

			ClientSize = new Size( 1200, 760 );
			// LoadSettings joins the strips to the container's edge panels, where they can be dragged.
			m_toolStripContainer = new ToolStripContainer();
			m_toolStripContainer.Dock = DockStyle.Fill;
			m_toolStripContainer.ContentPanel.Controls.Add( m_mainSplit );
			Controls.Add( m_toolStripContainer );
			Text = "MemTracker";
			m_mainSplit.SplitterDistance = 360;
			rightSplit.SplitterDistance = 560;
			listsSplit.SplitterDistance = 160;
		}

		/// <summary>
		/// Panel1 takes first, which is on top for Horizontal and on the left for Vertical; the
		/// split fills its parent.
		/// </summary>
		static SplitContainer NewSplit( Orientation orientation, Control first, Control second )
		{
			SplitContainer split = new SplitContainer();
			split.Dock = DockStyle.Fill;
			split.Orientation = orientation;
			split.Panel1.Controls.Add( first );
			split.Panel2.Controls.Add( second );
			return split;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Private variables

		/// <summary>
		/// The container the tracker is built with, disposed with the form in Dispose.
		/// </summary>
		System.ComponentModel.IContainer components;
		TrackerComponent m_tracker;
		TrackingStreamReader m_reader;
		SplitContainer m_mainSplit;
		ToolStripContainer m_toolStripContainer;
		ToolStrip m_fileToolStrip;
		ToolStrip m_viewToolStrip;
		/// <summary>
		/// Kept so saveButton_Click can tell Save All from Save Report, since both buttons share
		/// that handler.
		/// </summary>
		ToolStripItem m_saveAllButton;
		ListBox m_reportsListBox;
		ListBox m_messagesListBox;
		OverviewListControl m_overview;
		AllocationsTreeListControl m_allocations;
		PropertyGrid m_propertyGrid;

		#endregion
	}
}
