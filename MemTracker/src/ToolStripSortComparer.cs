/*
 * Orders tool strips by position. The horizontal comparer sorts by row (Y), then by X within a
 * row. The vertical comparer sorts by column (X), then by Y, so sorting lists strips in layout
 * order for each direction.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemTracker
{
	class ToolStripHorizontalSortComparer : IComparer<ToolStrip>
	{
		public int Compare(ToolStrip x, ToolStrip y)
		{
			if (x.Location.Y < y.Location.Y)
				return -1;
			if (x.Location.Y > y.Location.Y)
				return +1;

			if (x.Location.X < y.Location.X)
				return -1;
			if (x.Location.X > y.Location.X)
				return +1;

			return 0;
		}
	}

	class ToolStripVerticalSortComparer : IComparer<ToolStrip>
	{
		public int Compare(ToolStrip x, ToolStrip y)
		{
			if (x.Location.X < y.Location.X)
				return -1;
			if (x.Location.X > y.Location.X)
				return +1;

			if (x.Location.Y < y.Location.Y)
				return -1;
			if (x.Location.Y > y.Location.Y)
				return +1;

			return 0;
		}
	}
}
