namespace rage.ToolLib.Logging
{
    /// <summary>
    /// Where an XmlLog sends each finished entry.
    /// </summary>
    public interface ILogWriter
    {
        void Write(string entry);
    }
}
