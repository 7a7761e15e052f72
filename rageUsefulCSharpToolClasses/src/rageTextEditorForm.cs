/*
 * Declares two enums, one of four search and replace operations and one of six search outcomes,
 * plus three event handler signatures, each pairing a sender with a different search event-args
 * type.
 */
using System;
using System.Windows.Forms;

namespace rageUsefulCSharpToolClasses
{
    #region rageSearchReplaceType enum
    public enum rageSearchReplaceType
    {
        Find,
        Replace,
        FindAll,
        ReplaceAll
    }

    public enum rageSearchReplaceResult
    {
        Found,
        Error,
        PastEndOfFile,
        PastStartOfSearch,
        NotFound,
        Cancelled
    }
    #endregion
    #region Search/Search Complete/Find String Delegates
    public delegate void rageSearchBeginEventHandler(object sender, rageSearchReplaceEventArgs e);
    public delegate void rageSearchCompleteEventHandler(object sender, rageSearchCompleteEventArgs e);
    public delegate void rageFoundStringEventHandler(object sender, rageSearchReplaceFoundStringEventArgs e);
    #endregion
}
