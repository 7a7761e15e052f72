// Stands in for P4.Net's P4RecordSet (P4API): the records of one p4 command, read from its tagged
// output, and its errors.
using System.Collections;
using System.Collections.Generic;

namespace P4API
{
    public class P4RecordSet : IEnumerable<P4Record>
    {
        private readonly List<P4Record> m_Records = new List<P4Record>();

        /// <summary>
        /// Reads tagged output: each "... name value" line is a field of the current record, and
        /// a blank line ends the record.
        /// </summary>
        public P4RecordSet(string taggedOutput, string[] errors)
        {
            Errors = errors;
            P4Record record = null;
            foreach (string line in taggedOutput.Replace("\r", string.Empty).Split('\n'))
            {
                if (!line.StartsWith("... "))
                {
                    record = null;
                    continue;
                }
                if (null == record)
                {
                    record = new P4Record();
                    m_Records.Add(record);
                }
                string field = line.Substring(4);
                int space = field.IndexOf(' ');
                record.Fields[space < 0 ? field : field.Substring(0, space)] = space < 0 ? string.Empty : field.Substring(space + 1);
            }
        }

        public string[] Errors { get; private set; }

        public IEnumerator<P4Record> GetEnumerator()
        {
            return m_Records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
