using System.Windows.Forms;

namespace Rave
{
    /// <summary>
    /// This is a little helper class to get around the whole "we're using System.Windows.Forms.IWin32Window
    /// all over in Rave pro, and the main window is a WPF window, so we can't cast to IWin32Window" issue.
    /// </summary>
    public class Wpf32Window : IWin32Window
    {
        /// <summary>
        /// Used by System.Windows.Forms.OpenFileDialog and various other interop classes to set the "owner" window for Win/Dx.
        /// </summary>
        /// <param name="wpfWindow"></param>
        public Wpf32Window(System.Windows.Window wpfWindow)
        {
            // The handle is captured once. For a window that has no native handle yet,
            // WindowInteropHelper returns IntPtr.Zero, and this value never updates.
            Handle = new System.Windows.Interop.WindowInteropHelper(wpfWindow).Handle;
        }

        /// <summary>
        /// The window handle from WPF.
        /// </summary>
        public System.IntPtr Handle { get; private set; }
    }
}
