// Part of the stand-in Android device: the main looper, a SynchronizationContext on which lifecycle calls,
// RunOnUiThread and every await continuation of app code run. The thread that pumps it is the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Host
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int outstanding;
        Thread uiThread;

        /// <summary>Exceptions that escaped app code on the looper: on Android each would be a crash.</summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override void OperationStarted() => Interlocked.Increment(ref outstanding);

        public override void OperationCompleted() => Interlocked.Decrement(ref outstanding);

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => queue.Add(action);

        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread)
                action();
            else
                Post(action);
        }

        /// <summary>
        /// Runs posted work until nothing is queued and no async-void operation is outstanding, or the timeout passes.
        /// Returns true when it went idle. With <paramref name="stopWhenIdle"/> false it runs for the whole timeout.
        /// </summary>
        public bool RunUntilIdle(TimeSpan timeout, bool stopWhenIdle = true)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            uiThread = Thread.CurrentThread;
            var clock = Stopwatch.StartNew();
            try
            {
                while (clock.Elapsed < timeout)
                {
                    if (queue.TryTake(out var action, 10))
                        Run(action);
                    else if (stopWhenIdle && Volatile.Read(ref outstanding) <= 0 && queue.Count == 0)
                        return true;
                }
                return false;
            }
            finally
            {
                uiThread = null;
                SetSynchronizationContext(previous);
            }
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crashes.Add(e);
                Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
            }
        }
    }
}
