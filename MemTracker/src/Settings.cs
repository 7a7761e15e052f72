/*
 * Holds the display options of the overview list and the allocations tree list, copies them from a
 * live control, clones them, and turns them into and out of one semicolon-separated line. The base
 * class writes and reads the first two fields. Each subclass appends its own fields in a fixed
 * order and reads them back by position after the base has parsed its part. The mode properties
 * (VisibleStacks, VisibleDatatypes, VisibleMemoryTypes) reset their dependent flags in their
 * setters, so constructors and Clone assign the mode first and copy single flags only for
 * Selected. Deserialize writes backing fields directly, so setter logic and size clamps do not run
 * on load.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using MemTrackerControls;
using EMemoryType = MemTrackerControls.Allocation.MemoryTypeIndex;

namespace MemTracker
{
	/// <summary>
	/// Base for both settings types: keeps a guid string and an index, and supplies the first two
	/// fields of every serialized line, which the subclasses extend.
	/// </summary>
	public abstract class MemTrackerControlSettings : Component
	{
		public abstract MemTrackerControlSettings Clone();

		/// <summary>
		/// Protected and without setters, so subclass Clone methods assign these fields directly.
		/// </summary>
		protected string m_guid;
		protected int m_index = -1;
		protected MemTrackerControlSettings( string guid, int index )
		{
			m_guid = guid;
			m_index = index;
		}

		/// <summary>
		/// Hidden from property grids and read-only; only the constructor, Clone and Deserialize
		/// change it.
		/// </summary>
		[Browsable( false )]
		public string Guid
		{
			get { return m_guid; }
		}

		[Browsable( false )]
		public int Index
		{
			get { return m_index; }
		}

		/// <summary>
		/// Produces "guid;index;", e.g. guid "abc" and index 3 give "abc;3;". The trailing ';' lets
		/// an override append its first field straight after this prefix.
		/// </summary>
		public virtual string Serialize()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append( m_guid );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_index );
			stringBuilder.Append( ';' );
			return stringBuilder.ToString();
		}

		public virtual bool Deserialize( string text )
		{
			// Empty entries are dropped, so doubled or trailing separators add no fields. Parts
			// past the second are ignored here, which lets subclasses pass their whole line.
			string[] parts = text.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
			if ( parts.Length < 2 )
				return false;
			m_guid = parts[0];
			// int.Parse throws FormatException on a non-numeric index instead of returning false.
			m_index = int.Parse( parts[1] );
			return true;
		}
	}

	/// <summary>
	/// Settings for an overview list: display type, zero-size filtering, allocation/deallocation
	/// choice, and stack and datatype visibility.
	/// </summary>
	public class OverviewListControlSettings : MemTrackerControlSettings
	{
		/// <summary>
		/// Used by Clone. Every field starts from its initializer, and the guid and index are
		/// overwritten afterwards.
		/// </summary>
		public OverviewListControlSettings() : base( "default", -1 )
		{
		}

		/// <summary>
		/// Copies the state of a live overview control. Each mode is assigned before its flags
		/// because the mode setter overwrites those flags unless the mode is Selected.
		/// </summary>
		public OverviewListControlSettings( string guid, int index, OverviewListControl overview ) : base( guid, index )
		{
			this.ShowBy = overview.ShowBy;
			this.ShowEmptyItems = overview.ShowEmptyItems;

			this.VisibleStacks = overview.VisibleStacks;
			// For modes other than Selected, the VisibleStacks setter has already derived the
			// flag, so it is copied only here.
			if ( this.VisibleStacks == OverviewListControl.SelectedStacks.Selected )
			{
				this.ShowUnassignedStack = overview.ShowUnassignedStack;
			}

			this.VisibleDatatypes = overview.VisibleDatatypes;
			// The same rule applies to the four datatype flags: they are copied only when the mode
			// leaves them free.
			if ( this.VisibleDatatypes == OverviewListControl.SelectedDatatypes.Selected )
			{
				this.ShowNativeDatatypes = overview.ShowNativeDatatypes;
				this.ShowClassDatatypes = overview.ShowClassDatatypes;
				this.ShowStructureDatatypes = overview.ShowStructureDatatypes;
				this.ShowUnknownDatatypes = overview.ShowUnknownDatatypes;
			}

			this.ShowAllocations = overview.ShowAllocations;
		}

		OverviewListControl.DisplayType m_showBy = OverviewListControl.DisplayType.MemoryType;
		[Browsable( true ), Category( "Display Type" )]
		[Description( "The type of list to show." )]
		[DefaultValue( "OverviewListControl.DisplayType.MemoryType" )]
		public OverviewListControl.DisplayType ShowBy
		{
			get { return m_showBy; }
			set { m_showBy = value; }
		}

		bool m_showUnassignedStack = true;
		[Browsable( true )]
		[Category( "Show By Stack Name" )]
		[Description( "Whether to show the Unassigned Stack." )]
		[DefaultValue( true )]
		public bool ShowUnassignedStack
		{
			get { return m_showUnassignedStack; }
			set { m_showUnassignedStack = value; }
		}

		bool m_showNativeDatatypes = true;
		[Browsable( true )]
		[Category( "Show By Datatype" )]
		[Description( "Whether to show Native datatypes." )]
		[DefaultValue( true )]
		public bool ShowNativeDatatypes
		{
			get { return m_showNativeDatatypes; }
			set { m_showNativeDatatypes = value; }
		}

		bool m_showClassDatatypes = true;
		[Browsable( true )]
		[Category( "Show By Datatype" )]
		[Description( "Whether to show Classes." )]
		[DefaultValue( true )]
		public bool ShowClassDatatypes
		{
			get { return m_showClassDatatypes; }
			set { m_showClassDatatypes = value; }
		}

		bool m_showStructDatatypes = true;
		[Browsable( true )]
		[Category( "Show By Datatype" )]
		[Description( "Whether to show Structures." )]
		[DefaultValue( true )]
		public bool ShowStructureDatatypes
		{
			get { return m_showStructDatatypes; }
			set { m_showStructDatatypes = value; }
		}

		bool m_showUnknownDatatypes = true;
		[Browsable( true )]
		[Category( "Show By Datatype" )]
		[Description( "Whether to show Unknown datatypes." )]
		[DefaultValue( true )]
		public bool ShowUnknownDatatypes
		{
			get { return m_showUnknownDatatypes; }
			set { m_showUnknownDatatypes = value; }
		}

		bool m_showAllocations = true;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "Whether to show Allocations or Deallocations." )]
		[DefaultValue( true )]
		public bool ShowAllocations
		{
			get { return m_showAllocations; }
			set { m_showAllocations = value; }
		}

		bool m_showEmptyItems;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "Whether to show items with a size of 0 bytes." )]
		[DefaultValue( false )]
		public bool ShowEmptyItems
		{
			get { return m_showEmptyItems; }
			set { m_showEmptyItems = value; }
		}

		OverviewListControl.SelectedStacks m_selectedStacks;
		[Browsable( true )]
		[Category( "Show By Stack Name" )]
		[Description( "Gets or sets the visibility of Stack names." )]
		[DefaultValue( "OverviewListControl.SelectedStacks.All" )]
		public OverviewListControl.SelectedStacks VisibleStacks
		{
			get { return m_selectedStacks; }
			// Any value other than Selected forces ShowUnassignedStack: true for All, false for
			// every other value. Selected leaves the flag as it was.
			set
			{
				m_selectedStacks = value;
				if ( m_selectedStacks != OverviewListControl.SelectedStacks.Selected )
				{
					this.ShowUnassignedStack = m_selectedStacks == OverviewListControl.SelectedStacks.All;
				}
			}
		}

		OverviewListControl.SelectedDatatypes m_selectedDatatypes;
		[Browsable( true )]
		[Category( "Show By Datatype" )]
		[Description( "Gets or sets the visibility of Datatypes." )]
		[DefaultValue( "OverviewListControl.SelectedDatatypes.All" )]
		public OverviewListControl.SelectedDatatypes VisibleDatatypes
		{
			get { return m_selectedDatatypes; }
			// For example, All sets all four datatype flags true, and any other non-Selected value
			// sets them all false. Selected keeps their current values.
			set
			{
				m_selectedDatatypes = value;
				if ( m_selectedDatatypes != OverviewListControl.SelectedDatatypes.Selected )
				{
					bool state = m_selectedDatatypes == OverviewListControl.SelectedDatatypes.All;
					this.ShowNativeDatatypes = state;
					this.ShowClassDatatypes = state;
					this.ShowStructureDatatypes = state;
					this.ShowUnknownDatatypes = state;
				}
			}
		}

		/// <summary>
		/// Rebuilds the copy through the public setters in the same order as the copying
		/// constructor, so the mode setters cannot undo flags copied after them.
		/// </summary>
		public override MemTrackerControlSettings Clone()
		{
			OverviewListControlSettings clone = new OverviewListControlSettings();
			clone.m_guid = this.Guid;
			clone.m_index = this.Index;
			clone.ShowBy = this.ShowBy;
			clone.ShowEmptyItems = this.ShowEmptyItems;

			clone.VisibleStacks = this.VisibleStacks;
			if ( clone.VisibleStacks == OverviewListControl.SelectedStacks.Selected )
			{
				clone.ShowUnassignedStack = this.ShowUnassignedStack;
			}

			clone.VisibleDatatypes = this.VisibleDatatypes;

			if ( clone.VisibleDatatypes == OverviewListControl.SelectedDatatypes.Selected )
			{
				clone.ShowNativeDatatypes = this.ShowNativeDatatypes;
				clone.ShowClassDatatypes = this.ShowClassDatatypes;
				clone.ShowStructureDatatypes = this.ShowStructureDatatypes;
				clone.ShowUnknownDatatypes = this.ShowUnknownDatatypes;
			}

			clone.ShowAllocations = this.ShowAllocations;
			return clone;
		}

		/// <summary>
		/// Appends ten fields after the base prefix, which the override must read back as parts 2
		/// to 11 in this order. Booleans are written as "True"/"False" and enums by name, e.g.
		/// "abc;3;MemoryType;True;False;True;True;True;True;True;All;All".
		/// </summary>
		public override string Serialize()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append( base.Serialize() );

			// OverviewListControlSettings
			stringBuilder.Append( m_showBy.ToString() );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showAllocations );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showEmptyItems );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showUnassignedStack );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showNativeDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showClassDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showStructDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showUnknownDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_selectedStacks.ToString() );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_selectedDatatypes.ToString() );
			return stringBuilder.ToString();
		}

		public override bool Deserialize( string text )
		{
			if ( !base.Deserialize( text ) )
				return false;

			// Splits the whole line again; parts 0 and 1 have already been read by the base. Two
			// base fields plus ten fields here need at least 12 parts.
			string[] parts = text.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
			// Values go straight into the backing fields, bypassing the mode setters, so saved
			// per-item flags are restored exactly even when the mode is All. Enum.Parse and
			// bool.Parse throw on unrecognized text instead of returning false.
			if ( parts.Length < 12 )
				return false;

			// OverviewListControlSettings
			m_showBy = (OverviewListControl.DisplayType)Enum.Parse( typeof( OverviewListControl.DisplayType ), parts[2] );
			m_showAllocations = bool.Parse( parts[3] );
			m_showEmptyItems = bool.Parse( parts[4] );
			m_showUnassignedStack = bool.Parse( parts[5] );
			m_showNativeDatatypes = bool.Parse( parts[6] );
			m_showClassDatatypes = bool.Parse( parts[7] );
			m_showStructDatatypes = bool.Parse( parts[8] );
			m_showUnknownDatatypes = bool.Parse( parts[9] );
			m_selectedStacks = (OverviewListControl.SelectedStacks)Enum.Parse( typeof( OverviewListControl.SelectedStacks ), parts[10] );
			m_selectedDatatypes = (OverviewListControl.SelectedDatatypes)Enum.Parse( typeof( OverviewListControl.SelectedDatatypes ), parts[11] );
			return true;
		}
	}

	/// <summary>
	/// Settings for an allocations tree: grouping, a size range, selection mode, and stack,
	/// datatype and memory-type visibility.
	/// </summary>
	public class AllocationsTreeListControlSettings : MemTrackerControlSettings
	{
		public AllocationsTreeListControlSettings() : base( "default", -1 )
		{
		}

		/// <summary>
		/// Copies a live allocations control. MinSize is set before MaxSize: MinSize is clamped
		/// against the still-default maximum 999999999, then MaxSize is clamped to be at least the
		/// new minimum.
		/// </summary>
		public AllocationsTreeListControlSettings( string guid, int index, AllocationsTreeListControl allocations ) : base( guid, index )
		{
			this.GroupBy = allocations.GroupBy;
			this.MinSize = allocations.MinSize;
			this.MaxSize = allocations.MaxSize;

			this.VisibleStacks = allocations.VisibleStacks;
			if ( this.VisibleStacks == AllocationsTreeListControl.SelectedStacks.Selected )
			{
				this.ShowUnassignedStack = allocations.ShowUnassignedStack;
			}

			this.VisibleDatatypes = allocations.VisibleDatatypes;
			if ( this.VisibleDatatypes == AllocationsTreeListControl.SelectedDatatypes.Selected )
			{
				this.ShowNativeDatatypes = allocations.ShowNativeDatatypes;
				this.ShowClassDatatypes = allocations.ShowClassDatatypes;
				this.ShowStructureDatatypes = allocations.ShowStructureDatatypes;
				this.ShowUnknownDatatypes = allocations.ShowUnknownDatatypes;
			}

			// Memory types follow the same pattern: the mode first, then six flags only when the
			// mode is Selected.
			this.VisibleMemoryTypes = allocations.VisibleMemoryTypes;
			if ( this.VisibleMemoryTypes == AllocationsTreeListControl.SelectedMemoryTypes.Selected )
			{
				this.ShowGameVirtualMemory = allocations.ShowGameVirtualMemory;
				this.ShowResourceVirtualMemory = allocations.ShowResourceVirtualMemory;
				this.ShowGamePhysicalMemory = allocations.ShowGamePhysicalMemory;
				this.ShowResourcePhysicalMemory = allocations.ShowResourcePhysicalMemory;
				this.ShowConsoleSpecificMemory = allocations.ShowConsoleSpecificMemory;
				this.ShowUndeterminedMemory = allocations.ShowUndeterminedMemory;
			}

			this.ShowAllocations = allocations.ShowAllocations;
			this.MultiSelect = allocations.MultiSelect;
		}

		AllocationsTreeListControl.DisplayType m_groupBy;
		[Browsable( true )]
		[Category( "Display Type" )]
		[Description( "How to arrange the allocation nodes." )]
		[DefaultValue( "AllocationsTreeListControl.DisplayType.MemoryType" )]
		public AllocationsTreeListControl.DisplayType GroupBy
		{
			get { return m_groupBy; }
			set { m_groupBy = value; }
		}

		bool m_showUnassignedStack = true;
		[Browsable( true )]
		[Category( "Stack Names" )]
		[Description( "Whether to show the Unassigned Stack." )]
		[DefaultValue( true )]
		public bool ShowUnassignedStack
		{
			get { return m_showUnassignedStack; }
			set { m_showUnassignedStack = value; }
		}

		bool m_showNativeDatatypes = true;
		[Browsable( true )]
		[Category( "Datatypes" )]
		[Description( "Whether to show Native datatypes." )]
		[DefaultValue( true )]
		public bool ShowNativeDatatypes
		{
			get { return m_showNativeDatatypes; }
			set { m_showNativeDatatypes = value; }
		}

		bool m_showClassDatatypes = true;
		[Browsable( true )]
		[Category( "Datatypes" )]
		[Description( "Whether to show Classes." )]
		[DefaultValue( true )]
		public bool ShowClassDatatypes
		{
			get { return m_showClassDatatypes; }
			set { m_showClassDatatypes = value; }
		}

		bool m_showStructDatatypes = true;
		[Browsable( true )]
		[Category( "Datatypes" )]
		[Description( "Whether to show Structures." )]
		[DefaultValue( true )]
		public bool ShowStructureDatatypes
		{
			get { return m_showStructDatatypes; }
			set { m_showStructDatatypes = value; }
		}

		bool m_showUnknownDatatypes = true;
		[Browsable( true )]
		[Category( "Datatypes" )]
		[Description( "Whether to show Unknown datatypes." )]
		[DefaultValue( true )]
		public bool ShowUnknownDatatypes
		{
			get { return m_showUnknownDatatypes; }
			set { m_showUnknownDatatypes = value; }
		}

		int m_minSize;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "The minimum size of the allocation to be displayed." )]
		[DefaultValue( 0 )]
		public int MinSize
		{
			get { return m_minSize; }
			// Clamps to the range 0 to the current maximum. With max 1000, setting 5000 stores
			// 1000 and setting -3 stores 0.
			set
			{
				if ( value < 0 )
				{
					value = 0;
				}
				else if ( value > m_maxSize )
				{
					value = m_maxSize;
				}

				m_minSize = value;
			}
		}

		/// <summary>
		/// The same constant is the hard upper bound enforced by the MaxSize setter.
		/// </summary>
		int m_maxSize = 999999999;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "The maximum size of the allocation to be displayed." )]
		[DefaultValue( 999999999 )]
		public int MaxSize
		{
			get { return m_maxSize; }
			// Raises a negative value to 0, then clamps to the range from the current minimum to
			// 999999999. With min 100, setting -5 becomes 0 and then 100; setting 2000000000
			// stores 999999999.
			set
			{
				if ( value < 0 )
				{
					value = 0;
				}
				if ( value < m_minSize )
				{
					value = m_minSize;
				}
				else if ( value > 999999999 )
				{
					value = 999999999;
				}

				m_maxSize = value;
			}
		}

		bool m_showAllocations = true;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "Whether to show Allocations or Deallocations." )]
		[DefaultValue( true )]
		public bool ShowAllocations
		{
			get { return m_showAllocations; }
			set { m_showAllocations = value; }
		}

		AllocationsTreeListControl.SelectedStacks m_selectedStacks;
		[Browsable( true )]
		[Category( "Stack Names" )]
		[Description( "Gets or sets the visibility of Stack names." )]
		[DefaultValue( "AllocationsTreeListControl.SelectedStacks.All" )]
		public AllocationsTreeListControl.SelectedStacks VisibleStacks
		{
			get { return m_selectedStacks; }
			set
			{
				m_selectedStacks = value;
				if ( m_selectedStacks != AllocationsTreeListControl.SelectedStacks.Selected )
				{
					this.ShowUnassignedStack = m_selectedStacks == AllocationsTreeListControl.SelectedStacks.All;
				}
			}
		}

		AllocationsTreeListControl.SelectedDatatypes m_selectedDatatypes;
		[Browsable( true )]
		[Category( "Datatypes" )]
		[Description( "Gets or sets the visibility of Datatypes." )]
		[DefaultValue( "AllocationsTreeListControl.SelectedDatatypes.All" )]
		public AllocationsTreeListControl.SelectedDatatypes VisibleDatatypes
		{
			get { return m_selectedDatatypes; }
			set
			{
				m_selectedDatatypes = value;
				if ( m_selectedDatatypes != AllocationsTreeListControl.SelectedDatatypes.Selected )
				{
					bool state = m_selectedDatatypes == AllocationsTreeListControl.SelectedDatatypes.All;
					this.ShowNativeDatatypes = state;
					this.ShowClassDatatypes = state;
					this.ShowStructureDatatypes = state;
					this.ShowUnknownDatatypes = state;
				}
			}
		}

		bool m_multiSelect;
		[Browsable( true )]
		[Category( "Misc" )]
		[Description( "Allow multiple row selection." )]
		public bool MultiSelect
		{
			get { return m_multiSelect; }
			set { m_multiSelect = value; }
		}

		/// <summary>
		/// One flag per memory type, indexed by the enum cast to int, so every enum value used must
		/// be 0 to 5 or access throws IndexOutOfRangeException. All six start false until a setter
		/// or Deserialize writes them.
		/// </summary>
		bool[] m_memoryTypeVisibility = new bool[6];
		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Game Virtual memory." )]
		[DefaultValue( true )]
		public bool ShowGameVirtualMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.GameVirtual]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.GameVirtual] = value; }
		}

		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Game Physical memory." )]
		[DefaultValue( true )]
		public bool ShowGamePhysicalMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.GamePhysical]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.GamePhysical] = value; }
		}

		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Resource Physical memory." )]
		[DefaultValue( true )]
		public bool ShowResourcePhysicalMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.ResourcePhysical]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.ResourcePhysical] = value; }
		}

		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Resource Virtual memory." )]
		[DefaultValue( true )]
		public bool ShowResourceVirtualMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.ResourceVirtual]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.ResourceVirtual] = value; }
		}

		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Undetermined memory." )]
		[DefaultValue( true )]
		public bool ShowUndeterminedMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.Undetermined]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.Undetermined] = value; }
		}

		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Whether to show Console Specific memory." )]
		[DefaultValue( true )]
		public bool ShowConsoleSpecificMemory
		{
			get { return m_memoryTypeVisibility[(int)EMemoryType.ConsoleSpecific]; }
			set { m_memoryTypeVisibility[(int)EMemoryType.ConsoleSpecific] = value; }
		}

		AllocationsTreeListControl.SelectedMemoryTypes m_selectedMemoryTypes;
		[Browsable( true )]
		[Category( "Memory Types" )]
		[Description( "Gets or sets the visibility of Memory Types." )]
		[DefaultValue( "AllocationsTreeListControl.SelectedMemoryTypes.All" )]
		public AllocationsTreeListControl.SelectedMemoryTypes VisibleMemoryTypes
		{
			get { return m_selectedMemoryTypes; }
			// Any value other than Selected sets all six memory-type flags: true for All, false
			// otherwise. Selected leaves them unchanged.
			set
			{
				m_selectedMemoryTypes = value;
				if ( m_selectedMemoryTypes != AllocationsTreeListControl.SelectedMemoryTypes.Selected )
				{
					bool state = m_selectedMemoryTypes == AllocationsTreeListControl.SelectedMemoryTypes.All;
					this.ShowGameVirtualMemory = state;
					this.ShowResourceVirtualMemory = state;
					this.ShowGamePhysicalMemory = state;
					this.ShowResourcePhysicalMemory = state;
					this.ShowConsoleSpecificMemory = state;
					this.ShowUndeterminedMemory = state;
				}
			}
		}

		/// <summary>
		/// The copy's maximum starts at 999999999, so MinSize copies unchanged when the source
		/// minimum is between 0 and 999999999. MaxSize is then clamped to at least that minimum.
		/// </summary>
		public override MemTrackerControlSettings Clone()
		{
			AllocationsTreeListControlSettings clone = new AllocationsTreeListControlSettings();
			clone.m_guid = this.Guid;
			clone.m_index = this.Index;
			clone.GroupBy = this.GroupBy;
			clone.MinSize = this.MinSize;
			clone.MaxSize = this.MaxSize;

			clone.VisibleStacks = this.VisibleStacks;
			if ( clone.VisibleStacks == AllocationsTreeListControl.SelectedStacks.Selected )
			{
				clone.ShowUnassignedStack = this.ShowUnassignedStack;
			}

			clone.VisibleDatatypes = this.VisibleDatatypes;
			if ( clone.VisibleDatatypes == AllocationsTreeListControl.SelectedDatatypes.Selected )
			{
				clone.ShowNativeDatatypes = this.ShowNativeDatatypes;
				clone.ShowClassDatatypes = this.ShowClassDatatypes;
				clone.ShowStructureDatatypes = this.ShowStructureDatatypes;
				clone.ShowUnknownDatatypes = this.ShowUnknownDatatypes;
			}

			// Assigned after the datatype block but before the six flags, which are copied only
			// when the copy's mode is Selected.
			clone.VisibleMemoryTypes = this.VisibleMemoryTypes;
			if ( clone.VisibleMemoryTypes == AllocationsTreeListControl.SelectedMemoryTypes.Selected )
			{
				clone.ShowGameVirtualMemory = this.ShowGameVirtualMemory;
				clone.ShowResourceVirtualMemory = this.ShowResourceVirtualMemory;
				clone.ShowGamePhysicalMemory = this.ShowGamePhysicalMemory;
				clone.ShowResourcePhysicalMemory = this.ShowResourcePhysicalMemory;
				clone.ShowConsoleSpecificMemory = this.ShowConsoleSpecificMemory;
				clone.ShowUndeterminedMemory = this.ShowUndeterminedMemory;
			}

			clone.ShowAllocations = this.ShowAllocations;
			clone.MultiSelect = this.MultiSelect;
			return clone;
		}

		/// <summary>
		/// Writes 13 fields after the guid and index, then one flag per array slot. Each field ends
		/// with ';', and the final empty entry is dropped by RemoveEmptyEntries on read.
		/// </summary>
		public override string Serialize()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append( base.Serialize() );

			// AllocationsTreeListControlSettings
			stringBuilder.Append( m_groupBy.ToString() );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_minSize );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_maxSize );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showAllocations );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_multiSelect );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showUnassignedStack );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showNativeDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showClassDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showStructDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_showUnknownDatatypes );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_selectedStacks.ToString() );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_selectedDatatypes.ToString() );
			stringBuilder.Append( ';' );
			stringBuilder.Append( m_selectedMemoryTypes.ToString() );
			stringBuilder.Append( ';' );
			// foreach visits the array in index order, matching the parts[i + 15] reads in
			// Deserialize.
			foreach ( bool visible in m_memoryTypeVisibility )
			{
				stringBuilder.Append( visible );
				stringBuilder.Append( ';' );
			}
			return stringBuilder.ToString();
		}

		public override bool Deserialize( string text )
		{
			if ( !base.Deserialize( text ) )
				return false;

			// Fifteen fields come first here: guid, index, then thirteen fields up to the
			// memory-type mode. After them comes one flag per slot of m_memoryTypeVisibility, so
			// with six slots the line needs at least 21 parts.
			string[] parts = text.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
			if ( parts.Length < 15 + m_memoryTypeVisibility.Length )
				return false;

			// AllocationsTreeListControlSettings
			m_groupBy = (AllocationsTreeListControl.DisplayType)Enum.Parse( typeof( AllocationsTreeListControl.DisplayType ), parts[2] );
			// The sizes are stored without passing through the MinSize/MaxSize clamps.
			m_minSize = int.Parse( parts[3] );
			m_maxSize = int.Parse( parts[4] );
			m_showAllocations = bool.Parse( parts[5] );
			m_multiSelect = bool.Parse( parts[6] );
			m_showUnassignedStack = bool.Parse( parts[7] );
			m_showNativeDatatypes = bool.Parse( parts[8] );
			m_showClassDatatypes = bool.Parse( parts[9] );
			m_showStructDatatypes = bool.Parse( parts[10] );
			m_showUnknownDatatypes = bool.Parse( parts[11] );
			// Mode values are written to fields directly, so the per-item flags read above and
			// below are not reset by the mode setters.
			m_selectedStacks = (AllocationsTreeListControl.SelectedStacks)Enum.Parse( typeof( AllocationsTreeListControl.SelectedStacks ), parts[12] );
			m_selectedDatatypes = (AllocationsTreeListControl.SelectedDatatypes)Enum.Parse( typeof( AllocationsTreeListControl.SelectedDatatypes ), parts[13] );
			m_selectedMemoryTypes = (AllocationsTreeListControl.SelectedMemoryTypes)Enum.Parse( typeof( AllocationsTreeListControl.SelectedMemoryTypes ), parts[14] );
			// The flags are read in array index order from part 15 onward. The length check above
			// guarantees that each index exists.
			for ( int i = 0; i < m_memoryTypeVisibility.Length; i++ )
			{
				m_memoryTypeVisibility[i] = bool.Parse( parts[i + 15] );
			}
			return true;
		}
	}
}
