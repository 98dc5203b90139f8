using System;

namespace WelraTra.Plots.Utilities
{
    /// <summary>
    /// Signals an entities update behaviour can be suppressed.
    /// </summary>
    public interface ISuspendable
    {
        bool IsSuspended { get; }
        /// <summary>
        /// Every SuspendUpdates should be matched by ResumeUpdates with its suspender, or by
        /// disposing the suspender when ResumeTargetOnDispose is true.
        /// </summary>
        IUpdateSuspender SuspendUpdates();

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        /// <param name="suspender">Corresponding <see cref="IUpdateSuspender"/></param>
        void ResumeUpdates(IUpdateSuspender suspender);
        void DecrementSuspend();
    }

    /// <summary>
    /// Defines an object taking care of properly resuming a corresponding <see cref="ISuspendable"/> instance.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IUpdateSuspender : IDisposable
    {
        bool IsSuspended { get; }
        bool ResumeTargetOnDispose { get; set; }
    }
}
