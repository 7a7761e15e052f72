using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// The window shown while Rave starts: the program's name and the start-up step under way.
    /// The step may be set before the window shows and after it closes. Start-up runs on the
    /// window's thread without returning to the message loop, so each step repaints it at once.
    /// </summary>
    public class frmSplashScreen : Form
    {
        private static frmSplashScreen m_Instance;
        private static string m_Step = string.Empty;
        private readonly Label m_StepLabel;

        private frmSplashScreen()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 110);
            BackColor = SystemColors.Window;
            Controls.Add(new Label
                             {
                                 Text = Application.ProductName,
                                 Font = new Font(Font.FontFamily, 20, FontStyle.Bold),
                                 Bounds = new Rectangle(16, 12, 388, 40)
                             });
            m_StepLabel = new Label { Bounds = new Rectangle(16, 68, 388, 24), AutoEllipsis = true };
            Controls.Add(m_StepLabel);
        }

        public static void ShowSplashScreen()
        {
            if (null == m_Instance)
            {
                m_Instance = new frmSplashScreen();
                m_Instance.Show();
            }
            SetText(m_Step);
        }

        /// <summary>
        /// Shows the start-up step under way.
        /// </summary>
        public static void SetText(string step)
        {
            m_Step = step;
            if (null != m_Instance)
            {
                m_Instance.m_StepLabel.Text = step;
                m_Instance.Refresh();
            }
        }

        public static void CloseForm()
        {
            if (null != m_Instance)
            {
                m_Instance.Close();
                m_Instance = null;
            }
        }
    }
}
