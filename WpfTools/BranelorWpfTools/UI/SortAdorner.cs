using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BranelorWpfTools.UI
{
    /// <summary>
    /// Draws the sort arrow (up: ascending, down: descending) at the right of a column header.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry AscendingArrow = Geometry.Parse("M 0,5 L 4,0 L 8,5 Z");
        private static readonly Geometry DescendingArrow = Geometry.Parse("M 0,0 L 4,5 L 8,0 Z");

        /// <summary>
        /// Sort direction the arrow shows.
        /// </summary>
        public ListSortDirection Direction { get; private set; }

        /// <summary>
        /// Creates the adorner for a column header.
        /// </summary>
        /// <param name="element">the column header</param>
        /// <param name="direction">sort direction to show</param>
        public SortAdorner(UIElement element, ListSortDirection direction) : base(element)
        {
            Direction = direction;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Size size = AdornedElement.RenderSize;
            if (size.Width < 20)
                return;

            drawingContext.PushTransform(new TranslateTransform(size.Width - 14, (size.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? AscendingArrow : DescendingArrow);
            drawingContext.Pop();
        }
    }
}
