/*
 * Shows a Pbgra32 WriteableBitmap in an Image that is the control's content, and keeps the list of
 * series drawn on it. All drawing goes through GetRenderContext, which creates a bitmap only when
 * none exists and returns a WriteableBitmapRenderContext; pixels reach the bitmap only when that
 * context is disposed, as Clear does with its using block. NeedsResizing tells when
 * RecreateWriteableBitmap must be called after a size change. Hit testing is passed on to
 * HitTestHelper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;

namespace WelraTra.Plots
{
    /// <summary>
    /// The surface the channel series are drawn on: a WriteableBitmap of the element's size shown in an Image.
    /// </summary>
    public class RenderPlot : ContentControl, IRenderPlot
    {
        private readonly List<IRenderableChannelSeries> series = new List<IRenderableChannelSeries>();
        private readonly Image image;
        private WriteableBitmap writeableBitmap;

        public RenderPlot()
        {
            // With Stretch.None and a 96 dpi bitmap, one bitmap pixel covers one
            // device-independent unit, so bitmap coordinates match element coordinates without
            // scaling.
            this.image = new Image { Stretch = Stretch.None };
            this.Content = this.image;
        }

        /// <summary>
        /// True while the bitmap is missing or its size differs from the element's.
        /// </summary>
        public bool NeedsResizing
        {
            get
            {
                // Sizes are truncated to int as in RecreateWriteableBitmap, so an ActualWidth of
                // 200.7 matches a 200-pixel bitmap; at a size of 0 the bitmap is 1 pixel wide, so
                // this stays true.
                return this.writeableBitmap == null ||
                       this.writeableBitmap.PixelWidth != (int)this.ActualWidth ||
                       this.writeableBitmap.PixelHeight != (int)this.ActualHeight;
            }
        }

        public bool IsSizeValidForDrawing
        {
            get { return (int)this.ActualWidth > 0 && (int)this.ActualHeight > 0; }
        }

        public void Clear()
        {
            using (var renderContext = this.GetRenderContext())
            {
                renderContext.Clear();
            }
        }

        public BitmapContext GetBitmapContext()
        {
            return new BitmapContext(this.writeableBitmap);
        }

        public void RecreateWriteableBitmap()
        {
            // Math.Max(1, ...) gives a 1x1 bitmap while the element has no size, because a bitmap
            // needs a positive size; Pbgra32 is the premultiplied format the render context
            // writes.
            this.writeableBitmap = new WriteableBitmap(Math.Max(1, (int)this.ActualWidth), Math.Max(1, (int)this.ActualHeight), 96, 96, PixelFormats.Pbgra32, null);
            this.image.Source = this.writeableBitmap;
        }

        public bool ContainsSeries(IRenderableChannelSeries renderableChannelSeries)
        {
            return this.series.Contains(renderableChannelSeries);
        }

        public void AddSeries(IRenderableChannelSeries renderableChannelSeries)
        {
            // Adding a series that is already held leaves a single entry.
            if (!this.series.Contains(renderableChannelSeries))
            {
                this.series.Add(renderableChannelSeries);
            }
        }

        public void RemoveSeries(IRenderableChannelSeries renderableChannelSeries)
        {
            this.series.Remove(renderableChannelSeries);
        }

        public void ClearSeries()
        {
            this.series.Clear();
        }

        public IRenderContext2D GetRenderContext()
        {
            // Only a missing bitmap is created here; a size change is not picked up until
            // RecreateWriteableBitmap is called.
            if (this.writeableBitmap == null)
            {
                this.RecreateWriteableBitmap();
            }
            // The context draws on a copy of the pixels, so the caller must dispose it for the
            // drawing to show.
            return new WriteableBitmapRenderContext(this.writeableBitmap);
        }

        public Point TransformPoint(Point point, IHitTestable relativeTo)
        {
            return HitTestHelper.TransformPoint(this, point, relativeTo);
        }

        public bool IsPointWithinBounds(Point point)
        {
            return HitTestHelper.IsPointWithinBounds(this, point);
        }

        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            return HitTestHelper.GetBoundsRelativeTo(this, relativeTo);
        }
    }
}
