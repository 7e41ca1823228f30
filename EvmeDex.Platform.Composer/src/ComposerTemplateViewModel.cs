using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Triggers;

namespace EvmeDex.Platform.Composer
{
	/// <summary>Textual template editing, common code (no UI dependency).</summary>
	internal abstract class ComposerTemplateViewModel : TemplateViewModelBase<ITemplateModel>
	{
		internal ComposerTemplateViewModel(IContentRepository contentRepository, ITemplateModel model, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService,
			IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IComposerCreateTemplateService createTemplateService, IEditTemplateService editTemplateService,
			ITemplateTranslationService templateTranslationService, ITestBrowserService testBrowserService) :
			base(dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, contentRepository, model, eventAggregator, editTemplateService, templateTranslationService, testBrowserService)
		{
			Logger.Log.OpeningComposerTemplate(Model.TemplateFilePath);

			Model.TemplateRepositoryContext.TemplateProperties.Changed += TemplateProperties_Changed;
			Model.TemplateRepositoryContext.Changed += TemplateRepositoryContext_Changed;
			Model.TemplateRepositoryContext.ComponentCollectionChanged += TemplateRepositoryContext_ComponentCollectionChanged;
			Model.IsReadOnlyChanged += Model_IsReadOnlyChanged;

			// Checked at construction so that creating an inserted template cannot fail later on a
			// null service.
			CreateTemplateService = createTemplateService ?? throw new ArgumentNullException(nameof(createTemplateService));

			// Initialize commands
			this.SaveTemplateCommand = new DelegateCommand(this.SaveTemplate, this.CanSaveTemplate);
			this.UndoCommand = new DelegateCommand(this.Undo, this.CanUndo);
			this.RedoCommand = new DelegateCommand(this.Redo, this.CanRedo);
			this.GotoWorkspaceCommand = new DelegateCommand(this.GotoWorkspace);
			this.TestCommand = new DelegateCommand(this.Test, this.CanTest);
			this.ShowComponentStudioCommand = new DelegateCommand(this.ShowComponentStudio);
			this.EditTemplatePropertiesCommand = new DelegateCommand(() => this.EditTemplateProperties());
			this.ClosingCommand = new DelegateCommand<CancelEventArgs>(this.Closing);
			this.ExitCommand = new DelegateCommand(this.Exit);
			this.OpenCommand = new DelegateCommand(this.Open);
			this.ShowHelpCommand = new DelegateCommand(this.ShowHelp);
			this.ShowAboutCommand = new DelegateCommand(this.ShowAbout);
			this.SuggestFeaturesCommand = new DelegateCommand(this.SuggestFeatures);

			SaveFileDialogRequest = new SaveFileDialogRequest();
			CloseWindowRequest = new CloseWindowRequest();
			OpenFileDialogRequest = new OpenFileDialogRequest();

			SubscribeToEvents();
		}

		#region Properties

		/// <summary>The title of the application.</summary>
		public string MainWindowTitle => Properties.Resources.MainWindowTitle;

		/// <summary>The combined name of the current document and the Composer window.</summary>
		public string WindowTitle
		{
			get
			{
				var applicationTitle = Properties.Resources.MainWindowTitle;
				var documentName = Path.GetFileName(Model.TemplateRepositoryContext.FilePath);
				var readOnlyText = s_resourceAccessor.GetLocalizedString("TemplateWindowTitle_ReadOnlyText");

				// The read-only marker sits between the file name and the application title, for
				// example "Letter.ttx (Read Only) - Composer".
				return Model.IsReadOnly ? documentName + " " + readOnlyText + " - " + applicationTitle : documentName + " - " + applicationTitle;
			}
		}

		/// <summary>The name of the current file being edited.</summary>
		public string DocumentName
		{
			get
			{
				string documentName = Path.GetFileName(Model.TemplateRepositoryContext.FilePath);
				string readOnlyText = s_resourceAccessor.GetLocalizedString("TemplateWindowTitle_ReadOnlyText");

				// GetFileName returns null for a null path. In the editable case that becomes an
				// empty string so bindings never get null.
				return Model.IsReadOnly ? documentName + " " + readOnlyText : documentName ?? "";
			}
		}
		public SaveFileDialogRequest SaveFileDialogRequest { get; private set; }
		public CloseWindowRequest CloseWindowRequest { get; private set; }
		public OpenFileDialogRequest OpenFileDialogRequest { get; private set; }

		public DelegateCommand SaveTemplateCommand { get; private set; }
		public DelegateCommand UndoCommand { get; private set; }
		public DelegateCommand RedoCommand { get; private set; }
		public DelegateCommand GotoWorkspaceCommand { get; private set; }
		public DelegateCommand TestCommand { get; private set; }
		public DelegateCommand ShowComponentStudioCommand { get; private set; }
		public DelegateCommand EditTemplatePropertiesCommand { get; private set; }
		public DelegateCommand<CancelEventArgs> ClosingCommand { get; private set; }
		public DelegateCommand ExitCommand { get; private set; }
		public DelegateCommand OpenCommand { get; private set; }
		public DelegateCommand ShowHelpCommand { get; private set; }
		public DelegateCommand SuggestFeaturesCommand { get; private set; }
		public DelegateCommand ShowAboutCommand { get; }
		#endregion

		#region event subscription

		/// <summary>Subscribe to all events in this View Model.  This is typically called by the constructor.  Don't forget 
		/// to be sure the events are unsubscribed before disposing of this object!</summary>
		public override void SubscribeToEvents()
		{
			// Each subscription updates _refCount by reference. UnSubscribeFromEvents removes the
			// same six handlers so the count stays balanced.
			_eventAggregator.SubscribeToEvent<CreateInsertedTemplateEvent, CreateInsertedTemplateEventParam>(this.CreateInsertedTemplate, ref _refCount);
			_eventAggregator.SubscribeToEvent<EditTemplateEvent, string>(this.EditTemplate, ref _refCount);
			_eventAggregator.SubscribeToEvent<EditTemplatePropertiesEvent, string>(this.EditTemplatePropertiesForPath, ref _refCount);
			_eventAggregator.SubscribeToEvent<ActivateComponentStudioEvent, string>(this.ShowComponentStudio, ref _refCount);
			_eventAggregator.SubscribeToEvent<GoToErrorLocationEvent, ParserStackEntry>(this.InProcessGoToErrorLocation, ref _refCount);
			_eventAggregator.SubscribeToEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref _refCount);

			// TrackingDatabaseManager.Instance is a static singleton, so this handler keeps the
			// view model alive until it is removed in UnSubscribeFromEvents.
			TrackingDatabaseManager.Instance.WorkspaceUpdated += WorkspaceUpdated;

			Model.TemplateRepositoryContext.TemplateProperties.Changed += TemplateProperties_Changed;
			Model.TemplateRepositoryContext.Changed += TemplateRepositoryContext_Changed;
			Model.TemplateRepositoryContext.ComponentCollectionChanged += TemplateRepositoryContext_ComponentCollectionChanged;
			Model.IsReadOnlyChanged += Model_IsReadOnlyChanged;

			base.SubscribeToEvents();
		}

		/// <summary>Unsubscribe from all events in this View Model.  This is typically called by the Dispose method.</summary>
		public override void UnSubscribeFromEvents()
		{
			_eventAggregator.UnSubscribeFromEvent<CreateInsertedTemplateEvent, CreateInsertedTemplateEventParam>(this.CreateInsertedTemplate, ref _refCount);
			_eventAggregator.UnSubscribeFromEvent<EditTemplateEvent, string>(this.EditTemplate, ref _refCount);
			_eventAggregator.UnSubscribeFromEvent<EditTemplatePropertiesEvent, string>(this.EditTemplatePropertiesForPath, ref _refCount);
			_eventAggregator.UnSubscribeFromEvent<ActivateComponentStudioEvent, string>(this.ShowComponentStudio, ref _refCount);
			_eventAggregator.UnSubscribeFromEvent<GoToErrorLocationEvent, ParserStackEntry>(this.InProcessGoToErrorLocation, ref _refCount);
			_eventAggregator.UnSubscribeFromEvent<DisplayTranslationErrorEvent, string>(this.DisplayTranslationError, ref _refCount);

			TrackingDatabaseManager.Instance.WorkspaceUpdated -= WorkspaceUpdated;

			Model.TemplateRepositoryContext.TemplateProperties.Changed -= TemplateProperties_Changed;
			Model.TemplateRepositoryContext.Changed -= TemplateRepositoryContext_Changed;
			Model.TemplateRepositoryContext.ComponentCollectionChanged -= TemplateRepositoryContext_ComponentCollectionChanged;
			Model.IsReadOnlyChanged -= Model_IsReadOnlyChanged;

			base.UnSubscribeFromEvents();
		}
		#endregion

		#region Event Aggregator Event Handlers

		/// <summary>
		/// The running task is handed back through the event parameter rather than awaited here.
		/// Errors inside CreateInsertedTemplateAsync are caught and shown there, so the caller's
		/// task normally completes without faulting.
		/// </summary>
		private void CreateInsertedTemplate(CreateInsertedTemplateEventParam eventParam)
		{
			// Use the event parameter to transmit back a running task.  This is to facilitate async/await from the callers.
			eventParam.CreationTask = CreateInsertedTemplateAsync(Path.GetDirectoryName(eventParam.TemplateFilePath),
				Path.GetFileName(eventParam.TemplateFilePath), eventParam.Title, eventParam.Description,
				eventParam.RangeStart, eventParam.RangeEnd);
		}

		/// <summary>
		/// The range is given as start and end offsets into this model's text. That text is taken
		/// out of this model and becomes the body of the new template.
		/// </summary>
		private async Task CreateInsertedTemplateAsync(string workspaceFolderPath, string templateFileName, string title, string description, int rangeStart, int rangeEnd)
		{
			bool backgroundTranslationBlocked = false;

			try
			{
				// Block Background Translation for this template and do a final flush out in case it is enqueued.
				await CreateTemplateService.BlockBackgroundTranslationAsync(workspaceFolderPath, templateFileName);
				// The flag is set only after blocking succeeds, so the finally block re-allows
				// background translation only for a template this call actually blocked. If
				// blocking throws, allow is never called.
				backgroundTranslationBlocked = true;

				// Gather initial properties from our own instance since most are shared from the new template.
				TemplateProperties destinationTemplateProperties = new TemplateProperties
				{
					TemplateTitle = title,
					TemplateDescription = description
				};

				// PointedToCmp and AuxiliaryTemplateOnly are assigned after
				// SetInitialTemplateProps, so any value it gives them is replaced by these.
				destinationTemplateProperties.SetInitialTemplateProps(FileType.PlainTextTemplate);
				// The new template shares this template's component pointer, so both use the same
				// component set.
				destinationTemplateProperties.PointedToCmp = Model.TemplateRepositoryContext.TemplateProperties.PointedToCmp;
				destinationTemplateProperties.AuxiliaryTemplateOnly = true;

				// Create inserted template in another process
				await CreateTemplateService.CreateInsertedTemplateAsync(workspaceFolderPath, templateFileName, destinationTemplateProperties,
					// Use the caller's handle to this model so as not to reset it's undo/redo.  This also removes the original source text.
					Model as PlainTextTemplateModel,
					rangeStart, rangeEnd);

				// Add the new template file into the workspace.
				EventAggregator.GetEvent<UpdateTemplatesListEvent>().Publish(true);
			}
			catch (Exception ex)
			{
				// Tell where the file was and why it failed.
				Logger.Log.Exception(ex);

				// Format arguments: {0} is the full path of the new template and {1} is the error
				// text.
				MessageBoxRequest.Raise(
					new MessageBoxRequestContext(string.Format(s_resourceAccessor.GetLocalizedString("CreateTemplateError"), Path.Combine(workspaceFolderPath, templateFileName), ex.Message))
					{
						Button = MessageBoxButton.OK,
						Image = MessageBoxImage.Hand
					});
			}
			finally
			{
				// Runs whether creation succeeded or failed, so a failed creation does not leave
				// the template blocked.
				if (backgroundTranslationBlocked)
				{
					// Allow Background Translation for this template.
					await CreateTemplateService.AllowBackgroundTranslationAsync(workspaceFolderPath, templateFileName);
				}
			}
		}

		/// <summary>Edit the specified template contained in the current workspace.</summary>
		/// <param name="templateFilePath">Path to the file to edit or open</param>
		private async Task EditTemplateAsync(string templateFilePath)
		{
			// A blank path is rejected before the try block, so this exception is not turned into
			// a message box.
			if (String.IsNullOrWhiteSpace(templateFilePath))
				throw new ArgumentException(nameof(templateFilePath));

			try
			{
				// IpcProcessTerminatedException is swallowed below, so the editor process ending
				// is not reported as an error.
				await EditTemplateService.EditTemplateAsync(templateFilePath);
			}
			catch (IpcProcessTerminatedException) { }	// Ignore
			catch (Exception ex)
			{
				// EditTemplateError
				Logger.Log.Exception(ex);

				// EditTemplateError
				MessageBoxRequest.Raise(
					new MessageBoxRequestContext(string.Format(s_resourceAccessor.GetLocalizedString("EditTemplateError"), templateFilePath, ex.Message))
					{
						Button = MessageBoxButton.OK,
						Image = MessageBoxImage.Hand
					});
			}
		}

		/// <summary>
		/// Async void so it can serve as an event-aggregator handler. The call is fire-and-forget,
		/// and errors are handled inside EditTemplateAsync.
		/// </summary>
		private async void EditTemplate(string templateFilePath)
		{
			await EditTemplateAsync(templateFilePath);
		}

		private void WorkspaceUpdated(object sender, WorkspaceUpdatedEventArgs e)
		{
			// If the workspace that got updated is the containing workspace for this template, refresh
			// the list of templates in the workspace.
			if (Path.GetDirectoryName(Model.TemplateFilePath).Equals(e.WorkspaceFolderPath, StringComparison.OrdinalIgnoreCase))
				EventAggregator.GetEvent<UpdateTemplatesListEvent>().Publish(true);
		}

		/// <summary>Composer cannot go to a template parse error.  It compiles whole templates.  Intercept any such attempts politely.</summary>
		/// <param name="parserStackEntry"></param>
		protected override void GoToTextTemplateErrorLocation(TextTemplateParserStackEntry parserStackEntry)
		{
			// Throws instead of navigating. A caller that routes a parse-error location here must
			// be ready for InvalidOperationException.
			throw new InvalidOperationException("Cannot navigate to a template parse error in Composer.");
		}

		/// <summary>Composer cannot go to a template parse error.  It compiles whole templates.  Intercept any such attempts politely.</summary>
		/// <param name="parserStackEntry"></param>
		protected override void GoToFormTemplateErrorLocation(GraphicalTemplateParserStackEntry parserStackEntry)
		{
			throw new InvalidOperationException("Cannot navigate to a template parse error in Composer.");
		}
		#endregion

		#region Template View Model Command Handlers

		protected override void Dispose(bool disposing)
		{
			// Closing calls Dispose, and Dispose may be called again later. This guard makes
			// repeated calls do nothing.
			if (_disposed)
				return;

			if (disposing)
			{
				Logger.Log.ClosingComposerTemplate(Model.TemplateFilePath);
			}

			base.Dispose(disposing);
		}

		/// <summary>Invoked when template properties have changed.</summary>
		protected virtual void TemplateProperties_Changed(object sender, EventArgs e)
		{
			// Property edits can change IsModified, so Save's enabled state is checked again.
			this.SaveTemplateCommand.RaiseCanExecuteChanged();
		}
		#endregion

		#region Private Members

		/// <summary>
		/// Shared by every instance, so all Composer windows read localized strings from the same
		/// resource set.
		/// </summary>
		private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("IntakeEditorViewResources");

		/// <summary>Create the new template service</summary>
		IComposerCreateTemplateService CreateTemplateService { get; }

		void TemplateRepositoryContext_Changed(object sender, EventArgs e)
		{
			SaveTemplateCommand.RaiseCanExecuteChanged();
		}

		/// <summary>Invoked when the component collection in the template repository has changed.  Specific to Composer and Format Designer.</summary>
		protected virtual void TemplateRepositoryContext_ComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e)
		{
			SaveTemplateCommand.RaiseCanExecuteChanged();
		}

		/// <summary>Invoked then model readonly state has changed.</summary>
		private void Model_IsReadOnlyChanged(object sender, EventArgs e)
		{
			// Ensure that the window title bar reflects the read only state.
			RaisePropertyChanged(nameof(this.DocumentName));
			// DocumentName and WindowTitle are computed properties, so bindings refresh only when
			// notified here.
			RaisePropertyChanged(nameof(this.WindowTitle));
		}

		/// <summary>Determines whether the template can be saved, based on the current state.</summary>
		protected virtual bool CanSaveTemplate()
		{
			// Checking _disposed keeps Save disabled after the window has closed, even if the
			// repository still reports changes.
			return !_disposed && Model.TemplateRepositoryContext.IsModified;
		}

		/// <summary>Invoked when a template has been prepared for testing or packaging.  Text and form template viewmodels use this to
		/// refresh commands they share.</summary>
		protected override void OnInTestPreparationChanged()
		{
			base.OnInTestPreparationChanged();

			// Ensures that these commands execution status is synced up
			// after acquiring the preparation state.
			this.TestCommand.RaiseCanExecuteChanged();
		}

		/// <summary>Saves the current template file and all other flagged text files</summary>
		private async void SaveTemplate()
		{
			try
			{
				// Gather throttled messages in bulk
				SendThrottledComponentDataRequestedEvent();

				// Throttled component data is flushed first, so those pending changes are part of
				// what gets saved.
				await Model.SaveTemplateAndRelatedFilesAsync();
			}
			catch (ComponentFileSaveException ex)
			{
				// Display appropriate error message along with the path to the recovery component file that was saved
				Logger.Log.Exception(ex);
				// The recovery file is written only for component save failures. Its path is shown
				// to the user so the unsaved component data can be found.
				string outputPath = Model.WriteRecoveryComponentFile();

				// SaveTemplateError
				MessageBoxRequest.Raise(
					new MessageBoxRequestContext(string.Format(s_resourceAccessor.GetLocalizedString("SaveTemplateErrorWithRecovery"), ex.Message, outputPath))
					{
						Button = MessageBoxButton.OK,
						Image = MessageBoxImage.Hand
					});
			}
			catch (Exception ex)
			{
				DisplayModalErrorMessage(s_resourceAccessor.GetLocalizedString("SaveTemplateError"), ex);
			}
			finally
			{
				// Runs after both success and failure, because IsModified may have changed and
				// Save's enabled state must follow it.
				SaveTemplateCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>Undoes last change made</summary>
		protected virtual void Undo()
		{
		}

		/// <summary>Determines whether last change made can be undone, based on the current state.</summary>
		protected virtual bool CanUndo()
		{
			return false;
		}

		/// <summary>Invokes redo of previously undone change</summary>
		protected virtual void Redo()
		{
		}

		/// <summary>Determines whether previous undone change can be redone based on the current state.</summary>
		protected virtual bool CanRedo()
		{
			return false;
		}

		/// <summary>Invokes the GotoWorkspace pop-up window notification</summary>
		private async void GotoWorkspace()
		{
			try
			{
				await OpenWorkspaceAsync();
			}
			catch (IpcProcessTerminatedException) { }	// Ignore

			catch (Exception ex)
			{
				DisplayModalErrorMessage(
					s_resourceAccessor.GetLocalizedString("GoToWorkspaceError"), ex);
			}
		}

		/// <summary>Determines whether the test can be invoked, based on the current state.</summary>
		private bool CanTest()
		{
			// Test stays disabled while a preparation is in progress. OnInTestPreparationChanged
			// re-raises CanExecuteChanged so this value is read again.
			return !InTestPreparation;
		}

		/// <summary>
		/// Invokes the Test command from Composer as opposed to the initial default constructor call with no paramaters.
		/// </summary>
		private async void Test()
		{
			Logger.Log.Debug(SubSystem.ComposerProcess, "Show Test Assemble Window");

			try
			{
				await TestAsync();
			}

			catch (IpcProcessTerminatedException) { }	// Ignore
			catch (OperationCanceledException) { }		// Test preparation was canceled.
			catch (ComponentFileSaveException ex)
			{
				// Display appropriate error message along with the path to the recovery component file that was saved
				Logger.Log.Exception(ex);
				// Same recovery handling as SaveTemplate, because testing saves the template first
				// and can hit the same component save failure.
				string outputPath = Model.WriteRecoveryComponentFile();

				// SaveTemplateError
				MessageBoxRequest.Raise(
					new MessageBoxRequestContext(string.Format(s_resourceAccessor.GetLocalizedString("SaveTemplateErrorWithRecovery"), ex.Message, outputPath))
					{
						Button = MessageBoxButton.OK,
						Image = MessageBoxImage.Hand
					});
			}
			catch (Exception ex)
			{
				DisplayModalErrorMessage(
					s_resourceAccessor.GetLocalizedString("TestInterviewError"), ex);
			}
		}

		/// <summary>Begin editing the current component set.</summary>
		protected virtual void ShowComponentStudio()
		{
			base.ShowComponentStudio();
		}

		protected override string ApplicationName => s_resourceAccessor.GetLocalizedString("ApplicationName");

		/// <summary>Invoked when the window is closing; prompts to save pending changes.</summary>
		private void Closing(CancelEventArgs e)
		{
			// The prompt appears only when there are unsaved changes and the model is not
			// disposed. Otherwise the window closes straight away.
			if (CanSaveTemplate())
			{
				// prompt them to save
				string saveChangesPrompt = string.Format(s_resourceAccessor.GetLocalizedString("SaveChangesPrompt"), TemplateFilePath);
				MessageBoxRequest.Raise(
					new MessageBoxRequestContext(saveChangesPrompt, ApplicationName)
					{
						// SaveChangesPrompt
						Button = MessageBoxButton.YesNoCancel
					}, (MessageBoxRequestContext request) =>
					{
						if (request.Result == MessageBoxResult.Yes)
						{
							try
							{
								// The synchronous save is used here because the closing handler
								// must finish, and decide e.Cancel, before it returns. An awaited
								// save would finish only after the close had already been decided.
								Model.SaveTemplateAndRelatedFiles();
							}
							catch (ComponentFileSaveException ex)
							{
								// Display appropriate error message along with the path to the recovery component file that was saved
								Logger.Log.Exception(ex);
								string outputPath = Model.WriteRecoveryComponentFile();

								// SaveTemplateError
								MessageBoxRequest.Raise(
									new MessageBoxRequestContext(string.Format(s_resourceAccessor.GetLocalizedString("SaveTemplateErrorWithRecovery"), ex.Message, outputPath))
									{
										Button = MessageBoxButton.OK,
										Image = MessageBoxImage.Hand
									});
							}
							catch (Exception ex)
							{
								DisplayModalErrorMessage(s_resourceAccessor.GetLocalizedString("SaveTemplateError"), ex);
								e.Cancel = true;
							}
						}
						else if (request.Result == MessageBoxResult.Cancel)
						{
							// Cancel keeps the window open. No closes it without saving.
							e.Cancel = true;
						}
					});
			}

			// When the close goes ahead, this view model disposes what it created, including the
			// template model. Nothing may touch the model after this.
			if (!e.Cancel)
			{
				//This View Model is responsible for disposing of anything it creates, which is a Template Model currently.
				Dispose();
			}
		}

		/// <summary>Invokes the Exit command</summary>
		private void Exit()
		{
			// Close the outer window which effectively performs the Exit.
			CloseWindowRequest.Raise();
		}

		/// <summary>Invokes the Open command, displaying an Open File dialog box to the user.</summary>
		private void Open()
		{
			// The default extension matches the first filter entry.
			string defaultExt = ".hdint";

			List<string> filters = new List<string>
			{
				s_resourceAccessor.GetLocalizedString("AnswerIntakes") + "|*.hdint",
				s_resourceAccessor.GetLocalizedString("PlainTextTemplates") + "|*.ttx",
				s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*"
			};

			// The labels and patterns join into the dialog's pairs format, for example "Answer
			// intakes|*.hdint|Plain text templates|*.ttx|All files|*.*".
			string filterString = string.Join("|", filters);

			OpenFileDialogRequestContext context = new OpenFileDialogRequestContext(s_resourceAccessor.GetLocalizedString("ChooseTemplatePrompt"))
			{
				AddExtension = false,
				CheckFileExists = true,
				CheckPathExists = true,
				DereferenceLinks = true,
				DefaultExt = defaultExt,
				Filter = filterString,
				FilterIndex = 0,
				ValidateNames = true,
				Multiselect = false,
				ShowReadOnly = true,
				InitialDirectory = Path.GetDirectoryName(Model.TemplateFilePath),
			};

			OpenFileDialogRequest.Raise(context);

			// Nothing happens if the dialog is cancelled. A chosen file is opened through the same
			// path as EditTemplateEvent.
			if (context.DialogResult)
			{
				// Fire-and-forget. Open returns before editing starts, and errors are reported by
				// EditTemplateAsync.
				EditTemplate(context.FileName);
			}
		}

		private void ShowHelp()
		{
			HelpFileHelper.ShowHelp(HDHelp.Composer_Main);
		}

		private void SuggestFeatures()
		{
			HelpFileHelper.SuggestFeatures();
		}

		private void ShowAbout()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			BitmapFrame bmp = BitmapFrame.Create(new Uri(@"pack://application:,,,/Images/HD6_256.ico", UriKind.RelativeOrAbsolute));

			AboutDialogInteractionRequest request = new AboutDialogInteractionRequest(s_resourceAccessor.GetLocalizedString("AboutDialog_Title"), assembly)
			{
				DisplayName = ApplicationName,
				DisplayIcon = bmp,
			};

			// The About dialog returns nothing that needs handling, so the callback is empty.
			_dialogService.ShowNotification("AboutDialogView", request, r => { });
		}

		/// <summary>Display an error message dialog box for the given exception.</summary>
		/// <param name="errorMessageFormat">Error message header</param>
		/// <param name="ex">Exception containing error message and stack trace</param>
		private void DisplayModalErrorMessage(String errorMessageFormat, Exception ex)
		{
			string montageExceptionMessage;

			// A fault carrying ExceptionDetail comes from a WCF service. Its detail holds the
			// remote exception type and message, which say more than the fault's own message.
			if (ex is FaultException<ExceptionDetail> fe)
			{
				Logger.Log.FaultException(fe.Detail.Type, fe.Detail.Message, fe.Detail.StackTrace);
				montageExceptionMessage = "Exception type: " + fe.Detail.Type.ToString() + "\nError message: " + fe.Detail.Message;
			}
			else
			{
				Logger.Log.Exception(ex);
				montageExceptionMessage = ex.Message;
			}

			// errorMessageFormat must contain a {0} placeholder, which receives the exception text
			// built above.
			MessageBoxRequest.Raise(
				new MessageBoxRequestContext(string.Format(errorMessageFormat, montageExceptionMessage), ApplicationName)
				{
					Button = MessageBoxButton.OK,
					Image = MessageBoxImage.Hand
				});
		}
		#endregion
	}
}
