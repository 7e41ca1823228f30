using System.Threading.Tasks;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.Utility;
using Prism.Commands;
using Prism.Events;
using System;
using System.IO;
using System.Windows;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// View model for the image field editor; the chosen file must end up directly in the workspace
	/// folder, and only its bare file name is stored in the field.
	/// </summary>
	public class InsertImageFieldVM : AdvancedFieldEditorLeafVM
	{
		public InsertImageFieldVM(IFieldProperty<string> fileNameProperty, IFieldEditorTemplateModel templateModel, IFieldCreator fieldCreator,
			IInstructionInserter instructionInserter, IAdvancedCommonFieldPropsVM commonFieldProps, IUserNotification userNotification,
			IFileManager fileManager, IFieldPropertyGovernor governor, ISelectionMonitor selectionMonitor, ISchedulerProvider schedulerProvider,
			IEventAggregator eventAggregator)
			: base(commonFieldProps, userNotification, eventAggregator)
		{
			FileName = fileNameProperty;
			_templateModel = templateModel;
			_fieldCreator = fieldCreator;
			_instructionInserter = instructionInserter;
			_fileManager = fileManager;
			this.SelectionMonitor = selectionMonitor;

			SelectImageFileCommand = new DelegateCommand(SelectImageFile);
			_fieldPropertyThrottler = new FieldPropertyThrottler(FileName, ThrottleDelay, governor, schedulerProvider);
			// Throttled changes to the file name are re-validated here, so typed edits refresh the
			// error text and Insert state as well as dialog picks.
			_fieldPropertyThrottler.ResolvedChoiceChanged += (s, e) =>
			{
				UpdateErrorState();
				UpdateCanExecuteInsert();
			};

			SubscribeToEvents();
		}

		public IFieldProperty<string> FileName { get; }

		public ISelectionMonitor SelectionMonitor { get; }

		public string ErrorText
		{
			get { return _errorText; }
			set
			{
				if (value != _errorText)
				{
					// this ensures that the HasError property only needs to be raised for property changes when
					// the error goes from false (no error) to true (there is an error) and vice-versa.
					string oldText = _errorText;
					_errorText = value;
					RaisePropertyChanged("ErrorText");
					if ((oldText == "" || _errorText == "") && oldText != _errorText)
						RaisePropertyChanged("HasError");
				}
			}
		}

		public bool HasError
		{
			get { return ErrorText != ""; }
		}

		public DelegateCommand SelectImageFileCommand { get; }

		private void SelectImageFile()
		{
			string fileName = GetFileFromUser();
			if (fileName != "")
			{
				FileName.Choice = fileName;
				UpdateErrorState();
				UpdateCanExecuteInsert();
				// When the caret is already inside an image field, a new pick rewrites that field
				// at once instead of waiting for Insert.
				if (SelectionMonitor.IsSelectionInField)
					PersistField(SelectionMonitor.SelectedField);
			}
		}

		private string GetFileFromUser()
		{
			string currentFilePath = FileName.ResolvedChoice;
			MessageBoxResult messageBoxResult;
			// Loops until a usable file is picked or the user presses Cancel on an error box; OK
			// on an error reopens the dialog at the last picked path.
			do
			{
				// Get the user to select a file.
				currentFilePath = GetFilePathFromUser(currentFilePath);
				if (currentFilePath == "")
					return "";

				// Determine if the selected file can be used or, if it must be moved to the lib folder.
				messageBoxResult = MessageBoxResult.OK;
				if (IsImageFileSelectionAllowable(currentFilePath, out messageBoxResult))
				{
					// If the file is already in the lib folder, we're done...
					if (IsPathInLibFolder(currentFilePath))
						return Path.GetFileName(currentFilePath);

					// ...otherwise, try to move the file.
					if (CopyFileToLibFolder(currentFilePath, out messageBoxResult))
						return Path.GetFileName(currentFilePath);  // The file was moved to the lib folder successfully.
				}
			} while (messageBoxResult != MessageBoxResult.Cancel);
			return "";
		}

		private string GetFilePathFromUser(string filePath)
		{
			// Allow the user to select a file using the Openfile dialog.
			OpenFileDialogRequestContext requestContext = new OpenFileDialogRequestContext(FieldEditorLocResources.SelectImageFileDialog_Title)
			{
				InitialDirectory = GetInitialDirectory(filePath),
				FileName = (filePath == "") ? "" : Path.GetFileName(filePath),
				Filter = ImageFilter
			};
			OpenFileDialogRequest.Raise(requestContext);
			if (requestContext.DialogResult == false)
				return "";
			return requestContext.FileName;
		}

		private string GetInitialDirectory(string filePath)
		{
			string initialDirectory;
			if (filePath == "")
				initialDirectory = _templateModel.WorkspaceFolderPath;
			else
				initialDirectory = Path.GetDirectoryName(filePath);
			// Path.GetDirectoryName gives an empty string for a bare file name such as "logo.png",
			// so fall back to the workspace folder.
			if (initialDirectory == "")
				initialDirectory = _templateModel.WorkspaceFolderPath;
			return initialDirectory;
		}

		private bool IsImageFileSelectionAllowable(string filePath, out MessageBoxResult messageBoxResult)
		{
			// Determine whether the selected file is a valid image file format.
			if (!HasValidFileExtension(filePath))
			{
				messageBoxResult = RequestImageFileSelectionErrorResponseFromUser(FieldEditorLocResources.InvalidImageError_InvalidFormat);
				return false;
			}

			// Determine whether the selected file exists.
			if (!_fileManager.FileExists(filePath))
			{
				messageBoxResult = RequestImageFileSelectionErrorResponseFromUser(FieldEditorLocResources.InvalidImageError_FileDoesNotExist);
				return false;
			}

			// Determine whether the selected file is a Evmedex Author docx template.
			if (IsAuthorDocxTemplate(filePath))
			{
				messageBoxResult = RequestImageFileSelectionErrorResponseFromUser(FieldEditorLocResources.InvalidImageError_FileIsEvmeDexTemplate);
				return false;
			}

			// Determine whether the file selected has the same file name as an existing workspace content file.
			if (FileCollidesWithWorkspaceContent(filePath))
			{
				messageBoxResult = RequestImageFileSelectionErrorResponseFromUser(string.Format(FieldEditorLocResources.InvalidImageError_FileAlreadyExists,Path.GetFileName(filePath)));
				return false;
			}

			messageBoxResult = MessageBoxResult.OK;
			return true;
		}

		/// <summary>
		/// Determines whether the file collides with an existing file in the content workspace.
		/// </summary>
		private bool FileCollidesWithWorkspaceContent(string filePath)
		{
			var filePathInWorkFolder = Path.Combine(_templateModel.WorkspaceFolderPath, Path.GetFileName(filePath));
			return (!PathsAreEqual(filePathInWorkFolder, filePath) && _fileManager.FileExists(filePathInWorkFolder));
		}

		private MessageBoxResult RequestImageFileSelectionErrorResponseFromUser(string error)
		{
			MessageBoxRequestContext requestContext = new MessageBoxRequestContext(error, FieldEditorLocResources.ErrorTitle)
			{
				Button = MessageBoxButton.OKCancel
			};
			ImageSelectionErrorMessageRequest.Raise(requestContext);
			return requestContext.Result;
		}

		public MessageBoxRequest ImageSelectionErrorMessageRequest { get; } = new MessageBoxRequest();

		/// <summary>
		/// Determines whether the file has a valid EvmeDex image file extenstion i.e. png, jpeg or gif.
		/// </summary>
		private bool HasValidFileExtension(string filePath)
		{
			string fileExtension = Path.GetExtension(filePath);
			foreach (string validExtension in ValidImageFileExtensions)
				if (string.Compare(fileExtension, validExtension, true) == 0)
					return true;
			return false;
		}

		/// <summary>
		///  Determines whether the file is a Evmedex Author docx template i.e. *.docx && has a *.config fie.
		/// </summary>
		private bool IsAuthorDocxTemplate(string filePath)
		{
			// A template is a .docx with a sibling config named by appending ".config" to the full
			// name, e.g. "a.docx" needs "a.docx.config".
			if (String.Compare(".docx", Path.GetExtension(filePath), true) != 0)
				return false;
			return _fileManager.FileExists(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(filePath) + ".config"));
		}

		/// <summary>
		/// Determines whether the supplied file is already in the lib folder.
		/// </summary>
		private bool IsPathInLibFolder(string filePath)
		{
			var fileFolder = Path.GetDirectoryName(filePath);
			var libFolder = _templateModel.WorkspaceFolderPath;
			// Compares only the immediate folder; a file in a subfolder of the workspace is not
			// treated as inside it and gets copied.
			return PathsAreEqual(fileFolder, libFolder);
		}

		/// <summary>
		/// Copy the file to the lib folder.
		/// </summary>
		private bool CopyFileToLibFolder(string filePath, out MessageBoxResult messageBoxResult)
		{
			try
			{
				var libFolder = _templateModel.WorkspaceFolderPath;
				var fileName = Path.GetFileName(filePath);
				var destinationPath = Path.Combine(libFolder, fileName);

				_fileManager.Copy(filePath, destinationPath);
				messageBoxResult = MessageBoxResult.OK;
				return true;
			}
			catch (Exception e)
			{
				// Any copy failure shows its message; the user's OK or Cancel decides whether the
				// selection loop continues.
				messageBoxResult = RequestImageFileSelectionErrorResponseFromUser(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Determines if the path two string paths are equal in content.
		/// </summary>
		private bool PathsAreEqual(string path1, string path2)
		{
			// Case-insensitive text comparison only; differently written but equivalent paths
			// compare unequal.
			return path1.ToUpper() == path2.ToUpper();
		}

		public OpenFileDialogRequest OpenFileDialogRequest { get; } = new OpenFileDialogRequest();

		public override void PersistField(Field field)
		{
			// The decision tree is saved before the undo group opens, so that step is not part of
			// the undo entry.
			_fieldCreator.SaveDecisionTreeToField(field);
			try
			{
				_templateModel.BeginUndoGroup("Update INSERT IMAGE field.");
				_templateModel.UpdateFieldText(field);
			}
			catch (Exception e)
			{
				_userNotification.RaiseNotificationRequestOfException(e);
			}
			finally
			{
				// Always closes the undo group, even when updating the field text threw and the
				// user was notified.
				_templateModel.EndUndoGroup();
			}
		}

		public override void SubscribeToEvents()
		{
			_eventAggregator.SubscribeToEvent<FieldEditorRefreshEvent>(UpdateErrorState, ref _refCount);
		}

		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<FieldEditorRefreshEvent>(UpdateErrorState, ref _refCount);
		}

		public override void Update()
		{
			// nothing to do here
		}

		protected override bool CanExecuteInsert()
		{
			return _canExecuteInsert;
		}

		private void UpdateCanExecuteInsert()
		{
			// Insert availability is cached so CanExecute stays cheap; the file checks run only on
			// explicit updates.
			var cachedResult = _canExecuteInsert;
			_canExecuteInsert = CalcCanExecuteInsert();

			// We only want to call RaiseCanExecuteChanged()
			// if the result has changed from last time
			if (cachedResult != _canExecuteInsert)
			{
				InsertCommand.RaiseCanExecuteChanged();
			}
		}

		private bool CalcCanExecuteInsert()
		{
			// a selection must be made
			if (FileName.ResolvedChoice == "")
				return false;

			// No invalid file name characters are allowed
			if (FileName.ResolvedChoice.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
				return false;

			// in order to insert the chosen file needs to exist.
			var filePath = Path.Combine(_templateModel.WorkspaceFolderPath, FileName.ResolvedChoice);
			if (!_fileManager.FileExists(filePath))
				return false;

			// No invalid file extension are allowed.
			if (!HasValidFileExtension(filePath))
				return false;

			// Author Docx templates are not allowed to be inserted as Images.
			if (IsAuthorDocxTemplate(filePath))
				return false;

			return true;
		}

		private void UpdateErrorState()
		{
			var filePath = FileName.ResolvedChoice;
			// Path information is not allowed...
			if (filePath.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
			{
				ErrorText = FieldEditorLocResources.InvalidImageError_PathInfoNotAllowed;
				return;
			}
			var fileFullPath = Path.Combine(_templateModel.WorkspaceFolderPath, filePath);

			// No file chosen...
			if (filePath == "")
			{
				// An empty choice is an error only when editing an existing field; for a new field
				// it just disables Insert.
				ErrorText = SelectionMonitor.IsSelectionInField ? FieldEditorLocResources.InvalidImageError_EmptyPath : string.Empty;
				return;
			}

			// The chosen file doesn't exist...
			if (!_fileManager.FileExists(fileFullPath))
			{
				ErrorText = FieldEditorLocResources.InvalidImageError_FileDoesNotExist;
				return;
			}

			// The chosen file isn't a valid image file type.
			if (!HasValidFileExtension(fileFullPath))
			{
				ErrorText = FieldEditorLocResources.InvalidImageError_InvalidFormat;
				return;
			}

			// The chosen file is an author docx template file.
			if (IsAuthorDocxTemplate(fileFullPath))
				ErrorText = FieldEditorLocResources.InvalidImageError_FileIsEvmeDexTemplate;
			else
				ErrorText = "";
		}

		protected override Task ExecuteInsert()
		{
			// The cast assumes this creator produces image fields.
			var field = (InsertFileImageField)_fieldCreator.CreateEmptyField(_templateModel.NewFieldId());
			_fieldCreator.SaveDecisionTreeToField(field);
			_templateModel.BeginUndoGroup("Insert image file field.");
			try
			{
				// Programmatic selection changes are bracketed so selection listeners can ignore
				// the caret moves made during insertion.
				_templateModel.BeginProgSelChange();
				try
				{
					_instructionInserter.InsertMergeTemplateField(field);
				}
				finally
				{
					_templateModel.EndProgSelChange();
				}
			}
			finally
			{
				_templateModel.EndUndoGroup();
			}
			return Task.CompletedTask;
		}

		#region Private Fields
		/// <summary>
		/// Filter pairs are label|pattern; the .docx entry must stay in step with
		/// ValidImageFileExtensions.
		/// </summary>
		private const string ImageFilter = "Supported images|*.jpg;*.png;*.gif|Image with layout|*.docx|JPEG|*.jpg|PNG|*.png|GIF|*.gif|All files|*.*";
		private string[] ValidImageFileExtensions = { ".jpg", ".png", ".gif", ".docx"};
		private IFieldEditorTemplateModel _templateModel;
		private IFieldCreator _fieldCreator;
		private IInstructionInserter _instructionInserter;
		private IFileManager _fileManager;
		private bool _canExecuteInsert;
		private string _errorText = "";
		private FieldPropertyThrottler _fieldPropertyThrottler;

		/// <summary>
		/// Milliseconds of idle time before a typed file name is resolved and validated.
		/// </summary>
		public const int ThrottleDelay = 500;
		#endregion
	}
}
