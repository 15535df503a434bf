// Stand-in for Silverlight 5 (System.Windows.Deployment and System.Windows.Threading); not Silverlight.
// The dispatcher is a thread-safe queue whose actions run on the thread that pumps it (Silverlight.StandIn.Host.Pump).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
	public sealed class Deployment
	{
		private Deployment() { }
		public static Deployment Current { get; } = new Deployment();
		public Dispatcher Dispatcher { get; internal set; } = new Dispatcher();
	}
}

namespace System.Windows.Threading
{
	public sealed class Dispatcher
	{
		private readonly object _lock = new object();
		private readonly Queue<Action> _queue = new Queue<Action>();
		internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

		internal Dispatcher() { }

		public DispatcherOperation BeginInvoke(Action a)
		{
			if (a == null)
				throw new ArgumentNullException("a");
			return enqueue(a);
		}

		private DispatcherOperation enqueue(Action a)
		{
			lock (_lock) {
				_queue.Enqueue(a);
				Monitor.PulseAll(_lock);
			}
			return new DispatcherOperation();
		}

		internal bool RunNext()
		{
			Action action = null;
			lock (_lock) {
				if (_queue.Count > 0) {
					action = _queue.Dequeue();
				} else {
					long now = Environment.TickCount64;
					foreach (DispatcherTimer timer in Timers) {
						if (timer.Due <= now) {
							timer.Due = now + (long)timer.Interval.TotalMilliseconds;
							action = timer.RaiseTick;
							break;
						}
					}
				}
			}
			if (action == null)
				return false;
			Run(action);
			return true;
		}

		internal void Wait(int milliseconds)
		{
			lock (_lock) {
				if (_queue.Count == 0)
					Monitor.Wait(_lock, milliseconds);
			}
		}

		internal void SetTimer(DispatcherTimer timer, bool enabled)
		{
			lock (_lock) {
				Timers.Remove(timer);
				if (enabled) {
					timer.Due = Environment.TickCount64 + (long)timer.Interval.TotalMilliseconds;
					Timers.Add(timer);
				}
			}
		}

		// Silverlight hands an exception that escapes the dispatcher to Application.UnhandledException;
		// one that no handler marks Handled is thrown on to the caller (Host.Pump).
		internal static void Run(Action action)
		{
			try {
				action();
			} catch (Exception e) {
				Application app = Application.Current;
				if (app == null || !app.RaiseUnhandledException(e))
					throw;
			}
		}
	}

	public sealed class DispatcherOperation
	{
		internal DispatcherOperation() { }
	}

	public class DispatcherTimer
	{
		private Dispatcher _dispatcher;
		internal long Due;

		public TimeSpan Interval { get; set; }

		public event EventHandler Tick;

		public void Start()
		{
			_dispatcher = Deployment.Current.Dispatcher;
			_dispatcher.SetTimer(this, true);
		}

		public void Stop()
		{
			_dispatcher?.SetTimer(this, false);
			_dispatcher = null;
		}

		internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
	}
}
