using System;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Events
{
    /// <summary>
    /// The old and the new visible range of an axis.
    /// </summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange)
        {
            this.OldVisibleRange = oldVisibleRange;
            this.NewVisibleRange = newVisibleRange;
        }

        public IRange OldVisibleRange { get; private set; }

        public IRange NewVisibleRange { get; private set; }
    }
}
