/*
 * Totals a report's allocations per key that GetKey gives for ShowBy, as a byte sum and a count.
 * It lists one row per key in a three-column details view, largest total first. ShowBy and
 * ShowEmptyItems are only stored here; the next Fill reads them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemTrackerControls
{
    /// <summary>
    /// Lists the memory totals of a report, one row per memory type, stack or datatype.
    /// </summary>
    public class OverviewListControl : TrackerViewControl
    {
        public OverviewListControl()
        {
            m_listView.Dock = DockStyle.Fill;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.Columns.Add("Name", 220);
            m_listView.Columns.Add("Size", 100, HorizontalAlignment.Right);
            m_listView.Columns.Add("Count", 70, HorizontalAlignment.Right);
            Controls.Add(m_listView);
        }

        public DisplayType ShowBy
        {
            get { return m_showBy; }
            set { m_showBy = value; }
        }
        public bool ShowEmptyItems
        {
            get { return m_showEmptyItems; }
            set { m_showEmptyItems = value; }
        }

        /// <summary>
        /// Rows go largest first. With ShowEmptyItems every visible memory type, stack or
        /// datatype known so far gets a row, 0 bytes where nothing is allocated.
        /// </summary>
        protected override void Fill(List<Allocation> allocations)
        {
            Dictionary<string, uint[]> totals = new Dictionary<string, uint[]>();
            if (m_showEmptyItems)
            {
                IEnumerable<string> names = Enum.GetNames(typeof(Allocation.MemoryTypeIndex));
                if (m_showBy == DisplayType.StackName)
                {
                    // Stack and datatype rows are seeded from the shared name dictionaries plus
                    // one fixed name each; '(Unknown)' is also the TypeName an Allocation gets for
                    // an unmatched datatype key.
                    names = new List<string>(Allocation.StackNameDictionary.Values) { "(Unassigned)" };
                }
                else if (m_showBy == DisplayType.Datatype)
                {
                    names = new List<string>(Allocation.DataTypeDictionary.Values) { "(Unknown)" };
                }
                foreach (string name in names)
                {
                    // Only stack and datatype names are filtered by visibility; for any other
                    // ShowBy, every memory type name is seeded.
                    if ((m_showBy != DisplayType.StackName || IsStackVisible(name)) &&
                        (m_showBy != DisplayType.Datatype || IsDatatypeVisible(name)))
                    {
                        // The indexer is used rather than Add, so a name seeded twice, as when two
                        // keys share one name, gives one row instead of throwing.
                        totals[name] = new uint[2];
                    }
                }
            }
            foreach (Allocation allocation in allocations)
            {
                string key = GetKey(allocation, m_showBy);
                uint[] total;
                if (!totals.TryGetValue(key, out total))
                {
                    total = new uint[2];
                    totals.Add(key, total);
                }
                // Index 0 holds the byte sum and index 1 the number of allocations.
                total[0] += allocation.Size;
                total[1]++;
            }
            List<KeyValuePair<string, uint[]>> rows = new List<KeyValuePair<string, uint[]>>(totals);
            // Larger sums come first and ties go by ordinal name: sums of A 100, B 300 and C 100
            // give the order B, A, C.
            rows.Sort((x, y) => (x.Value[0] != y.Value[0]) ? y.Value[0].CompareTo(x.Value[0]) : string.CompareOrdinal(x.Key, y.Key));
            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            foreach (KeyValuePair<string, uint[]> row in rows)
            {
                // Sizes are formatted with group separators, while counts are shown plain.
                m_listView.Items.Add(new ListViewItem(new[] { row.Key, row.Value[0].ToString("N0"), row.Value[1].ToString() }));
            }
            m_listView.EndUpdate();
        }

        private ListView m_listView = new ListView();
        private DisplayType m_showBy = DisplayType.MemoryType;
        private bool m_showEmptyItems;
    }
}
