/*
 * Event argument types for search and replace, read-only once built. The base type carries only
 * the search type; both subclasses pass it on through base(searchType) and add their own data, so
 * a handler for the base type can read Search from either.
 */
using System;

namespace rageUsefulCSharpToolClasses
{
    public class rageSearchReplaceEventArgs : EventArgs
    {
        private rageSearchReplaceType m_searchType;

        public rageSearchReplaceEventArgs(rageSearchReplaceType searchType)
        {
            m_searchType = searchType;
        }

        public rageSearchReplaceType Search
        {
            get
            {
                return m_searchType;
            }
        }
    }

    /// <summary>
    /// Holds the outcome of a finished search: a count, a result value and two strings, stored
    /// exactly as given with no validation.
    /// </summary>
    public class rageSearchCompleteEventArgs : rageSearchReplaceEventArgs
    {
        private int m_numFound;
        private rageSearchReplaceResult m_result;
        private string m_resultMessage;
        private string m_resultTitle;

        public rageSearchCompleteEventArgs(int numFound, rageSearchReplaceResult result, string resultMessage, string resultTitle, rageSearchReplaceType searchType) : base(searchType)
        {
            m_numFound = numFound;
            m_result = result;
            m_resultMessage = resultMessage;
            m_resultTitle = resultTitle;
        }

        public int NumFound
        {
            get
            {
                return m_numFound;
            }
        }

        public rageSearchReplaceResult Result
        {
            get
            {
                return m_result;
            }
        }

        public string ResultMessage
        {
            get
            {
                return m_resultMessage;
            }
        }

        public string ResultTitle
        {
            get
            {
                return m_resultTitle;
            }
        }
    }

    /// <summary>
    /// Holds one found string as an offset and its text, as passed in; nothing here checks that the
    /// text occurs at that offset.
    /// </summary>
    public class rageSearchReplaceFoundStringEventArgs : rageSearchReplaceEventArgs
    {
        private int m_offset;
        private string m_text;

        public rageSearchReplaceFoundStringEventArgs(int offset, string text, rageSearchReplaceType searchType) : base(searchType)
        {
            m_offset = offset;
            m_text = text;
        }

        public int Offset 
        {
            get
            {
                return m_offset;
            }
        }

        public string Text 
        {
            get
            {
                return m_text;
            }
        }
    }
}
