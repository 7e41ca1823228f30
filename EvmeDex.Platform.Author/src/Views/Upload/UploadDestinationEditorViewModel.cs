/*
 * Backs a dialog that creates or edits an upload destination. Each editable property reads from
 * and writes through to the dialog's context object. Only the destination name is validated: a
 * ValidationHelper rule rejects blank names and names that match another destination while
 * ignoring case, and its result becomes InvalidDestinationNameError. That error, a non-blank name
 * and the base check together decide whether OK can proceed. Opening the dialog clears the error
 * and raises a change for all properties, so bindings reread the context.
 */
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using MvvmValidation;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.StringComparison;
using static System.String;

namespace EvmeDex.Platform.Author.Views.Upload
{
	public class UploadDestinationEditorViewModel : DialogViewModelBase<EditUploadDestinationRequestContext>
	{
		/// <summary>
		/// Holds every value of the enum, built once for each instance, to serve as the list of
		/// choices.
		/// </summary>
		public IEnumerable<TemplateHubType> TemplateHubTypes { get; } =
			((TemplateHubType[])Enum.GetValues(typeof(TemplateHubType))).Cast<TemplateHubType>().ToArray();

		public UploadDestinationEditorViewModel()
		{
			UploadSiteValidator = new ValidationHelper();
			UploadSiteValidator.ResultChanged += UploadSiteValidator_ResultChanged;
			// Context is read when the rule runs, not here, because it may be null at
			// construction; when the list of other names is null, the duplicate check is skipped.
			UploadSiteValidator.AddRule(() => DestinationName, () => ValidateDestinationName(DestinationName, Context?.OtherUploadDestinations));
		}

		public string DestinationName
		{
			get { return Context?.DestinationName; }
			set
			{
				// The setters use Context directly, so they need it set; the getters allow null
				// for bindings that read before then.
				if (Context.DestinationName != value)
				{
					Context.DestinationName = value;
					RaisePropertyChanged(nameof(DestinationName));
					// Validation may raise ResultChanged, which updates the error and OkCommand;
					// OkCommand is refreshed here as well because CanProceed also reads the name
					// directly.
					UploadSiteValidator.Validate(() => DestinationName);
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public TemplateHubType TemplateHubType
		{
			// With no context this reports EvmeDexAdvance, while IsClassicHub reports false.
			get { return Context?.TemplateHubType ?? TemplateHubType.EvmeDexAdvance; }
			set
			{
				if (Context.TemplateHubType != value)
				{
					Context.TemplateHubType = value;
					RaisePropertyChanged(nameof(TemplateHubType));
					// IsClassicHub is derived from the hub type, so it is announced along with it.
					RaisePropertyChanged(nameof(IsClassicHub));
				}
			}
		}

		public bool IsNew
		{
			get { return Context?.IsNew ?? false; }
		}

		public bool IsClassicHub
		{
			get { return Context?.TemplateHubType == TemplateHubType.EvmeDexClassic; }
		}

		public string ApplicationSecret
		{
			get { return Context?.ApplicationSecret; }
			set
			{
				if (Context.ApplicationSecret != value)
				{
					Context.ApplicationSecret = value;
					RaisePropertyChanged(nameof(ApplicationSecret));
				}
			}
		}

		public string ClientID
		{
			get { return Context?.ClientID; }
			set
			{
				if (Context.ClientID != value)
				{
					Context.ClientID = value;
					RaisePropertyChanged(nameof(ClientID));
				}
			}
		}

		public string IdentityServerUrl
		{
			get { return Context?.IdentityServerUrl; }
			set
			{
				if (Context.IdentityServerUrl != value)
				{
					Context.IdentityServerUrl = value;
					RaisePropertyChanged(nameof(IdentityServerUrl));
				}
			}
		}

		public string RedirectUrl
		{
			get { return Context?.RedirectUrl; }
			set
			{
				if (Context.RedirectUrl != value)
				{
					Context.RedirectUrl = value;
					RaisePropertyChanged(nameof(RedirectUrl));
				}
			}
		}

		public string SessionUrl
		{
			get { return Context?.SessionUrl; }
			set
			{
				if (Context.SessionUrl != value)
				{
					Context.SessionUrl = value;
					RaisePropertyChanged(nameof(SessionUrl));
				}
			}
		}

		public string UploadUrl
		{
			get { return Context?.UploadUrl; }
			set
			{
				if (Context.UploadUrl != value)
				{
					Context.UploadUrl = value;
					RaisePropertyChanged(nameof(UploadUrl));
				}
			}
		}

		public string AuthorizationUrl
		{
			get { return Context?.AuthorizationUrl; }
			set
			{
				if (Context.AuthorizationUrl != value)
				{
					Context.AuthorizationUrl = value;
					RaisePropertyChanged(nameof(AuthorizationUrl));
				}
			}
		}

		public string ReturnUrl
		{
			get { return Context?.ReturnUrl; }
			set
			{
				if (Context.ReturnUrl != value)
				{
					Context.ReturnUrl = value;
					RaisePropertyChanged(nameof(ReturnUrl));
				}
			}
		}

		private string _invalidDestinationNameError;
		public string InvalidDestinationNameError
		{
			get { return _invalidDestinationNameError; }
			set
			{
				if (_invalidDestinationNameError != value)
				{
					_invalidDestinationNameError = value;
					RaisePropertyChanged(nameof(InvalidDestinationNameError));
					// HasInvalidDestinationName and the OK state both derive from this error text.
					RaisePropertyChanged(nameof(HasInvalidDestinationName));
					OkCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool HasInvalidDestinationName
		{
			get { return !IsNullOrWhiteSpace(InvalidDestinationNameError); }
		}

		private ValidationHelper UploadSiteValidator { get; set; }

		private void UploadSiteValidator_ResultChanged(object sender, ValidationResultChangedEventArgs e)
		{
			var result = UploadSiteValidator.GetResult();
			// Errors are joined one per line; an empty name, for example, yields only the
			// empty-name message.
			InvalidDestinationNameError = result.IsValid ? Empty : Join("\r\n", result.ErrorList);
		}

		private static RuleResult ValidateDestinationName(string optionValue, IEnumerable<string> others)
		{
			if (IsNullOrWhiteSpace(optionValue))
			{
				return RuleResult.Invalid(UploadDestinationsViewResources.UPLOAD_DEST_EmptyName);
			}

			// For example, with others holding "Main", the name "MAIN" is a duplicate and "Main2"
			// is not.
			if (others != null && others.Where(s => s.Equals(optionValue, OrdinalIgnoreCase)).FirstOrDefault() != null)
			{
				return RuleResult.Invalid(UploadDestinationsViewResources.UPLOAD_DEST_DuplicateName);
			}

			return RuleResult.Valid();
		}

		protected override bool CanProceed()
		{
			// A blank name is tested here too because the error is empty until validation has run,
			// for example right after the dialog opens.
			return !IsNullOrWhiteSpace(DestinationName) &&
				   !HasInvalidDestinationName &&
				   base.CanProceed();
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			// Each opening starts with no error shown, even for a blank name, until the name is
			// edited and validated.
			InvalidDestinationNameError = Empty;
			OkCommand.RaiseCanExecuteChanged();
			// A null name tells listeners that all properties changed, so every binding rereads
			// from the current context.
			RaisePropertyChanged(null);
		}
	}
}
