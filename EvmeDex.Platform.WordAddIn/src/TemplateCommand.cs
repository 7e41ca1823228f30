/*
 * Wraps an action and an optional predicate so callers can ask whether the action may run and run
 * it only when allowed; the generic variant passes one argument to both. CanExecuteChanged fires
 * only when its owner calls RaiseCanExecuteChanged, so the owner must call it whenever the
 * predicate's inputs change.
 */
using System;


namespace EvmeDex.Platform.WordAddIn
{
	internal sealed class TemplateCommand
	{
		private Action _executeAction;
		/// <summary>
		/// Stays null when built with the one-argument constructor, which CanExecute treats as
		/// always allowed.
		/// </summary>
		private Func<bool> _canExecuteFunc;

		#region Construction

		internal TemplateCommand( Action executeAction )
		{
			_executeAction = executeAction;
			_canExecuteFunc = null;
		} // TemplateCommand

		/// <summary>
		/// Both delegates must be non-null here; a caller wanting no predicate uses the
		/// one-argument constructor instead.
		/// </summary>
		internal TemplateCommand( Action executeAction, Func<bool> canExecuteFunc )
		{
			_executeAction = executeAction ?? throw new ArgumentNullException( nameof(executeAction) );
			_canExecuteFunc = canExecuteFunc ?? throw new ArgumentNullException( nameof(canExecuteFunc) );
		} // TemplateCommand

		#endregion

		internal event EventHandler CanExecuteChanged;

		internal void RaiseCanExecuteChanged()
		{
			// The null-conditional skips the call when no handler is attached.
			CanExecuteChanged?.Invoke( this, EventArgs.Empty );
		} // RaiseCanExecuteChanged

		internal bool CanExecute()
		{
			if ( _canExecuteFunc == null )
				return true;
			return _canExecuteFunc();
		} // CanExecute

		internal void Execute()
		{
			// Execute checks the predicate itself, so calling it while disabled silently does
			// nothing.
			if ( CanExecute() )
				_executeAction();
		} // Execute
	} // class TemplateCommand

	internal sealed class TemplateCommand<T>
	{
		private Action<T> _executeAction;
		private Func<T, bool> _canExecuteFunc;

		#region Construction

		internal TemplateCommand( Action<T> executeAction )
		{
			_executeAction = executeAction;
			_canExecuteFunc = null;
		} // TemplateCommand

		internal TemplateCommand( Action<T> executeAction, Func<T, bool> canExecuteFunc )
		{
			_executeAction = executeAction ?? throw new ArgumentNullException( nameof(executeAction) );
			_canExecuteFunc = canExecuteFunc ?? throw new ArgumentNullException( nameof(canExecuteFunc) );
		} // TemplateCommand

		#endregion

		internal event EventHandler CanExecuteChanged;

		internal void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke( this, EventArgs.Empty );
		} // RaiseCanExecuteChanged

		internal bool CanExecute( T param )
		{
			if ( _canExecuteFunc == null )
				return true;
			return _canExecuteFunc( param );
		} // CanExecute

		internal void Execute( T param )
		{
			// The same param goes to the predicate and the action, so both judge the same value.
			if ( CanExecute( param ) )
				_executeAction( param );
		} // Execute
	} // class TemplateCommand<T>
} // namespace EvmeDex.Platform.WordAddIn
