/*
 * A WPF panel that lays children out left to right in a grid of Rows by Cols cells, moving to a
 * new row after every Cols children. In multiwell mode each cell takes the child's own desired
 * size; otherwise every cell uses CellWidth and CellHeight. MeasureOverride adds one unit of
 * spacing between neighbouring rows and columns. ArrangeOverride spaces children by dividing the
 * final size by Rows and Cols.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyriVan
{
    // uses rows and cols properties to arrange children in a grid
    [DesignTimeVisible(false)]
    public class RectangularGridLayoutPanel : System.Windows.Controls.Panel
    {
        #region cols property

        /// <summary>
        /// Rows and Cols are registered without metadata, so they start at 0 until set;
        /// ArrangeOverride replaces non-positive values.
        /// </summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(RectangularGridLayoutPanel));

        public static readonly DependencyProperty ColsProperty = DependencyProperty.Register("Cols", typeof(int), typeof(RectangularGridLayoutPanel));

        public static readonly DependencyProperty IsMultiwellProperty = DependencyProperty.Register("IsMultiwell", typeof(bool), typeof(RectangularGridLayoutPanel));

        /// <summary>
        /// CellWidth and CellHeight default to 0.0 and matter only when IsMultiwell is false.
        /// </summary>
        public static readonly DependencyProperty CellWidthProperty = DependencyProperty.Register("CellWidth", typeof(double), typeof(RectangularGridLayoutPanel), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty CellHeightProperty = DependencyProperty.Register("CellHeight", typeof(double), typeof(RectangularGridLayoutPanel), new UIPropertyMetadata(0.0));

        public double CellHeight
        {
            get { return (double)GetValue(CellHeightProperty); }
            set { SetValue(CellHeightProperty, value); }
        }

        public double CellWidth
        {
            get { return (double)GetValue(CellWidthProperty); }
            set { SetValue(CellWidthProperty, value); }
        }

        public bool IsMultiwell
        {
            get { return (bool)GetValue(IsMultiwellProperty); }
            set { SetValue(IsMultiwellProperty, value); }
        }


        public int Rows
        {
            get
            {
                return (int)GetValue(RowsProperty);
            }
            set
            {
                SetValue(RowsProperty, value);
            }
        }

        public int Cols
        {
            get
            {
                return (int)GetValue(ColsProperty);
            }
            set
            {
                SetValue(ColsProperty, value);
            }
        }
        #endregion

        #region panel implementation

        protected override Size MeasureOverride(Size availableSize)
        {
            // The loop overwrites childSize on each pass, so only the last child's desired size is
            // used for every cell; 100 by 200 remains only when there are no children.
            Size childSize = new Size(100, 200);
            foreach (UIElement elem in this.InternalChildren)
            {
                // Each child is measured against the whole available size, not against one cell's
                // share.
                elem.Measure(availableSize);
                childSize = new Size(elem.DesiredSize.Width, elem.DesiredSize.Height);
            }
            Size desiredSize = default(Size);
            if (IsMultiwell)
            {

                // Example: last child 50 by 60, Rows 2, Cols 3 gives 150 + 2 = 152 wide and 120 +
                // 1 = 121 high after spacing.
                desiredSize.Height = Rows * childSize.Height;
                desiredSize.Width = Cols * childSize.Width;
            }
            else
            {
                desiredSize.Height = Rows * CellHeight;
                desiredSize.Width = Cols * CellWidth;
            }
            // Math.Max keeps the spacing at zero when Rows or Cols is 0.
            var colSpacing = Math.Max(0, Cols - 1);
            var rowSpacing = Math.Max(0, Rows - 1);
            desiredSize.Width += colSpacing;
            desiredSize.Height += rowSpacing;
            return desiredSize;

        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection internalChildren = InternalChildren;
            double x = 0.0;
            double y = 0.0;
            double resultWidth = 0.0;
            int count = 0;
            int children_count = internalChildren.Count;
            while (count < children_count)
            {
                // Writing through the setters stores 8 columns and 6 rows in the dependency
                // properties, so these values stay in place after this pass.
                if (Cols <= 0)
                {
                    Cols = 8;
                }
                if (Rows <= 0)
                {
                    Rows = 6;
                }
                // The step between cells comes from the final size, not from the children. For
                // example, 300 wide with Cols 3 gives 100 per step. If the final size is zero, the
                // step falls back to 15 by 25.
                double width = finalSize.Width / Cols;
                double height = finalSize.Height / Rows;
                if (width <= 0)
                    width = 15;
                if (height <= 0)
                    height = 25;
                Rect finalRect = new Rect(x, y, width, height);
                // The child's rectangle can differ from the step, so a child may overlap or leave
                // a gap before its neighbour.
                if (IsMultiwell)
                {
                    finalRect.Width = internalChildren[count].DesiredSize.Width;
                    finalRect.Height = internalChildren[count].DesiredSize.Height;
                }
                else
                {
                    finalRect.Width = CellWidth;
                    finalRect.Height = CellHeight;
                }
                internalChildren[count].Arrange(finalRect);
                x += width;
                // After every Cols-th child, x returns to 0 and y moves down one step; resultWidth
                // stores x at the end of the first full row.
                if ((count + 1) % Cols == 0)
                {
                    if (resultWidth == 0)
                        resultWidth = x;
                    y += height;
                    x = 0;
                }
                count++;
            }
            // Only completed rows add to the returned height. With 5 children and Cols 3 the
            // height is one step. With fewer children than Cols the width stays 0.
            return new Size(resultWidth, y);
        }
        #endregion
    }
}
