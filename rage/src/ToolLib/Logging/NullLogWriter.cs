namespace rage.ToolLib.Logging
{
    /// <summary>
    /// A log writer that discards every entry.
    /// </summary>
    public class NullLogWriter : ILogWriter
    {
        public void Write(string entry)
        {
        }
    }
}
