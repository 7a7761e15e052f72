using System;
using System.Windows.Controls;
using Rave.Controls.Forms.WaveBrowser;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser: the project's wave banks, their pending changes and their builds.
    /// </summary>
    public interface IWaveBrowser
    {
        event Action ChangelistModified;

        /// <summary>
        /// Raised with a platform tag, or "All Platforms", when the user asks for the latest data.
        /// </summary>
        event Action<string> GetLatest;

        void CreatePendingWaveLists();

        bool Init();

        IWaveEditorTreeView GetEditorTreeView();

        void LoadWaveLists(bool changelistUpdate);

        void InitMainMenu(MenuItem waveBrowserMenu, MenuItem buildMenu);

        /// <summary>
        /// False when the browser must stay open.
        /// </summary>
        bool OnClose();
    }
}
