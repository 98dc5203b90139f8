/*
 * Line style for 2D drawing: integer stroke width, antialiasing and color; disposable.
 */
using System;
using System.Windows.Media;

namespace WelraTra.Plots.Rendering
{
    public interface IPen2D : IDisposable
    {
        int StrokeThickness { get; }
        bool Antialiased { get; }
        Color Color { get; }
        int ColorCode { get; }
    }
}
