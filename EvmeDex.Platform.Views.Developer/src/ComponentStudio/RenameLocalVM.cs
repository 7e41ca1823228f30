/*
 * Validates a new name for a parameter or local variable in a rename dialog. Each change to
 * LocalName is sanitized and re-runs UpdateErrorState. That method sets ErrorText and enables OK
 * only when CalcError returns an empty string. On OK, the trimmed name is written back to the
 * context before the dialog proceeds.
 */
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class RenameLocalVM : DialogViewModelBase<RenameLocalRequestContext>
    {
        bool _canProceed;
        string _errorText;
        string _localName = "";

        public RenameLocalVM()
        {
            // With no context yet, this shows the not-initialized error and leaves proceeding
            // disabled.
            UpdateErrorState();
        }

        public string LocalName
        {
            get
            {
                return _localName;
            }
            set
            {
                var sanitizedValue = CmpUtil.GetSanitizedComponentName(value, false);
                if (sanitizedValue != _localName)
                {
                    _localName = sanitizedValue;
                    RaisePropertyChanged(nameof(LocalName));
                    UpdateErrorState();
                }
            }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                if (_errorText != value)
                {
                    _errorText = value;
                    RaisePropertyChanged(nameof(ErrorText));
                }
            }
        }

        private bool IsParam => Context.IsParam;

        public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            LocalName = Context.LocalName;
            // Needed when the context's name sanitizes to the current value, because the LocalName
            // setter then skips its own update.
            UpdateErrorState();
        }

        protected override bool CanProceed()
        {
            return _canProceed;
        }

        protected override void Proceed()
        {
            Context.LocalName = GetTrimmedLocalName();
            base.Proceed();
        }

        void UpdateErrorState()
        {
            var errText = CalcError();
            var canProceed = errText == "";
            // OK is re-queried only when the verdict flips; ErrorText is always updated, so the
            // message can change while OK stays disabled.
            if (canProceed != _canProceed)
            {
                _canProceed = canProceed;
                OkCommand.RaiseCanExecuteChanged();
            }
            ErrorText = errText;
        }

        /// <summary>
        /// Checks run on the trimmed name: names in use as parameters, then names in use as locals,
        /// then the naming rules for the kind being renamed. Each in-use message names both what is
        /// renamed and where the name is taken, e.g. a local variable colliding with a parameter.
        /// </summary>
        string CalcError()
        {
            if (Context == null)
            {
                return ComponentManagerViewResources.Error_DlgNotInitialized;
            }

            var localName = GetTrimmedLocalName();

            if (Context.ExcludedParamNames != null && Context.ExcludedParamNames.Contains(localName))
            {
                return IsParam
                    ? string.Format(ComponentManagerViewResources.Error_ParameterNameInUseAsParameter, localName)
                    : string.Format(ComponentManagerViewResources.Error_LocalVarNameInUseAsParameter, localName);
            }

            if (Context.ExcludedLocalNames != null && Context.ExcludedLocalNames.Contains(localName))
            {
                return IsParam
                    ? string.Format(ComponentManagerViewResources.Error_ParameterNameInUseAsLocalVar, localName)
                    : string.Format(ComponentManagerViewResources.Error_LocalVarNameInUseAsLocalVar, localName);
            }

            string errText;
            return NameChecker.IsValidName(localName, out errText, IsParam ? NameKind.Parameter : NameKind.LocalVariable, false) ? "" : errText;
        }

        string GetTrimmedLocalName()
        {
            return Util.TrimName(LocalName);
        }
    }
}
