/*
 * Keeps each annotation's ParentPlot in step with its membership. Inserted or replacing items take
 * the collection's parent plot, while removed, replaced or cleared items are set to null. Changing
 * ParentPlot passes the new plot to every item already held.
 */
using System.Collections.ObjectModel;

namespace WelraTra.Plots.Annotations
{
    /// <summary>
    /// The annotations of a <see cref="IChannelPlot"/>: each one added gets the collection's parent plot, each one removed loses it.
    /// </summary>
    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
        private IChannelPlot parentPlot;

        public IChannelPlot ParentPlot
        {
            get { return this.parentPlot; }
            set
            {
                this.parentPlot = value;
                foreach (var annotation in this)
                {
                    annotation.ParentPlot = value;
                }
            }
        }

        protected override void InsertItem(int index, IAnnotation item)
        {
            item.ParentPlot = this.parentPlot;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, IAnnotation item)
        {
            // The outgoing item is detached before the new one is attached, so setting the same
            // item again at its own index still leaves it with the parent plot.
            this[index].ParentPlot = null;
            item.ParentPlot = this.parentPlot;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentPlot = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var annotation in this)
            {
                annotation.ParentPlot = null;
            }
            base.ClearItems();
        }
    }
}
