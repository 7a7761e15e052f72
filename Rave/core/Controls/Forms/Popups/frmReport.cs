/*
 * Shows an HTML report file as plain text in a read-only, monospaced, unwrapped text box that
 * fills the form. The constructor builds the box. SetURL reads the file, flattens its markup with
 * a chain of regular expressions, and shows the result with the caret at the start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Shows a report file written by a report plug-in. The report's HTML is shown as text: a line
    /// per heading, paragraph, list item and table row, with " | " between table cells.
    /// </summary>
    public class frmReport : Form
    {
        private readonly TextBox m_ReportText;

        public frmReport(string title)
        {
            Text = title;
            Size = new Size(800, 500);
            m_ReportText = new TextBox
                               {
                                   Multiline = true,
                                   ReadOnly = true,
                                   WordWrap = false,
                                   ScrollBars = ScrollBars.Both,
                                   Dock = DockStyle.Fill,
                                   Font = new Font(FontFamily.GenericMonospace, 9)
                               };
            Controls.Add(m_ReportText);
        }

        public void SetURL(string path)
        {
            // Whitespace between tags is removed first, so the source file's indentation and line
            // breaks do not become blank cells or lines.
            string html = Regex.Replace(File.ReadAllText(path), @">\s+<", "><");
            html = Regex.Replace(html, @"<head>.*?</head>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Cell ends become tabs, which are later trimmed and turned into " | ". For example,
            // "<tr><td>a</td><td>b</td></tr>" becomes "a\tb\t\n" and is shown as "a | b".
            html = Regex.Replace(html, @"</t[dh]>", "\t", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<(br|p|li)\b[^>]*>|</(tr|p|li|h\d|ul|table)>", "\n", RegexOptions.IgnoreCase);
            // This runs after the line-break step, because it strips every remaining tag.
            html = Regex.Replace(html, @"<[^>]*>", string.Empty);

            var lines = WebUtility.HtmlDecode(html).Split('\n').Select(line => line.Trim().Replace("\t", " | ")).Where(line => line.Length > 0);
            m_ReportText.Text = string.Join(Environment.NewLine, lines);
            m_ReportText.Select(0, 0);
        }
    }
}
