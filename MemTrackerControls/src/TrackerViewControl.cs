using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemTrackerControls
{
    /// <summary>
    /// The base of the two views: shows the allocations of one report of a TrackerComponent,
    /// keeping those whose stack and datatype are visible. The modes All and None show or hide
    /// every item; under Selected the Show* flags choose.
    /// </summary>
    public abstract class TrackerViewControl : UserControl
    {
        public enum DisplayType
        {
            MemoryType,
            StackName,
            Datatype
        }

        public enum SelectedStacks
        {
            All,
            None,
            Selected
        }

        public enum SelectedDatatypes
        {
            All,
            None,
            Selected
        }

        #region Properties

        public bool ShowAllocations
        {
            get { return m_showAllocations; }
            set { m_showAllocations = value; }
        }
        public SelectedStacks VisibleStacks
        {
            get { return m_visibleStacks; }
            set { m_visibleStacks = value; }
        }
        public bool ShowUnassignedStack
        {
            get { return m_showUnassignedStack; }
            set { m_showUnassignedStack = value; }
        }
        public SelectedDatatypes VisibleDatatypes
        {
            get { return m_visibleDatatypes; }
            set { m_visibleDatatypes = value; }
        }
        public bool ShowNativeDatatypes
        {
            get { return m_showDatatypes[0]; }
            set { m_showDatatypes[0] = value; }
        }
        public bool ShowClassDatatypes
        {
            get { return m_showDatatypes[1]; }
            set { m_showDatatypes[1] = value; }
        }
        public bool ShowStructureDatatypes
        {
            get { return m_showDatatypes[2]; }
            set { m_showDatatypes[2] = value; }
        }
        public bool ShowUnknownDatatypes
        {
            get { return m_showDatatypes[3]; }
            set { m_showDatatypes[3] = value; }
        }

        #endregion

        /// <summary>
        /// Shows the report, or nothing when it is null. With ShowAllocations the blocks still
        /// allocated at the report are shown, otherwise the frees logged up to it.
        /// </summary>
        public void ShowReport(TrackerComponent tracker, ReportItem report)
        {
            List<Allocation> allocations = new List<Allocation>();
            if (report != null)
            {
                // Held on this thread only while reading the log.
                tracker.LockForUpdate = true;
                List<Allocation> tallied = new List<Allocation>();
                List<Allocation> freed = new List<Allocation>();
                for (int i = 0; i <= report.Index && i < tracker.Actions.Count; i++)
                {
                    TrackerAction action = tracker.Actions[i];
                    if (action.TheAction == TrackerAction.Action.TallyAllocation)
                    {
                        tallied.Add(((AllocationAction)action).TheAllocation);
                    }
                    else if (action.TheAction == TrackerAction.Action.UntallyAllocation)
                    {
                        freed.Add(((AllocationAction)action).TheAllocation);
                        tallied.Remove(((AllocationAction)action).TheAllocation);
                    }
                }
                tracker.LockForUpdate = false;
                foreach (Allocation allocation in (m_showAllocations ? tallied : freed))
                {
                    if (IsStackVisible(StackName(allocation)) && IsDatatypeVisible(TypeName(allocation)))
                    {
                        allocations.Add(allocation);
                    }
                }
            }
            Fill(allocations);
        }

        /// <summary>
        /// Fills the view with the visible allocations.
        /// </summary>
        protected abstract void Fill(List<Allocation> allocations);

        // The innermost open scope names the allocation's stack.
        protected static string StackName(Allocation allocation)
        {
            return (allocation.Stack.Length > 0) ? allocation.Stack[0] : "(Unassigned)";
        }
        protected static string TypeName(Allocation allocation)
        {
            return allocation.TypeName ?? "(Unknown)";
        }
        protected static string GetKey(Allocation allocation, DisplayType displayType)
        {
            switch (displayType)
            {
                case DisplayType.StackName:
                    return StackName(allocation);
                case DisplayType.Datatype:
                    return TypeName(allocation);
                default:
                    return allocation.MemoryType.ToString();
            }
        }

        protected bool IsStackVisible(string stackName)
        {
            if (stackName == "(Unassigned)")
            {
                return (m_visibleStacks == SelectedStacks.All) || ((m_visibleStacks == SelectedStacks.Selected) && m_showUnassignedStack);
            }
            return (m_visibleStacks != SelectedStacks.None);
        }

        /// <summary>
        /// Datatype names are the compiler's: "class X" and "struct X" name classes and
        /// structures, "(Unknown)" a block with no info, anything else a native type.
        /// </summary>
        protected bool IsDatatypeVisible(string typeName)
        {
            int category = 0;
            if (typeName == "(Unknown)")
            {
                category = 3;
            }
            else if (typeName.StartsWith("class "))
            {
                category = 1;
            }
            else if (typeName.StartsWith("struct "))
            {
                category = 2;
            }
            return (m_visibleDatatypes == SelectedDatatypes.All) || ((m_visibleDatatypes == SelectedDatatypes.Selected) && m_showDatatypes[category]);
        }

        #region Private variables

        private bool m_showAllocations = true;
        private SelectedStacks m_visibleStacks = SelectedStacks.All;
        private bool m_showUnassignedStack = true;
        private SelectedDatatypes m_visibleDatatypes = SelectedDatatypes.All;
        // Native, class, structure, unknown.
        private bool[] m_showDatatypes = { true, true, true, true };

        #endregion
    }
}
