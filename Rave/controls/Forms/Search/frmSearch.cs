/*
 * Searches the loaded objects of one metadata type and lets the user pick one. Find filters
 * XmlBankManager.FindObjects by the entered text, sorts the matches by name and rebuilds the list,
 * keeping each object in its item's Tag. ShowSelected reads that Tag back and raises FindObject.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;

namespace Rave.Controls.Forms.Search
{
    /// <summary>
    /// Finds the loaded objects of a metadata type whose names contain the text entered, ignoring
    /// case, and lists them; choosing one (a double-click, Enter, or Show in Browser) raises
    /// FindObject for it.
    /// </summary>
    public class frmSearch : Form
    {
        /// <summary>
        /// Limits every search to the objects of this metadata type.
        /// </summary>
        private readonly string m_Type;
        private readonly TextBox m_SearchText;
        private readonly ListView m_Results;

        /// <summary>
        /// A search of the objects of the metadata type.
        /// </summary>
        public frmSearch(string title, string type, string searchText)
        {
            m_Type = type;
            Text = "Find " + title;
            Size = new Size(500, 400);

            m_SearchText = new TextBox { Name = "SearchText", Dock = DockStyle.Fill };
            var find = new Button { Name = "Find", Text = "Find", Dock = DockStyle.Right };
            find.Click += (sender, e) => Find();
            // Enter in the search box runs Find through AcceptButton.
            AcceptButton = find;
            var searchPanel = new Panel { Dock = DockStyle.Top, Height = find.Height };
            searchPanel.Controls.Add(m_SearchText);
            searchPanel.Controls.Add(find);

            m_Results = new ListView { Name = "Results", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            m_Results.Columns.Add("Name", 220);
            m_Results.Columns.Add("Type", 120);
            m_Results.Columns.Add("Bank", 120);
            // ItemActivate fires on a double-click or on Enter over an item.
            m_Results.ItemActivate += (sender, e) => ShowSelected();

            var show = new Button { Name = "Show", Text = "Show in Browser", Dock = DockStyle.Right, Width = 120 };
            show.Click += (sender, e) => ShowSelected();
            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = show.Height };
            bottomPanel.Controls.Add(show);

            // Windows Forms docks later controls in the collection first. The two panels therefore
            // take the top and bottom edges, and the list fills what remains.
            Controls.Add(m_Results);
            Controls.Add(searchPanel);
            Controls.Add(bottomPanel);
        }

        public event Action<IObjectInstance> FindObject;

        private void Find()
        {
            string text = m_SearchText.Text;
            // Matching is a case-insensitive substring test, so "amb" finds "Rain_Amb". Empty text
            // matches every object, because IndexOf of an empty string returns 0.
            IObjectInstance[] found = XmlBankManager.FindObjects(m_Type)
                .Where(objectInstance => objectInstance.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(objectInstance => objectInstance.Name)
                .ToArray();

            // Repainting is held off while the list is cleared and refilled.
            m_Results.BeginUpdate();
            m_Results.Items.Clear();
            foreach (IObjectInstance objectInstance in found)
            {
                // The Bank column shows the bank file's name without folder or extension, so
                // "Weather.xml" shows as "Weather".
                m_Results.Items.Add(new ListViewItem(new[] { objectInstance.Name, objectInstance.TypeName, Path.GetFileNameWithoutExtension(objectInstance.Bank.FilePath) })
                                        {
                                            Tag = objectInstance
                                        });
            }
            m_Results.EndUpdate();
        }

        private void ShowSelected()
        {
            // With MultiSelect off, the count is 0 or 1. Nothing is raised when no item is
            // selected or nothing handles FindObject.
            if (1 == m_Results.SelectedItems.Count && null != FindObject)
            {
                FindObject((IObjectInstance)m_Results.SelectedItems[0].Tag);
            }
        }
    }
}
