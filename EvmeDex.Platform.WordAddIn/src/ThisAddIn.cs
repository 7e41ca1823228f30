// The add-in's host item: its start and stop, the services and licence state that the add-in's classes use, the
// template views it opens for Word's documents (one per template, only while licensed), the Word-side IPC requests,
// and the COM object other programs reach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvmeDex.Licensing.Client;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Word = Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	public sealed partial class ThisAddIn
	{
		EvmeDex.Licensing.Client.Licensing _licensing;
		bool _isLicenseValid;

		internal Dispatcher UIDispatcher { get; private set; }
		internal IContentRepository ContentRepository { get; private set; }
		IDialogService _dialogService;
		internal IWordCreateTemplateService CreateTemplateService { get; private set; }
		internal IEditTemplateService EditTemplateService { get; private set; }
		internal IMergeTextService MergeTextService { get; private set; }
		internal IAdvancedMergeFieldService AdvancedMergeFieldService { get; private set; }
		internal IComponentManagementService ComponentManagementService { get; private set; }
		internal ITemplateTranslationService TemplateTranslationService { get; private set; }
		internal ITestBrowserService TestBrowserService { get; private set; }
		internal Uri BaseWebServiceUrl { get; private set; }

		internal bool IsLicenseValid => _isLicenseValid;

		/// <summary>The active document, or null when none is open.</summary>
		internal Word.Document ActiveDocument => Application.Documents.Count > 0 ? Application.ActiveDocument : null;

		internal event EventHandler LicenseChanged;
		internal event EventHandler<ActiveTemplateChangedEventArgs> ActiveTemplateChanged;

		partial void InternalStartup()
		{
			this.Startup += new EventHandler(ThisAddIn_Startup);
			this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
		}

		void ThisAddIn_Startup(object sender, EventArgs e)
		{
			UIDispatcher = Dispatcher.CurrentDispatcher;

			_licensing = new EvmeDex.Licensing.Client.Licensing(ProductType.EvmeDexAuthor);
			_isLicenseValid = _licensing.IsLicenseValid(out _);

			ContentRepository = new FileSystemContentRepository();
			CreateTemplateService = new WordCreateTemplateService();
			EditTemplateService = new WordEditTemplateService();
			MergeTextService = new MergeTextService();
			AdvancedMergeFieldService = new AdvancedMergeFieldService();
			ComponentManagementService = new ComponentManagementService();
			TemplateTranslationService = new TemplateTranslationService(ContentRepository);
			TestBrowserService = new TestBrowserService();
			SourceControlResolver.LoadPlugins();

			IpcListener.Start();
			RegisterIpcHandlers(true);
			TrackingDatabaseManager.RegisterIpcListener(UIDispatcher);

			Application.DocumentOpen += Application_DocumentOpen;
			Application.WindowActivate += Application_WindowActivate;
		}

		void ThisAddIn_Shutdown(object sender, EventArgs e)
		{
			Application.DocumentOpen -= Application_DocumentOpen;
			Application.WindowActivate -= Application_WindowActivate;

			TrackingDatabaseManager.UnregisterIpcListener();
			RegisterIpcHandlers(false);
			IpcListener.Stop();

			(CreateTemplateService as IDisposable)?.Dispose();
			(TemplateTranslationService as IDisposable)?.Dispose();
			(TestBrowserService as IDisposable)?.Dispose();
			ContentRepository?.Dispose();
		}

		/// <summary>The add-in's dialog service, made when first asked for (its dialogs are WPF views).</summary>
		internal IDialogService DialogService => _dialogService ?? (_dialogService = CreateDialogService());

		/// <summary>
		/// The add-in's dialogs, under the names its template views, their view models and the editors of EvmeDex.Platform.Views.Developer they host
		/// show them by (the view's type name, as EvmeDex.Platform.Views.Developer's RegisterDialogs registers them for the programs).
		/// </summary>
		DialogService CreateDialogService()
		{
			var dialogService = new DialogService();
			// EvmeDex.Platform.Views.Developer's components pane and script editor show their dialogs through this when no Prism container is set (as here).
			WordAddInDialogServiceSingleton.Instance = dialogService;
			// No container here: TemplatePropertiesView's AutoWireViewModel would make its view model with a parameterless constructor.
			ViewModelLocationProvider.SetDefaultViewModelFactory(type => type == typeof(TemplatePropertiesViewModel)
				? new TemplatePropertiesViewModel(dialogService, new ComponentEnumerationService()) : Activator.CreateInstance(type));
			void Register<TView>(Func<TView> view, Func<IDialogAware> viewModel) where TView : System.Windows.FrameworkElement
				=> dialogService.RegisterDialog(view, viewModel, typeof(TView).Name);
			Register(() => new NewTemplateView(), () => new NewTemplateViewModel(dialogService));
			Register(() => new TemplatePropertiesView(), () => new TemplatePropertiesViewModel(dialogService, new ComponentEnumerationService()));
			Register(() => new FieldAppearanceView(), () => new FieldAppearanceViewModel());
			Register(() => new WaitDialogView(), () => new WaitDialogViewModel());
			Register(() => new AboutDialogView(), () => new AboutDialogViewModel());
			Register(() => new ConfirmationView(), () => new ConfirmationViewModel());
			Register(() => new SaveComponentsView(), () => new SaveComponentsViewModel());
			Register(() => new FindInComponentsView(), () => new FindInComponentsViewModel());
			Register(() => new ComponentFilePropertiesView(), () => new ComponentFilePropertiesViewModel());
			Register(() => new CreateNewComponentView(), () => new CreateNewComponentViewModel());
			Register(() => new RenameComponentsView(), () => new RenameComponentsViewModel());
			Register(() => new RenameComponentsProgressView(), () => new RenameComponentsProgressViewModel());
			Register(() => new ConfirmLinkedDialogChangeView(), () => new ConfirmLinkedDialogChangeViewModel());
			Register(() => new CreateFixedTableColumnView(), () => new CreateFixedTableColumnViewModel());
			Register(() => new RenameLocalView(), () => new RenameLocalVM());
			Register(() => new CreateNewLocalView(), () => new CreateNewLocalViewModel());
			Register(() => new GoToLineNumberView(), () => new GoToLineNumberViewModel());
			Register(() => new DirectFieldEditorView(), () => new DirectFieldEditorViewModel());
			Register(() => new SelectNewComponentTypeView(), () => new SelectNewComponentTypeViewModel());
			Register(() => new DeleteComponentsView(), () => new DeleteComponentsViewModel());
			Register(() => new PopOutExpressionEditorView(), () => new PopOutExpressionEditorViewModel(dialogService, MergeTextService, AdvancedMergeFieldService, ComponentManagementService));
			Register(() => new ModalComponentEditorView(), () => new ModalComponentEditorViewModel(dialogService, MergeTextService, AdvancedMergeFieldService, ComponentManagementService));
			Register(() => new MessageBoxView(), () => new MessageBoxViewModel());
			Register(() => new DeleteSingleComponentView(), () => new DeleteSingleComponentViewModel());
			Register(() => new EvmeDex.Platform.Views.Options.OptionsView(), () => new EvmeDex.Platform.Views.Options.OptionsViewModel()); // Component Studio's Options
			return dialogService;
		}

		protected override object RequestComAddInAutomationService() => new AddInComAPI(this);

		#region Documents and template views

		/// <summary>A template of this version opened in Word gets its template view (task panes, view model).</summary>
		void Application_DocumentOpen(Word.Document doc)
		{
			if (_isLicenseValid && IsEvmeDex12Template(doc))
				UIDispatcher.InvokeAsync(async () =>
				{
					try
					{
						await OpenTemplateView(doc);
					}
					catch (Exception ex)
					{
						Logger.Log.Exception(ex);
						System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.EditTemplateError, doc.FullName, ex.Message), Properties.Resources.ApplicationName);
					}
				});
		}

		void Application_WindowActivate(Word.Document doc, Word.Window wn)
		{
			var view = WordTemplateView.GetTemplateView(doc.FullName);
			view?.ViewSetToForeground(); // a field-appearance notice kept for when its window comes forward
			ActiveTemplateChanged?.Invoke(this, new ActiveTemplateChangedEventArgs(view));
		}

		/// <summary>Template views being made, by template path (on the UI thread).</summary>
		readonly Dictionary<string, Task> _openingTemplateViews = new Dictionary<string, Task>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Makes the document's template view, none while unlicensed: one per template path, however the open began (a
		/// view made or being made is awaited). Once it is made the ribbon hears of the active document's view.
		/// </summary>
		async Task OpenTemplateView(Word.Document doc, string localTemplateFilePath = null)
		{
			if (!_isLicenseValid)
				return;
			var path = TemplatePath(doc, null, localTemplateFilePath);
			if (!_openingTemplateViews.TryGetValue(path, out var opening))
			{
				if (WordTemplateView.GetTemplateView(path) != null)
					return;
				_openingTemplateViews.Add(path, opening = WordTemplateView.CreateTemplateView(doc, ContentRepository, DialogService, MergeTextService,
					AdvancedMergeFieldService, ComponentManagementService, TemplateTranslationService, TestBrowserService, localTemplateFilePath));
			}
			try
			{
				await opening;
			}
			finally
			{
				_openingTemplateViews.Remove(path);
			}
			if (ActiveDocument != null)
				Application_WindowActivate(ActiveDocument, null); // the ribbon hears of the active document's template view
		}

		/// <summary>Opens the template in Word (or brings it forward) with its template view (none while unlicensed).</summary>
		internal async Task EditTemplate(string templateFilePath)
		{
			var doc = Application.Documents.Open(templateFilePath);
			doc.Activate();
			await OpenTemplateView(doc);
		}

		/// <summary>Creates the template file (from <paramref name="basedOnFileName"/> when given) with its title and description.</summary>
		internal Word.Document CreateTemplate(string templateFilePath, string title, string description, string basedOnFileName, bool makeVisible)
		{
			var doc = Application.Documents.Add(string.IsNullOrEmpty(basedOnFileName) ? null : basedOnFileName, Visible: makeVisible);
			var properties = (Microsoft.Office.Core.DocumentProperties)doc.BuiltInDocumentProperties;
			properties["Title"].Value = title;
			properties["Comments"].Value = description;
			doc.SaveAs2(templateFilePath, FileFormat: Word.WdSaveFormat.wdFormatXMLDocument);
			return doc;
		}

		/// <summary>A template of this version: a .docx in the workspace folder.</summary>
		internal static bool IsEvmeDex12Template(Word.Document doc, ITemplateRepositoryContext templateContext = null, string localTemplateFilePath = null)
		{
			var path = TemplatePath(doc, templateContext, localTemplateFilePath);
			return Util.GetTemplateType(path) == FileType.MSWordTemplateX && AuthorWorkspaceUtilities.IsDescendantOfWorkspace(path);
		}

		/// <summary>A template of an earlier version (.dot or .rtf in the workspace folder); <paramref name="showError"/> tells the user it can't be edited here.</summary>
		internal static bool IsPreEvmeDex12Template(Word.Document doc, bool showError, string localTemplateFilePath = null)
		{
			var path = TemplatePath(doc, null, localTemplateFilePath);
			var type = Util.GetTemplateType(path);
			var isPre12 = (type == FileType.MSWordTemplate || type == FileType.RichTextTemplate) && AuthorWorkspaceUtilities.IsDescendantOfWorkspace(path);
			if (isPre12 && showError)
				System.Windows.Forms.MessageBox.Show(Properties.Resources.NotEvmeDex12TemplateError, Properties.Resources.ApplicationName);
			return isPre12;
		}

		static string TemplatePath(Word.Document doc, ITemplateRepositoryContext templateContext, string localTemplateFilePath)
			=> templateContext?.FilePath ?? (string.IsNullOrEmpty(localTemplateFilePath) ? doc.FullName : localTemplateFilePath);

		/// <summary>The active document's template view; none while unlicensed (the ribbon then hides the view's commands too).</summary>
		WordTemplateView ActiveTemplateView => !_isLicenseValid || ActiveDocument == null ? null : WordTemplateView.GetTemplateView(ActiveDocument.FullName);

		#endregion

		#region Windows, workspace and licence

		internal IntPtr GetActiveWindowHandle() => Application.Documents.Count > 0 ? new IntPtr(Application.ActiveWindow.Hwnd) : IntPtr.Zero;

		/// <summary>Starts workspace services if needed, has them open the workspace and keeps their web service address.</summary>
		internal async Task EnsureWorkspaceManagerOpen(string workspaceFolderPath)
		{
			var workspaceServices = await IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
			await workspaceServices.PostAndGetResponseAsync(IpcMessageType.ChangeWorkingFolderRequest, new string[] { workspaceFolderPath }, IpcMessageType.ChangeWorkingFolderResponse);
			if (BaseWebServiceUrl == null)
			{
				var response = await workspaceServices.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl, string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess);
				if (response.Payload is string url && Uri.TryCreate(url, UriKind.Absolute, out var baseUrl))
				{
					BaseWebServiceUrl = baseUrl;
					HelpFileHelper.Initialize(baseUrl);
				}
			}
		}

		/// <summary>Lets the user update the licence, then tells the ribbon when its state changed.</summary>
		internal void ShowUpdateLicenseDialog()
		{
			_licensing.ShowUpdateLicenseNotice(GetActiveWindowHandle());
			var isLicenseValid = _licensing.IsLicenseValid(out _);
			if (isLicenseValid != _isLicenseValid)
			{
				_isLicenseValid = isLicenseValid;
				LicenseChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion

		#region COM API (AddInComAPI)

		internal void ShowMergeFieldAssistant(string initialSearchText) => ActiveTemplateView?.ShowMergeFieldAssistant(initialSearchText);

		internal void ShowDirectFieldEditor() => ActiveTemplateView?.ViewModel.DirectFieldEditCommand.Execute();

		internal void DeleteCurrentField() => ActiveTemplateView?.DeleteCurrentField();

		internal void GoToFieldEditor()
		{
			var view = ActiveTemplateView;
			if (view != null)
				view.FieldsTaskPane.Visible = true;
		}

		#endregion

		#region IPC requests from the other programs

		void RegisterIpcHandlers(bool register)
		{
			var handlers = new (IpcMessageType, IpcMessageHandler)[]
			{
				(IpcMessageType.EditTemplateRequest, OnIpcEditTemplate),
				(IpcMessageType.DeveloperCreate, OnIpcDeveloperCreate),
				(IpcMessageType.EditComponentRequest, OnIpcEditComponent),
				(IpcMessageType.GoToParserErrorRequest, OnIpcGotoErrorForFilePath),
				(IpcMessageType.FindReplaceRefsRequest, OnIpcFindReplaceRefs),
				(IpcMessageType.WordOpenDocuments, OnIpcWordOpenDocuments),
			};
			foreach (var (type, handler) in handlers)
			{
				if (register)
					IpcListener.Register(type, handler);
				else
					IpcListener.Unregister(type, handler);
			}
		}

		/// <summary>Runs a request on Word's UI thread and answers with its result, or with the error's message when it fails.</summary>
		void Answer(IpcMessage message, IpcMessageType replyType, Func<Task<object>> request)
		{
			UIDispatcher.InvokeAsync(async () =>
			{
				object reply;
				try
				{
					reply = await request();
				}
				catch (Exception ex)
				{
					reply = ex.Message;
				}
				await message.Sender.PostAsync(replyType, reply);
			});
		}

		static string[] Arguments(IpcMessage message, int count)
			=> message.Payload is string[] args && args.Length == count ? args : throw new ArgumentException($"A '{message.Type}' message takes {count} strings.");

		/// <summary>EditTemplateRequest {path}: opens the template; the answer is "" or the error's message.</summary>
		void OnIpcEditTemplate(IpcMessage message) => Answer(message, IpcMessageType.EditTemplateResponse, async () =>
		{
			await EditTemplate(Arguments(message, 1)[0]);
			return string.Empty;
		});

		/// <summary>DeveloperCreate {path, title, description, based on}: creates the template and opens it; the answer is "" or the error's message.</summary>
		void OnIpcDeveloperCreate(IpcMessage message) => Answer(message, IpcMessageType.DeveloperCreate, async () =>
		{
			var args = Arguments(message, 4);
			await OpenTemplateView(CreateTemplate(args[0], args[1], args[2], args[3], true));
			return string.Empty;
		});

		/// <summary>EditComponentRequest {path, component}: opens the template at the component; the answer is the window's handle (zero with no template view).</summary>
		void OnIpcEditComponent(IpcMessage message) => Answer(message, IpcMessageType.EditComponentRequest, async () =>
		{
			var args = Arguments(message, 2);
			await EditTemplate(args[0]);
			return WordTemplateView.GetTemplateView(args[0])?.EditComponent(args[1]) ?? IntPtr.Zero;
		});

		/// <summary>GoToParserErrorRequest {parser stack entry}: opens the template at the error; the answer is the window's handle (zero with no template view).</summary>
		void OnIpcGotoErrorForFilePath(IpcMessage message) => Answer(message, IpcMessageType.GoToParserErrorRequest, async () =>
		{
			var entry = message.Payload as ParserStackEntry ?? throw new ArgumentException("GoToParserErrorRequest takes a parser stack entry.");
			await EditTemplate(entry.FilePath);
			return WordTemplateView.GetTemplateView(entry.FilePath)?.GoToErrorLocation(entry) ?? IntPtr.Zero;
		});

		/// <summary>FindReplaceRefsRequest {payload}: finds and replaces references in an open template; the answer is the result.</summary>
		void OnIpcFindReplaceRefs(IpcMessage message) => Answer(message, IpcMessageType.FindReplaceRefsResponse, async () =>
		{
			var p = message.Payload as FindReplaceRefsPayload ?? throw new ArgumentException("FindReplaceRefsRequest takes a FindReplaceRefsPayload.");
			var result = await EditTemplateService.FindReplaceRefsAsync(p.TemplateFilePath, p.FindReplaceNameList, p.FindReplaceTmplList, p.ParentComponentName,
				p.ConvertMultipleChoice, p.CreateTextVar, p.ReadOnly, p.WindowHandle);
			return result.ToFindReplaceRefsResultDTO();
		});

		/// <summary>WordOpenDocuments: the answer is the full names of the open documents.</summary>
		void OnIpcWordOpenDocuments(IpcMessage message) => Answer(message, IpcMessageType.WordOpenDocuments,
			() => Task.FromResult<object>(Application.Documents.Cast<Word.Document>().Select(d => d.FullName).ToArray()));

		#endregion
	}
}
