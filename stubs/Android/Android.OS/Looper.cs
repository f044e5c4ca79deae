// Stands in for Android.OS.Looper and Handler (Mono.Android): the UI thread is one thread running a queue of actions.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public partial class Looper : Java.Lang.Object
    {
        static readonly object _lock = new object();
        static Looper _main;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        Thread _thread;

        public static Looper MainLooper
        {
            get
            {
                lock (_lock)
                {
                    if (_main == null)
                    {
                        _main = new Looper();
                        _main._thread = new Thread(_main.Loop) { IsBackground = true, Name = "main" };
                        _main._thread.Start();
                    }
                    return _main;
                }
            }
        }

        public Thread Thread => _thread;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Enqueue(Action action) => _queue.Add(action);

        internal int Pending => _queue.Count;

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception from an action is reported and the loop carries on, while on
                // Android an uncaught exception on the main thread ends the app's process.
                try { action(); }
                catch (Exception e) { Android.App.Host.Report(e); }
            }
        }

        /// <summary>What Xamarin gives the UI thread: Post queues to the looper, Send runs there and waits.</summary>
        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) { _looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread) { d(state); return; }
                Exception error = null;
                using (var done = new ManualResetEventSlim(false))
                {
                    _looper.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                }
                if (error != null) throw new System.Reflection.TargetInvocationException(error);
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public partial class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        /// <summary>
        /// With no looper given, this uses the main looper, while Android uses the calling thread's
        /// looper and throws on a thread that has none.
        /// </summary>
        public Handler() : this(Looper.MainLooper) { }

        public Handler(Looper looper) { _looper = looper ?? Looper.MainLooper; }

        public bool Post(Action action) { _looper.Enqueue(action); return true; }

    }
}
