using System.Collections.Generic;

namespace rage.ToolLib.Logging
{
    /// <summary>
    /// The nested contexts (for example type, bank, object) a log entry is written in; ToString
    /// gives them outermost first, separated by '/'.
    /// </summary>
    public class ContextStack
    {
        private readonly List<string> m_Contexts = new List<string>();

        public void Push(string context)
        {
            m_Contexts.Add(context);
        }

        public void Pop()
        {
            m_Contexts.RemoveAt(m_Contexts.Count - 1);
        }

        public override string ToString()
        {
            return string.Join("/", m_Contexts);
        }
    }
}
