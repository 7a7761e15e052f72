using System;
using System.Collections.Generic;
using System.Text;

namespace MemTrackerControls {
    /// <summary>
    /// One block of memory reported by the data stream: its address, size and memory type, the
    /// stack scopes open when it was tallied, and the datatype, file and line an info message
    /// attached to it. Array blocks keep one element per info message inside them in Items.
    /// </summary>
    public class Allocation {
        /// <summary>
        /// The six memory pools, in the order of the available-memory arrays the console sends.
        /// Settings.cs in MemTracker reads them under the alias EMemoryType.
        /// </summary>
        public enum MemoryTypeIndex {
            Undetermined = 0,
            GameVirtual,
            ResourceVirtual,
            GamePhysical,
            ResourcePhysical,
            ConsoleSpecific
        }

        // Names by hash key, filled by the TrackerComponent and shared by every allocation.
        public static Dictionary<uint, string> DataTypeDictionary = new Dictionary<uint, string>();
        public static Dictionary<uint, string> StackNameDictionary = new Dictionary<uint, string>();
        public static Dictionary<uint, string> FileNameDictionary = new Dictionary<uint, string>();

        private MemoryTypeIndex m_memoryType;
        private uint m_decimalAddress;
        private uint m_size;
        private string[] m_stack = new string[0];
        private uint m_typeNameHashCode;
        private uint m_fileNameHashCode;
        private string m_typeName = "(Unknown)";
        private string m_fileName = string.Empty;
        private int m_lineNumber;
        private List<Allocation> m_items;

        /// <summary>
        /// The type as the stream sends it. A type outside the six pools, such as the -1 of an
        /// allocation made by an info message, counts as Undetermined.
        /// </summary>
        public Allocation(int type, uint decimalAddress, uint size)
            : this((type >= 0 && type <= (int)MemoryTypeIndex.ConsoleSpecific) ? (MemoryTypeIndex)type : MemoryTypeIndex.Undetermined,
                   decimalAddress, size) {
        }
        public Allocation(MemoryTypeIndex memoryType, uint decimalAddress, uint size) {
            m_memoryType = memoryType;
            m_decimalAddress = decimalAddress;
            m_size = size;
        }

        public MemoryTypeIndex MemoryType {
            get { return m_memoryType; }
        }
        public uint DecimalAddress {
            get { return m_decimalAddress; }
        }
        public uint Size {
            get { return m_size; }
        }
        /// <summary>
        /// Innermost scope first.
        /// </summary>
        public string[] Stack {
            get { return m_stack; }
            set { m_stack = value; }
        }
        /// <summary>
        /// Setting the key also looks up the datatype's name; an unknown key reads "(Unknown)".
        /// </summary>
        public uint TypeNameHashCode {
            get { return m_typeNameHashCode; }
            set {
                m_typeNameHashCode = value;
                if (!DataTypeDictionary.TryGetValue(value, out m_typeName)) {
                    m_typeName = "(Unknown)";
                }
            }
        }
        /// <summary>
        /// Setting the key also looks up the file's name; an unknown key leaves it empty.
        /// </summary>
        public uint FileNameHashCode {
            get { return m_fileNameHashCode; }
            set {
                m_fileNameHashCode = value;
                if (!FileNameDictionary.TryGetValue(value, out m_fileName)) {
                    m_fileName = string.Empty;
                }
            }
        }
        public string TypeName {
            get { return m_typeName; }
            set { m_typeName = value; }
        }
        public string FileName {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        public int LineNumber {
            get { return m_lineNumber; }
            set { m_lineNumber = value; }
        }
        public List<Allocation> Items {
            get { return m_items; }
            set { m_items = value; }
        }
        public bool IsArray {
            get { return (m_items != null) && (m_items.Count > 0); }
        }
        /// <summary>
        /// The fields a tally message carries: address;type;size, the type as its number.
        /// </summary>
        public override string ToString() {
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append(m_decimalAddress);
            sBuilder.Append(';');
            sBuilder.Append((int)m_memoryType);
            sBuilder.Append(';');
            sBuilder.Append(m_size);
            return (sBuilder.ToString());
        }
    }
}
