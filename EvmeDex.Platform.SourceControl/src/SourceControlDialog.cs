using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Interop;

namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    ///   Event arguments required for window hosting. 
    /// </summary>
    public class SourceControlDialogEventArgs : EventArgs
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="SourceControlDialogEventArgs"/> class.
        /// </summary>
        /// <param name="specification">Window configuration.</param>
        public SourceControlDialogEventArgs(SourceControlDialogSpecification specification)
        {
            Specification = specification;
        }

        /// <summary>
        ///   Contains the window configuration.
        /// </summary>
        public SourceControlDialogSpecification Specification { get; private set; }
    }

    /// <summary>
    ///   Class for dialog request.
    /// </summary>
    public class SourceControlDialogRequest
    {
        /// <summary>
        ///   Delegate 'myHandler' declaration.
        /// </summary>
        public EventHandler<SourceControlDialogEventArgs> _myHandler;

        /// <summary>
        ///   Occurs when a dialog is requested.
        /// </summary>
        public event EventHandler<SourceControlDialogEventArgs> DialogOpened
        {
            // The explicit accessors let Raise copy the backing delegate.
            add { _myHandler += value; }
            remove { _myHandler -= value; }
        }

        /// <summary>
        ///   Raise event handler.
        /// </summary>
        /// <param name="dialogSpecification">The dialog to show.</param>
        /// <param name="callback">Optional callback invoked after the handlers have run.</param>
        public void Raise(SourceControlDialogSpecification dialogSpecification, Action<SourceControlDialogSpecification> callback = null)
        {
            if (dialogSpecification == null)
            {
                throw new ArgumentNullException("dialogSpecification");
            }

            // Copying the delegate first means a handler unsubscribing concurrently cannot null it
            // between the check and the call.
            EventHandler<SourceControlDialogEventArgs> handler = _myHandler;
            // With no subscriber the dialog is never shown and the callback is skipped too, so
            // callers get no result.
            if (handler != null)
            {
                handler(this, new SourceControlDialogEventArgs(dialogSpecification));
                if (callback != null)
                {
                    // Handlers run synchronously, so by now Result or Error on the specification
                    // is already set.
                    callback(dialogSpecification);
                }
            }
        }
    }

    /// <summary>
    ///   Class definition for SourceControlDialog.
    /// </summary>
    public class SourceControlDialogSpecification
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="SourceControlDialogSpecification"/> class.
        /// </summary>
        /// <param name="dialogAction">Dialog configuration.</param>
        public SourceControlDialogSpecification(Action<IntPtr> dialogAction)
        {
            // Exceptions from the plugin dialog are captured into Error instead of escaping into
            // the WPF trigger pipeline.
            DialogAction = new Action<IntPtr>((handle) =>
            {
                try
                {
                    dialogAction(handle);
                }
                catch (Exception e)
                {
                    Error = e;
                }
            });
        }

        /// <summary>
        /// Same as the Action overload, but the return value is kept in Result; Result stays null
        /// when the dialog throws.
        /// </summary>
        public SourceControlDialogSpecification(Func<IntPtr, object> dialogAction)
        {
            DialogAction = new Action<IntPtr>((handle) =>
            {
                try
                {
                    Result = dialogAction(handle);
                }
                catch (Exception e)
                {
                    Error = e;
                }
            });
        }

        /// <summary>
        ///   Get DialogAction value.
        /// </summary>
        public Action<IntPtr> DialogAction { get; private set; }

        public object Result { get; private set; }

        /// <summary>
        /// Holds the last exception thrown by DialogAction; callers must check it because nothing
        /// rethrows it.
        /// </summary>
        public Exception Error { get; private set; }
    }

    /// <summary>
    ///   Class definition for custom action.
    /// </summary>
    public class SourceControlDialogAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The window whose handle is passed to the dialog as its owner.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty = DependencyProperty.Register("Owner", typeof(Window), typeof(SourceControlDialogAction), new PropertyMetadata((PropertyChangedCallback)null));

        // When the targeted event occurs, invoke the action on the targeted element
        protected override void Invoke(object parameter)
        {
            // Validate the argument.
            var args = parameter as SourceControlDialogEventArgs;
            // Ignores any event whose arguments are not a dialog request.
            if (args == null)
            {
                return;
            }

            // Perform the dialog request if there is an action specified.
            if (args.Specification?.DialogAction != null)
            {
                // Without an Owner, or with one not yet shown, the handle is zero and the dialog
                // runs without an owner.
                args.Specification.DialogAction(Owner == null ? IntPtr.Zero : new WindowInteropHelper(Owner).Handle);
            }
        }

        public Window Owner
        {
            get { return (Window)GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }
    }

    /// <summary>
    ///   Class definition for custom trigger.
    /// </summary>
    public class SourceControlDialogTrigger : Microsoft.Xaml.Behaviors.EventTrigger
    {
        /// <summary>
        /// Binds the trigger to SourceControlDialogRequest.DialogOpened by name; renaming that
        /// event breaks the XAML hookup silently.
        /// </summary>
        protected override string GetEventName()
        { return "DialogOpened"; }
    }
}
