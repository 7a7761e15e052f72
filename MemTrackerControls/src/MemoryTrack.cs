/*
 * Defines two tracker actions that record an error seen for a thread. Each constructor fixes its
 * action kind and thread ID in the base class, stores the error details in fields with no setters,
 * and exposes them through read-only properties. Each ToString override adds these details to the
 * base text, separated by semicolons.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace MemTrackerControls {
    /// <summary>
    /// Encapsulates a duplicate allocation error, holding the existing
    /// allocation, the new allocation and the action taken.
    /// </summary>
    public class TallyErrorAction : TrackerAction {
        /// <summary>
        /// These three fields are set only in the constructor, so an instance keeps the same
        /// details for its whole life.
        /// </summary>
        private Allocation m_existingAllocation;
        private Allocation m_newAllocation;
        private DuplicateAllocationAction m_actionTaken;
        /// <summary>
        /// The action kind is always TallyError here; callers supply only the thread and the
        /// details.
        /// </summary>
        public TallyErrorAction(uint threadID,
                                Allocation existingAllocation,
                                Allocation newAllocation,
                                DuplicateAllocationAction actionTaken)
            : base(TrackerAction.Action.TallyError, threadID) {
            m_existingAllocation = existingAllocation;
            m_newAllocation = newAllocation;
            m_actionTaken = actionTaken;
        }
        public Allocation ExistingAllocation {
            get { return m_existingAllocation; }
        }
        public Allocation NewAllocation {
            get { return m_newAllocation; }
        }
        public DuplicateAllocationAction TheActionTaken {
            get { return m_actionTaken; }
        }
        /// <summary>
        /// The base text comes first, then the existing allocation, the new allocation and the
        /// action, each after a ';'. A null allocation throws a NullReferenceException here.
        /// </summary>
        public override string ToString() {
            StringBuilder sBuilder = new StringBuilder(base.ToString());
            sBuilder.Append(';');
            sBuilder.Append(m_existingAllocation.ToString());
            sBuilder.Append(';');
            sBuilder.Append(m_newAllocation.ToString());
            sBuilder.Append(';');
            // Appending the enum value writes its name, not its number.
            sBuilder.Append(m_actionTaken);
            return (sBuilder.ToString());
        }
    }

    /// <summary>
    /// Encapsulates a memory error.
    /// </summary>
    public class MemoryErrorAction : TrackerAction {
        private Allocation.MemoryTypeIndex m_memoryType;
        private UInt32 m_expectedAvailable;
        private UInt32 m_available;
        /// <summary>
        /// The action kind is always MemoryError, so only the thread and the memory figures vary.
        /// </summary>
        public MemoryErrorAction(UInt32 threadID, Allocation.MemoryTypeIndex memoryType,
                                 UInt32 expectedAvailable, UInt32 available) 
            : base(TrackerAction.Action.MemoryError, threadID) {
            m_memoryType = memoryType;
            m_expectedAvailable = expectedAvailable;
            m_available = available;
        }

        public Allocation.MemoryTypeIndex MemoryType {
            get { return m_memoryType; }
        }
        public UInt32 ExpectedAvailable {
            get { return m_expectedAvailable; }
        }
        public UInt32 Available {
            get { return m_available; }
        }
        /// <summary>
        /// With an expected 100 and an actual 40, the text ends in ";&lt;memory type
        /// name&gt;;100;40".
        /// </summary>
        public override string ToString() {
            StringBuilder sBuilder = new StringBuilder(base.ToString());
            sBuilder.Append(';');
            sBuilder.Append(m_memoryType);
            sBuilder.Append(';');
            sBuilder.Append(m_expectedAvailable);
            sBuilder.Append(';');
            sBuilder.Append(m_available);
            return (sBuilder.ToString());
        }
    }
}
