/*
 * View model for a dialog that picks one template import version through three mutually exclusive
 * boolean properties. The choice is stored on the request context, so it is still there for
 * whoever reads the context after the dialog. One validation rule rejects Undefined, and Proceed
 * continues only when validation passes.
 */
using EvmeDex.Platform.Author.LocalResources;
using EvmeDex.Platform.Views;
using Prism.Services.Dialogs;
using MvvmValidation;

namespace EvmeDex.Platform.Author.Views.Import
{
	public class ImportTemplatesViewModel : DialogViewModelBase<ImportTemplatesRequestContext>
	{
		/// <summary>
		/// With no context, reads fall back to Undefined and writes are dropped.
		/// </summary>
		private TemplateImportVersion TemplateImportVersion
		{
			get => this.Context?.TemplateImportVersion ?? TemplateImportVersion.Undefined;
			set
			{
				if (this.Context != null) this.Context.TemplateImportVersion = value;
			}
		}

		public bool IsAuthorTemplateChecked
		{
			get => this.TemplateImportVersion == TemplateImportVersion.Author;
			// Setting false is ignored, so unchecking never clears the choice; only checking
			// another option changes it.
			set { if (value && this.TemplateImportVersion != TemplateImportVersion.Author) this.TemplateImportTypeSelected(TemplateImportVersion.Author); }
		}

		public bool IsEvmeDex11TemplateChecked
		{
			get => this.TemplateImportVersion == TemplateImportVersion.EvmeDex11;
			set { if (value && this.TemplateImportVersion != TemplateImportVersion.EvmeDex11) this.TemplateImportTypeSelected(TemplateImportVersion.EvmeDex11); }
		}

		public bool IsPreEvmeDex11TemplateChecked
		{
			get => this.TemplateImportVersion == TemplateImportVersion.PreEvmeDex11;
			set { if (value && this.TemplateImportVersion != TemplateImportVersion.PreEvmeDex11) this.TemplateImportTypeSelected(TemplateImportVersion.PreEvmeDex11); }
		}

		private void TemplateImportTypeSelected(TemplateImportVersion templateImportVersion)
		{
			this.TemplateImportVersion = templateImportVersion;

			// All three flags are raised because choosing one changes the others, and validation
			// then runs again so its result follows the new choice.
			this.RaisePropertyChanged(nameof(this.IsPreEvmeDex11TemplateChecked));
			this.RaisePropertyChanged(nameof(this.IsEvmeDex11TemplateChecked));
			this.RaisePropertyChanged(nameof(this.IsAuthorTemplateChecked));
			this.Validator.Validate(this);
		}
		
		public ImportTemplatesViewModel()
		{
			this.Validator.AddRule(() => this.IsImportTypeSelected());
		}

		public string ImportLegacyTemplateLinkURI => WorkspaceViewResources.ImportLegacyTemplateURI;

		public string ImportLegacyTemplateLinkText => WorkspaceViewResources.ImportLegacyTemplateLinkText;

		public string ImportDeveloperTemplateLinkText => WorkspaceViewResources.ImportDeveloperTemplateLinkText;

		protected override bool CanProceed()
		{
			return this.Validator.GetResult().IsValid;
		}

		protected override void Proceed()
		{
			// Every rule is validated first, so the result that CanProceed reads is current and
			// not stale.
			this.Validator.ValidateAll();

			if (this.CanProceed())
			{
				base.Proceed();
			}
			else
			{
				// On failure the OK command re-queries CanExecute, which now sees the failing
				// result.
				this.OkCommand.RaiseCanExecuteChanged();
			}
		}

		public RuleResult IsImportTypeSelected()
		{
			// Adds one error when no version is chosen; any chosen version passes.
			var result = new RuleResult();

			if (this.Context.TemplateImportVersion == TemplateImportVersion.Undefined)
				result.AddError(WorkspaceViewResources.ImportTemplateSelectOption);

			return result;
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// Re-applying the context's current version raises the flag notifications and runs
			// validation for the initial state, and a null property name then refreshes all
			// bindings.
			this.TemplateImportTypeSelected(this.Context.TemplateImportVersion);

			this.RaisePropertyChanged(null);
		}
	}
}
