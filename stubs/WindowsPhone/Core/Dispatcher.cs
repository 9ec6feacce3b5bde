// Stand-in for Silverlight's UI dispatcher (System.Windows.Threading.Dispatcher, DispatcherTimer; Windows Phone 8 SDK): one queue run on the host's thread by PhoneHost.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation
    {
        internal DispatcherOperation() { }
    }

    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private Thread _thread;

        private Dispatcher() { _thread = Thread.CurrentThread; }

        private static long _skewTicks;

        /// <summary>Timer clock: real time plus what the host skipped (PhoneHost.AdvanceTime).</summary>
        internal static TimeSpan Now { get { return Clock.Elapsed + TimeSpan.FromTicks(Interlocked.Read(ref _skewTicks)); } }

        internal static void Skip(TimeSpan t) { Interlocked.Add(ref _skewTicks, t.Ticks); }

        /// <summary>The calling thread becomes the UI thread.</summary>
        internal void TakeThread() { _thread = Thread.CurrentThread; }

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            if (a == null) throw new ArgumentNullException("a");
            _queue.Enqueue(a);
            _signal.Set();
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null) throw new ArgumentNullException("d");
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        internal bool HasQueued { get { return !_queue.IsEmpty; } }

        internal void WaitForWork(int ms) { _signal.WaitOne(ms); }

        internal void Clear()
        {
            Action a;
            while (_queue.TryDequeue(out a)) { }
            lock (_timers) _timers.Clear();
        }

        /// <summary>Runs the work queued so far (not what it queues itself). True if anything ran.</summary>
        internal bool RunQueued()
        {
            int n = _queue.Count;
            bool any = false;
            Action a;
            while (n-- > 0 && _queue.TryDequeue(out a))
            {
                any = true;
                Run(a);
            }
            return any;
        }

        /// <summary>Fires the timers that are due. True if any fired.</summary>
        internal bool RunDueTimers()
        {
            List<DispatcherTimer> due = null;
            var now = Now;
            lock (_timers)
                foreach (var t in _timers)
                    if (t.Due <= now) (due ?? (due = new List<DispatcherTimer>())).Add(t);
            if (due == null) return false;
            foreach (var t in due)
            {
                if (!t.IsEnabled) continue;
                t.Due = Now + (t.Interval > TimeSpan.Zero ? t.Interval : TimeSpan.FromMilliseconds(1));
                Run(t.RaiseTick);
            }
            return true;
        }

        internal TimeSpan? NextTimerDue
        {
            get
            {
                TimeSpan? next = null;
                lock (_timers)
                    foreach (var t in _timers)
                        if (next == null || t.Due < next) next = t.Due;
                return next;
            }
        }

        internal void AddTimer(DispatcherTimer t) { lock (_timers) if (!_timers.Contains(t)) _timers.Add(t); }
        internal void RemoveTimer(DispatcherTimer t) { lock (_timers) _timers.Remove(t); }

        /// <summary>Runs app code as the phone does: an exception goes to Application.UnhandledException.</summary>
        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                Microsoft.Phone.PhoneHost.ReportUnhandled(ex);
            }
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public DispatcherTimer() { }

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.Now + Interval;
            IsEnabled = true;
            Dispatcher.Current.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.RemoveTimer(this);
        }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
    }
}
