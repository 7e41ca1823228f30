using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// The View Model for rendering the warning dialog
    /// </summary>
    public class WarningMessageViewModel : DialogViewModelBase<WarningMessageInteractionRequest>
    {
        private string _dontWarnAgainText = string.Empty;
        private string _okText = string.Empty;
        private bool? _dontWarnAgain;

        /// <summary>
        /// Method to respond to the initialization of the view
        /// </summary>
        /// <param name="parameters">Parameters highlighting the state of the dialog</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Reloads the stored choice each time the dialog opens, so a change cancelled earlier
            // does not carry over.
            Context.GetDontWarnAgain();
            DontWarnAgain = Context.DontWarnAgain;
            RaisePropertyChanged("DontWarnAgain");
            RaisePropertyChanged("MessageText");
            RaisePropertyChanged("DontWarnAgainText");
            RaisePropertyChanged("OKText");
        }

        /// <summary>
        /// Gets the Message text for the Warning dialog
        /// </summary>
        public string MessageText
        {
            get
            {
                string message = string.Empty;
                if (Context != null)
                    message = Context.MessageText;
                return message;
            }
        }

        /// <summary>
        /// Gets/Sets whether the user wants the dialog hidden on subsequent runs
        /// </summary>
        public bool DontWarnAgain
        {
            get
            {
                // Returns true while no context has been set, and on the read that first pulls the
                // value from the context.
                bool ret = true;
                if (!_dontWarnAgain.HasValue)
                {
                    if (Context != null)
                    {
                        _dontWarnAgain = Context.DontWarnAgain;
                    }
                }
                else
                {
                    ret = _dontWarnAgain.Value;
                }
                return ret;
            }
            set
            {
                // Changes are ignored until a context exists.
                if (Context != null)
                {
                    if (_dontWarnAgain != value)
                    {
                        _dontWarnAgain = value;
                        RaisePropertyChanged("DontWarnAgain");
                    }
                }
            }
        }

        /// <summary>
        /// Text associated with the don't warn again checkbox
        /// </summary>
        public string DontWarnAgainText
        {
            get
            {
                // An empty string means not yet loaded, so it is looked up on first read and
                // cached afterwards.
                if (_dontWarnAgainText.Length == 0)
                {
                    _dontWarnAgainText = s_resourceAccessor.GetLocalizedString("DontWarnAgain_Text");
                }
                return _dontWarnAgainText;
            }
        }

        /// <summary>
        /// Text of the OK button
        /// </summary>
        public string OKText
        {
            get
            {
                if (_okText.Length == 0)
                {
                    _okText = s_resourceAccessor.GetLocalizedString("Ok_Text");
                }
                return _okText;
            }
        }
        /// <summary>
        /// When the OK text is selected, the state of the don't warn property is saved back to the registry.
        /// </summary>
        protected override void Proceed()
        {
            // The choice is written only on OK and only when it differs, so closing the dialog any
            // other way leaves the registry unchanged.
            if ((_dontWarnAgain != null) && (Context != null))
            {
                if (_dontWarnAgain.Value != Context.DontWarnAgain)
                {
                    Context.DontWarnAgain = _dontWarnAgain.Value;
                }
            }
            base.Proceed();
        }

        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ViewsResources");
    }
}
