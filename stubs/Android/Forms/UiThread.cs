// Part of the Android stand-in written for this project: the phone's UI thread, a message loop with
// its own SynchronizationContext. Work posted to it runs there in order; an exception that escapes
// posted work (for example from an async void handler) is written to standard error and the loop goes
// on. Async void methods started on it are counted, so the screen can tell when the app has settled.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    sealed class UiThread : CountingContext
    {
        static readonly Lazy<UiThread> instance = new Lazy<UiThread>(() => new UiThread());

        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;
        long lastActivity = Environment.TickCount64;

        UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public static UiThread Instance => instance.Value;

        // Called on the UI thread each time the queue runs empty.
        public event Action Idle;

        public bool IsCurrent => Thread.CurrentThread == thread;

        // Work posted and not yet finished.
        public int Pending => Volatile.Read(ref pending);

        // When the last piece of work finished (Environment.TickCount64).
        public long LastActivity => Interlocked.Read(ref lastActivity);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            TryInvoke<object>(() =>
            {
                d(state);
                return null;
            }, Timeout.InfiniteTimeSpan, out _);
        }

        // Runs func on the UI thread and waits at most timeout for it; false when the UI thread did not
        // get to it in time (the work still runs later).
        public bool TryInvoke<T>(Func<T> func, TimeSpan timeout, out T result)
        {
            if (IsCurrent)
            {
                result = func();
                return true;
            }
            T value = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try
                {
                    value = func();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            }, null);
            if (!done.Wait(timeout))
            {
                result = default;
                return false;
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            result = value;
            return true;
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        public void Invoke(Action action)
        {
            Send(_ => action(), null);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception e)
                {
                    Report("UI thread", e);
                }
                if (Interlocked.Decrement(ref pending) == 0)
                {
                    try
                    {
                        Idle?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Report("UI thread", e);
                    }
                }
                Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
            }
        }

        public static void Report(string where, Exception e)
        {
            Console.Error.WriteLine("Unhandled exception on the " + where + ": " + e);
        }
    }

    // A context that counts the async void methods of the app started on it and not yet finished, on
    // the UI thread and on the push service's threads.
    abstract class CountingContext : SynchronizationContext
    {
        static int operations;

        public static int Operations => Volatile.Read(ref operations);

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
        }
    }

    // The push service's threads: work posted from them goes to the thread pool; an exception that
    // escapes is written to standard error.
    sealed class BackgroundContext : CountingContext
    {
        public static readonly BackgroundContext Instance = new BackgroundContext();

        public override void Post(SendOrPostCallback d, object state)
        {
            ThreadPool.QueueUserWorkItem(_ => Run(() => d(state)));
        }

        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            catch (Exception e)
            {
                UiThread.Report("push service thread", e);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
