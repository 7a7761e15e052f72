// Stands in for P4.Net's P4Record (P4API): one record of a p4 command's tagged output.
using System.Collections.Generic;

namespace P4API
{
    public class P4Record
    {
        public P4Record()
        {
            Fields = new Dictionary<string, string>();
        }

        /// <summary>
        /// The record's fields by name, e.g. depotFile, action, time.
        /// </summary>
        public Dictionary<string, string> Fields { get; private set; }
    }
}
