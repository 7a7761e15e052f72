using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Utils.Popups
{
    /// <summary>
    /// Tells the user that work is under way: a status line and a progress bar that shows how
    /// far the work is, or, when its duration is unknown, only that it goes on. The work closes
    /// the window when it is done.
    /// </summary>
    public class frmBusy : Form
    {
        private readonly Label m_Status;
        private readonly ProgressBar m_Progress;
        private readonly Label m_Percent;

        /// <summary>
        /// allowClose gives the window its close box; without it the user cannot close it, only
        /// the work can.
        /// </summary>
        public frmBusy(bool allowClose)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = allowClose;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(340, 76);
            m_Status = new Label { Bounds = new Rectangle(12, 10, 316, 20), AutoEllipsis = true };
            m_Progress = new ProgressBar { Bounds = new Rectangle(12, 40, 270, 20), Minimum = 0, Maximum = 100 };
            m_Percent = new Label { Bounds = new Rectangle(288, 43, 40, 20) };
            Controls.AddRange(new Control[] { m_Status, m_Progress, m_Percent });
        }

        public void SetStatusText(string text)
        {
            m_Status.Text = text;
        }

        /// <summary>
        /// An unknown duration makes the bar show only that the work goes on.
        /// </summary>
        public void SetUnknownDuration(bool unknown)
        {
            m_Progress.Style = unknown ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        }

        /// <summary>
        /// How far the work is, in percent; -1 for no percentage.
        /// </summary>
        public void SetProgress(int percent)
        {
            m_Percent.Text = percent < 0 ? string.Empty : percent + "%";
            m_Progress.Value = Math.Min(Math.Max(percent, 0), 100);
        }
    }
}
