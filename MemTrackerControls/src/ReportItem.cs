using System;

namespace MemTrackerControls {
    /// <summary>
    /// A report taken from the data stream. Index is the place of its ReportAction in the
    /// tracker's log, so the log up to Index is the state the report describes.
    /// </summary>
    public class ReportItem {
        private string m_name;
        private int m_index;
        private uint[] m_available;
        private bool m_trackingDeallocations;
        public ReportItem(string name, int index, uint[] available, bool trackingDeallocations) {
            m_name = name;
            m_index = index;
            m_available = available;
            m_trackingDeallocations = trackingDeallocations;
        }
        public string Name {
            get { return m_name; }
        }
        public int Index {
            get { return m_index; }
            set { m_index = value; }
        }
        public uint[] Available {
            get { return m_available; }
        }
        public bool TrackingDeallocations {
            get { return m_trackingDeallocations; }
        }
        public override string ToString() {
            return (m_name);
        }
    }
}
