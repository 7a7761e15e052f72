/*
 * Tests the template browser, shown in a form through ObjectBrowserTests.Show and started on the
 * sound template bank manager with the SOUNDS type definitions. It checks that the tree holds the
 * single template bank and its single template, and that FindTemplate raises TemplateSelected with
 * that template. It also checks that the context menu lists the objects using the template and
 * that clicking one raises FindObject with it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using Rave.TemplateBrowser;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class TemplateBrowserTests
    {
        [Fact]
        public void ShowsTheTemplatesFindsOneAndTheObjectsUsingIt()
        {
            using (var sample = new RaveSample())
            using (var form = new Form())
            {
                sample.Load();
                var browser = new ctrlTemplateBrowser();
                TreeView tree = ObjectBrowserTests.Show(form, browser);
                XmlBankManager templates = RaveInstance.AllBankManagers["SOUNDS_TEMPLATE"];
                // Init fills the tree from the template banks; the tree checks below depend on
                // this step coming after the browser is shown.
                browser.Init(templates, "Templates/Sounds/", "SOUNDS", RaveInstance.AllTypeDefinitions["SOUNDS"]);
                var selected = new List<ITemplate>();
                browser.TemplateSelected += selected.Add;
                var found = new List<IObjectInstance>();
                browser.FindObject += found.Add;

                TreeNode bankNode = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("SoundTemplates", bankNode.Text);
                Assert.Equal(new[] { "COLLISION_IMPACT" }, bankNode.Nodes.Cast<TreeNode>().Select(node => node.Text));
                // The same template object that the tree shows, taken from the bank.
                Template impact = ((XmlBank)templates.Banks.Single()).Templates.Single();
                browser.FindTemplate(impact);
                Assert.Equal(new ITemplate[] { impact }, selected);

                // The menu is opened at the tree's corner before its items are read.
                tree.ContextMenuStrip.Show(tree, Point.Empty);
                var users = (ToolStripMenuItem)tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Find Objects Using It");
                // DOOR_SLAM and METAL_SCRAPE are the sounds that use COLLISION_IMPACT.
                Assert.Equal(new[] { "DOOR_SLAM", "METAL_SCRAPE" }, users.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
                // The second item is METAL_SCRAPE, which is the only object FindObject receives.
                users.DropDownItems[1].PerformClick();
                tree.ContextMenuStrip.Close();
                Assert.Equal(new[] { "METAL_SCRAPE" }, found.Select(objectInstance => objectInstance.Name));
            }
        }
    }
}
