using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Asks the user for a line of text. An empty answer (or only spaces) is refused, its OK
    /// button kept off, while AllowEmptyInput is false.
    /// </summary>
    public class frmSimpleInput : Form
    {
        private readonly TextBox m_Input;
        private readonly Button m_Ok;

        private frmSimpleInput(string prompt, bool topMost)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            TopMost = topMost;
            ClientSize = new Size(360, 100);
            m_Input = new TextBox { Bounds = new Rectangle(12, 34, 336, 20) };
            m_Input.TextChanged += (sender, e) => UpdateOk();
            m_Ok = new Button { Text = "OK", Bounds = new Rectangle(192, 66, 75, 23), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Bounds = new Rectangle(273, 66, 75, 23), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = prompt, Bounds = new Rectangle(12, 10, 336, 20) }, m_Input, m_Ok, cancel });
            AcceptButton = m_Ok;
            CancelButton = cancel;
            UpdateOk();
        }

        /// <summary>
        /// Whether an empty answer is accepted.
        /// </summary>
        public static bool AllowEmptyInput { get; set; }

        /// <summary>
        /// Asks the user, in a dialog over the owner (kept above other windows when topMost is
        /// set, for an owner that is not a Windows Forms window, or none), and returns the answer,
        /// or null when the user cancels.
        /// </summary>
        public static string GetInput(IWin32Window owner, string prompt, bool topMost)
        {
            using (var form = new frmSimpleInput(prompt, topMost))
            {
                return form.ShowDialog(owner) == DialogResult.OK ? form.m_Input.Text : null;
            }
        }

        private void UpdateOk()
        {
            m_Ok.Enabled = AllowEmptyInput || !String.IsNullOrWhiteSpace(m_Input.Text);
        }
    }
}
