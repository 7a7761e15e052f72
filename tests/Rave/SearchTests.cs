/*
 * Tests the search dialog on the loaded sample: the text typed is matched against the names of the
 * Sounds objects, case aside, when Find is pressed. Show then raises FindObject with the selected
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rave.Controls.Forms.Search;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class SearchTests
    {
        [Fact]
        public void FindsTheObjectsOfTheTypeWhoseNamesContainTheText()
        {
            using (var sample = new RaveSample())
            {
                sample.Load();
                using (var search = new frmSearch("Sounds", "Sounds", null))
                {
                    var found = new List<IObjectInstance>();
                    search.FindObject += found.Add;
                    search.Show();
                    // Controls are found by name anywhere among the dialog's children; Single
                    // fails if a name is missing or repeated.
                    Control text = search.Controls.Find("SearchText", true).Single();
                    var results = (ListView)search.Controls.Find("Results", true).Single();

                    // GLASS of the game objects is left out.
                    text.Text = "glass";
                    ((Button)search.Controls.Find("Find", true).Single()).PerformClick();
                    // Only the two glass sounds are listed, in this order.
                    Assert.Equal(new[] { "GLASS_HARD", "GLASS_SOFT" }, results.Items.Cast<ListViewItem>().Select(item => item.Text));
                    // The second row is GLASS_SOFT, which Show passes to FindObject.
                    results.Items[1].Selected = true;
                    ((Button)search.Controls.Find("Show", true).Single()).PerformClick();
                    Assert.Equal("GLASS_SOFT", found.Single().Name);
                }
            }
        }
    }
}
