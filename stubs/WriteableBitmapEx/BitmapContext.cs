// Stand-in for WriteableBitmapEx's BitmapContext, written from this project's callers; it is not the vendor's
// code. The project names the type in IRenderPlot.GetBitmapContext of 017_C, which WelraTra's RenderPlot
// implements by opening a context on its WriteableBitmap: the context locks the bitmap's back buffer while
// it is open and unlocks it, marking the whole bitmap changed, when it is disposed. Nothing else calls it.

using System;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A context for drawing into a WriteableBitmap.
    /// </summary>
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap writeableBitmap;

        /// <summary>
        /// Opens a context on <paramref name="writeableBitmap"/> and locks its back buffer.
        /// </summary>
        public BitmapContext(WriteableBitmap writeableBitmap)
        {
            this.writeableBitmap = writeableBitmap;
            writeableBitmap.Lock();
        }

        /// <summary>
        /// The bitmap this context draws into.
        /// </summary>
        public WriteableBitmap WriteableBitmap
        {
            get { return this.writeableBitmap; }
        }

        /// <summary>
        /// Marks the whole bitmap changed and unlocks it.
        /// </summary>
        public void Dispose()
        {
            if (this.writeableBitmap == null)
            {
                return;
            }
            this.writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, this.writeableBitmap.PixelWidth, this.writeableBitmap.PixelHeight));
            this.writeableBitmap.Unlock();
        }
    }
}
