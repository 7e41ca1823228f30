/*
 * Backs the dialog that names and types a new fixed-table column, working on the request context
 * it receives when the dialog opens. Each name change is sanitized, written to the context and run
 * through two validator rules: a name-syntax check and a duplicate check against the context's
 * field definitions. The first error found becomes ErrorMessage. The OK button stays disabled
 * until the user has edited the name at least once and validation passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using MvvmValidation;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class CreateFixedTableColumnViewModel : DialogViewModelBase<CreateFixedTableColumnInteractionRequestContext>
    {
        bool _isValid;
        string _errorMessage;
        /// <summary>
        /// True until the first accepted name change. While it is true, an empty or whitespace name
        /// passes validation, but IsOkEnabled stays false.
        /// </summary>
        bool _canIgnoreEmptyName = true;

        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

	    public CreateFixedTableColumnViewModel()
	    {
	        SetupValidation();
	    }

	    /// <summary>
	    /// The column type cannot be changed for built-in tables. This is false when no context is
	    /// set yet.
	    /// </summary>
	    public bool IsTypeReadOnly => Context?.IsBuiltInTable ?? false;

		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// The context arrives with the dialog parameters: IsTypeReadOnly is raised again to
			// refresh the binding made before it was set.
			RaisePropertyChanged(nameof(IsTypeReadOnly));
		}

	    public IEnumerable<ValType> ValidFieldTypes { get; private set; } = SimpleValTypeValues.Values;

        public string ColumnName
        {
            get => Context == null ? string.Empty : Context.ColumnName;
	        set
	        {
                // The comparison uses the sanitized name, so input that sanitizes to the current
                // name triggers no revalidation.
                var newColumnName = CmpUtil.GetSanitizedComponentName(value);
                if(Context != null && !newColumnName.Equals(Context?.ColumnName))
                {
                    Context.ColumnName = newColumnName;
                    _canIgnoreEmptyName = false;
                    Validator.ValidateAll();

                    IsValid = Validator.GetResult().IsValid;
                    // Only the first error from the combined validation result is shown.
                    ErrorMessage = IsValid ? string.Empty : Validator.GetResult().ErrorList[0].ErrorText;
                    RaisePropertyChanged("IsOkEnabled");
                }
            }
        }

        public ValType ColumnType
        {
            // Defaults to Text while no context is set.
            get => Context?.ColumnType ?? ValType.Text;
	        set
            {
                if (!value.Equals(Context?.ColumnType))
                {
                    Context.ColumnType = value;
                }
            }
        }

        public bool IsOkEnabled => IsValid && !_canIgnoreEmptyName;

        public bool IsValid
		{
			get => _isValid;
		    set
			{
				if(value != _isValid)
				{
					_isValid = value;
					RaisePropertyChanged("IsValid");
                    RaisePropertyChanged("IsOkEnabled");
				}
			}
		}

		public string ErrorMessage
		{
			get => _errorMessage;
		    set
			{
				if(value != _errorMessage)
				{
					_errorMessage = value;
					RaisePropertyChanged("ErrorMessage");
				}
			}
		}

        private void SetupValidation()
        {
            Validator.AddRule(nameof(ColumnName), () =>
            {
                var result = new RuleResult();
                string msg = string.Empty;
                // An empty name is accepted only before the first edit, so the dialog does not
                // open showing an error.
                if(string.IsNullOrWhiteSpace(ColumnName) && _canIgnoreEmptyName)
                {
                    return result;
                }
                if(!NameChecker.IsValidName(ColumnName, out msg, NameKind.TableColumn))
                {
                    result.AddError(msg);
                }

                return result;
            });

            Validator.AddRule(nameof(ColumnName), () =>
            {
                var result = new RuleResult();

                if(IsDuplicateName())
                    result.AddError(string.Format(ComponentManagerViewResources.RecordVariableDuplicateNameError, ColumnName));
                return result;
            });
        }

        bool IsDuplicateName()
		{
            // The match is case-sensitive because ignoreCase is false. With an existing field
            // "Amount", the name "Amount" is a duplicate but "amount" is not. The result is false
            // when the context or its field list is null.
            return Context?.RecordsFieldDef?.Any(fd => string.Compare(fd.Name, ColumnName, false) == 0) == true;
        }
	}
}
