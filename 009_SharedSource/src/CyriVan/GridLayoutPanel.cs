/*
 * A WPF panel that puts its children into equal cells of a Rows by Cols grid, filling row by row
 * in child order. A value of Rows or Cols that is not positive is treated as 6 or 8. Measure
 * offers each child one cell of the available space and asks for the largest child size times the
 * cell count. Arrange cuts the final size into equal cells and places the children from left to
 * right.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriVan
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class GridLayoutPanel : Panel
    {
        public static readonly DependencyProperty RowsProperty;
        public static readonly DependencyProperty ColsProperty;
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }
        public int Cols
        {
            get { return (int)GetValue(ColsProperty); }
            set { SetValue(ColsProperty, value); }
        }

        static GridLayoutPanel()
        {
            RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(GridLayoutPanel));
            ColsProperty = DependencyProperty.Register("Cols", typeof(int), typeof(GridLayoutPanel));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size infiniteSize = new Size();
            Size desiredSize = new Size();
            // These fallbacks are local here, whereas ArrangeOverride writes them back into the
            // properties.
            int rows = Rows > 0 ? Rows : 6;
            int cols = Cols > 0 ? Cols : 8;

            foreach (UIElement child in InternalChildren)
            {
                infiniteSize.Height = availableSize.Height / rows;
                infiniteSize.Width = availableSize.Width / cols;
                child.Measure(infiniteSize);
                // For example, if the widest child wants 20 and there are 8 columns, the panel
                // asks for a width of 160.
                if (child.DesiredSize.Width * cols > desiredSize.Width) desiredSize.Width = child.DesiredSize.Width * cols;
                if (child.DesiredSize.Height * rows > desiredSize.Height) desiredSize.Height = child.DesiredSize.Height * rows;
            }

            return desiredSize;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection uIElements = this.InternalChildren;
            double x, xMax = 0.0d, y, yMax = 0.0d;
            double itemWidth = 0.0d;
            double itemHeight = 0.0d;

            x = xMax;
            y = yMax;

            for (int k = 0; k < uIElements.Count; k++)
            {
                // Checked for each child, and reached only when there is at least one child; a
                // non-positive value is replaced by writing the dependency property itself.
                if (Cols <= 0) Cols = 8;
                if (Rows <= 0) Rows = 6;

                itemWidth = finalSize.Width / Cols;
                itemHeight = finalSize.Height / Rows;

                // Fallback cell sizes are used when the final size has no width or height.
                if (itemWidth <= 0)
                {
                    itemWidth = 15;
                }
                if (itemHeight <= 0)
                {
                    itemHeight = 25;
                }


                Rect r = new Rect(x, y, itemWidth, itemHeight);
                uIElements[k].Arrange(r);

                //Increment the X coordinate
                x += itemWidth;
                // The layout wraps after every Cols children; xMax records the x reached at the
                // first full row, which is the width of a full row.
                if (((k + 1) % Cols) == 0)
                {
                    if (xMax == 0) xMax = x;
                    //Column position to 0
                    y += itemHeight;
                    yMax = y + itemHeight;
                    x = 0;
                }

            }

            // When the last row is full, x is back to 0 and y is its bottom. Otherwise yMax covers
            // the partial row; for example, with 8 columns of 10 by 10, 10 children return a
            // height of 20.
            if (x == 0)
            {
                return new Size(xMax, y);
            }
            else
            {
                return new Size(xMax, yMax);
            }
        }
    }
}
