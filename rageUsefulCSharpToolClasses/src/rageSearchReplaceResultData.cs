/*
 * Carries one search outcome as read-only values set once in the constructor: a start offset, an
 * end offset, whether a match was found, and two flags for having gone past the search start and
 * past the end of the file.
 */
namespace rageUsefulCSharpToolClasses
{
    internal class rageSearchReplaceResultData
    {
        int m_offset;
        bool m_found;
        bool m_pastStartOfSearch;
        bool m_pastEndOfFile;
        int m_endOffset;

        public rageSearchReplaceResultData(int offset, bool found, bool pastStartOfSearch, bool pastEndOfFile, int endOffset)
        {
            m_offset = offset;
            m_found = found;
            m_pastStartOfSearch = pastStartOfSearch;
            m_pastEndOfFile = pastEndOfFile;
            m_endOffset = endOffset;
        }
        public int Offset { get { return m_offset; } }
        public bool Found { get { return m_found; } }
        public bool PastStartOfSearch { get { return m_pastStartOfSearch; } }
        public bool PastEndOfFile { get { return m_pastEndOfFile; } }
        public int EndOffset { get { return m_endOffset; } }
    }
}
