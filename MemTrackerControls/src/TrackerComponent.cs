/*
 * Builds a memory-tracking log from a stream of calls: stack-name pushes and pops, allocation
 * tallies and frees, per-allocation info, memory figures and named reports. Each call appends a
 * TrackerAction to one ordered list, or removes one from it. Alongside that list the component
 * keeps the live allocations keyed by address, the current stack of names, and a running count of
 * available memory for each memory type; tallies deduct from that count and frees or undos give it
 * back. A report is a marker whose Index is the position of its own ReportAction in the list, so
 * removing any earlier action must decrement the Index of every later report. Shared state is
 * guarded by five Mutex objects taken in a fixed order, and events go either straight to handlers
 * or, when ParentControl is set, through that control's Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace MemTrackerControls
{
    // This component is the engine of the Memory Tracker control. It gathers
    // the messages delivered by the data stream and use them to build a
    // set of main and custom memory reports.
    public class TrackerComponent : Component
    {
        #region Internal helper methods

        // Resets the component, clearing all collected data.
        public void Reset()
        {
            // Takes every lock in the same order used elsewhere (actions, reports, stacks,
            // datatypes, filenames) and releases them in reverse, so a reset cannot interleave
            // with a half-finished action or report update.
            m_actionMutex.WaitOne();
            m_reportsMutex.WaitOne();
            m_stacksMutex.WaitOne();
            m_datatypesMutex.WaitOne();
            m_filenameMutex.WaitOne();
            
            // The name dictionaries on Allocation are not cleared here, so names registered before
            // a reset remain and are not announced again by the Add methods.
            m_platform = "Unknown";
            m_stackNameStack.Clear();
            m_reports.Clear();
            m_trackerActions.Clear();
            // Clearing this flag makes the next SetAvailableMemory call capture a fresh baseline
            // instead of validating against the old figures.
            m_initialAvailableMemorySet = false;
            for (int i = 0; i < m_initialAvailableMemory.Length; i++)
            {
                m_initialAvailableMemory[i] = 0;
            }
            for (int i = 0; i < m_availableMemory.Length; i++)
            {
                m_availableMemory[i] = 0;
            }
            m_allocationDictionary.Clear();

            // Also forgets an earlier "overwrite all" answer, so the next duplicate allocation
            // raises DuplicateAllocation again.
            m_overwriteAllAllocations = false;
            m_rememberDeallocations = false;
            // Clearing the set flag lets the next TrackDeallocations assignment become the initial
            // value that SaveReport writes in its header.
            m_initialRememberDeallocationsSet = false;
            m_initialRememberDeallocations = false;

            m_filenameMutex.ReleaseMutex();
            m_datatypesMutex.ReleaseMutex();
            m_stacksMutex.ReleaseMutex();
            m_reportsMutex.ReleaseMutex();
            m_actionMutex.ReleaseMutex();
        }

        // These events allow the library to notify the parent application of
        // various activities that occur within the tracker library.
        protected virtual void OnReportAdded(ReportItem report)
        {
            // With no subscribers nothing is built or sent; otherwise the event runs on the parent
            // control's thread when one is set, and on the calling thread when not.
            if (ReportAdded != null)
            {
                ReportChangedEventArgs args = new ReportChangedEventArgs(report);
                if (m_parentControl != null)
                {
                    // Control.Invoke is synchronous, so this call returns only after the handlers
                    // have run on the UI thread.
                    m_parentControl.Invoke(ReportAdded, new object[] { this, args });
                }
                else
                {
                    ReportAdded(this, args);
                }
            }
        }
        protected virtual void OnReportRemoved(ReportItem report)
        {
            if (ReportRemoved != null)
            {
                ReportChangedEventArgs args = new ReportChangedEventArgs(report);
                if (m_parentControl != null)
                {
                    m_parentControl.Invoke(ReportRemoved, new object[] { this, args });
                }
                else
                {
                    ReportRemoved(this, args);
                }
            }
        }
        protected virtual void OnStackAdded(string name, uint hashKey)
        {
            if (StackAdded != null)
            {
                StackChangedEventArgs args = new StackChangedEventArgs(name, hashKey);
                if (m_parentControl != null)
                {
                    m_parentControl.Invoke(StackAdded, new object[] { this, args });
                }
                else
                {
                    StackAdded(this, args);
                }
            }
        }
        protected virtual void OnDatatypeAdded(string name, uint hashKey)
        {
            if (DatatypeAdded != null)
            {
                DatatypeAddedEventArgs args = new DatatypeAddedEventArgs(name, hashKey);
                if (m_parentControl != null)
                {
                    m_parentControl.Invoke(DatatypeAdded, new object[] { this, args });
                }
                else
                {
                    DatatypeAdded(this, args);
                }
            }
        }
        protected virtual void OnFilenameAdded(string name, uint hashKey)
        {
            if (FilenameAdded != null)
            {
                FilenameAddedEventArgs args = new FilenameAddedEventArgs(name, hashKey);
                if (m_parentControl != null)
                {
                    m_parentControl.Invoke(FilenameAdded, new object[] { this, args });
                }
                else
                {
                    FilenameAdded(this, args);
                }
            }
        }
        /// <summary>
        /// Asks the handlers what to do with an address that is already tracked; the handler writes
        /// its choice into args.ActionToTake, which is read back once the synchronous Invoke or
        /// direct call returns.
        /// </summary>
        protected virtual DuplicateAllocationAction OnDuplicateAllocation(Allocation theAllocation)
        {
            if (DuplicateAllocation != null)
            {
                DuplicateAllocationEventArgs args = new DuplicateAllocationEventArgs(theAllocation);
                if (m_parentControl != null)
                {
                    m_parentControl.Invoke(DuplicateAllocation, new object[] { this, args });
                }
                else
                {
                    DuplicateAllocation(this, args);
                }
                return args.ActionToTake;
            }
            // With no subscriber the default is a plain Overwrite, which replaces this allocation
            // but does not set the overwrite-all flag, so a later duplicate takes the same path.
            return DuplicateAllocationAction.Overwrite;
        }

        // Functions to update the machine's available memory amounts.
        private void RemoveFromAvailableMemory(Allocation theAllocation)
        {
            // Memory types not named in either case group leave the counts unchanged.
            switch (theAllocation.MemoryType)
            {
                case Allocation.MemoryTypeIndex.Undetermined:
                case Allocation.MemoryTypeIndex.GameVirtual:
                case Allocation.MemoryTypeIndex.ConsoleSpecific:
                {
                    m_availableMemory[(int)theAllocation.MemoryType] -= theAllocation.Size;
                    break;
                }
                case Allocation.MemoryTypeIndex.ResourceVirtual:
                case Allocation.MemoryTypeIndex.GamePhysical:
                case Allocation.MemoryTypeIndex.ResourcePhysical:
                {
                    // When Platform equals "PS3", each of these three types is counted on its own
                    // slot.
                    if (Platform == "PS3")
                    {
                        m_availableMemory[(int)theAllocation.MemoryType] -= theAllocation.Size;
                    }
                    else
                    {
                        // On any other platform the three slots are treated as one shared pool:
                        // for example a 256-byte GamePhysical allocation lowers GamePhysical,
                        // ResourcePhysical and ResourceVirtual by 256 each.
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.GamePhysical] -= theAllocation.Size;
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.ResourcePhysical] -= theAllocation.Size;
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.ResourceVirtual] -= theAllocation.Size;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Exact inverse of RemoveFromAvailableMemory. The two must stay symmetric, because a tally
        /// applies the other one and the matching free or overwrite undoes it with this one.
        /// </summary>
        private void AddToAvailableMemory(Allocation theAllocation)
        {
            switch (theAllocation.MemoryType)
            {
                case Allocation.MemoryTypeIndex.Undetermined:
                case Allocation.MemoryTypeIndex.GameVirtual:
                case Allocation.MemoryTypeIndex.ConsoleSpecific:
                {
                    m_availableMemory[(int)theAllocation.MemoryType] += theAllocation.Size;
                    break;
                }
                case Allocation.MemoryTypeIndex.ResourceVirtual:
                case Allocation.MemoryTypeIndex.GamePhysical:
                case Allocation.MemoryTypeIndex.ResourcePhysical:
                {
                    if (Platform == "PS3")
                    {
                        m_availableMemory[(int)theAllocation.MemoryType] += theAllocation.Size;
                    }
                    else
                    {
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.GamePhysical] += theAllocation.Size;
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.ResourcePhysical] += theAllocation.Size;
                        m_availableMemory[(int)Allocation.MemoryTypeIndex.ResourceVirtual] += theAllocation.Size;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Reset is skipped in design mode, so a designer host does not touch the tracking state.
        /// </summary>
        public TrackerComponent()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                Reset();
            }
        }
        public TrackerComponent(System.ComponentModel.IContainer container)
        {
            // Registers with the container before initializing, the usual pattern for
            // designer-created components.
            container.Add(this);
            InitializeComponent();
            if (!DesignMode)
            {
                Reset();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// When set, every event is marshalled to this control's thread through Invoke; when null,
        /// events run on whatever thread made the tracking call.
        /// </summary>
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("The parent Control that is on the main thread of the application.")]
        [System.ComponentModel.Browsable(true)]
        public System.Windows.Forms.Control ParentControl
        {
            get
            {
                return m_parentControl;
            }
            set
            {
                m_parentControl = value;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public string Platform
        {
            get
            {
                return m_platform;
            }
            set
            {
                m_platform = value;
            }
        }
        /// <summary>
        /// Read by UntallyAllocationAction: when false, a free that matches a tally recorded after
        /// the last report erases that tally instead of logging the free.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Specifies whether deallocation data is kept in memory or discarded.")]
        [System.ComponentModel.Browsable(true)]
        public bool TrackDeallocations
        {
            get
            {
                return m_rememberDeallocations;
            }
            set 
            {
                m_rememberDeallocations = value;
                // Only the first assignment after construction or Reset is kept as the initial
                // value, because SaveReport writes that value in its header as the starting option
                // for the saved actions.
                if (!m_initialRememberDeallocationsSet)
                {
                    m_initialRememberDeallocations = m_rememberDeallocations;
                    m_initialRememberDeallocationsSet = true;
                }
            }
        }
        /// <summary>
        /// Also set internally by TallyAllocationAction when a handler answers OverwriteAll, after
        /// which no further DuplicateAllocation events are raised.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Determines how duplicate allocations are handled.  When false, the DuplicateAllocation Event will be raised.")]
        [System.ComponentModel.Browsable(true)]
        public bool OverwriteDuplicateAllocations
        {
            get
            {
                return m_overwriteAllAllocations;
            }
            set
            {
                m_overwriteAllAllocations = value;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public uint[] AvailableMemory
        {
            get
            {
                // Returns a copy of the counts, so callers cannot change the running totals
                // through the returned array.
                uint[] copy = new uint[m_availableMemory.Length];
                m_availableMemory.CopyTo(copy, 0);
                return copy;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public ReportItem[] Reports
        {
            get
            {
                // The snapshot is taken under the reports lock; ReportItem objects inside it are
                // shared, and their Index can still change afterwards.
                m_reportsMutex.WaitOne();
                ReportItem[] reports = m_reports.ToArray();
                m_reportsMutex.ReleaseMutex();
                return reports;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public List<TrackerAction> Actions
        {
            get
            {
                // Returns the live list with no lock taken; callers should set LockForUpdate to
                // true before reading it and back to false afterwards.
                return m_trackerActions;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public bool LockForUpdate
        {
            set
            { 
                // Setting true waits on the action lock and false releases it; both must happen on
                // the same thread, because a Mutex may only be released by the thread that owns
                // it.
                if (value)
                {
                    m_actionMutex.WaitOne();
                }
                else
                {
                    m_actionMutex.ReleaseMutex();
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// These events are raised only after the state they describe has been stored and, for the
        /// Add methods and reports, after the related locks are released.
        /// </summary>
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a new report is generated.")]
        [System.ComponentModel.Browsable(true)]
        public event ReportChangedEventHandler ReportAdded;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a report is removed.")]
        [System.ComponentModel.Browsable(true)]
        public event ReportChangedEventHandler ReportRemoved;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a new stack name is added.")]
        [System.ComponentModel.Browsable(true)]
        public event StackChangedEventHandler StackAdded;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a new datatype name is added.")]
        [System.ComponentModel.Browsable(true)]
        public event DatatypeAddedEventHandler DatatypeAdded;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a new filename is added.")]
        [System.ComponentModel.Browsable(true)]
        public event FilenameAddedEventHandler FilenameAdded;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Occurs when a duplicate allocation is found.")]
        [System.ComponentModel.Browsable(true)]
        public event DuplicateAllocationEventHandler DuplicateAllocation;
        
        #endregion

        #region System-level actions

        /// <summary>
        /// Records entry into a named scope; the name is also kept on m_stackNameStack so that
        /// later tallies can capture the whole current nesting.
        /// </summary>
        public void PushStackAction(uint threadId, string stackName)
        {
            m_actionMutex.WaitOne();
            // PS3 and Xbox360 are symlink agnostic, replace Windows separators
            // with UNIX separators.  Done before hashing to avoid extra hash
            // calculation.
            stackName = stackName.Replace('\\', '/');
            // The name pushed is the separator-normalized one, so the hash recomputed at pop time
            // matches the hash stored here.
            m_stackNameStack.Push(stackName);            
            // The key is the string's GetHashCode cast to uint, the same key AddStackName stores
            // the name under and the action records.
            uint hashKey = (uint)stackName.GetHashCode();
            AddStackName(stackName, hashKey);
            // AddStackName registers the name only once per hash, but every push is logged as its
            // own action.
            m_trackerActions.Add(new PushStackAction(threadId, hashKey));
            m_actionMutex.ReleaseMutex();
        }
        /// <summary>
        /// Pops the innermost name and logs its hash again; Stack.Pop throws
        /// InvalidOperationException when no name has been pushed.
        /// </summary>
        public void PopStackAction(uint threadId)
        {
            m_actionMutex.WaitOne();
            string stackName = m_stackNameStack.Pop();
            m_trackerActions.Add(new PopStackAction(threadId, (uint)stackName.GetHashCode()));
            m_actionMutex.ReleaseMutex();
        }

        #endregion

        #region Memory Actions

        /// <summary>
        /// Records one allocation at an address, deducting its size from available memory and
        /// attaching a copy of the current stack of names.
        /// </summary>
        public void TallyAllocationAction(uint threadId, uint decimalAddress, int type, uint size)
        {
            m_actionMutex.WaitOne();
            Allocation theAllocation;
            // An address seen for the first time simply becomes a new tracked allocation.
            if (!m_allocationDictionary.TryGetValue(decimalAddress, out theAllocation))
            {
                theAllocation = new Allocation(type, decimalAddress, size);
                m_allocationDictionary.Add(decimalAddress, theAllocation);
            }
            else
            {
                Allocation oldAlloc = theAllocation;
                // Starts from OverwriteAll so that, once the flag is set, duplicates are replaced
                // without asking anyone.
                DuplicateAllocationAction dupeAction = DuplicateAllocationAction.OverwriteAll;
                if (!m_overwriteAllAllocations)
                {
                    dupeAction = OnDuplicateAllocation(theAllocation);
                    if (dupeAction == DuplicateAllocationAction.OverwriteAll)
                    {
                        // Remembers the answer so that later duplicates skip the event.
                        m_overwriteAllAllocations = true;
                    }
                }
                theAllocation = new Allocation(type, decimalAddress, size);
                // The duplicate is logged whatever the answer, including Ignore, so the log shows
                // both the old and the new allocation.
                m_trackerActions.Add(new TallyErrorAction(threadId, oldAlloc, theAllocation, dupeAction));
                // On Ignore the old allocation stays in the dictionary and in available memory,
                // and the new one is dropped.
                if (dupeAction == DuplicateAllocationAction.Ignore)
                {
                    m_actionMutex.ReleaseMutex();
                    return;
                }
                // Searches from the newest action back for the tally that created the old
                // allocation, restores its size to available memory and deletes that tally, so the
                // replacement is counted once.
                for (int i = m_trackerActions.Count - 1; i >= 0; i--)
                {
                    if (m_trackerActions[i].TheAction == TrackerAction.Action.TallyAllocation)
                    {
                        TallyAllocationAction tallyAction = m_trackerActions[i] as TallyAllocationAction;
                        if (tallyAction.TheAllocation == oldAlloc)
                        {
                            AddToAvailableMemory(tallyAction.TheAllocation);
                            foreach (ReportItem reportItem in m_reports)
                            {
                                // Every report whose marker sits after the removed action moves
                                // down one: a report at Index 10 becomes 9 when the action at 4 is
                                // removed, keeping Index pointing at its ReportAction.
                                if (reportItem.Index > i)
                                {
                                    --reportItem.Index;
                                }
                            }
                            m_trackerActions.RemoveAt(i);
                            break;
                        }
                    }
                }
                // Only now does the address point to the replacement; it may be Ignore-free paths
                // only that reach here.
                m_allocationDictionary[decimalAddress] = theAllocation;
            }
            // Every path that reaches this point deducts exactly one allocation, which the
            // matching free or RemoveLastAction later gives back through AddToAvailableMemory.
            RemoveFromAvailableMemory(theAllocation);
            // Stack.CopyTo copies in pop order, so the innermost name comes first: after pushing
            // "A" then "B" the captured stack is ["B", "A"].
            string[] expandedStack = new string[m_stackNameStack.Count];
            m_stackNameStack.CopyTo(expandedStack, 0);
            theAllocation.Stack = expandedStack;
            m_trackerActions.Add(new TallyAllocationAction(threadId, theAllocation));
            m_actionMutex.ReleaseMutex();
        }
        /// <summary>
        /// Attaches type, file and line hashes to an allocation, or records them as one element
        /// inside an enclosing array allocation.
        /// </summary>
        public void AddInfoAction(uint threadId, uint decimalAddress, uint size, uint dataTypeHash, uint fileNameHash, int line)
        {
            m_actionMutex.WaitOne();
            Allocation theAllocation;
            // The array path is taken when the address is unknown, or when the known allocation's
            // FileName is already non-empty and so already carries info.
            if (!m_allocationDictionary.TryGetValue(decimalAddress, out theAllocation) || theAllocation.FileName != System.String.Empty)
            {
                Allocation arrayParent = null;
                // Walks back from the newest tally and takes the first one whose range holds the
                // address: with a tally at 1000 of size 64, any address from 1000 to 1063 matches,
                // and 1064 does not.
                for (int i = m_trackerActions.Count - 1; i >= 0; i--)
                {
                    if (m_trackerActions[i].TheAction == TrackerAction.Action.TallyAllocation)
                    {
                        Allocation sourceAlloc = ((TallyAllocationAction)m_trackerActions[i]).TheAllocation;
                        if (decimalAddress >= sourceAlloc.DecimalAddress && 
                            decimalAddress < (sourceAlloc.DecimalAddress + sourceAlloc.Size))
                        {
                            arrayParent = sourceAlloc;
                            break;
                        }
                    }
                }
                if (arrayParent == null)
                {
                    // With no enclosing allocation, a new one is tallied with -1 as its type; the
                    // nested call takes the action lock again, which works because a Mutex can be
                    // re-acquired by its owning thread.
                    TallyAllocationAction(threadId, decimalAddress, -1, size);
                    // The tally just added the address, so this lookup finds it; the release below
                    // is the outer call's, the nested call having released its own hold.
                    m_allocationDictionary.TryGetValue(decimalAddress, out theAllocation);
                    theAllocation.TypeNameHashCode = dataTypeHash;
                    theAllocation.FileNameHashCode = fileNameHash;
                    theAllocation.LineNumber = line;
                    m_actionMutex.ReleaseMutex();
                    return;
                }
                // The element takes its parent's memory type; it is not put into
                // m_allocationDictionary and does not change available memory.
                theAllocation = new Allocation(arrayParent.MemoryType, decimalAddress, size);
                theAllocation.TypeNameHashCode = dataTypeHash;
                theAllocation.FileNameHashCode = fileNameHash;
                theAllocation.LineNumber = line;
                string datatypeString = null;
                // When the element's type name is known, the parent is labelled with that name
                // plus "[]", and the array name is registered under its own hash so that later
                // lookups by hash find it.
                if (Allocation.DataTypeDictionary.TryGetValue(dataTypeHash, out datatypeString))
                {
                    // Array entries are hashed seperately to ensure that there is an entry
                    // for array types in Allocation.DataTypeDictionary.
                    datatypeString += "[]";
                    AddDataType(datatypeString, (uint)datatypeString.GetHashCode());
                }
                // If the hash has no known name, datatypeString is still null here and the
                // parent's TypeName is set to null.
                arrayParent.TypeName = datatypeString;
                // The list of elements is created on first use; RemoveInfoAction sets it back to
                // null once it empties.
                if (arrayParent.Items == null)
                {
                    arrayParent.Items = new List<Allocation>();
                }
                arrayParent.Items.Add(theAllocation);
            }
            else
            {
                // A tracked allocation with no file name yet receives the info in place; no action
                // is logged for it.
                theAllocation.TypeNameHashCode = dataTypeHash;
                theAllocation.FileNameHashCode = fileNameHash;
                theAllocation.LineNumber = line;
            }
            m_actionMutex.ReleaseMutex();
        }
        /// <summary>
        /// Records a free: gives the size back to available memory and stops tracking the address,
        /// either by logging the free or, when deallocations are not remembered, by erasing the
        /// matching tally.
        /// </summary>
        public void UntallyAllocationAction(uint threadId, uint decimalAddress, uint size)
        {
            m_actionMutex.WaitOne();
            Allocation theAllocation;
            if (m_allocationDictionary.TryGetValue(decimalAddress, out theAllocation))
            {
                int tallyIndex = -1;
                bool logFree = true;
                // The reports lock is held while report indices are read and possibly shifted
                // below.
                m_reportsMutex.WaitOne();
                // With TrackDeallocations off, a free that cancels a tally leaves no trace in the
                // log.
                if (!m_rememberDeallocations)
                {
                    // Try to find a matching tally operation to eliminate
                    if (m_reports.Count > 0)
                    {
                        // Once a report exists, only tallies after the newest report are eligible,
                        // so allocations a report already covers stay in the log; with 9 actions
                        // and the last report at Index 5, positions 8 down to 5 are checked.
                        for (int i = m_trackerActions.Count - 1; i >= (m_reports[m_reports.Count - 1].Index); i--)
                        {
                            if (m_trackerActions[i].TheAction == TrackerAction.Action.TallyAllocation &&
                                ((TallyAllocationAction)m_trackerActions[i]).TheAllocation == theAllocation)
                            {
                                tallyIndex = i;
                                logFree = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no reports, the whole log is searched from the oldest action.
                        for (int i = 0; i < m_trackerActions.Count; i++)
                        {
                            if (m_trackerActions[i].TheAction == TrackerAction.Action.TallyAllocation &&
                                ((TallyAllocationAction)m_trackerActions[i]).TheAllocation == theAllocation)
                            {
                                tallyIndex = i;
                                logFree = false;
                                break;
                            }
                        }
                    }
                }
                // When no erasable tally was found, or deallocations are remembered, the free is
                // logged as its own action.
                if (logFree)
                {
                    m_trackerActions.Add(new UntallyAllocationAction(threadId, theAllocation));
                }
                else
                {
                    // Removing the tally shifts every later action down one, so reports past it
                    // move down to stay on their ReportAction.
                    foreach (ReportItem reportItem in m_reports)
                    {
                        if (reportItem.Index > tallyIndex)
                        {
                            --reportItem.Index;
                        }
                    }
                    m_trackerActions.RemoveAt(tallyIndex);
                }
                // Available memory is given back on both paths, balancing the deduction made when
                // the allocation was tallied.
                AddToAvailableMemory(theAllocation);
                m_reportsMutex.ReleaseMutex();
                // Removing the address means a later free of it becomes an UntallyErrorAction.
                m_allocationDictionary.Remove(decimalAddress);
            }
            else
            {
                // A free of an address that is not tracked keeps the size the caller supplied,
                // since no Allocation exists for it.
                m_trackerActions.Add(new UntallyErrorAction(threadId, decimalAddress, size));
            }
            m_actionMutex.ReleaseMutex();
        }

        #endregion

        #region Report Actions

        /// <summary>
        /// Adds a named report marker at the current end of the log, after checking the supplied
        /// memory figures against the running totals.
        /// </summary>
        public ReportItem AddReportAction(uint threadId, string reportName, uint[] available, bool trackingDeallocations)
        {
            // Called before taking the locks here; any mismatches it finds are logged as
            // MemoryErrorActions just ahead of the report, and the running totals are then
            // replaced by the supplied figures.
            SetAvailableMemory(threadId, available, true);
            m_actionMutex.WaitOne();
            m_reportsMutex.WaitOne();
            StringBuilder reportString = new StringBuilder();
            // The label is the report count, the name, the local date and time in "G" format and a
            // trailing "*" when deallocations are tracked, for example "2. Level (date and time)*"
            // for a third report.
            reportString.Append(m_reports.Count);
            reportString.Append(". ");
            reportString.Append(reportName);
            reportString.Append(" (");
            reportString.Append(DateTime.Now.ToString("G"));
            reportString.Append(")");
            if (trackingDeallocations)
            {
                reportString.Append("*");
            }
            // Index is the count before the ReportAction is appended, so it is the position of
            // that action in the log.
            ReportItem newReport = new ReportItem(reportString.ToString(), m_trackerActions.Count, available, trackingDeallocations);
            m_trackerActions.Add(new ReportAction(threadId, newReport));
            m_reports.Add(newReport);
            m_reportsMutex.ReleaseMutex();
            m_actionMutex.ReleaseMutex();
            // The event is raised after both locks are released.
            OnReportAdded(newReport);
            return newReport;
        }

        #endregion

        #region Memory Extras

        // This function adds names to the dictionary of datatypes.
        public void AddDataType(string name, uint hashKey)
        {
            // Registration is first-come: a hash that is already present keeps its name, and the
            // event fires only for a new entry.
            m_datatypesMutex.WaitOne();
            // The "(Unknown)" placeholder is never stored, and so never announced.
            if (name == "(Unknown)")
            {
                m_datatypesMutex.ReleaseMutex();
                return;
            }
            if (Allocation.DataTypeDictionary.ContainsKey(hashKey))
            {
                m_datatypesMutex.ReleaseMutex();
                return;
            }
            Allocation.DataTypeDictionary.Add(hashKey, name);
            m_datatypesMutex.ReleaseMutex();
            // Raised after the lock is released.
            OnDatatypeAdded(name, hashKey);
        }

        // This function adds names to the dictionary of stack names.
        public void AddStackName(string name, uint hashKey)
        {
            // Same rule as AddDataType: the first name stored for a hash is kept, and
            // "(Unassigned)" is never stored.
            m_stacksMutex.WaitOne();
            if (name == "(Unassigned)")
            {
                m_stacksMutex.ReleaseMutex();
                return;
            }
            if (Allocation.StackNameDictionary.ContainsKey(hashKey))
            {
                m_stacksMutex.ReleaseMutex();
                return;
            }
            Allocation.StackNameDictionary.Add(hashKey, name);
            m_stacksMutex.ReleaseMutex();
            OnStackAdded(name, hashKey);
        }

        // This function adds filenames to the dictionary of filenames.
        public void AddFilename(string filename, uint hashKey)
        {
            // An existing hash is checked before the empty-name test, so a duplicate hash returns
            // early either way; empty names are never stored.
            m_filenameMutex.WaitOne();
            if (Allocation.FileNameDictionary.ContainsKey(hashKey))
            {
                m_filenameMutex.ReleaseMutex();
                return;
            }
            if (filename == string.Empty)
            {
                m_filenameMutex.ReleaseMutex();
                return;
            }
            Allocation.FileNameDictionary.Add(hashKey, filename);
            m_filenameMutex.ReleaseMutex();
            OnFilenameAdded(filename, hashKey);
        }

        #endregion

        #region Configuration Actions

        /// <summary>
        /// Replaces the running available-memory figures with the supplied ones; the first call
        /// after construction or Reset records them as the baseline, and later validating calls
        /// first log any differences.
        /// </summary>
        public void SetAvailableMemory(uint threadID, uint[] availableMemory, bool validate)
        {
            m_actionMutex.WaitOne();
            // The baseline call skips validation, since there is no running total yet to compare
            // against.
            if (!m_initialAvailableMemorySet)
            {
                m_initialAvailableMemory = new uint[availableMemory.Length];
                availableMemory.CopyTo(m_initialAvailableMemory, 0);
                m_initialAvailableMemorySet = true;
            }
            else if (validate)
            {
                List<int> indicesToCheck = new List<int>();
                // Which slots are compared depends on Platform: four for "PS3", three for "Xenon",
                // and two for any other value; the supplied array must be long enough to hold each
                // checked index.
                switch (Platform)
                {
                    case "PS3":
                    {
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GameVirtual);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.ResourceVirtual);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GamePhysical);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.ResourcePhysical);
                        break;
                    }
                    case "Xenon":
                    {
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GameVirtual);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GamePhysical);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.ConsoleSpecific);
                        break;
                    }
                    default:
                    {
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GameVirtual);
                        indicesToCheck.Add((int)Allocation.MemoryTypeIndex.GamePhysical);
                        break;
                    }
                }
                foreach (int i in indicesToCheck)
                {
                    // A difference logs the tracked value and the reported value, so the log shows
                    // how far the running tally drifted from the target's own count.
                    if (availableMemory[i] != m_availableMemory[i])
                    {
                        m_trackerActions.Add(new MemoryErrorAction(threadID, (Allocation.MemoryTypeIndex)i, m_availableMemory[i], availableMemory[i]));
                    }
                }
            }
            // A new array is made from the supplied one, so its length follows the caller's array
            // and later changes by the caller do not reach the totals.
            m_availableMemory = new uint[availableMemory.Length];
            availableMemory.CopyTo(m_availableMemory, 0);
            m_actionMutex.ReleaseMutex();
        }

        #endregion

        #region System Internals

        /// <summary>
        /// Undoes the newest logged action and the state it changed; an empty log is left
        /// untouched.
        /// </summary>
        public void RemoveLastAction()
        {
            // Takes the action, reports and stacks locks in the same order as Reset.
            m_actionMutex.WaitOne();
            m_reportsMutex.WaitOne();
            m_stacksMutex.WaitOne();
            ReportItem removedReport = null;
            if (m_trackerActions.Count > 0)
            {
                TrackerAction lastAction = m_trackerActions[(m_trackerActions.Count - 1)];
                m_trackerActions.RemoveAt(m_trackerActions.Count - 1);
                switch (lastAction.TheAction)
                {
                    // The report leaves the list here; ReportRemoved is raised only after all
                    // locks are released.
                    case TrackerAction.Action.Report:
                    {
                        ReportAction reportAction = lastAction as ReportAction;
                        m_reports.Remove(reportAction.Report);
                        removedReport = reportAction.Report;
                        break;
                    }
                    case TrackerAction.Action.PushStack:
                    {
                        PushStackAction stackAction = lastAction as PushStackAction;
                        // The stack name is popped only when it matches the undone push; on a
                        // mismatch an error is written to the console and the stack is left as it
                        // is.
                        if (m_stackNameStack.Peek() == stackAction.Name)
                        {
                            m_stackNameStack.Pop();
                        }
                        else
                        {
                            Console.WriteLine("Error:  Stack names do not match");
                        }
                        break;
                    }
                    case TrackerAction.Action.PopStack:
                    {
                        PopStackAction stackAction = lastAction as PopStackAction;
                        // Undoing a pop pushes the popped name back on.
                        m_stackNameStack.Push(stackAction.Name);
                        break;
                    }
                    case TrackerAction.Action.TallyAllocation:
                    {
                        TallyAllocationAction addAction = lastAction as TallyAllocationAction;
                        // Undoing a tally stops tracking its address and gives its size back to
                        // available memory.
                        m_allocationDictionary.Remove(addAction.TheAllocation.DecimalAddress);
                        AddToAvailableMemory(addAction.TheAllocation);
                        break;
                    }
                    case TrackerAction.Action.UntallyAllocation:
                    {
                        UntallyAllocationAction delAction = lastAction as UntallyAllocationAction;
                        // Undoing a free tracks the allocation again and deducts its size again;
                        // Dictionary.Add throws if the address is tracked at that moment.
                        m_allocationDictionary.Add(delAction.TheAllocation.DecimalAddress, delAction.TheAllocation);
                        RemoveFromAvailableMemory(delAction.TheAllocation);
                        break;
                    }
                }
            }
            m_stacksMutex.ReleaseMutex();
            m_reportsMutex.ReleaseMutex();
            m_actionMutex.ReleaseMutex();
            // Actions of other kinds, such as the error actions, are just dropped from the log
            // with no other state change.
            if (removedReport != null)
            {
                OnReportRemoved(removedReport);
            }
        }

        /// <summary>
        /// Clears the info attached by AddInfoAction, either on a tracked allocation or as one
        /// element of an enclosing array allocation.
        /// </summary>
        public void RemoveInfoAction(uint decimalAddress)
        {
            m_actionMutex.WaitOne();
            Allocation theAllocation;
            // An untracked address is treated as an array element, found the same way
            // AddInfoAction found its parent.
            if (!m_allocationDictionary.TryGetValue(decimalAddress, out theAllocation))
            {
                Allocation arrayParent = null;
                for (int i = m_trackerActions.Count - 1; i >= 0; i--)
                {
                    if (m_trackerActions[i].TheAction == TrackerAction.Action.TallyAllocation)
                    {
                        Allocation sourceAlloc = ((TallyAllocationAction)m_trackerActions[i]).TheAllocation;
                        if (decimalAddress >= sourceAlloc.DecimalAddress && 
                            decimalAddress < (sourceAlloc.DecimalAddress + sourceAlloc.Size))
                        {
                            arrayParent = sourceAlloc;
                            break;
                        }
                    }
                }
                // With no enclosing tally there is nothing to clear.
                if (arrayParent == null)
                {
                    m_actionMutex.ReleaseMutex();
                    return;
                }
                if (arrayParent.Items != null)
                {
                    // Only the first element at exactly this address is removed.
                    for (int i = 0; i < arrayParent.Items.Count; i++)
                    {
                        if (arrayParent.Items[i].DecimalAddress == decimalAddress)
                        {
                            arrayParent.Items.RemoveAt(i);
                            break;
                        }
                    }
                    // When the last element goes, the parent drops its array label, file and line,
                    // and its Items goes back to null.
                    if (arrayParent.Items.Count == 0)
                    {
                        arrayParent.TypeName = "(Unknown)";
                        arrayParent.FileName = string.Empty;
                        arrayParent.LineNumber = 0;
                        arrayParent.Items = null;
                    }
                }
            }
            else
            {
                theAllocation.TypeName = "(Unknown)";
                theAllocation.FileName = string.Empty;
                theAllocation.LineNumber = 0;
            }
            m_actionMutex.ReleaseMutex();
        }

        /// <summary>
        /// Writes a header line and then the logged actions up to and including the given report's
        /// marker, or the whole log when report is null.
        /// </summary>
        public void SaveReport(string filename, ReportItem report)
        {
            m_actionMutex.WaitOne();
            m_reportsMutex.WaitOne();
            // A report's Index is its own ReportAction, so the marker is the last action written
            // for it.
            int lastActionIndex = (report == null ? (m_trackerActions.Count - 1) : report.Index);
            try
            {
                // StreamWriter with a path creates the file or overwrites an existing one.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filename))
                {
                    // Save the configuration options, all on one line
                    sw.Write("0;Pl;");
                    // The header is "0;Pl;", the platform, then ";" before each baseline figure
                    // and the initial deallocation setting: platform "X" with figures 1 and 2 and
                    // false gives "0;Pl;X;;1;2;False".
                    sw.Write(m_platform);
                    sw.Write(";");
                    // Writes the initial figures, the state the saved actions start from.
                    foreach (uint memory in m_initialAvailableMemory)
                    {
                        sw.Write(";");
                        sw.Write(memory);
                    }
                    sw.Write(";");
                    sw.Write(m_initialRememberDeallocations.ToString());
                    sw.Write("\r\n");
                
                    // Save each tracker action thereafter
                    for(int i = 0; i <= lastActionIndex; i++)
                    {
                        // Each action is written as its ToString on one CRLF-terminated line.
                        TrackerAction currentAction = m_trackerActions[i];
                        StringBuilder saveString = new StringBuilder();
                        saveString.Append(currentAction.ToString());
                        saveString.Append("\r\n");
                        // A tally is followed by its info line when that is not empty, and by one
                        // info line per element when it is an array.
                        if (currentAction.TheAction == TrackerAction.Action.TallyAllocation)
                        {
                            TallyAllocationAction tallyAction = currentAction as TallyAllocationAction;
                            string info = tallyAction.InfoString;
                            if(info != string.Empty)
                            {
                                saveString.Append(info);
                                saveString.Append("\r\n");
                            }
                            if (tallyAction.TheAllocation.IsArray)
                            {
                                foreach (Allocation alloc in tallyAction.TheAllocation.Items)
                                {
                                    info = tallyAction.GetInfoString(alloc);
                                    if (info != string.Empty)
                                    {
                                        saveString.Append(info);
                                        saveString.Append("\r\n");
                                    }
                                }
                            }
                        }
                        sw.Write(saveString.ToString());
                    }
                }
            }
            finally
            {
                // The locks are released in reverse order even when opening or writing the file
                // throws.
                m_reportsMutex.ReleaseMutex();
                m_actionMutex.ReleaseMutex();
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Reset sets this back to "Unknown", a value that matches neither the "PS3" nor the
        /// "Xenon" case.
        /// </summary>
        private string m_platform = "Unknown";
        /// <summary>
        /// The current nesting of stack names, innermost on top; each tally copies it into its
        /// Allocation.
        /// </summary>
        private Stack<string> m_stackNameStack = new Stack<string>();
        /// <summary>
        /// Reports in the order they were added, each pointing into m_trackerActions through its
        /// Index.
        /// </summary>
        private List<ReportItem> m_reports = new List<ReportItem>();
        /// <summary>
        /// The ordered log of every recorded action; report indices refer to positions in it, so
        /// removals must shift them.
        /// </summary>
        private List<TrackerAction> m_trackerActions = new List<TrackerAction>();
        /// <summary>
        /// The first figures given to SetAvailableMemory after construction or Reset, written by
        /// SaveReport as the starting state.
        /// </summary>
        private uint[] m_initialAvailableMemory = new uint[6];
        /// <summary>
        /// Running available memory per memory type, indexed by the MemoryTypeIndex value cast to
        /// int.
        /// </summary>
        private uint[] m_availableMemory = new uint[6];
        /// <summary>
        /// The allocations currently live, keyed by address; entries are added by tallies and
        /// removed by frees or undos.
        /// </summary>
        private Dictionary<uint, Allocation> m_allocationDictionary = new Dictionary<uint, Allocation>();

        /// <summary>
        /// Mutex allows the owning thread to re-acquire it, which AddInfoAction relies on when it
        /// calls TallyAllocationAction while already holding this lock.
        /// </summary>
        private Mutex m_actionMutex = new Mutex();
        private Mutex m_reportsMutex = new Mutex();
        private Mutex m_stacksMutex = new Mutex();
        private Mutex m_datatypesMutex = new Mutex();
        private Mutex m_filenameMutex = new Mutex();

        #endregion

        #region generated stuff
		/// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Null means events are raised on the calling thread.
        /// </summary>
        private System.Windows.Forms.Control m_parentControl;

        /// <summary>
        /// False until SetAvailableMemory stores the first baseline.
        /// </summary>
        private bool m_initialAvailableMemorySet;

        private bool m_overwriteAllAllocations;

        /// <summary>
        /// Exposed as TrackDeallocations and read when a free is processed.
        /// </summary>
        private bool m_rememberDeallocations;

        private bool m_initialRememberDeallocationsSet;

        /// <summary>
        /// Holds the first TrackDeallocations value after construction or Reset, written by
        /// SaveReport.
        /// </summary>
        private bool m_initialRememberDeallocations;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
