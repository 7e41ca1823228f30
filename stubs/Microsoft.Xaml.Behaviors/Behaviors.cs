// Stand-in for Microsoft.Xaml.Behaviors' Behavior, Behavior<T>, TriggerBase, TriggerAction, TriggerAction<T>, EventTriggerBase,
// EventTrigger and InvokeCommandAction: behaviors hook their element on attach; an event trigger listens to the named event of
// its source (SourceObject once set, a binding too, waiting while it is null; else the element) and invokes its actions with
// the event's arguments.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
	public abstract class Behavior : AttachedObjectBase
	{
		internal Type AssociatedType { get; set; } = typeof(DependencyObject);

		protected override void CheckType(DependencyObject dependencyObject)
		{
			if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
				throw new InvalidOperationException($"{GetType().Name} cannot attach to {dependencyObject.GetType().Name}.");
		}
	}

	public abstract class Behavior<T> : Behavior where T : DependencyObject
	{
		protected Behavior()
		{
			AssociatedType = typeof(T);
		}

		protected T AssociatedObject => (T)AssociatedObjectBase;
	}

	public abstract class TriggerAction : AttachedObjectBase
	{
		internal Type AssociatedType { get; set; } = typeof(DependencyObject);

		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

		public bool IsEnabled
		{
			get => (bool)GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		protected DependencyObject AssociatedObject => AssociatedObjectBase;

		internal void CallInvoke(object parameter)
		{
			if (IsEnabled)
				Invoke(parameter);
		}

		protected abstract void Invoke(object parameter);

		protected override void CheckType(DependencyObject dependencyObject)
		{
			if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
				throw new InvalidOperationException($"{GetType().Name} cannot attach to {dependencyObject.GetType().Name}.");
		}
	}

	public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
	{
		protected TriggerAction()
		{
			AssociatedType = typeof(T);
		}

		protected new T AssociatedObject => (T)AssociatedObjectBase;
	}

	[System.Windows.Markup.ContentProperty("Actions")]
	public abstract class TriggerBase : AttachedObjectBase
	{
		public static readonly DependencyProperty ActionsProperty =
			DependencyProperty.Register("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata(null));

		protected TriggerBase()
		{
			SetValue(ActionsProperty, new TriggerActionCollection());
		}

		public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

		protected DependencyObject AssociatedObject => AssociatedObjectBase;

		/// <summary>
		/// The actions run straight away in this stub; the library first raises
		/// TriggerBase.PreviewInvoke and skips all actions when a handler cancels it.
		/// </summary>
		protected void InvokeActions(object parameter)
		{
			foreach (TriggerAction action in Actions)
				action.CallInvoke(parameter);
		}

		protected override void OnAttached()
		{
			Actions.Attach(AssociatedObject);
		}

		protected override void OnDetaching()
		{
			Actions.Detach();
		}
	}

	public abstract class EventTriggerBase : TriggerBase
	{
		public static readonly DependencyProperty SourceObjectProperty =
			DependencyProperty.Register(nameof(SourceObject), typeof(object), typeof(EventTriggerBase), new PropertyMetadata(null, OnSourceObjectChanged));

		object _source;
		EventInfo _event;
		Delegate _handler;

		/// <summary>The object whose event is listened to: none while it is set (or bound) to null; the associated element when not set.</summary>
		public object SourceObject
		{
			get => GetValue(SourceObjectProperty);
			set => SetValue(SourceObjectProperty, value);
		}

		protected abstract string GetEventName();

		protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);

		static void OnSourceObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((EventTriggerBase)d).OnEventSourceChanged();

		/// <summary>Listens anew when the source or the event name changes after the trigger was attached.</summary>
		protected void OnEventSourceChanged()
		{
			if (AssociatedObject != null)
				HookSource();
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			HookSource();
		}

		protected override void OnDetaching()
		{
			UnhookSource();
			base.OnDetaching();
		}

		void HookSource()
		{
			UnhookSource();
			var source = ReadLocalValue(SourceObjectProperty) == DependencyProperty.UnsetValue ? AssociatedObject : SourceObject;
			var name = GetEventName();
			if (source == null || string.IsNullOrEmpty(name))
				return;
			var eventInfo = source.GetType().GetEvent(name)
				?? throw new ArgumentException($"{source.GetType().Name} has no event named {name}.");
			var method = typeof(EventTriggerBase).GetMethod(nameof(OnSourceEvent), BindingFlags.Instance | BindingFlags.NonPublic);
			_handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
			eventInfo.AddEventHandler(source, _handler);
			_source = source;
			_event = eventInfo;
		}

		void UnhookSource()
		{
			if (_source != null)
				_event.RemoveEventHandler(_source, _handler);
			_source = null;
			_event = null;
			_handler = null;
		}

		void OnSourceEvent(object sender, EventArgs eventArgs) => OnEvent(eventArgs);
	}

	public class EventTrigger : EventTriggerBase
	{
		public static readonly DependencyProperty EventNameProperty =
			DependencyProperty.Register(nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", (d, e) => ((EventTrigger)d).OnEventSourceChanged()));

		public EventTrigger()
		{
		}

		public EventTrigger(string eventName)
		{
			EventName = eventName;
		}

		public string EventName
		{
			get => (string)GetValue(EventNameProperty);
			set => SetValue(EventNameProperty, value);
		}

		protected override string GetEventName() => EventName;
	}

	/// <summary>Runs a bound command when the trigger fires, passing CommandParameter or, if asked, the event's arguments.</summary>
	public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
	{
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public bool PassEventArgsToCommand { get; set; }

		protected override void Invoke(object parameter)
		{
			// This stub runs the command even while the action is not attached to an element; the
			// library's InvokeCommandAction does nothing when its AssociatedObject is null.
			var command = Command;
			if (command == null)
				return;
			var argument = CommandParameter ?? (PassEventArgsToCommand ? parameter : null);
			if (command.CanExecute(argument))
				command.Execute(argument);
		}
	}
}
