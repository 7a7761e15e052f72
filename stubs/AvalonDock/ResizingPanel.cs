// Stands in for AvalonDock's ResizingPanel: lays its children out side by side (Horizontal) or one
// above the other (Vertical), each sharing the room, with a splitter between two neighbours to
// resize them.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class ResizingPanel : Grid
    {
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Once the children are in, puts each in a row or column of its own with a splitter
        /// between each two.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            UIElement[] children = Children.Cast<UIElement>().ToArray();
            Children.Clear();
            bool horizontal = Orientation == Orientation.Horizontal;
            for (int index = 0; index < children.Length; index++)
            {
                if (index > 0)
                {
                    var splitter = new GridSplitter
                                       {
                                           HorizontalAlignment = HorizontalAlignment.Stretch,
                                           VerticalAlignment = VerticalAlignment.Stretch,
                                           ResizeBehavior = GridResizeBehavior.PreviousAndNext
                                       };
                    Add(splitter, horizontal, GridLength.Auto);
                    if (horizontal)
                    {
                        splitter.Width = 4;
                    }
                    else
                    {
                        splitter.Height = 4;
                    }
                }
                Add(children[index], horizontal, new GridLength(1, GridUnitType.Star));
            }
        }

        private void Add(UIElement child, bool horizontal, GridLength size)
        {
            if (horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                SetColumn(child, ColumnDefinitions.Count - 1);
            }
            else
            {
                RowDefinitions.Add(new RowDefinition { Height = size });
                SetRow(child, RowDefinitions.Count - 1);
            }
            Children.Add(child);
        }
    }
}
