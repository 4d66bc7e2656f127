// Stand-in for the phone's UI thread: work posted from any thread waits here until the thread
// that created it pumps, as the main looper would run it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Tube.Host
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly int threadId = Environment.CurrentManagedThreadId;

        public bool IsCurrentThread => Environment.CurrentManagedThreadId == threadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            work.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs one piece of posted work, waiting for it at most the given time; false when none
        /// came.
        /// </summary>
        public bool RunOne(TimeSpan wait)
        {
            if (!work.TryTake(out var next, wait))
                return false;

            next();
            return true;
        }
    }
}
