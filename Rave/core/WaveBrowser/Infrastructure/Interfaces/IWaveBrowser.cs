using System;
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

        /// <summary>
        /// Fills the main window's Wave Browser and Build menus, WPF MenuItems. They are passed as
        /// objects so that a wave browser loads where WPF is absent (Mono resolves the signatures
        /// of a class's virtual methods when it loads the class).
        /// </summary>
        void InitMainMenu(object waveBrowserMenu, object buildMenu);

        /// <summary>
        /// False when the browser must stay open.
        /// </summary>
        bool OnClose();
    }
}
