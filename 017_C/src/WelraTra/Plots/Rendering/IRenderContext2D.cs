using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelraTra.Plots.Rendering
{
    /// <summary>
    /// Offers a graphical API to render the <see cref="IChannelPlot"/>
    /// </summary>
    /// <remarks>
    /// My be created from one of the other systems that does not necessarily specify (mathmatical) points in pixel coordinates.
    /// Such systems would need a transformation matrix.
    /// </remarks>
    /// <seealso cref="System.IDisposable" />
    public interface IRenderContext2D : IDisposable
    {
        Size ViewportSize { get; }
        /// <summary>
        /// alphaBlend defaults to true here although IBrush2D prefers false for speed; pass false
        /// explicitly when blending is not needed.
        /// </summary>
        IBrush2D CreateBrush(Color color, double opacity = 1.0, bool alphaBlend = true);
        IPen2D CreatePen(Color color, bool antiAliasing, int strokeThickness, double opacity = 1.0);
        void Clear();
        void Blit(Rect destRect, WriteableBitmap srcImage, Rect srcRect);
        /// <summary>
        /// Coordinates are int pixels; double converter output needs rounding before these calls.
        /// </summary>
        void FillRectangle(IBrush2D brush, int x1, int y1, int x2, int y2);
        void FillPolygon(IBrush2D brush, int[] pointsList);
        void DrawQuad(IPen2D pen, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4);
        void DrawLine(IPen2D pen, int x1, int y1, int x2, int y2);
    }
}
