using System.Collections.Generic;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// A report, run from Rave's Reports menu.
    /// </summary>
    public interface IRAVEReportPlugin : IRAVEPlugin
    {
        /// <summary>
        /// Builds the report and shows it to the user.
        /// </summary>
        void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers);
    }
}
