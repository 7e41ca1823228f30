using System;
using System.Reactive.Linq;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Passes on the resolved-choice changes of a field property once typing has paused: with a
	/// 500 ms delay, changes at 0, 300 and 700 ms give one ResolvedChoiceChanged at 1200 ms, raised
	/// on the dispatcher. Changes made while the governor loads the field's properties are passed
	/// on at once, so loading a field is not delayed.
	/// </summary>
	public sealed class FieldPropertyThrottler : IDisposable
	{
		private readonly IFieldProperty _fieldProperty;
		private readonly IFieldPropertyGovernor _governor;
		private readonly IDisposable _subscription;
		private event EventHandler _changed;

		public FieldPropertyThrottler(IFieldProperty fieldProperty, int delayMilliseconds, IFieldPropertyGovernor governor, ISchedulerProvider schedulerProvider)
		{
			_fieldProperty = fieldProperty ?? throw new ArgumentNullException(nameof(fieldProperty));
			if (schedulerProvider == null)
				throw new ArgumentNullException(nameof(schedulerProvider));
			_governor = governor;

			_subscription = Observable.FromEventPattern(h => _changed += h, h => _changed -= h)
				.Throttle(TimeSpan.FromMilliseconds(delayMilliseconds), schedulerProvider.ThreadPool)
				.ObserveOn(schedulerProvider.Dispatcher)
				.Subscribe(e => ResolvedChoiceChanged?.Invoke(this, System.EventArgs.Empty));
			_fieldProperty.AddResolvedChoiceChangedHandler(OnResolvedChoiceChanged);
		}

		public event EventHandler ResolvedChoiceChanged;

		private void OnResolvedChoiceChanged(object sender, System.EventArgs args)
		{
			if (_governor != null && _governor.LoadingFieldProperties)
				ResolvedChoiceChanged?.Invoke(this, System.EventArgs.Empty);
			else
				_changed?.Invoke(this, System.EventArgs.Empty);
		}

		public void Dispose()
		{
			_fieldProperty.RemoveResolvedChoiceChangedHandler(OnResolvedChoiceChanged);
			_subscription.Dispose();
		}
	}
}
