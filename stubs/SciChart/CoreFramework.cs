// Stand-in for SciChart's update suspension (SciChart.Core.Framework), written from this project's callers;
// it is not the vendor's code.

using System;

namespace SciChart.Core.Framework
{
    /// <summary>
    /// Returned by SuspendUpdates: while at least one suspender is alive, a data series gathers its changes
    /// and reports them once, when the last suspender is disposed.
    /// </summary>
    public interface IUpdateSuspender : IDisposable
    {
    }
}
