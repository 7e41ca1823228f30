/*
 * Wraps an asynchronous execute delegate and a can-execute predicate as a WPF ICommand tied to the
 * synchronization context present at construction. A call to ICommand.Execute from a thread
 * without a context is posted back to that context. Each such run shows a wait cursor and sets a
 * busy flag that makes ICommand.CanExecute return false until the task finishes. CanExecuteChanged
 * fires before and after each run and on RaiseCanExecuteChanged. The public Execute and CanExecute
 * call the delegates directly, without the cursor or the busy flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class FieldEditorVSTOSafeCommand : ICommand
    {
        /// <summary>
        /// Null when constructed on a thread without a context; then every call runs inline on the
        /// calling thread.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;

        private Func<Task> _executeMethod;
        private Func<bool> _canExecuteMethod;
        private bool _isExecuting;

        public FieldEditorVSTOSafeCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }

            if (canExecuteMethod == null)
            {
                throw new ArgumentNullException(nameof(canExecuteMethod));
            }

            _synchronizationContext = SynchronizationContext.Current;
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            // Copying the delegate first lets the null check and the call see the same handler
            // list.
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                // Posts to the captured context only when called from a different one; otherwise
                // handlers run inline.
                if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                {
                    _synchronizationContext.Post((o) => handler.Invoke(this, System.EventArgs.Empty), null);
                }
                else
                {
                    handler.Invoke(this, System.EventArgs.Empty);
                }

            }
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        public Task Execute()
        {
            return _executeMethod();
        }

        private async void ExecuteInternal()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            _isExecuting = true;
            // These raises invoke handlers directly on the current thread instead of going through
            // OnCanExecuteChanged.
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);

            await Execute();

            _isExecuting = false;
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);

            Mouse.OverrideCursor = null;
        }

        void ICommand.Execute(object parameter)
        {
            if (SynchronizationContext.Current == null && _synchronizationContext != null)
            {
                _synchronizationContext.Post((o) => ExecuteInternal(), null);
            }
            else
            {
                ExecuteInternal();
            }
        }

        public bool CanExecute()
        {
            return _canExecuteMethod();
        }

        bool ICommand.CanExecute(object parameter)
        {
            if (_isExecuting)
            {
                return false;
            }
            else
            {
                return CanExecute();
            }
        }
    }
}
