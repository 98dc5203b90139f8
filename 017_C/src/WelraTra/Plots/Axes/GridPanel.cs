/*
 * Renders the channel layout as rectangles directly in OnRender. Every slot offset the layout
 * gives for a channel gets a gray frame, and the slots of the channel equal to FocusedChannel are
 * filled with a translucent blue. Setting the layout, the frame thickness or the focused channel
 * each calls CompleteRedraw, which only invalidates the visual so that WPF calls OnRender again on
 * its next render pass.
 */
using System.Windows;
using System.Windows.Media;
using WelraTra.Plots.Series;

namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// Draws the frame of each channel slot of the channel layout under the plot and fills the slots of the focused channel.
    /// </summary>
    public class GridPanel : FrameworkElement, IGridPanel
    {
        private static readonly Brush FocusedChannelBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0xA0, 0xFF));
        private static readonly Brush ChannelFrameBrush = Brushes.Gray;

        private IChannelLayout channelLayout;
        private int? focusedChannel;
        private Thickness gridThickness = new Thickness(1);

        static GridPanel()
        {
            // Frozen once, so the shared static brush is immutable and every instance can use it
            // without change tracking.
            FocusedChannelBrush.Freeze();
        }

        public IChannelLayout ChannelLayout
        {
            get { return this.channelLayout; }
            set
            {
                this.channelLayout = value;
                this.CompleteRedraw();
            }
        }

        int IGridPanel.Width
        {
            // Truncated to whole pixels, e.g. 200.7 gives 200.
            get { return (int)this.ActualWidth; }
        }

        int IGridPanel.Height
        {
            get { return (int)this.ActualHeight; }
        }

        /// <summary>
        /// The thickness of the slot frames (the left value is used).
        /// </summary>
        public Thickness GridThickness
        {
            get { return this.gridThickness; }
            set
            {
                this.gridThickness = value;
                this.CompleteRedraw();
            }
        }

        public int? FocusedChannel
        {
            get { return this.focusedChannel; }
            set
            {
                this.focusedChannel = value;
                this.CompleteRedraw();
            }
        }

        /// <summary>
        /// Draws the grid anew.
        /// </summary>
        public void CompleteRedraw()
        {
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.channelLayout == null)
            {
                return;
            }

            // A new pen on each render picks up the current GridThickness; only its Left value
            // sets the line width.
            var pen = new Pen(ChannelFrameBrush, this.gridThickness.Left);
            var slotSize = this.channelLayout.ChannelViewport;
            foreach (var channel in this.channelLayout.Channels)
            {
                var offsets = this.channelLayout.GetOffsetOfChannelInViewport(channel);
                if (offsets == null)
                {
                    // Channels without offsets in the viewport get no frame.
                    continue;
                }
                var fill = channel == this.focusedChannel ? FocusedChannelBrush : null;
                // A channel can have several offsets, and each is drawn as a slot of the same
                // ChannelViewport size.
                foreach (var offset in offsets)
                {
                    drawingContext.DrawRectangle(fill, pen, new Rect(new Point(offset.Item1, offset.Item2), slotSize));
                }
            }
        }
    }
}
