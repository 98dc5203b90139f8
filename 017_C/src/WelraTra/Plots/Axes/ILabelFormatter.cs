/*
 * Turns axis data values into label text, with separate output for ticks and for cursors.
 */
using System;

namespace WelraTra.Plots.Axes
{
    public interface ILabelFormatter
    {
        void Init(IAxis associatedAxis);
        void OnBeginAxisDraw();

        string FormatLabel(IComparable dataValue);
        string FormatCursorLabel(IComparable dataValue);
    }
}
