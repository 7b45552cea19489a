// Stand-in for Android's main thread: its Looper and Handler (posted work, timers) and the
// Choreographer frames that drive Xamarin.Forms' animation Ticker. One thread runs everything;
// async-void operations are counted so the phone knows when the app is idle, and an exception
// escaping app code is kept as the crash that ends the run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly Thread thread = Thread.CurrentThread;
        int operations;

        public FrameTicker Ticker { get; } = new FrameTicker();
        public Exception Crash { get; private set; }
        public bool OnLoopThread => Thread.CurrentThread == thread;
        /// <summary>Async-void operations started and not yet completed.</summary>
        public int Operations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnLoopThread)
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

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Post(_ => timers.Add((DateTime.UtcNow + interval, interval, callback)), null);

        /// <summary>Runs app code on the loop; an exception escaping it is the app's crash.</summary>
        public void Invoke(Action action)
        {
            try { action(); }
            catch (Exception e) { Crash = Crash ?? e; }
        }

        /// <summary>Runs one piece of work (posted work, a due timer, an animation frame), waiting
        /// up to waitMs for posted work when there is none; false when nothing ran.</summary>
        bool RunOne(int waitMs)
        {
            if (queue.TryTake(out var item))
            {
                Invoke(() => item.callback(item.state));
                return true;
            }
            var now = DateTime.UtcNow;
            int i = timers.FindIndex(t => t.due <= now);
            if (i >= 0)
            {
                var t = timers[i];
                timers.RemoveAt(i);
                Invoke(() => { if (t.callback()) timers.Add((DateTime.UtcNow + t.interval, t.interval, t.callback)); });
                return true;
            }
            // Frames come as fast as the loop turns, so animations play out without real delay.
            if (Ticker.Running)
            {
                Invoke(Ticker.Frame);
                return true;
            }
            if (waitMs > 0 && queue.TryTake(out item, waitMs))
            {
                Invoke(() => item.callback(item.state));
                return true;
            }
            return false;
        }

        /// <summary>Runs work until the app is idle: nothing queued, no animation, and no
        /// async-void operation outstanding beyond those waiting for the person (open dialogs).
        /// False when still busy at the timeout.</summary>
        public bool RunUntilIdle(Func<int> waitingForPerson, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Crash == null)
            {
                if (RunOne(0))
                    continue;
                if (Operations <= waitingForPerson())
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                RunOne(20);
            }
            return true;
        }

        /// <summary>Lets time pass, running whatever comes due.</summary>
        public void RunFor(TimeSpan span)
        {
            var end = DateTime.UtcNow + span;
            while (Crash == null && DateTime.UtcNow < end)
                if (!RunOne(0))
                    RunOne(Math.Max(1, Math.Min(20, (int)(end - DateTime.UtcNow).TotalMilliseconds)));
        }
    }

    /// <summary>The animation ticker: Choreographer frames of 16 ms, sent by the loop.</summary>
    sealed class FrameTicker : Ticker
    {
        public bool Running { get; private set; }
        protected override void EnableTimer() => Running = true;
        protected override void DisableTimer() => Running = false;
        public void Frame() => SendSignals(16);
    }
}
