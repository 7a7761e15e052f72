/*
 * Event types for the tracker: a report handed to listeners, a name registered under its hash key,
 * and a duplicate allocation. Stack, datatype and file names share NameAddedEventArgs. Every
 * argument is read-only except ActionToTake, which carries the handler's choice back to the code
 * that raised the event.
 */
using System;

namespace MemTrackerControls {
    public delegate void ReportChangedEventHandler(object sender, ReportChangedEventArgs e);
    public delegate void StackChangedEventHandler(object sender, StackChangedEventArgs e);
    public delegate void DatatypeAddedEventHandler(object sender, DatatypeAddedEventArgs e);
    public delegate void FilenameAddedEventHandler(object sender, FilenameAddedEventArgs e);
    public delegate void DuplicateAllocationEventHandler(object sender, DuplicateAllocationEventArgs e);

    public class ReportChangedEventArgs : EventArgs {
        private ReportItem m_report;
        public ReportChangedEventArgs(ReportItem report) {
            m_report = report;
        }
        public ReportItem Report {
            get { return m_report; }
        }
    }

    /// <summary>
    /// A name registered under its hash key; the base of the three name events.
    /// </summary>
    public class NameAddedEventArgs : EventArgs {
        private string m_name;
        /// <summary>
        /// The key that actions and allocations keep in place of the name, such as
        /// StackAction.HashKey, which StackNameDictionary maps back to the name.
        /// </summary>
        private uint m_hashKey;
        public NameAddedEventArgs(string name, uint hashKey) {
            m_name = name;
            m_hashKey = hashKey;
        }
        public string Name {
            get { return m_name; }
        }
        public uint HashKey {
            get { return m_hashKey; }
        }
    }

    /// <summary>
    /// Adds nothing to its base; only the type tells a stack name apart from a datatype or file
    /// name.
    /// </summary>
    public class StackChangedEventArgs : NameAddedEventArgs {
        public StackChangedEventArgs(string name, uint hashKey) : base(name, hashKey) {
        }
    }

    public class DatatypeAddedEventArgs : NameAddedEventArgs {
        public DatatypeAddedEventArgs(string name, uint hashKey) : base(name, hashKey) {
        }
    }

    public class FilenameAddedEventArgs : NameAddedEventArgs {
        public FilenameAddedEventArgs(string name, uint hashKey) : base(name, hashKey) {
        }
    }

    /// <summary>
    /// Raised for an address tallied twice; the handler sets ActionToTake, Overwrite by default.
    /// </summary>
    public class DuplicateAllocationEventArgs : EventArgs {
        private Allocation m_allocation;
        /// <summary>
        /// A handler that sets nothing therefore chooses to replace the old block. Setting
        /// OverwriteAll stops the question for later duplicates.
        /// </summary>
        private DuplicateAllocationAction m_actionToTake = DuplicateAllocationAction.Overwrite;
        public DuplicateAllocationEventArgs(Allocation theAllocation) {
            m_allocation = theAllocation;
        }
        public Allocation TheAllocation {
            get { return m_allocation; }
        }
        public DuplicateAllocationAction ActionToTake {
            get { return m_actionToTake; }
            set { m_actionToTake = value; }
        }
    }
}
