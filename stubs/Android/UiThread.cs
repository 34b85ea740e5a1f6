// Stand-in for Android's main looper: one dedicated UI thread with a SynchronizationContext whose
// queue runs all page work. It counts queued items and outstanding async-void operations so the
// phone can tell when the app has settled.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;     // items queued or running
        long processed;  // items run so far
        int operations;  // async void methods started and not yet completed

        /// <summary>The UI thread of the running phone (the last one started).</summary>
        public static UiThread Main { get; private set; }

        /// <summary>Called with every exception that escapes a UI work item (page code).</summary>
        public Action<Exception> UnhandledException { get; set; } =
            e => Console.Error.WriteLine("! unhandled: " + e);

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            Main = this;
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;
        public bool IsStopped => queue.IsAddingCompleted;
        public bool IsIdle => Volatile.Read(ref pending) == 0;
        public long ProcessedItems => Interlocked.Read(ref processed);
        public int OutstandingOperations => Volatile.Read(ref operations);

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { UnhandledException?.Invoke(e); }
                finally { Interlocked.Increment(ref processed); Interlocked.Decrement(ref pending); }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            try { queue.Add((d, state)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); } // stopped
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) d(state);
            else Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs f on the UI thread, waits for it and returns its result (or rethrows).</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsUiThread) return f();
            T result = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }, null);
            if (!done.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The UI thread did not answer within 60 s");
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            if (!IsUiThread) thread.Join(TimeSpan.FromSeconds(5));
            if (Main == this) Main = null;
        }
    }
}
