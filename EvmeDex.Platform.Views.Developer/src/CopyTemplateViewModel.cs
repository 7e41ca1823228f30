/*
 * Adds a workspace folder to the copy-template dialog model; the folder is stored in the context
 * and checked by an extra rule. Changing it reruns its own rule and, when a file name is present,
 * the file-name rule, which resolves relative names against the folder. OK also requires a
 * non-empty folder.
 */
using EvmeDex.Platform.Utility;
using MvvmValidation;
using Prism.Services.Dialogs;
using System;
using System.Linq.Expressions;
using Res = EvmeDex.Platform.Views.Developer.LocalResources.NewTemplateViewResources;

namespace EvmeDex.Platform.Views.Developer
{
	public class CopyTemplateViewModel : CopyTemplateBaseViewModel
	{
		public CopyTemplateViewModel(IDialogService dialogService) : base(dialogService)
		{
			Expression<Func<object>> workspaceFolderProperty = () => WorkspaceFolder;
			Validator.AddRule(workspaceFolderProperty, ValidateWorkspaceFolder);
		}

		public override string WorkspaceFolder
		{
			get
			{
				if (Context != null && null != Context.WorkspaceFolderPath)
				{
					return Context.WorkspaceFolderPath;
				}

				return string.Empty;
			}

			set
			{
				if (null != Context)
				{
					// Ignores case, so retyping the folder with different casing changes nothing
					// and triggers no validation.
					if (!string.Equals(value, Context.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase))
					{
						Context.WorkspaceFolderPath = value;

						Validator.Validate(() => WorkspaceFolder);
						RaisePropertyChanged("WorkspaceFolder");

						// If we have a template file path, then the path may no longer be valid for the new workspace, so revalidate
						if (!string.IsNullOrEmpty(TemplateFilePath))
						{
							Validator.Validate(() => TemplateFilePath);
						}
					}
				}
			}
		}

		#region Validation

		private RuleResult ValidateWorkspaceFolder()
		{
			var result = new RuleResult();

			// An empty folder gets a fixed message; otherwise the workspace utility decides and
			// supplies its own message.
			if (string.IsNullOrEmpty(WorkspaceFolder))
			{
				result.AddError(Res.Validation_EmptyWorkspace);
			}
			else if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(WorkspaceFolder, out string message))
			{
				result.AddError(message);
			}

			return result;
		}
		#endregion

		#region Private Implementation

		private string _openWorkspaceInitialDirectory;

		/// <summary>
		/// Filled lazily from the default workspace folder, and fetched again for as long as the
		/// cached value is blank.
		/// </summary>
		private string OpenWorkspaceInitialDirectory
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_openWorkspaceInitialDirectory))
				{
					_openWorkspaceInitialDirectory = AuthorWorkspaceUtilities.GetDefaultWorkspaceFolder();
				}

				return _openWorkspaceInitialDirectory;
			}
		}
		#endregion

		#region DialogViewModelBase

		protected override bool CanProceed()
		{
			if (!string.IsNullOrEmpty(WorkspaceFolder) && base.CanProceed())
			{
				return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Raises the folder change first, then the base list of properties.
		/// </summary>
		protected override void RaisePropertyChangedEvents()
		{
			RaisePropertyChanged("WorkspaceFolder");
			base.RaisePropertyChangedEvents();
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
		}
	}
}
