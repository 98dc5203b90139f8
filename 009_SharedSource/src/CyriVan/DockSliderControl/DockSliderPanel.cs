/*
 * Lays out the items of an enclosing ListBox as a horizontal strip centred on the selected item.
 * The ListBox is found three visual levels up. During measure, the panel subscribes once to its
 * SelectionChanged so that each new selection triggers a fresh arrange. Arrange gives every child
 * a fixed 300x300 slot. The selected child is centred with angle 0 and the highest z-index.
 * Earlier items step off to the left with angle -65, and later items step off to the right with
 * angle 65. Each step is 80 pixels, and closer items are stacked above farther ones.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace CyriVan.DockSliderControl
{
    public class DockSliderPanel : Panel
    {
        /// <summary>
        /// Attached per-child value written during arrange. The panel itself never reads it back.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.RegisterAttached("Angle", typeof(int),
                    typeof(DockSliderPanel), new UIPropertyMetadata(0));

        public static void SetAngle(DependencyObject target, int value)
        {
            target.SetValue(AngleProperty, value);
        }

        public static int GetAngle(DependencyObject target)
        {
            return (int)target.GetValue(AngleProperty);
        }

        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Stays false until a ListBox is found, so every measure pass retries the lookup, and the
        /// handler is attached at most once.
        /// </summary>
        bool eventHooked = false;

        /// <summary>
        /// Goes exactly three parents up. If that ancestor is not a ListBox, the result is null,
        /// and arrange then falls back to the base layout.
        /// </summary>
        private ListBox GetParent()
        {
            return VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(this))) as ListBox;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (!eventHooked)
            {
                ListBox listBox = GetParent();
                if (listBox != null)
                {
                    listBox.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
                    eventHooked = true;
                }
            }
            // Each child is measured at a fixed 300x300, whatever space is available.
            foreach (UIElement elem in Children)
                elem.Measure(new Size(300, 300));
			return base.MeasureOverride(availableSize);
        }


        protected override Size ArrangeOverride(Size finalSize)
        {
            
            ListBox ctrl = GetParent();
            if (ctrl != null)
            {
                int count = ctrl.Items.Count;
                if (count == 0)
                    return base.ArrangeOverride(finalSize);
                // Forcing index 0 when nothing is selected guarantees a centre item. This raises
                // the ListBox's SelectionChanged, which in turn invalidates arrange again once the
                // handler is hooked.
                if (ctrl.SelectedIndex < 0)
                    ctrl.SelectedIndex = 0;
                // The ListBox index is used directly on Children, so the children are expected to
                // match Items one to one.
                int index = ctrl.SelectedIndex;

                int total = this.Children.Count;

                // Top edge that centres a 300-high slot vertically; a height of 500 gives 100.
                double height = (finalSize.Height - 300) / 2;
                int zIndex = 10000;

                // Left edge of the centred slot; a width of 1000 gives 500 - 150 = 350.
                double left = finalSize.Width / 2;
                left -= 150;

                for (int i = 0; i < index; i++)
                {
                    // With left 350 and index 3, item 2 lands at 350 - 80 - 80 = 190 and item 0 at
                    // 30. The nearest neighbour is 160 away, and each further item is 80 more.
                    // Z-index rises toward the selection.
                    double itemLeft = left - ((index - i) * 80) - 80;
                    Rect itemRect = new Rect(itemLeft, height, 300, 300);
                    this.Children[i].Arrange(itemRect);
                    SetAngle(this.Children[i], -65);
                    SetZIndex(Children[i], zIndex);
                    zIndex++;
                }

                // Runs from the last item down, so the item next to the selection gets the highest
                // z-index among the right-hand items. The z-index continues from where the left
                // loop ended.
                for (int i = Children.Count - 1; i > index; i--)
                {
                    double itemLeft = left + ((i - index) * 80) + 80;
                    Rect itemRect = new Rect(itemLeft, height, 300, 300);
                    this.Children[i].Arrange(itemRect);
                    SetAngle(this.Children[i], 65);
                    SetZIndex(Children[i], zIndex);
                    zIndex++;
                }

                // The value 11000 keeps the selected item above all others while there are fewer
                // than 1000 siblings.
                this.Children[index].Arrange(new Rect(left, height, 300, 300));
                SetAngle(this.Children[index], 0);
                SetZIndex(Children[index], 11000);
            }
			
			return base.ArrangeOverride(finalSize);
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InvalidateArrange();
        }
    }
}
