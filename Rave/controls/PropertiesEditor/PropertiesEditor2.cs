using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AvalonDock;
using Rave.Controls.Forms;
using Rave.Instance;
using Rave.PropertiesEditor.Editors;
using Rave.TypeDefinitions;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects;
using Rave.Utils;
using Input = System.Windows.Input;

namespace Rave.PropertiesEditor
{
    /// <summary>
    /// Shows the fields of one object, as its type definition lists them, and lets them be
    /// changed while the object's bank is checked out: a change goes into the bank's document.
    /// A reference field's value is a link to what it names.
    /// </summary>
    public class PropertiesEditor2 : DockableWFControl
    {
        private readonly Label m_Header;
        private readonly Button m_Audition;
        private readonly Button m_StopAudition;
        private readonly Button m_NewWindow;
        private readonly FlowLayoutPanel m_Fields;
        private IObjectInstance m_Object;

        public PropertiesEditor2()
        {
            m_Fields = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            m_Audition = AddButton(buttons, "Audition", () => AuditionSound);
            m_StopAudition = AddButton(buttons, "Stop", () => StopSoundAudition);
            m_NewWindow = AddButton(buttons, "Open in New Window", () => OnCreateFloatingEditorClick);
            m_Header = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            m_Header.Font = new Font(m_Header.Font, FontStyle.Bold);
            // Docked last to first: the header on top, the buttons below it, the fields filling the rest.
            Controls.Add(m_Fields);
            Controls.Add(buttons);
            Controls.Add(m_Header);
            Reset();
        }

        public event Action<IObjectInstance> AuditionSound;
        public event Action<IObjectInstance> StopSoundAudition;
        public event Action<IObjectInstance> OnObjectRefClick;
        public event Action<ITemplate> OnTemplateRefClick;
        public event Action<string, string> OnWaveRefClick;
        public event Action<string, string> OnWaveRefAudition;
        public event Action<string> OnWaveBankRefClick;
        public event Action<IObjectInstance> OnCreateFloatingEditorClick;

        /// <summary>
        /// The editor's dockable content, titled "Properties" until given a title of its own.
        /// </summary>
        public DockableContent DockableContent
        {
            get
            {
                if (string.IsNullOrEmpty(Content.Title))
                {
                    Content.Title = "Properties";
                }
                return Content;
            }
        }

        public void EditObject(IObjectInstance objectInstance)
        {
            m_Object = objectInstance;
            UpdateDisplay();
        }

        /// <summary>
        /// Shows no object.
        /// </summary>
        public void Reset()
        {
            EditObject(null);
        }

        /// <summary>
        /// Shows the object's fields again from its type definition (after the definitions were
        /// read again).
        /// </summary>
        public void UpdateDisplay()
        {
            m_Fields.SuspendLayout();
            foreach (Control row in m_Fields.Controls.Cast<Control>().ToList())
            {
                row.Dispose();
            }
            bool shown = null != m_Object;
            m_Audition.Enabled = m_StopAudition.Enabled = shown && !(m_Object is ITemplateProxyObject)
                                                          && Configuration.MetadataTypes.Any(type => type.CanAudition && string.Equals(type.Type, m_Object.Type, StringComparison.OrdinalIgnoreCase));
            m_NewWindow.Enabled = shown;
            m_NewWindow.Visible = null != OnCreateFloatingEditorClick;

            TypeDefinition typeDefinition = shown ? ((XmlBank)m_Object.Bank).TypeDefinitions.FindTypeDefinition(m_Object.TypeName) : null;
            if (null != typeDefinition)
            {
                foreach (FieldDefinition field in typeDefinition.Fields)
                {
                    XmlNode[] nodes = m_Object.Node.ChildNodes.OfType<XmlElement>().Where(node => node.Name == field.Name).ToArray<XmlNode>();
                    foreach (XmlNode node in nodes.Any() ? nodes : new XmlNode[] { null })
                    {
                        var row = new FieldEditor(m_Object, field, node, null != OnWaveRefAudition);
                        row.LinkClicked += Row_LinkClicked;
                        row.AuditionClicked += Row_AuditionClicked;
                        m_Fields.Controls.Add(row);
                    }
                }
            }
            m_Fields.ResumeLayout();
            RefreshView();
        }

        /// <summary>
        /// Follows the bank's status: the fields can be changed while it is checked out. When the
        /// bank was read again (reverted) the object is shown as it now is.
        /// </summary>
        public void RefreshView()
        {
            var bank = null == m_Object ? null : (IXmlBank)m_Object.Bank;
            if (null != bank && m_Object.Node.OwnerDocument != bank.Document)
            {
                EditObject(m_Object is ITemplateProxyObject ? null : XmlBankManager.FindObject(m_Object.Type, m_Object.Name));
                return;
            }

            bool editable = null != bank && bank.IsCheckedOut;
            foreach (FieldEditor row in m_Fields.Controls.OfType<FieldEditor>())
            {
                row.Editable = editable;
            }
            m_Header.Text = null == bank ? string.Empty
                                : m_Object.TypeName + " " + m_Object.Name + " in " + bank.Name
                                  + (null == ((XmlBank)bank).TypeDefinitions.FindTypeDefinition(m_Object.TypeName) ? " (no type definition)"
                                         : editable ? " (checked out)" : " (read-only: check the bank out to edit)");
        }

        /// <summary>
        /// The main window's keys (a WPF KeyEventHandler), handed to HandleKey.
        /// </summary>
        public void PropertiesEditor_KeyDown(object sender, Input.KeyEventArgs e)
        {
            var keyData = (Keys)Input.KeyInterop.VirtualKeyFromKey(e.Key == Input.Key.System ? e.SystemKey : e.Key);
            Input.ModifierKeys modifiers = Input.Keyboard.Modifiers;
            keyData |= (modifiers & Input.ModifierKeys.Control) != 0 ? Keys.Control : Keys.None;
            keyData |= (modifiers & Input.ModifierKeys.Shift) != 0 ? Keys.Shift : Keys.None;
            keyData |= (modifiers & Input.ModifierKeys.Alt) != 0 ? Keys.Alt : Keys.None;
            e.Handled = HandleKey(keyData);
        }

        /// <summary>
        /// Ctrl+C copies the edited object to the object clipboard. True when the key was used.
        /// </summary>
        public bool HandleKey(Keys keyData)
        {
            if (keyData != (Keys.Control | Keys.C) || null == m_Object)
            {
                return false;
            }
            TypeUtils.ObjectClipboard = m_Object.Copy();
            return true;
        }

        private Button AddButton(FlowLayoutPanel panel, string text, Func<Action<IObjectInstance>> handler)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) =>
                {
                    Action<IObjectInstance> clicked = handler();
                    if (null != clicked)
                    {
                        clicked(m_Object);
                    }
                };
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// A reference's link raises the event of its kind with what it names; a name of no
        /// loaded object or template raises nothing.
        /// </summary>
        private void Row_LinkClicked(FieldEditor row)
        {
            object target = row.Target;
            if (row.Field.IsReference && null != target && null != OnObjectRefClick)
            {
                OnObjectRefClick((IObjectInstance)target);
            }
            else if (row.Field.IsTemplateReference && null != target && null != OnTemplateRefClick)
            {
                OnTemplateRefClick((ITemplate)target);
            }
            else if (row.IsType("WaveRef"))
            {
                RaiseWaveEvent(OnWaveRefClick, row.Value);
            }
            else if (row.IsType("WaveBankRef") && null != OnWaveBankRefClick)
            {
                OnWaveBankRefClick(row.Value);
            }
        }

        private void Row_AuditionClicked(FieldEditor row)
        {
            RaiseWaveEvent(OnWaveRefAudition, row.Value);
        }

        /// <summary>
        /// A wave reference is "BANK/WAVE": the bank's path, then the wave after the last '/'.
        /// </summary>
        private static void RaiseWaveEvent(Action<string, string> handler, string waveRef)
        {
            int slash = waveRef.LastIndexOf('/');
            if (null != handler)
            {
                handler(waveRef.Substring(0, Math.Max(slash, 0)), waveRef.Substring(slash + 1));
            }
        }
    }
}
