using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.BuildManager.Popups
{
    /// <summary>
    /// A build's window: its output lines as they come, then its result. Its members are called
    /// on the thread that made it; a closed window takes no more lines.
    /// </summary>
    public class frmBuildOutput : Form
    {
        private static readonly List<frmBuildOutput> m_Windows = new List<frmBuildOutput>();

        private readonly string m_Title;
        private readonly TextBox m_Output;
        private readonly Label m_Result;

        public frmBuildOutput(string title)
        {
            m_Title = title;
            Text = title + " - building";
            Size = new Size(700, 400);
            m_Output = new TextBox
                           {
                               Multiline = true,
                               ReadOnly = true,
                               WordWrap = false,
                               ScrollBars = ScrollBars.Both,
                               Dock = DockStyle.Fill,
                               Font = new Font(FontFamily.GenericMonospace, 9)
                           };
            m_Result = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "Building...", TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(m_Output);
            Controls.Add(m_Result);
            m_Windows.Add(this);
            FormClosed += (sender, e) => m_Windows.Remove(this);
        }

        public void AddLine(string line)
        {
            if (!IsDisposed)
            {
                m_Output.AppendText(line + Environment.NewLine);
            }
        }

        /// <summary>
        /// Shows whether the build succeeded, with the reason when it did not.
        /// </summary>
        public void ShowResult(bool succeeded, string message)
        {
            if (IsDisposed)
            {
                return;
            }
            Text = m_Title + (succeeded ? " - succeeded" : " - failed");
            m_Result.Text = message;
            m_Result.ForeColor = succeeded ? Color.DarkGreen : Color.DarkRed;
        }

        /// <summary>
        /// Closes every build window still open.
        /// </summary>
        public static void CloseAllBuildWindows()
        {
            foreach (frmBuildOutput window in m_Windows.ToArray())
            {
                window.Close();
            }
        }
    }
}
