using System;
using System.Threading.Tasks;
using Xunit;

namespace SolneNor.Tests
{
    /// <summary>Bounded waits for the tests that talk over pipes.</summary>
    internal static class PipeWaits
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public static async Task<T> Within<T>(Task<T> task)
        {
            // Fails the test after Timeout instead of hanging; the task itself is not cancelled.
            var first = await Task.WhenAny(task, Task.Delay(Timeout));
            Assert.True(first == task, "no result within " + Timeout);
            // The task has completed here; awaiting it yields its result or rethrows its
            // exception.
            return await task;
        }

        /// <summary>Completed by an event handler: the awaiting test must not run on (and block) the pipe's dispatch thread.</summary>
        public static TaskCompletionSource<T> Signal<T>()
        {
            // TrySetResult then returns at once instead of running the test's continuation inline
            // on the handler's thread.
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
