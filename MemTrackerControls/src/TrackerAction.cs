using System;
using System.Text;

namespace MemTrackerControls {
    /// <summary>
    /// How a duplicate allocation is settled: replace the old block, replace it and every later
    /// duplicate without asking again, or keep the old block.
    /// </summary>
    public enum DuplicateAllocationAction {
        Overwrite,
        OverwriteAll,
        Ignore
    }

    /// <summary>
    /// One entry of the tracker's log. Its text is one line of the tracking file: the thread id,
    /// the action's two-letter code, then each field the subclass adds after a ';'.
    /// </summary>
    public abstract class TrackerAction {
        public enum Action {
            TallyAllocation,
            UntallyAllocation,
            TallyError,
            UntallyError,
            MemoryError,
            PushStack,
            PopStack,
            Report
        }

        /// <summary>
        /// The codes written for each Action, in the enum's order. The header line's "Pl" and the
        /// info lines' "In" are written by the TrackerComponent and TallyAllocationAction.
        /// </summary>
        public static readonly string[] Codes = { "Ta", "Ua", "Te", "Ue", "Me", "Ps", "Pp", "Re" };

        private Action m_action;
        private uint m_threadID;
        protected TrackerAction(Action action, uint threadID) {
            m_action = action;
            m_threadID = threadID;
        }
        public Action TheAction {
            get { return m_action; }
        }
        public uint ThreadID {
            get { return m_threadID; }
        }
        public override string ToString() {
            return (m_threadID + ";" + Codes[(int)m_action]);
        }
    }

    /// <summary>
    /// Encapsulates the opening or closing of a named stack scope, kept by the name's hash key.
    /// </summary>
    public abstract class StackAction : TrackerAction {
        private uint m_hashKey;
        protected StackAction(TrackerAction.Action action, uint threadID, uint hashKey)
            : base(action, threadID) {
            m_hashKey = hashKey;
        }
        public uint HashKey {
            get { return m_hashKey; }
        }
        /// <summary>
        /// The registered name of the key, or "(Unassigned)", which is never registered.
        /// </summary>
        public string Name {
            get {
                string name;
                return (Allocation.StackNameDictionary.TryGetValue(m_hashKey, out name) ? name : "(Unassigned)");
            }
        }
        public override string ToString() {
            return (base.ToString() + ";" + m_hashKey + ";" + Name);
        }
    }

    public class PushStackAction : StackAction {
        public PushStackAction(uint threadID, uint hashKey)
            : base(TrackerAction.Action.PushStack, threadID, hashKey) {
        }
    }

    public class PopStackAction : StackAction {
        public PopStackAction(uint threadID, uint hashKey)
            : base(TrackerAction.Action.PopStack, threadID, hashKey) {
        }
    }

    /// <summary>
    /// An action on one block; its text adds the block's address;type;size.
    /// </summary>
    public abstract class AllocationAction : TrackerAction {
        private Allocation m_allocation;
        protected AllocationAction(TrackerAction.Action action, uint threadID, Allocation theAllocation)
            : base(action, threadID) {
            m_allocation = theAllocation;
        }
        public Allocation TheAllocation {
            get { return m_allocation; }
        }
        public override string ToString() {
            return (base.ToString() + ";" + m_allocation.ToString());
        }
    }

    /// <summary>
    /// Encapsulates a block of memory being tallied; its text is followed in the tracking file by
    /// the info lines of the block and of its array elements.
    /// </summary>
    public class TallyAllocationAction : AllocationAction {
        public TallyAllocationAction(uint threadID, Allocation theAllocation)
            : base(TrackerAction.Action.TallyAllocation, threadID, theAllocation) {
        }
        public string InfoString {
            get { return GetInfoString(TheAllocation); }
        }
        /// <summary>
        /// The info line of the block or of one of its elements, or an empty string when it
        /// carries no file name: thread;In;address;size;typeHash;fileHash;line;typeName;fileName.
        /// The names are those registered for the two keys, so reading the line back registers
        /// them again.
        /// </summary>
        public string GetInfoString(Allocation alloc) {
            if (alloc.FileName == string.Empty) {
                return string.Empty;
            }
            string typeName;
            if (!Allocation.DataTypeDictionary.TryGetValue(alloc.TypeNameHashCode, out typeName)) {
                typeName = "(Unknown)";
            }
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append(ThreadID);
            sBuilder.Append(";In;");
            sBuilder.Append(alloc.DecimalAddress);
            sBuilder.Append(';');
            sBuilder.Append(alloc.Size);
            sBuilder.Append(';');
            sBuilder.Append(alloc.TypeNameHashCode);
            sBuilder.Append(';');
            sBuilder.Append(alloc.FileNameHashCode);
            sBuilder.Append(';');
            sBuilder.Append(alloc.LineNumber);
            sBuilder.Append(';');
            sBuilder.Append(typeName);
            sBuilder.Append(';');
            sBuilder.Append(alloc.FileName);
            return (sBuilder.ToString());
        }
    }

    /// <summary>
    /// Encapsulates a block of memory being freed.
    /// </summary>
    public class UntallyAllocationAction : AllocationAction {
        public UntallyAllocationAction(uint threadID, Allocation theAllocation)
            : base(TrackerAction.Action.UntallyAllocation, threadID, theAllocation) {
        }
    }

    /// <summary>
    /// Encapsulates a free of an address that holds no tallied block.
    /// </summary>
    public class UntallyErrorAction : TrackerAction {
        private uint m_decimalAddress;
        private uint m_size;
        public UntallyErrorAction(uint threadID, uint decimalAddress, uint size)
            : base(TrackerAction.Action.UntallyError, threadID) {
            m_decimalAddress = decimalAddress;
            m_size = size;
        }
        public uint DecimalAddress {
            get { return m_decimalAddress; }
        }
        public uint Size {
            get { return m_size; }
        }
        public override string ToString() {
            return (base.ToString() + ";" + m_decimalAddress + ";" + m_size);
        }
    }

    /// <summary>
    /// Encapsulates a report: name;trackingDeallocations;then the console's available figures.
    /// </summary>
    public class ReportAction : TrackerAction {
        private ReportItem m_report;
        public ReportAction(uint threadID, ReportItem report)
            : base(TrackerAction.Action.Report, threadID) {
            m_report = report;
        }
        public ReportItem Report {
            get { return m_report; }
        }
        public override string ToString() {
            StringBuilder sBuilder = new StringBuilder(base.ToString());
            sBuilder.Append(';');
            sBuilder.Append(m_report.Name);
            sBuilder.Append(';');
            sBuilder.Append(m_report.TrackingDeallocations);
            foreach (uint memory in m_report.Available) {
                sBuilder.Append(';');
                sBuilder.Append(memory);
            }
            return (sBuilder.ToString());
        }
    }
}
