/*
 * Checks the two tool strip comparers by sorting four strips placed at the corners of a grid, each
 * named after its location.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MemTracker;
using Xunit;

namespace Tests.MemTracker
{
    public class ToolStripSortComparerTests
    {
        [Fact]
        public void OrdersStripsByRowsOrColumns()
        {
            List<ToolStrip> strips = new[] { new Point(0, 10), new Point(5, 0), new Point(0, 0), new Point(5, 10) }
                .Select(p => new ToolStrip { Name = p.X + "," + p.Y, Location = p }).ToList();

            // Horizontal ordering goes row by row, Y first and then X, giving (0,0), (5,0),
            // (0,10), (5,10). Vertical ordering takes X first and then Y.
            strips.Sort(new ToolStripHorizontalSortComparer());
            Assert.Equal(new[] { "0,0", "5,0", "0,10", "5,10" }, strips.Select(s => s.Name));
            strips.Sort(new ToolStripVerticalSortComparer());
            Assert.Equal(new[] { "0,0", "0,10", "5,0", "5,10" }, strips.Select(s => s.Name));
        }
    }
}
