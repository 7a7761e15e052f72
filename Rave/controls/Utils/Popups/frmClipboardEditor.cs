using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Utils.Popups
{
    /// <summary>
    /// Edits the copied object before it is pasted: a row for each of its fields that holds a
    /// value (a child element of its node without elements of its own), whose value is changed in
    /// the object's node as it is edited.
    /// </summary>
    public class frmClipboardEditor : Form
    {
        private readonly DataGridView m_Fields;
        private readonly List<XmlElement> m_Elements = new List<XmlElement>();

        public frmClipboardEditor()
        {
            Text = "Clipboard";
            ClientSize = new Size(400, 300);
            m_Fields = new DataGridView
                           {
                               Dock = DockStyle.Fill,
                               AllowUserToAddRows = false,
                               AllowUserToDeleteRows = false,
                               RowHeadersVisible = false,
                               AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
                           };
            m_Fields.Columns.Add("Field", "Field");
            m_Fields.Columns.Add("Value", "Value");
            m_Fields.Columns[0].ReadOnly = true;
            m_Fields.CellValueChanged += OnCellValueChanged;
            Controls.Add(m_Fields);
        }

        /// <summary>
        /// Shows the object's fields; false when it has no field to edit.
        /// </summary>
        public bool Init(IObjectInstance objectInstance)
        {
            Text = "Clipboard - " + objectInstance.Name;
            foreach (XmlElement field in objectInstance.Node.ChildNodes.OfType<XmlElement>().Where(field => !field.ChildNodes.OfType<XmlElement>().Any()))
            {
                m_Elements.Add(field);
                m_Fields.Rows.Add(field.Name, field.InnerText);
            }
            return m_Elements.Count > 0;
        }

        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 1)
            {
                m_Elements[e.RowIndex].InnerText = (m_Fields.Rows[e.RowIndex].Cells[1].Value as string) ?? string.Empty;
            }
        }
    }
}
