/*
 * Backs a dialog that collects a template's new file name, title and description, plus copy,
 * rename and reference-update choices, writing each value straight into the
 * CopyTemplateRequestContext held as Context. Two MvvmValidation rules, one for the file path and
 * one for the title, are rerun whenever a related value changes. Each change in the validator's
 * result re-raises ValidationResult and the OK command's can-execute state. OnDialogOpened must
 * run first: it infers the file type, records the starting path used to reject an unchanged name,
 * and decides whether the title was typed by the user. Typing a file name keeps the title in step
 * until the title is edited directly.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using MvvmValidation;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Res = EvmeDex.Platform.Views.Developer.LocalResources.NewTemplateViewResources;

namespace EvmeDex.Platform.Views.Developer
{
	public class CopyTemplateBaseViewModel : DialogViewModelBase<CopyTemplateRequestContext>
	{
		public CopyTemplateBaseViewModel(IDialogService dialogService)
		{
			// Rules are keyed by property expressions, so a later Validator.Validate(() =>
			// TemplateFilePath) reruns exactly this rule.
			Expression<Func<object>> templateFileNameProperty = () => TemplateFilePath;
			Validator.AddRule(templateFileNameProperty, ValidateTemplateFileName);

			Expression<Func<object>> templateTitleProperty = () => TemplateTitle;
			Validator.AddRule(templateTitleProperty, ValidateTemplateTitle);

			// Any change in outcome refreshes the combined error text shown by the view and makes
			// the OK button requery CanProceed.
			Validator.ResultChanged += (s, e) =>
			{
				RaisePropertyChanged("ValidationResult");
				RaiseCanExecuteChanged();
			};

			_dialogService = dialogService;
		}

		protected virtual ResourceAccessor ResourceAccessor { get { return _resourceAccessor; } }

		#region Context-related properties

		public virtual string WorkspaceFolder { get; set; }

		/// <summary>
		/// Word template is the default and the only entry in the base list of allowed types.
		/// </summary>
		private FileType _templateFileType = FileType.MSWordTemplateX;
		public FileType TemplateType
		{
			get { return _templateFileType; }
			set
			{
				if (_templateFileType != value)
				{
					// Unlisted types throw before any state changes.
					if (!AllowedTemplateTypes.ContainsKey(value))
					{
						throw new ArgumentOutOfRangeException();
					}

					if (!string.IsNullOrEmpty(Context.TemplateFileName))
					{
						// Change file name extension to the newly selected file type
						string prevExt = Path.GetExtension(Context.TemplateFileName);
						// A name ending in the old or the new type's extension has it replaced; a
						// name with no extension, or a foreign one such as 'Intro.v2', gets the
						// new extension appended.
						if (prevExt == Util.GetFileExt(_templateFileType) || prevExt == Util.GetFileExt(value))
						{
							Context.TemplateFileName = Path.ChangeExtension(Context.TemplateFileName, Util.GetFileExt(value));
						}
						else
						{
							// Just add the file extension
							Context.TemplateFileName = Context.TemplateFileName + Util.GetFileExt(value);
						}
					}

					// The field is updated only after the rename, because the extension check
					// above needs the previous type.
					_templateFileType = value;
					// The rewritten name is checked again, as the name setter does.
					Validator.Validate(() => TemplateFilePath);
					RaisePropertyChangedEvents();
				}
			}
		}

		public TemplateProperties Properties
		{
			// Null until a context is set; the title and description accessors then return an
			// empty string.
			get { return Context?.TemplateProperties; }
		}

		public virtual Dictionary<FileType, string> AllowedTemplateTypes { get { return s_allowedFileTypes; } }

		public string TemplateFilePath
		{
			get
			{
				if (Context != null)
				{
					return Context.TemplateFileName;
				}

				return string.Empty;
			}

			set
			{
				if (Context != null)
				{
					// Ordinal comparison, so an edit that only changes case still counts as a
					// change.
					if (!string.Equals(value, Context.TemplateFileName, StringComparison.Ordinal))
					{
						// A bare name such as 'Intro' gains the current type's extension before it
						// is stored.
						value = AddFileExtension(value);
						Context.TemplateFileName = value;

						// If the user hasn't typed a title, set the template
						// title to be the same as the template's file name
						if (!_userProvidedTitle)
						{
							// Written through Properties rather than the TemplateTitle setter, so
							// _userProvidedTitle stays false and later file-name edits keep
							// updating the title.
							Properties.TemplateTitle = Path.GetFileNameWithoutExtension(value);
							Validator.Validate(() => TemplateTitle);
							RaisePropertyChanged("TemplateTitle");
						}

						Validator.Validate(() => TemplateFilePath);
						RaisePropertyChanged("TemplateFilePath");
					}
				}
			}
		}

		public string TemplateTitle
		{
			get
			{
				if (Properties == null)
				{
					return string.Empty;
				}

				return Properties.TemplateTitle;
			}

			set
			{
				if (Properties != null)
				{
					if (!string.Equals(value, Properties.TemplateTitle, StringComparison.Ordinal))
					{
						Properties.TemplateTitle = value;
						// Once set, file-name edits no longer overwrite the title, and CanProceed
						// also waits for the title rule.
						_userProvidedTitle = true;

						Validator.Validate(() => TemplateTitle);
						RaisePropertyChanged("TemplateTitle");
					}
				}
			}
		}

		public string TemplateDescription
		{
			get
			{
				if (Properties == null)
				{
					return string.Empty;
				}

				return Properties.TemplateDescription;
			}

			set
			{
				if (Properties != null)
				{
					if (!string.Equals(value, Properties.TemplateDescription, StringComparison.Ordinal))
					{
						Properties.TemplateDescription = value;
						RaisePropertyChanged("TemplateDescription");
					}
				}
			}
		}

		public bool CopyComponentFileIsVisible
		{
			get { return Context != null && Context.CopyComponentFileIsVisible; }
		}

		public bool CopyComponentFile
		{
			get { return Context != null && Context.CopyComponentFile; }

			set
			{
				if (Context != null)
				{
					if (value != Context.CopyComponentFile)
					{
						Context.CopyComponentFile = value;

						// Copying decides whether an existing .cmp file at the target is an error,
						// so the path rule is rerun.
						Validator.Validate(() => TemplateFilePath);
						RaisePropertyChanged("CopyComponentFile");
					}
				}
			}
		}

		public bool RenameComponentFileIsVisible
		{
			get { return Context != null && Context.RenameComponentFileIsVisible; }
		}

		public bool RenameComponentFile
		{
			get { return Context != null && Context.RenameComponentFile; }

			set
			{
				if (Context != null)
				{
					if (value != Context.RenameComponentFile)
					{
						Context.RenameComponentFile = value;
						// Renaming also governs the .cmp conflict check, so the path rule is rerun
						// here as well.
						Validator.Validate(() => TemplateFilePath);
						RaisePropertyChanged("RenameComponentFile");
					}
				}
			}
		}

		public bool UpdateReferencesIsVisible
		{
			get { return Context != null && Context.UpdateReferencesIsVisible; }
		}

		public bool UpdateReferences
		{
			get { return Context != null && Context.UpdateReferences; }

			set
			{
				if (Context != null)
				{
					if (value != Context.UpdateReferences)
					{
						Context.UpdateReferences = value;
						RaisePropertyChanged("UpdateReferences");
					}
				}
			}
		}
		#endregion

		#region Validation

		public System.Windows.Controls.ValidationResult ValidationResult
		{
			get
			{
				var result = Validator.GetResult();

				// Errors from all rules are joined with newlines into one message; IsValid holds
				// only when there are none.
				return new System.Windows.Controls.ValidationResult(
					result.IsValid, string.Join("\n", result.ErrorList.Select(err => err.ToString()))
					);
			}
		}

		/// <summary>
		/// Becomes true after the first run of the file-name rule; until then CanProceed refuses,
		/// keeping OK disabled.
		/// </summary>
		private bool IsTemplateFileNameValidated
		{
			get { return _isTemplateFileNameValidated; }
			set
			{
				if (_isTemplateFileNameValidated != value)
				{
					_isTemplateFileNameValidated = value;
					RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Checks run in order and stop at the first failure: empty, invalid characters, extension
		/// not matching TemplateType (ignoring case), empty base name, unchanged name, path length,
		/// then clashes with files on disk. Exceptions from these checks become error messages
		/// instead of propagating.
		/// </summary>
		private RuleResult ValidateTemplateFileName()
		{
			var result = new RuleResult();
			// The visibility flags decide which same-name cases are tolerated below.
			bool copyComponentFileIsVisible = CopyComponentFileIsVisible;
			bool renameComponentFileIsVisible = RenameComponentFileIsVisible;

			try
			{
				if (string.IsNullOrEmpty(TemplateFilePath))
				{
					result.AddError(ResourceAccessor.GetLocalizedString("Validation_FileName"));
				}
				else if (!string.IsNullOrEmpty(TemplateFilePath) &&
					TemplateFilePath.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					result.AddError(ResourceAccessor.GetLocalizedString("InvalidCharactersInFileName"));
				}
				else if (!string.Equals(Path.GetExtension(TemplateFilePath), Util.GetFileExt(TemplateType),
					StringComparison.OrdinalIgnoreCase))
				{
					result.AddError(ResourceAccessor.GetLocalizedString("Validation_MismatchedExtension"));
				}
				else if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(TemplateFilePath)))
				{
					result.AddError(ResourceAccessor.GetLocalizedString("Validation_EmptyFilename"));
				}
				else
				{
					// Relative names are resolved against the context's workspace folder before
					// any disk check.
					string fileSpecIn = Util.MakeFullPath(TemplateFilePath, Context?.WorkspaceFolderPath);
					// Equality with the starting path ignoring case; exact equality is tested
					// separately.
					bool fileNamesEqual = string.Equals(TemplateFilePath, _originalTemplateFilePath, StringComparison.OrdinalIgnoreCase);

					// If the user provided a filespec, ensure it differs from the original template filespec - only update the cmp component if necessary
					// If there is a different file extension, then this is an error, since the only way to rename the component is to change the file base name
					if (TemplateFilePath == _originalTemplateFilePath || (copyComponentFileIsVisible && fileNamesEqual))
					{
						// Example: starting from 'A.x', retyping 'A.x' always fails; 'a.x' fails
						// only when the copy option is shown, otherwise it goes on as a case-only
						// rename.
						result.AddError(ResourceAccessor.GetLocalizedString("TemplateNameNotChanged"));
					}
					else
					{
						if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(fileSpecIn, out string message))
						{
							result.AddError(message);
						}
						else
						{
							// E.g. target 'Intro.dotx' gives 'Intro.dotx.config' and 'Intro.cmp'.
							string templateConfigFilePath = fileSpecIn + ".config";
							string componentFileFullPath = Path.ChangeExtension(fileSpecIn, ".cmp");

							// In a case-only rename with renaming shown, the existing template and
							// its config are not counted as clashes.
							if (new FileInfo(fileSpecIn).Exists && !(renameComponentFileIsVisible && fileNamesEqual))
							{
								result.AddError(ResourceAccessor.GetLocalizedString("TemplateAlreadyExists"));
							}
							else if (File.Exists(templateConfigFilePath) && !(renameComponentFileIsVisible && fileNamesEqual))
							{
								result.AddError(ResourceAccessor.GetLocalizedString("ConfigAlreadyExists"));
							}
							else if (copyComponentFileIsVisible && CopyComponentFile && File.Exists(componentFileFullPath))
							{
								// A .cmp clash matters only when the copy option is both shown and
								// checked.
								result.AddError(ResourceAccessor.GetLocalizedString("ComponentFileAlreadyExists"));
							}
							else if (renameComponentFileIsVisible && RenameComponentFile && File.Exists(componentFileFullPath) && !fileNamesEqual)
							{
								// An existing .cmp blocks renaming unless only the case of the
								// name changed.
								result.AddError(ResourceAccessor.GetLocalizedString("ComponentFileAlreadyExistsCannotRename"));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				result.AddError(ex.Message);
			}

			// Marked validated even when errors were found; validity itself comes from the
			// validator result.
			IsTemplateFileNameValidated = true;
			return result;
		}

		private bool IsTemplateTitleValidated
		{
			get { return _isTemplateTitleValidated; }
			set
			{
				if (_isTemplateTitleValidated != value)
				{
					_isTemplateTitleValidated = value;
					RaiseCanExecuteChanged();
				}
			}
		}

		private RuleResult ValidateTemplateTitle()
		{
			var result = new RuleResult();

			try
			{
				// Only emptiness is checked, so a whitespace-only title passes.
				if (string.IsNullOrEmpty(TemplateTitle))
				{
					result.AddError(ResourceAccessor.GetLocalizedString("Validation_Title"));
				}
			}
			catch (Exception ex)
			{
				result.AddError(ex.Message);
			}

			IsTemplateTitleValidated = true;
			return result;
		}

		#endregion Validation

		#region DialogViewModelBase

		/// <summary>
		/// OK needs the file-name rule to have run, plus the title rule if the title was typed, and
		/// then no errors from any rule.
		/// </summary>
		protected override bool CanProceed()
		{
			if (IsTemplateFileNameValidated && (!_userProvidedTitle || IsTemplateTitleValidated))
			{
				return Validator.GetResult().IsValid;
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Virtual so subclasses can add their own properties before calling this.
		/// </summary>
		protected virtual void RaisePropertyChangedEvents()
		{
			RaisePropertyChanged("Properties");
			RaisePropertyChanged("TemplateType");
			RaisePropertyChanged("TemplateTitle");
			RaisePropertyChanged("TemplateDescription");
			RaisePropertyChanged("TemplateFilePath");
			RaisePropertyChanged("CopyComponentFile");
			RaisePropertyChanged("ValidationResult");
			RaiseCanExecuteChanged();
		}

		private void RaiseCanExecuteChanged()
		{
			OkCommand.RaiseCanExecuteChanged();
		}

		private string AddFileExtension(string value)
		{
			// Empty or invalid names are returned untouched so the validator reports them rather
			// than getting an extension.
			if (string.IsNullOrEmpty(value) ||
				value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				// We'll get signalled appropriately later by the validator
				return value;
			}

			// Any trailing dot segment counts as an extension, so 'Intro.v2' is kept as is and
			// then fails the extension rule.
			if (string.IsNullOrEmpty(Path.GetExtension(value)))
			{
				return Path.ChangeExtension(value, Util.GetFileExt(this.TemplateType));
			}

			return value;
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// Determine file type
			if (!string.IsNullOrEmpty(TemplateFilePath))
			{
				// Assigning through the setter means an inferred type outside AllowedTemplateTypes
				// throws here.
				TemplateType = Util.GetFileType(TemplateFilePath);
				// User has typed a title if the template title was not derived from the file name
				_userProvidedTitle = Path.GetFileNameWithoutExtension(TemplateFilePath) != this.Properties.TemplateTitle;
				// With no starting name this stays null, so the unchanged-name check never
				// matches.
				_originalTemplateFilePath = TemplateFilePath;
			}

			// Both rules run once on open so the validated flags become true and the OK state
			// reflects the initial values.
			Validator.Validate(() => TemplateFilePath);
			Validator.Validate(() => TemplateTitle);
		}

		#region Private data members

		private bool _userProvidedTitle;
		private string _originalTemplateFilePath;

		private readonly IDialogService _dialogService;
		private bool _isTemplateFileNameValidated;
		private bool _isTemplateTitleValidated;

		/// <summary>
		/// Static and shared by all instances; a subclass changes the list by overriding
		/// AllowedTemplateTypes.
		/// </summary>
		private static Dictionary<FileType, string> s_allowedFileTypes = new Dictionary<FileType, string>
		{
			{ FileType.MSWordTemplateX, Res.WordTemplate }
		};

		private static ResourceAccessor _resourceAccessor = new ResourceAccessor("EvmeDex.Platform.Views.Developer", "NewTemplateViewResources");
		#endregion
	}
}
