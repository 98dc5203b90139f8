/*
 * Describes the bitmap-backed surface that series are drawn onto. It manages a writeable bitmap
 * and its context, tracks which renderable series it holds, and hands out the 2D render context;
 * hit testing comes from IHitTestable.
 */
using System.Windows.Media.Imaging;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;

namespace WelraTra.Plots
{
    public interface IRenderPlot : IHitTestable
    {
        bool NeedsResizing { get; }
        bool IsSizeValidForDrawing { get; }
        void Clear();
        BitmapContext GetBitmapContext();
        void RecreateWriteableBitmap();
        bool ContainsSeries(IRenderableChannelSeries renderableChannelSeries);
        void AddSeries(IRenderableChannelSeries renderableChannelSeries);
        void RemoveSeries(IRenderableChannelSeries renderableChannelSeries);
        void ClearSeries();
        IRenderContext2D GetRenderContext();
    }
}
