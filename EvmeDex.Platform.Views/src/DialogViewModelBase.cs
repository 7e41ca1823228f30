/*
 * Base view model for Prism dialogs driven by a typed request context. OnDialogOpened takes the
 * context from the parameters, points its DataContext back at this view model and copies its
 * title; Proceed and Cancel then depend on that context being set. The OK and Cancel commands set
 * Context.Confirmed, record a result and raise RequestClose. When Prism asks whether the dialog
 * may close, CanCloseDialog uses that recorded result to choose between CanCancel and CanProceed.
 * Validation errors come from the ValidationHelper through an adapter that supplies HasErrors,
 * GetErrors and ErrorsChanged.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using MvvmValidation;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections;
using System.ComponentModel;

namespace EvmeDex.Platform.Views
{
    public abstract class DialogViewModelBase<T> : BindableBase, IDialogAware, ICloseDialogAware where T : class, IRequestContext
    {
        private string _title;
        protected IDialogParameters _dialogParameters;
        /// <summary>
        /// Starts as a parameterless DialogResult with Result None, so a close that happens before
        /// any button is pressed takes the CanCancel branch.
        /// </summary>
        protected IDialogResult _dialogResult = new DialogResult();

        public DialogViewModelBase()
        {
            Validator = new ValidationHelper();
            NotifyDataErrorInfoAdapter = new NotifyDataErrorInfoAdapter(Validator);

            OkCommand = new DelegateCommand(Proceed, CanProceed);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
        }

        public DelegateCommand OkCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        public T Context { get; set; }

        private NotifyDataErrorInfoAdapter NotifyDataErrorInfoAdapter { get; }

        public bool HasErrors => NotifyDataErrorInfoAdapter.HasErrors;

        public event Action<IDialogResult> RequestClose;

        public IEnumerable GetErrors(string propertyName) =>
            NotifyDataErrorInfoAdapter.GetErrors(propertyName);

        /// <summary>
        /// Handlers are attached directly to the adapter, so subscribers receive the validator's
        /// error changes without this class relaying them.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add => NotifyDataErrorInfoAdapter.ErrorsChanged += value;
            remove => NotifyDataErrorInfoAdapter.ErrorsChanged -= value;
        }

        protected ValidationHelper Validator { get; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        protected virtual bool CanProceed()
        {
            return true;
        }

        protected virtual void Proceed()
        {
            // Context is null until OnDialogOpened has run, so invoking the command before then
            // throws here.
            Context.Confirmed = true;

            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        protected virtual bool CanCancel()
        {
            return true;
        }

        protected virtual void Cancel()
        {
            Context.Confirmed = false;

            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            // The result is stored before the event fires, so CanCloseDialog, which runs while the
            // dialog closes, sees this result rather than the previous one.
            _dialogResult = dialogResult;
            RequestClose?.Invoke(dialogResult);
        }

        public void RaiseRequestClose()
        {
            RaiseRequestClose(new DialogResult());
        }

        public bool CanCloseDialog()
        {
            // Results outside these four, such as OK, Yes, No or Retry, fall through to
            // CanProceed; for example, a Cancel result asks CanCancel.
            if (_dialogResult.Result == ButtonResult.Cancel ||
                _dialogResult.Result == ButtonResult.Abort ||
                _dialogResult.Result == ButtonResult.None ||
                _dialogResult.Result == ButtonResult.Ignore)
                return CanCancel();

            return CanProceed();
        }

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            _dialogParameters = parameters;
            // GetValue casts the entry, so a missing "Context" key or a context of a different
            // type throws here, before DataContext or Title are touched.
            Context = parameters.GetValue<T>("Context");
            Context.DataContext = this;
            Title = Context.Title;
        }

    }
}
