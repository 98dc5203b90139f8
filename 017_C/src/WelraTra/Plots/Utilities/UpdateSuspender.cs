using System.Runtime.CompilerServices;

namespace WelraTra.Plots.Utilities
{
    /// <summary>
    /// Suspends the updates of an <see cref="ISuspendable"/> until it is disposed. Suspenders nest: the target
    /// is suspended while any of its suspenders is alive. On dispose the target is resumed
    /// (<see cref="ISuspendable.ResumeUpdates"/>) or, with <see cref="ResumeTargetOnDispose"/> false,
    /// only told (<see cref="ISuspendable.DecrementSuspend"/>).
    /// </summary>
    public class UpdateSuspender : IUpdateSuspender
    {
        private static readonly ConditionalWeakTable<ISuspendable, StrongBox<int>> SuspendCounts = new ConditionalWeakTable<ISuspendable, StrongBox<int>>();

        private readonly ISuspendable target;
        private bool isSuspended;

        public UpdateSuspender(ISuspendable target)
        {
            this.target = target;
            this.ResumeTargetOnDispose = true;
            var count = SuspendCounts.GetOrCreateValue(target);
            lock (count)
            {
                ++count.Value;
            }
            this.isSuspended = true;
        }

        /// <summary>
        /// True while a suspender of <paramref name="target"/> is not disposed.
        /// </summary>
        public static bool GetIsSuspended(ISuspendable target)
        {
            StrongBox<int> count;
            if (!SuspendCounts.TryGetValue(target, out count))
            {
                return false;
            }
            lock (count)
            {
                return count.Value > 0;
            }
        }

        public bool IsSuspended
        {
            get { return this.isSuspended; }
        }

        public bool ResumeTargetOnDispose { get; set; }

        public void Dispose()
        {
            if (!this.isSuspended)
            {
                return;
            }
            this.isSuspended = false;
            var count = SuspendCounts.GetOrCreateValue(this.target);
            lock (count)
            {
                --count.Value;
            }
            if (this.ResumeTargetOnDispose)
            {
                this.target.ResumeUpdates(this);
            }
            else
            {
                this.target.DecrementSuspend();
            }
        }
    }
}
