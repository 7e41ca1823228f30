// Stand-in for Prism.Core's Prism.Commands (DelegateCommandBase, DelegateCommand, DelegateCommand<T>):
// commands that run a delegate, answer CanExecute and raise CanExecuteChanged, also when an observed property changes.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
	public abstract class DelegateCommandBase : ICommand
	{
		readonly SynchronizationContext _context = SynchronizationContext.Current;

		public event EventHandler CanExecuteChanged;

		/// <summary>Raises CanExecuteChanged on the thread (context) that created the command.</summary>
		public void RaiseCanExecuteChanged()
		{
			var handler = CanExecuteChanged;
			if (handler == null)
				return;
			if (_context != null && _context != SynchronizationContext.Current)
				_context.Post(_ => handler(this, EventArgs.Empty), null);
			else
				handler(this, EventArgs.Empty);
		}

		protected abstract void Execute(object parameter);

		protected abstract bool CanExecute(object parameter);

		void ICommand.Execute(object parameter) => Execute(parameter);

		bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

		/// <summary>Raises CanExecuteChanged whenever the property named by the expression changes on its owner.</summary>
		protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
		{
			// Observes only the last member, on the owner the expression yields at this moment;
			// Prism.Core also tracks each step of a chain such as () => A.B.C.
			var member = propertyExpression.Body as MemberExpression
				?? throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));
			var owner = member.Expression == null ? null
				: Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
			if (owner is INotifyPropertyChanged notifier)
				notifier.PropertyChanged += (s, e) =>
				{
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
						RaiseCanExecuteChanged();
				};
		}
	}

	public class DelegateCommand : DelegateCommandBase
	{
		readonly Action _execute;
		readonly Func<bool> _canExecute;

		public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
		{
		}

		public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
		{
			_execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			_canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public void Execute() => _execute();

		public bool CanExecute() => _canExecute();

		protected override void Execute(object parameter) => Execute();

		protected override bool CanExecute(object parameter) => CanExecute();

		public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
		{
			ObservesPropertyInternal(propertyExpression);
			return this;
		}
	}

	/// <summary>
	/// Prism.Core's constructor throws when T is a value type that is not Nullable&lt;T&gt;; this
	/// stub accepts any T.
	/// </summary>
	public class DelegateCommand<T> : DelegateCommandBase
	{
		readonly Action<T> _execute;
		readonly Func<T, bool> _canExecute;

		public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
		{
		}

		public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
		{
			_execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
			_canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
		}

		public void Execute(T parameter) => _execute(parameter);

		public bool CanExecute(T parameter) => _canExecute(parameter);

		protected override void Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);

		protected override bool CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);

		public DelegateCommand<T> ObservesProperty<TP>(Expression<Func<TP>> propertyExpression)
		{
			ObservesPropertyInternal(propertyExpression);
			return this;
		}
	}
}
