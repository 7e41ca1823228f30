/*
 * Backs the dialog that names a new local and picks its value type, storing both straight into the
 * dialog's Context. Each name edit is sanitized, then checked by NameChecker and against the
 * Context's existing parameter and local variable names. That check runs inside the
 * RequiredValuesAreValid getter, which also updates ErrorMessage. OnDialogOpened clears the name
 * and the error so a fresh dialog shows no error until the user types.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using System.Linq;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class CreateNewLocalViewModel : DialogViewModelBase<CreateNewLocalInteractionRequest>
	{
		bool _nameModified = false;
		string _errorMessage;

		public string LocalName
		{
			get => Context == null ? string.Empty : Context.Name;
			set
			{
				if (Context != null)
				{
					// The name is sanitized before it is stored, so the bound text can differ from
					// what the user typed.
					Context.Name = CmpUtil.GetSanitizedComponentName(value);
					RaisePropertyChanged(nameof(LocalName));
					RaisePropertyChanged(nameof(RequiredValuesAreValid));

					_nameModified = true;
				}
			}
		}

		public ValType ValueType
		{
			get => Context == null ? ValType.Text : Context.ValueType;
			set
			{
				if (Context != null && Context.ValueType != value)
				{
					Context.ValueType = value;
					RaisePropertyChanged(nameof(ValueType));
				}
			}
		}

		public IEnumerable<ValType> AvailableValueTypes => Context?.AvailableValueTypes;

		public string ErrorMessage
		{
			get => _errorMessage;
			set
			{
				if (value != _errorMessage)
				{
					_errorMessage = value;
					RaisePropertyChanged(nameof(ErrorMessage));
				}
			}
		}

		public bool RequiredValuesAreValid
		{
			get
			{
				var isValid = true;
				string name = LocalName.Trim();

				// The name is validated once the user has edited it, or if it is non-empty. An
				// untouched empty name fails with no message, so ErrorMessage stays as
				// OnDialogOpened left it.
				if (_nameModified || (!_nameModified && !string.IsNullOrEmpty(name)))
				{
					// IsValidName writes its message straight into the backing field, which
					// bypasses the ErrorMessage setter's change notification.
					if (NameChecker.IsValidName(name, out _errorMessage))
					{
						//If a local with the specified name exist as a parameter, then fail the validation.
						if (Context.Parameters != null && Context.Parameters.FirstOrDefault(r => r.Name == name) != null)
						{
							isValid = false;
							ErrorMessage = string.Format(ComponentManagerViewResources.LocalParameterAlreadyExists, ComponentManagerViewResources.Parameter);
						}
						if (isValid)
						{
							//If a local with the specified name exist as a local variable, then fail the validation.
							if (Context.LocalVariables != null && Context.LocalVariables.FirstOrDefault(r => r.Name == name) != null)
							{
								isValid = false;
								ErrorMessage = string.Format(ComponentManagerViewResources.LocalParameterAlreadyExists, ComponentManagerViewResources.Local);
							}
						}
					}
					else
					{
						isValid = false;
					}
				}
				else
				{
					isValid = false;
				}

				// This raise publishes a message that IsValidName wrote into the backing field.
				RaisePropertyChanged(nameof(ErrorMessage));
				return isValid;
			}
		}

		/// <summary>
		/// Each read runs the full validation again, including its ErrorMessage updates.
		/// </summary>
		public bool HasError => !RequiredValuesAreValid;

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			RaisePropertyChanged(nameof(ValueType));
			RaisePropertyChanged(nameof(AvailableValueTypes));
			LocalName = string.Empty;
			// Setting LocalName above marks the name as modified, so the flag is reset afterward.
			_nameModified = false;
			ErrorMessage = string.Empty;
		}
	}
}
