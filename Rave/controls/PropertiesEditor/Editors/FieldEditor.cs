using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects;

namespace Rave.PropertiesEditor.Editors
{
    /// <summary>
    /// One field of an object in the properties editor: its name and a box for its value, which
    /// writes each change into the field's node (made when the object has none). A reference
    /// field's value is also shown as a link, a wave reference's with an audition link beside
    /// it; a reference field's box is there only while the field can be changed.
    /// </summary>
    public class FieldEditor : FlowLayoutPanel
    {
        private readonly IObjectInstance m_Object;
        private readonly TextBox m_Value;
        private readonly Button m_Link;
        private XmlNode m_Node;
        private bool m_Editable;

        public FieldEditor(IObjectInstance objectInstance, FieldDefinition field, XmlNode node, bool canAuditionWave)
        {
            m_Object = objectInstance;
            Field = field;
            m_Node = node;
            AutoSize = true;
            WrapContents = false;
            Margin = Padding.Empty;

            Controls.Add(new Label { Text = field.Name, Width = 120, TextAlign = ContentAlignment.MiddleLeft });
            m_Value = new TextBox { Width = 200, Text = Value };
            m_Value.TextChanged += Value_TextChanged;
            Controls.Add(m_Value);
            if (Field.IsReference || Field.IsTemplateReference || IsType("WaveRef") || IsType("WaveBankRef"))
            {
                m_Link = AddLink(string.Empty, false);
            }
            if (IsType("WaveRef") && canAuditionWave)
            {
                AddLink("Audition", true);
            }
            UpdateLink();
        }

        /// <summary>
        /// Raised when the value of a reference field is clicked.
        /// </summary>
        public event Action<FieldEditor> LinkClicked;

        /// <summary>
        /// Raised when the audition link of a wave reference is clicked.
        /// </summary>
        public event Action<FieldEditor> AuditionClicked;

        public FieldDefinition Field { get; private set; }

        public string Value
        {
            get { return null == m_Node ? string.Empty : m_Node.InnerText; }
        }

        /// <summary>
        /// The object (ObjectRef) or template (TemplateRef) the value names, among those loaded of
        /// the field's metadata type; null when none has the name.
        /// </summary>
        public object Target
        {
            get
            {
                string type = Field.MetadataType ?? m_Object.Type;
                if (Field.IsReference)
                {
                    return XmlBankManager.FindObject(type, Value);
                }
                return Field.IsTemplateReference ? XmlBankManager.FindTemplate(type, Value) : null;
            }
        }

        /// <summary>
        /// Whether the value may be changed: set while the object's bank is checked out.
        /// </summary>
        public bool Editable
        {
            get { return m_Editable; }
            set
            {
                m_Editable = value;
                m_Value.ReadOnly = !value;
                m_Value.Visible = value || null == m_Link;
            }
        }

        public bool IsType(string type)
        {
            return string.Equals(Field.Type, type, StringComparison.OrdinalIgnoreCase);
        }

        private Button AddLink(string text, bool audition)
        {
            var link = new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, ForeColor = Color.Blue, Cursor = Cursors.Hand };
            link.Font = new Font(link.Font, FontStyle.Underline);
            link.FlatAppearance.BorderSize = 0;
            link.Click += (sender, e) =>
                {
                    Action<FieldEditor> clicked = audition ? AuditionClicked : LinkClicked;
                    if (null != clicked && !string.IsNullOrEmpty(Value))
                    {
                        clicked(this);
                    }
                };
            Controls.Add(link);
            return link;
        }

        /// <summary>
        /// Shows the value on the link, in red when it names no loaded object or template.
        /// </summary>
        private void UpdateLink()
        {
            if (null != m_Link)
            {
                m_Link.Text = string.IsNullOrEmpty(Value) ? "(none)" : Value;
                m_Link.ForeColor = (Field.IsReference || Field.IsTemplateReference) && null == Target ? Color.Red : Color.Blue;
            }
        }

        /// <summary>
        /// Writes the value into the field's node; refused (the value put back) unless editable.
        /// A changed reference field has the object's references found again.
        /// </summary>
        private void Value_TextChanged(object sender, EventArgs e)
        {
            if (m_Value.Text == Value)
            {
                return;
            }
            if (!m_Editable)
            {
                m_Value.Text = Value;
                return;
            }
            if (null == m_Node)
            {
                m_Node = m_Object.Node.AppendChild(m_Object.Node.OwnerDocument.CreateElement(Field.Name));
            }
            m_Node.InnerText = m_Value.Text;
            var objectInstance = m_Object as ObjectInstance;
            if (Field.IsReference && null != objectInstance)
            {
                objectInstance.ComputeReferences();
            }
            UpdateLink();
        }
    }
}
