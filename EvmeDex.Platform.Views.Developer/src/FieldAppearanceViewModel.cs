/*
 * Dialog view model for editing how fields appear. Several nullable flags and the left and right
 * delimiters pass straight through to the appearance model, which is taken from the request
 * context when the dialog opens. Until then the model is null, so getters return null and setters
 * do nothing. Both delimiters carry a required rule whose results feed one shared error message
 * and decide whether OK can proceed. The first other property change after opening ticks
 * UpdateFields automatically.
 */
using MvvmValidation;
using Prism.Commands;
using Prism.Mvvm;
using System.ComponentModel;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	public class FieldAppearanceViewModel : DialogViewModelBase<EditFieldAppearanceRequestContext>
	{
		/// <summary>
		/// Shared message for both delimiters, cleared only once both of them pass validation.
		/// </summary>
		private string _delimiterValidationError;

		private static readonly ResourceAccessor s_resourceAccessor
			= new ResourceAccessor("FieldAppearanceViewResources");

		private IFieldAppearanceModel FieldAppearanceModel { get; set; }


		/// <summary>
		/// True after each opening and cleared the first time another property changes, so the
		/// automatic UpdateFields tick happens once per opening.
		/// </summary>
		private bool _canToggleUpdateFields = true;

		public FieldAppearanceViewModel()
		{
			// Both rules use the same localized message, so the view can show a single error line
			// whichever delimiter is missing.
			Validator.AddRequiredRule(() => LeftDelimiter,
				s_resourceAccessor.GetLocalizedString("MustSupplyLeftAndRightDelimitersError"));
			Validator.AddRequiredRule(() => RightDelimiter,
				s_resourceAccessor.GetLocalizedString("MustSupplyLeftAndRightDelimitersError"));
			Validator.ResultChanged += Validator_ResultChanged;

			PropertyChanged += FieldAppearanceViewModel_PropertyChanged;
		}

		public bool? HasAbbreviatedPlaceholderFields
		{
			get { return FieldAppearanceModel?.HasAbbreviatedPlaceholderFields; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.HasAbbreviatedPlaceholderFields)
				{
					// A null from the view is stored as false.
					FieldAppearanceModel.HasAbbreviatedPlaceholderFields = value ?? false;
					RaisePropertyChanged(nameof(HasAbbreviatedPlaceholderFields));
				}
			}
		}

		public bool? HasVariableType
		{
			get { return FieldAppearanceModel?.HasVariableType; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.HasVariableType)
				{
					FieldAppearanceModel.HasVariableType = value ?? false;
					RaisePropertyChanged(nameof(HasVariableType));
				}
			}
		}


		public bool? HasFormats
		{
			get { return FieldAppearanceModel?.HasFormats; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.HasFormats)
				{
					FieldAppearanceModel.HasFormats = value ?? false;
					RaisePropertyChanged(nameof(HasFormats));
				}
			}
		}


		public bool? HasComments
		{
			get { return FieldAppearanceModel?.HasComments; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.HasComments)
				{
					FieldAppearanceModel.HasComments = value ?? false;
					RaisePropertyChanged(nameof(HasComments));
				}
			}
		}

		public bool CanToggleUpdateFields
		{
			get => _canToggleUpdateFields;
			set
			{
				if (_canToggleUpdateFields != value)
				{
					_canToggleUpdateFields = value;
					RaisePropertyChanged(nameof(CanToggleUpdateFields));
				}
			}
		}

		/// <summary>
		/// Reads and writes ForceFieldUpdate on the request context. Without a context it reads
		/// false, and any assignment still raises a change even though nothing is stored.
		/// </summary>
		public bool UpdateFields
		{
			get => Context?.ForceFieldUpdate ?? false;
			set
			{
				if (Context?.ForceFieldUpdate != value)
				{
					if (Context != null)
						Context.ForceFieldUpdate = value;
					RaisePropertyChanged(nameof(UpdateFields));
				}
			}
		}

		public bool? HasAbbreviatedInstructionFields
		{
			get { return FieldAppearanceModel?.HasAbbreviatedInstructionFields; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.HasAbbreviatedInstructionFields)
				{
					FieldAppearanceModel.HasAbbreviatedInstructionFields = value ?? false;
					RaisePropertyChanged(nameof(HasAbbreviatedInstructionFields));
				}
			}
		}

		public bool? HasRepeatFormat
		{
			get { return FieldAppearanceModel?.HasRepeatFormat; }
			set
			{
				if (FieldAppearanceModel != null)
				{
					FieldAppearanceModel.HasRepeatFormat = value ?? false;
					RaisePropertyChanged(nameof(HasRepeatFormat));
				}
			}
		}

		public string LeftDelimiter
		{
			get { return FieldAppearanceModel?.LeftDelimiter; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.LeftDelimiter)
				{
					FieldAppearanceModel.LeftDelimiter = value;
					// Validating may fire ResultChanged, which updates DelimiterValidationError.
					// The OK command is then told to re-query CanProceed against the new result.
					Validator.Validate(() => LeftDelimiter);
					OkCommand.RaiseCanExecuteChanged();
					RaisePropertyChanged(nameof(LeftDelimiter));
				}
			}
		}

		public string RightDelimiter
		{
			get { return FieldAppearanceModel?.RightDelimiter; }
			set
			{
				if (FieldAppearanceModel != null && value != FieldAppearanceModel.RightDelimiter)
				{
					FieldAppearanceModel.RightDelimiter = value;
					Validator.Validate(() => RightDelimiter);
					OkCommand.RaiseCanExecuteChanged();
					RaisePropertyChanged(nameof(RightDelimiter));
				}
			}
		}

		public string DelimiterValidationError
		{
			get { return _delimiterValidationError; }
			set
			{
				if (!value.Equals(_delimiterValidationError))
				{
					_delimiterValidationError = value;
					RaisePropertyChanged(nameof(DelimiterValidationError));
				}
			}
		}

		private void FieldAppearanceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// If CanToggleUpdateFields is set to false then someone must have manually changed the Update Fields Checkbox. In this can we do not override their change. 
			if (!CanToggleUpdateFields || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(UpdateFields) ||
			    e.PropertyName == nameof(CanToggleUpdateFields)) return;

			// This sets the Update Fields checkbox on the parent form to true whenever one of the checkboxes changes (unless the user has manually changed the checkbox).
			UpdateFields = true;
			// Any named property other than these two reaches here, including the delimiters and
			// DelimiterValidationError. Clearing the flag makes every later change return early.
			CanToggleUpdateFields = false;

		}

		/// <summary>
		/// Order matters: the model is attached before the empty-name notification tells the view
		/// to re-read every property. The UpdateFields and CanToggleUpdateFields notifications and
		/// the empty-name refresh are all skipped by the property-changed handler, so opening the
		/// dialog does not tick UpdateFields.
		/// </summary>
		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			FieldAppearanceModel = Context?.FieldAppearanceModel;
			UpdateFields = Context?.ForceFieldUpdate ?? false;
			CanToggleUpdateFields = true;
			RaisePropertyChanged(string.Empty);
			OkCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// OK is enabled only while every rule passes, meaning both delimiters are supplied.
		/// </summary>
		protected override bool CanProceed()
		{
			return Validator.GetResult().IsValid;
		}

		/// <summary>
		/// Each delimiter's result is merged into one message. A failure shows that rule's first
		/// error, while a pass clears the message only if the other delimiter also passes. For
		/// example, with both empty, filling the left one leaves the right one failing, so the
		/// message stays.
		/// </summary>
		private void Validator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
		{
			if (e.Target.ToString().Equals("LeftDelimiter"))
			{
				if (e.NewResult.IsValid)
				{
					if (Validator.GetResult(() => RightDelimiter).IsValid)
						DelimiterValidationError = string.Empty;
				}
				else
				{
					DelimiterValidationError = e.NewResult.ErrorList[0].ErrorText;
				}
			}

			if (e.Target.ToString().Equals("RightDelimiter"))
			{
				if (e.NewResult.IsValid)
				{
					if (Validator.GetResult(() => LeftDelimiter).IsValid)
						DelimiterValidationError = string.Empty;
				}
				else
				{
					DelimiterValidationError = e.NewResult.ErrorList[0].ErrorText;
				}
			}
		}

	}
}
