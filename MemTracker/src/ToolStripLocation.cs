/*
 * Records a tool strip with its dock side and position; by default there is no strip, docking is
 * at the top and the position is the origin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MemTracker
{
	class ToolStripLocation
	{
		public ToolStripLocation() { }
		public ToolStripLocation(ToolStrip strip) { Strip = strip; }
		public ToolStripLocation(ToolStrip strip, DockStyle dock, Point location)
		{
			Strip = strip;
			Dock = dock;
			Location = location;
		}

		public ToolStrip Strip = null;
		public DockStyle Dock = DockStyle.Top;
		public Point Location = Point.Empty;
	}
}
