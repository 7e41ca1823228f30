using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Passes on the resolved-choice changes of a field property once they pause for the given delay
	/// (typing in a name validates once, not on every key). While the governor is loading field
	/// properties, changes are passed on at once.
	/// </summary>
	public sealed class FieldPropertyThrottler : IDisposable
	{
		private readonly IFieldProperty _fieldProperty;
		private readonly IFieldPropertyGovernor _governor;
		private readonly Subject<bool> _changes = new Subject<bool>();
		private readonly IDisposable _subscription;

		public FieldPropertyThrottler(IFieldProperty fieldProperty, int throttleMilliseconds, IFieldPropertyGovernor governor, ISchedulerProvider schedulerProvider)
		{
			_fieldProperty = fieldProperty ?? throw new ArgumentNullException(nameof(fieldProperty));
			if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
			_governor = governor;
			_subscription = _changes.Throttle(TimeSpan.FromMilliseconds(throttleMilliseconds), schedulerProvider.ThreadPool)
				.ObserveOn(schedulerProvider.Dispatcher)
				.Subscribe(_ => RaiseResolvedChoiceChanged());
			_fieldProperty.AddResolvedChoiceChangedHandler(OnResolvedChoiceChanged);
		}

		public event EventHandler ResolvedChoiceChanged;

		private void OnResolvedChoiceChanged(object sender, EventArgs args)
		{
			if (_governor != null && _governor.LoadingFieldProperties)
				RaiseResolvedChoiceChanged();
			else
				_changes.OnNext(true);
		}

		private void RaiseResolvedChoiceChanged() => ResolvedChoiceChanged?.Invoke(this, EventArgs.Empty);

		public void Dispose()
		{
			_fieldProperty.RemoveResolvedChoiceChangedHandler(OnResolvedChoiceChanged);
			_subscription.Dispose();
			_changes.Dispose();
		}
	}
}
