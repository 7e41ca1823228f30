/*
 * Wraps a WPF DispatcherTimer behind ITimer, so Tick handlers run on the thread of the dispatcher
 * passed in. Interval, Tick, Start and Stop pass straight through to that one timer.
 */
using System;
using System.Windows.Threading;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Common
{
	public class ProxyDispatcherTimer : ITimer
	{

		private DispatcherTimer _dispatcherTimer;

		public ProxyDispatcherTimer(Dispatcher dispatcher)
		{
			// Background priority queues ticks behind higher-priority dispatcher work, so ticks
			// can arrive later than Interval.
			_dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
		}

		#region ITimer Members

		public TimeSpan Interval
		{
			get { return _dispatcherTimer.Interval; }
			set { _dispatcherTimer.Interval = value; }
		}

		public event EventHandler Tick
		{
			add { _dispatcherTimer.Tick += value; }
			remove { _dispatcherTimer.Tick -= value; }
		}

		public void Start()
		{
			_dispatcherTimer.Start();
		}

		public void Stop()
		{
			_dispatcherTimer.Stop();
		}

		#endregion
	}
}
