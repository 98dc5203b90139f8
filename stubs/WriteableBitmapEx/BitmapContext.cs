// Stand-in for WriteableBitmapEx's BitmapContext, written from this project's callers; it is not the vendor's
// code. The project names the type only (IRenderPlot.GetBitmapContext of 017_C) and nothing implements or
// calls that member, so the stand-in is the bare type, in the namespace of the WPF bitmaps it works on.

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A context for drawing into a WriteableBitmap.
    /// </summary>
    public struct BitmapContext
    {
    }
}
