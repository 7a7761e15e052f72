using System.Xml.Linq;

namespace rage.ToolLib.Logging
{
    /// <summary>
    /// Writes log entries as XML elements, each tagged with the log's name and the current context,
    /// to a log writer.
    /// </summary>
    public class XmlLog
    {
        private readonly ILogWriter m_Writer;
        private readonly string m_Name;

        public XmlLog(ILogWriter writer, ContextStack contextStack, string name)
        {
            m_Writer = writer;
            ContextStack = contextStack;
            m_Name = name;
        }

        public ContextStack ContextStack { get; private set; }

        public void Error(string message)
        {
            Write("Error", message);
        }

        private void Write(string level, string message)
        {
            var entry = new XElement(level,
                                     new XAttribute("log", m_Name),
                                     new XAttribute("context", ContextStack.ToString()),
                                     message);
            m_Writer.Write(entry.ToString());
        }
    }
}
