/*
 * Copies the bitmap's pixels into an int array when constructed, draws lines, rectangles, polygons
 * and blits into that array, and writes the array back in Dispose, so nothing drawn shows until
 * then. Every shape ends in SetPixel, which clips to the bitmap and either overwrites the pixel or
 * blends premultiplied source over destination. Brushes and pens compute their premultiplied
 * colour code once, from the colour after opacity is applied.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelraTra.Plots.Rendering
{
    /// <summary>
    /// Draws into a copy of the pixels of a Pbgra32 WriteableBitmap and writes them back to the bitmap when disposed.
    /// Lines are drawn without anti-aliasing, <see cref="IPen2D.StrokeThickness"/> pixels wide.
    /// </summary>
    internal sealed class WriteableBitmapRenderContext : IRenderContext2D
    {
        private readonly WriteableBitmap writeableBitmap;
        private readonly int width;
        private readonly int height;
        /// <summary>
        /// Row-major, one int per pixel at index y * width + x, so a row is width * 4 bytes with no
        /// padding.
        /// </summary>
        private readonly int[] pixels;

        public WriteableBitmapRenderContext(WriteableBitmap writeableBitmap)
        {
            this.writeableBitmap = writeableBitmap;
            this.width = writeableBitmap.PixelWidth;
            this.height = writeableBitmap.PixelHeight;
            this.pixels = new int[this.width * this.height];
            writeableBitmap.CopyPixels(this.pixels, this.width * 4, 0);
        }

        public Size ViewportSize
        {
            get { return new Size(this.width, this.height); }
        }

        public IBrush2D CreateBrush(Color color, double opacity = 1.0, bool alphaBlend = true)
        {
            return new Brush2D(WithOpacity(color, opacity), alphaBlend);
        }

        public IPen2D CreatePen(Color color, bool antiAliasing, int strokeThickness, double opacity = 1.0)
        {
            return new Pen2D(WithOpacity(color, opacity), antiAliasing, strokeThickness);
        }

        public void Clear()
        {
            // An all-zero premultiplied pixel is fully transparent.
            Array.Clear(this.pixels, 0, this.pixels.Length);
        }

        /// <summary>
        /// Copies <paramref name="srcRect"/> of <paramref name="srcImage"/> into <paramref name="destRect"/>, scaled to its size.
        /// </summary>
        public void Blit(Rect destRect, WriteableBitmap srcImage, Rect srcRect)
        {
            var srcWidth = srcImage.PixelWidth;
            var source = new int[srcWidth * srcImage.PixelHeight];
            srcImage.CopyPixels(source, srcWidth * 4, 0);
            for (var y = (int)destRect.Top; y < (int)destRect.Bottom; ++y)
            {
                for (var x = (int)destRect.Left; x < (int)destRect.Right; ++x)
                {
                    // Nearest-neighbour scaling: with destRect 200 wide and srcRect 100 wide,
                    // destination x = Left + 10 reads source x = srcRect.Left + 5.
                    var sx = (int)(srcRect.Left + (x - destRect.Left) * srcRect.Width / destRect.Width);
                    var sy = (int)(srcRect.Top + (y - destRect.Top) * srcRect.Height / destRect.Height);
                    if (sx >= 0 && sy >= 0 && sx < srcWidth && sy < srcImage.PixelHeight)
                    {
                        // Source pixels replace the destination without blending.
                        this.SetPixel(x, y, source[sy * srcWidth + sx], false);
                    }
                }
            }
        }

        public void FillRectangle(IBrush2D brush, int x1, int y1, int x2, int y2)
        {
            // Both corners are included and may come in any order: (5, 5, 2, 3) fills x 2 to 5 and
            // y 3 to 5, twelve pixels.
            for (var y = Math.Min(y1, y2); y <= Math.Max(y1, y2); ++y)
            {
                for (var x = Math.Min(x1, x2); x <= Math.Max(x1, x2); ++x)
                {
                    this.SetPixel(x, y, brush.ColorCode, brush.AlphaBlend);
                }
            }
        }

        /// <summary>
        /// Fills the polygon given as x0, y0, x1, y1, ... (even-odd rule).
        /// </summary>
        public void FillPolygon(IBrush2D brush, int[] pointsList)
        {
            // Points come as pairs, so a trailing odd value is ignored.
            var count = pointsList.Length / 2;
            var minY = int.MaxValue;
            var maxY = int.MinValue;
            for (var i = 0; i < count; ++i)
            {
                minY = Math.Min(minY, pointsList[2 * i + 1]);
                maxY = Math.Max(maxY, pointsList[2 * i + 1]);
            }
            var crossings = new List<int>();
            for (var y = minY; y <= maxY; ++y)
            {
                crossings.Clear();
                for (var i = 0; i < count; ++i)
                {
                    int xa = pointsList[2 * i], ya = pointsList[2 * i + 1];
                    int xb = pointsList[2 * ((i + 1) % count)], yb = pointsList[2 * ((i + 1) % count) + 1];
                    // The half-open test counts a vertex shared by two edges once, and a
                    // horizontal edge (ya == yb) never matches, so the division below is never by
                    // zero.
                    if ((ya <= y && y < yb) || (yb <= y && y < ya))
                    {
                        crossings.Add(xa + (y - ya) * (xb - xa) / (yb - ya));
                    }
                }
                // Sorted crossings taken in pairs bound the inside spans; an unpaired last
                // crossing is not filled.
                crossings.Sort();
                for (var i = 0; i + 1 < crossings.Count; i += 2)
                {
                    for (var x = crossings[i]; x <= crossings[i + 1]; ++x)
                    {
                        this.SetPixel(x, y, brush.ColorCode, brush.AlphaBlend);
                    }
                }
            }
        }

        public void DrawQuad(IPen2D pen, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4)
        {
            this.DrawLine(pen, x1, y1, x2, y2);
            this.DrawLine(pen, x2, y2, x3, y3);
            this.DrawLine(pen, x3, y3, x4, y4);
            this.DrawLine(pen, x4, y4, x1, y1);
        }

        /// <summary>
        /// Bresenham line; each point is a square of the pen's stroke thickness.
        /// </summary>
        public void DrawLine(IPen2D pen, int x1, int y1, int x2, int y2)
        {
            int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
            // dy is kept negative so one error term, dx + dy, steps both axes in any direction.
            int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
            var error = dx + dy;
            // The square runs from -half to thickness - half - 1: thickness 3 gives offsets -1 to
            // 1, thickness 2 gives 0 to 1.
            var half = (pen.StrokeThickness - 1) / 2;
            while (true)
            {
                for (var oy = -half; oy < pen.StrokeThickness - half; ++oy)
                {
                    for (var ox = -half; ox < pen.StrokeThickness - half; ++ox)
                    {
                        // Blending is used only when the pen colour is not fully opaque.
                        this.SetPixel(x1 + ox, y1 + oy, pen.ColorCode, pen.Color.A != 0xFF);
                    }
                }
                // The end point is drawn before the loop stops, so both end points are included.
                if (x1 == x2 && y1 == y2)
                {
                    break;
                }
                var e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    x1 += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    y1 += sy;
                }
            }
        }

        /// <summary>
        /// Writes the pixels back to the bitmap.
        /// </summary>
        public void Dispose()
        {
            // Without this call nothing drawn reaches the bitmap.
            this.writeableBitmap.WritePixels(new Int32Rect(0, 0, this.width, this.height), this.pixels, this.width * 4, 0);
        }

        private void SetPixel(int x, int y, int colorCode, bool alphaBlend)
        {
            // Clipping here lets every drawing method pass coordinates outside the bitmap.
            if (x < 0 || y < 0 || x >= this.width || y >= this.height)
            {
                return;
            }
            var index = y * this.width + x;
            if (!alphaBlend)
            {
                this.pixels[index] = colorCode;
                return;
            }
            // premultiplied source over destination
            var alpha = (colorCode >> 24) & 0xFF;
            var destination = this.pixels[index];
            var result = 0;
            for (var shift = 0; shift < 32; shift += 8)
            {
                var s = (colorCode >> shift) & 0xFF;
                var d = (destination >> shift) & 0xFF;
                result |= ((s + d * (255 - alpha) / 255) & 0xFF) << shift;
            }
            this.pixels[index] = result;
        }

        private static Color WithOpacity(Color color, double opacity)
        {
            // Only alpha is scaled, truncated by the cast: A 255 at opacity 0.5 gives 127.
            return Color.FromArgb((byte)(color.A * opacity), color.R, color.G, color.B);
        }

        /// <summary>
        /// The premultiplied Pbgra32 code of <paramref name="color"/>.
        /// </summary>
        private static int ToColorCode(Color color)
        {
            var a = color.A;
            // Colour channels are scaled by alpha: A 128 with R 255 gives a red code of 128.
            return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
        }

        private sealed class Brush2D : IBrush2D
        {
            public Brush2D(Color color, bool alphaBlend)
            {
                this.Color = color;
                this.ColorCode = ToColorCode(color);
                this.AlphaBlend = alphaBlend;
            }

            public Color Color { get; private set; }

            public int ColorCode { get; private set; }

            public bool AlphaBlend { get; private set; }
        }

        private sealed class Pen2D : IPen2D
        {
            public Pen2D(Color color, bool antialiased, int strokeThickness)
            {
                this.Color = color;
                this.ColorCode = ToColorCode(color);
                this.Antialiased = antialiased;
                // At least 1, so DrawLine always sets pixels.
                this.StrokeThickness = Math.Max(1, strokeThickness);
            }

            public int StrokeThickness { get; private set; }

            public bool Antialiased { get; private set; }

            public Color Color { get; private set; }

            public int ColorCode { get; private set; }

            public void Dispose()
            {
            }
        }
    }
}
