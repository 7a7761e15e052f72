/*
 * Rebuilds a tree view from the allocations that Fill is handed. Each allocation inside the size
 * range that passes the memory-type filter goes under a group node keyed by GetKey for GroupBy,
 * with its array elements one level below it. Group nodes are sorted by key and labelled with
 * their allocation count and byte total once every allocation is placed. Most properties just
 * store values that the next Fill reads; MultiSelect changes the tree at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemTrackerControls
{
    /// <summary>
    /// Shows the allocations of a report as a tree: one node per memory type, stack or
    /// datatype, holding its allocations of MinSize to MaxSize bytes, each holding its array
    /// elements.
    /// </summary>
    public class AllocationsTreeListControl : TrackerViewControl
    {
        /// <summary>
        /// All shows every memory type whatever the Show flags say, None shows no memory type, and
        /// only Selected consults the six flags.
        /// </summary>
        public enum SelectedMemoryTypes
        {
            All,
            None,
            Selected
        }

        public AllocationsTreeListControl()
        {
            m_treeView.Dock = DockStyle.Fill;
            // Keeps the selected row highlighted when the tree loses focus.
            m_treeView.HideSelection = false;
            Controls.Add(m_treeView);
        }

        #region Properties

        public DisplayType GroupBy
        {
            get { return m_groupBy; }
            set { m_groupBy = value; }
        }
        public int MinSize
        {
            get { return m_minSize; }
            set { m_minSize = value; }
        }
        public int MaxSize
        {
            get { return m_maxSize; }
            set { m_maxSize = value; }
        }
        /// <summary>
        /// With MultiSelect each row carries a check box, so several can be marked at once.
        /// </summary>
        public bool MultiSelect
        {
            get { return m_treeView.CheckBoxes; }
            set { m_treeView.CheckBoxes = value; }
        }
        public SelectedMemoryTypes VisibleMemoryTypes
        {
            get { return m_visibleMemoryTypes; }
            set { m_visibleMemoryTypes = value; }
        }
        public bool ShowUndeterminedMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.Undetermined]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.Undetermined] = value; }
        }
        public bool ShowGameVirtualMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.GameVirtual]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.GameVirtual] = value; }
        }
        public bool ShowResourceVirtualMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ResourceVirtual]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ResourceVirtual] = value; }
        }
        public bool ShowGamePhysicalMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.GamePhysical]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.GamePhysical] = value; }
        }
        public bool ShowResourcePhysicalMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ResourcePhysical]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ResourcePhysical] = value; }
        }
        public bool ShowConsoleSpecificMemory
        {
            get { return m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ConsoleSpecific]; }
            set { m_showMemoryTypes[(int)Allocation.MemoryTypeIndex.ConsoleSpecific] = value; }
        }

        #endregion

        protected override void Fill(List<Allocation> allocations)
        {
            // The ordinal comparer fixes the group order by character code, for example
            // GamePhysical before Undetermined and 'Z' before 'a'.
            SortedDictionary<string, TreeNode> groups = new SortedDictionary<string, TreeNode>(StringComparer.Ordinal);
            // Byte totals per group are kept apart from the nodes because a group's label is only
            // written after the loop.
            Dictionary<TreeNode, uint> groupSizes = new Dictionary<TreeNode, uint>();
            foreach (Allocation allocation in allocations)
            {
                // The range is inclusive at both ends: MinSize 16 and MaxSize 64 keep sizes 16 and
                // 64 but drop 65. The uint size is compared with the ints as long, so a negative
                // MinSize drops nothing.
                if (allocation.Size < m_minSize || allocation.Size > m_maxSize)
                {
                    continue;
                }
                // For example, with Selected and ShowGamePhysicalMemory false, a GamePhysical
                // block is skipped here.
                if (m_visibleMemoryTypes != SelectedMemoryTypes.All &&
                    (m_visibleMemoryTypes == SelectedMemoryTypes.None || !m_showMemoryTypes[(int)allocation.MemoryType]))
                {
                    continue;
                }
                string key = GetKey(allocation, m_groupBy);
                TreeNode group;
                if (!groups.TryGetValue(key, out group))
                {
                    group = new TreeNode();
                    groups.Add(key, group);
                    groupSizes.Add(group, 0);
                }
                groupSizes[group] += allocation.Size;
                // Child nodes follow the order of the list handed in; they are not sorted.
                TreeNode node = group.Nodes.Add(NodeText(allocation));
                if (allocation.IsArray)
                {
                    foreach (Allocation item in allocation.Items)
                    {
                        node.Nodes.Add(NodeText(item));
                    }
                }
            }
            m_treeView.BeginUpdate();
            // The old nodes are replaced wholesale, so groups come back collapsed and the previous
            // selection is lost; BeginUpdate holds the repaint until every group is in.
            m_treeView.Nodes.Clear();
            foreach (KeyValuePair<string, TreeNode> group in groups)
            {
                // Nodes.Count counts only the group's direct children, the allocations, and not
                // their array elements.
                group.Value.Text = string.Format("{0}  ({1} allocations, {2:N0} bytes)", group.Key, group.Value.Nodes.Count, groupSizes[group.Value]);
                m_treeView.Nodes.Add(group.Value);
            }
            m_treeView.EndUpdate();
        }

        // Address, size, datatype, then file(line) when an info gave them.
        private static string NodeText(Allocation allocation)
        {
            string text = string.Format("0x{0:X8}  {1:N0} bytes  {2}", allocation.DecimalAddress, allocation.Size, TypeName(allocation));
            // An unknown file key leaves FileName empty in Allocation, so such a row ends after
            // the datatype; for example, address 4096 and size 1024 give 0x00001000 and 1,024
            // bytes, with the current culture's separators.
            if (allocation.FileName != string.Empty)
            {
                text += string.Format("  {0}({1})", allocation.FileName, allocation.LineNumber);
            }
            return text;
        }

        #region Private variables

        private TreeView m_treeView = new TreeView();
        private DisplayType m_groupBy = DisplayType.MemoryType;
        private int m_minSize;
        /// <summary>
        /// Sizes above this default are hidden until MaxSize is raised.
        /// </summary>
        private int m_maxSize = 999999999;
        private SelectedMemoryTypes m_visibleMemoryTypes = SelectedMemoryTypes.All;
        /// <summary>
        /// One flag per MemoryTypeIndex value, in enum order, read and set by the Show...Memory
        /// properties.
        /// </summary>
        private bool[] m_showMemoryTypes = { true, true, true, true, true, true };

        #endregion
    }
}
