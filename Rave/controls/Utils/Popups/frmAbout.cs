/*
 * Shows the product name in large bold type and the version line, both taken from Application, in
 * a fixed-size dialog centred on its owner with a single OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Utils.Popups
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public class frmAbout : Form
    {
        public frmAbout()
        {
            Text = "About " + Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 110);
            var ok = new Button { Text = "OK", Bounds = new Rectangle(213, 76, 75, 23), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[]
                                  {
                                      new Label { Text = Application.ProductName, Font = new Font(Font.FontFamily, 14, FontStyle.Bold), Bounds = new Rectangle(12, 10, 276, 28) },
                                      new Label { Text = "Version " + Application.ProductVersion, Bounds = new Rectangle(12, 44, 276, 20) },
                                      ok
                                  });
            // Because OK is both the accept and the cancel button, Enter and Escape each close the
            // dialog with DialogResult.OK.
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
