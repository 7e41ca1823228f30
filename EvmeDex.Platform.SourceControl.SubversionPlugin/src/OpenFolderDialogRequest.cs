/*
 * Lets a view model ask the view to show a folder dialog without referring to it. The view model
 * calls Raise with a context, and OpenFolderDialogTrigger listens to FolderDialogOpened on the
 * request and runs its actions. Those actions fill in results on that same context object before
 * the handler returns, so the optional callback sees them.
 */
using Microsoft.Xaml.Behaviors;
using System;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    public class OpenFolderDialogRequest
    {
        /// <summary>
        /// Holds the handler stored by the event accessor; Raise reads it.
        /// </summary>
        public EventHandler<OpenFolderDialogEventArgs> _myHandler;

        public void Raise(OpenFolderDialogRequestContext context, Action<OpenFolderDialogRequestContext> callback = null)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Copied to a local so the check and the call use the same delegate.
            EventHandler<OpenFolderDialogEventArgs> handler = _myHandler;
            if (handler != null)
            {
                handler(this, new OpenFolderDialogEventArgs(context));
                // The callback runs only when a handler exists, so with no listener it is never
                // called.
                if (callback != null)
                {
                    callback(context);
                }
            }
        }


        public event EventHandler<OpenFolderDialogEventArgs> FolderDialogOpened
        {
            add
            {
                // Each add replaces the stored handler, so only the last subscriber is invoked.
                _myHandler = value;
            }
            remove
            {
                // suppress compiler warning
            }
        }
    }

    public class OpenFolderDialogEventArgs : EventArgs
    {
        public OpenFolderDialogEventArgs(OpenFolderDialogRequestContext context) : base()
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public OpenFolderDialogRequestContext Context { get; private set; }
    }

    public class OpenFolderDialogTrigger : EventTrigger
    {
        protected override string GetEventName()
        {
            // EventTrigger subscribes by event name, so this ties the trigger to
            // FolderDialogOpened on its source object.
            return nameof(OpenFolderDialogRequest.FolderDialogOpened);
        }
    }

    public class OpenFolderDialogRequestContext
    {
        public OpenFolderDialogRequestContext(string title)
        {
            if (title == null)
            {
                throw new ArgumentNullException(nameof(title));
            }
            else if (String.IsNullOrEmpty(title))
            {
                throw new ArgumentException("Cannot be an empty string.", nameof(title));
            }

            Title = title;
        }

        public string Title { get; private set; }

        public bool CheckPathExists { get; set; }

        public bool DereferenceLinks { get; set; }

        public string FolderName { get; set; }

        public string InitialDirectory { get; set; }

        public bool ValidateNames { get; set; }

        public bool ShowReadOnly { get; set; }

        public bool DialogResult { get; set; }

        public Func<string, string> FolderValidator { get; set; }
    }
}
