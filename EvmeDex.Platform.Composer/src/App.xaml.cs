using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;

using EvmeDex.Licensing.Client;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Composer.LocalResources;
using EvmeDex.Platform.Composer.Properties;

namespace EvmeDex.Platform.Composer
{
	public partial class App : SingleInstanceApplication
	{
		/// <summary>
		/// The constructor does no work; services are built in InitializeApplication, and windows
		/// only after licensing and the workspace services process succeed in OnStartup.
		/// </summary>
		public App()
		{
		}

		#region Fields

		private ILicensing _licensing = new EvmeDex.Licensing.Client.Licensing(ProductType.EvmeDexDeveloper);
		private IComposerCreateTemplateService _createTemplateService;
		private IEditTemplateService _editTemplateService;
		private ITemplateTranslationService _templateTranslationService;
		private ITestBrowserService _testBrowserService;

		#endregion

		#region App Entry Point

		/// <summary>
		/// WPF requires the UI thread to be single-threaded apartment; Run is only reached when
		/// StartApplication returns true, otherwise this process exits without showing anything.
		/// </summary>
		[STAThreadAttribute()]
		public static void Main()
		{
			var app = new App();
			if (SingleInstanceApplication.StartApplication<App>(app))
			{
				app.Run();
			}
		}

		#endregion

		#region Overrides

		#region CreateShell

		protected override Window CreateShell()
		{
			// We will not be creating any window on application startup.
			// The first window will be created when we call OpenFileAsync() on startup, and every invocation
			// of our IPC commands will also call OpenFileAsync()
			return null;
		}

		#endregion

		#region RegisterTypes

		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			RegisterServices.Register(containerRegistry);
			Views.Developer.RegisterDialogs.RegisterTypes(containerRegistry);
			Platform.Views.RegisterDialogs.RegisterTypes(containerRegistry);
		}

		#endregion

		#region CreateWindow

		public string AnswerIntakePlacementStr { get; set; }
		/// <summary>
		/// Returns null when the command line names no usable file. The shutdown mode is switched
		/// to OnLastWindowClose only after the window task completes, so a failed or empty start
		/// does not close the app early.
		/// </summary>
		public override async Task<ITopLevelWindow> CreateWindow(CommandSwitchParser commandLine)
		{
			if (commandLine == null) throw new ArgumentNullException("commandLine");
			string filePath = GetFilePathToOpen(commandLine);
			if (filePath == null)
			{
				return null;
			}

			var fileType = Util.GetFileType(filePath);
			Task<ITopLevelWindow> createWindowTask;
			// Currently, Composer only edits top level windows for plain text or intake templates.
			// Requests to edit EvmeDex templates are handled via the AuthorProcess as an IPC call
			// that is configrued to call OnEditTemplateRequest() in this class.
			switch (fileType)
			{
				case FileType.PlainTextTemplate:
					createWindowTask = this.CreatePlainTextTemplateWindow(filePath);
					break;
				case FileType.IntakeTemplate:
					createWindowTask = this.CreateIntakeTemplateWindow(filePath);
					break;
				default:
					throw new InvalidOperationException(
						"Cannot open a top level window for the file type '" + fileType.ToString() + "'");
			}

			// Awaiting before reading Result keeps an exception from the window task surfacing as
			// the original exception rather than an AggregateException.
			await createWindowTask;

			// Once we're done waiting for OpenFileAsync to complete, we should change the shutdown mode
			// back to shutdown after last window is closed, as that is how we want the application to behave
			this.ShutdownMode = ShutdownMode.OnLastWindowClose;

			return createWindowTask.Result;
		}

		/// <summary>
		/// Every rejection shows its own message box and returns null, so callers treat null as
		/// "already reported" and must not show a second error.
		/// </summary>
		public override string GetFilePathToOpen(CommandSwitchParser commandLine)
		{
			if (commandLine == null) throw new ArgumentNullException("commandLine");
			string token = commandLine.CommandTarget;
			if (string.IsNullOrWhiteSpace(token))
			{
				//If there's not a file to open via command line, simply return.  
				return null;
			}


			Uri pathUri;
			// Only absolute file URIs pass; a relative path or a web address is rejected here,
			// before any file type check.
			if (!Uri.TryCreate(token.Trim(), UriKind.Absolute, out pathUri) || !pathUri.IsFile)
			{
				MessageBox.Show(
					string.Format(Composer.Properties.Resources.NotFileSystemPathError, token), this.ApplicationName, MessageBoxButton.OK);
				return null;
			}

			string filePath = pathUri.LocalPath;
			var fileType = Util.GetTemplateType(filePath);
			// Only intake and plain-text templates are opened as top-level windows; any other
			// template type stops here with a message.
			if (fileType != FileType.IntakeTemplate && fileType != FileType.PlainTextTemplate)
			{
				MessageBox.Show(
					string.Format(
						Composer.Properties.Resources.NotEvmeDexTemplateFileError, filePath), this.ApplicationName, MessageBoxButton.OK);
				return null;
			}

			string errorMessage = null;
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(filePath, out errorMessage))
			{
				MessageBox.Show(errorMessage, this.ApplicationName, MessageBoxButton.OK);
				return null;
			}

			return filePath;
		}

		#endregion

		#region Composer Specific Methods

		/// <summary>
		/// Both Composer and Author switches are accepted, so command lines forwarded from Author
		/// parse the same way.
		/// </summary>
		protected override EvmeDex.Platform.Utility.CommandSwitchParser ParseCommandLine(IEnumerable<string> args)
		{
			// Important that we specify the CommandSwitchParserType when instantiating the CommandSwitchParser and the process we connect to.
			return new CommandSwitchParser(Utility.CommandSwitchParserType.TemplateSwitchParser | Utility.CommandSwitchParserType.AuthorSwitchParser,
				this.NormalizeCommandLineArgs(args));
		}

		#endregion

		protected override string ApplicationName => Composer.Properties.Resources.ApplicationName;

		/// <summary>
		/// The placement strings are read before any window is created so the windows can restore
		/// their saved positions.
		/// </summary>
		protected override void InitializeApplication()
		{
			this.InitializeComponent();

			// get window placement information
			PlacementStr = Util.GetHDRegString("Window", "Composer");
			AnswerIntakePlacementStr = Util.GetHDRegString("Window", "AnswerIntake");

			// initialize services
			_createTemplateService = new ComposerCreateTemplateService(ContentRepository);
			// This edit service receives the App itself, so it can open windows through this
			// instance.
			_editTemplateService = new ComposerEditTemplateService(ContentRepository, this);
			_templateTranslationService = new TemplateTranslationService(ContentRepository);
			_testBrowserService = new TestBrowserService();
		}

		protected override bool IsEmptyFilePathAllowed()
		{
			return false;
		}

		/// <summary>
		/// Shutdown is explicit during startup because no window exists yet; without it WPF could
		/// exit before the first window opens.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			Logger.Log.ComposerProcessStarted();

			base.OnStartup(e);
			base.ShutdownMode = ShutdownMode.OnExplicitShutdown;

			// Note: The call to OpenFileAsync() or IpcListener.FindParticipant() will block until the 
			// process has connected. Since we don't want that call to block the constructor of this class
			// or the rendering of the splashscreen, we will run the call to OpenFileAsync() inside of a Dispatcher.
			Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				try
				{
					// An unlicensed run shuts down before the splash screen or any IPC connection
					// is made.
					if (!_licensing.Licensed())
					{
						Shutdown();
						return;
					}

					// Open file and increase splash scree duration if need be
					var commandLine = this.ParseCommandLine(e.Args);

					// A silent start keeps this completed task, so the WhenAll below waits only
					// for the file to open.
					var splashScreenDurationTask = Task.CompletedTask;
					if (!commandLine.GetBooleanValue(TemplateSwitchEnum.SuppressSplashScreen))
					{
						OpenSplashScreen("Images/hdsplash.bmp");
						// ensure that the splash screen is displayed for at least 3 seconds
						splashScreenDurationTask = Task.Delay(TimeSpan.FromSeconds(3));
					}

					UpdateSplashScreenStatus(SplashScreenResources.InitializingWorkspaceServices);
					// start the WorkspaceServices process before we connect to the Podium Content Repository
					var workspaceServicesProcess = await IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
					IpcMessage response = await workspaceServicesProcess.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl
						, string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess);

					// The help base URL is optional; a missing, empty or non-absolute value leaves
					// help uninitialised without failing startup.
					if (response.Payload is string)
					{
						var url = ((string)response.Payload).ToString();
						Uri helpBaseUrl;
						if (String.IsNullOrEmpty(url) == false && Uri.TryCreate(url, UriKind.Absolute, out helpBaseUrl))
							HelpFileHelper.Initialize(helpBaseUrl);
					}

					UpdateSplashScreenStatus(SplashScreenResources.InitializingComposerWindow);
					// Both tasks must finish before the splash closes: for example a file that
					// opens in 1 second still leaves the splash up for the full 3 seconds.
					await Task.WhenAll(this.OpenFileAsync(commandLine, true), splashScreenDurationTask);
					CloseSplashScreen();
				}
				catch (Exception ex)
				{
					// Any startup failure closes the splash, logs, reports and exits with code -1.
					CloseSplashScreen();
					Logger.Log.Exception(ex);
					MessageBox.Show(String.Format(IntakeEditorViewResources.ApplicationStartupError, ex.Message),
						ApplicationName, MessageBoxButton.OK);
					this.Shutdown(-1);
				}
			});
		}

		/// <summary>
		/// The services are built in InitializeApplication, so this relies on that having run
		/// before exit. The edit template service is not disposed here.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			// Dispose anything that can hold onto a long 
			// running process or that you want to ensure is released when 
			// the application is shut down.
			_createTemplateService.Dispose();
			_templateTranslationService.Dispose();
			_testBrowserService.Dispose();

			base.OnExit(e);

            Logger.Log.ComposerProcessExited();
		}

		#region Handling Messages via IPC

		/// <summary>
		/// EditTemplateRequest is answered from any program that sends it (Author, Automator, Word);
		/// the other message types are bound per sender process. Each registration has a matching
		/// Unregister below that must be kept in step.
		/// </summary>
		protected override void OnRegisterIPCMessages()
		{
			base.OnRegisterIPCMessages();

			IpcListener.Register(IpcMessageType.EditTemplateRequest, OnEditTemplateRequest);
			IpcListener.Register(IpcMessageType.GoToParserErrorRequest, IpcProcess.GetType<AuthorProcess>(), OnGoToParserErrorRequest);
			IpcListener.Register(IpcMessageType.EditComponentRequest, IpcProcess.GetType<TestBrowserProcess>(), OnEditComponentRequest);
			IpcListener.Register(IpcMessageType.FindReplaceRefsRequest, IpcProcess.GetType<AuthorProcess>(), OnFindReplaceRefsRequest);
			IpcListener.Register(IpcMessageType.FindReplaceRefsRequest, IpcProcess.GetType<WordProcess>(), OnFindReplaceRefsRequest);

			TrackingDatabaseManager.RegisterIpcListener(Dispatcher.CurrentDispatcher);
		}

		protected override void OnUnregisterIPCMessages()
		{
			base.OnUnregisterIPCMessages();

			IpcListener.Unregister(IpcMessageType.EditTemplateRequest, OnEditTemplateRequest);
			IpcListener.Unregister(IpcMessageType.GoToParserErrorRequest, IpcProcess.GetType<AuthorProcess>(), OnGoToParserErrorRequest);
			IpcListener.Unregister(IpcMessageType.EditComponentRequest, IpcProcess.GetType<TestBrowserProcess>(), OnEditComponentRequest);
			IpcListener.Unregister(IpcMessageType.FindReplaceRefsRequest, IpcProcess.GetType<AuthorProcess>(), OnFindReplaceRefsRequest);
			IpcListener.Unregister(IpcMessageType.FindReplaceRefsRequest, IpcProcess.GetType<WordProcess>(), OnFindReplaceRefsRequest);

			TrackingDatabaseManager.UnregisterIpcListener();
		}

		#region Private Window Generation Methods

		/// <summary>
		/// The path length is checked before the workspace is opened, so an overlong path fails as
		/// an ArgumentException without touching the repository.
		/// </summary>
		private async Task<ITopLevelWindow> CreatePlainTextTemplateWindow(string templateFilePath)
		{
			string message = null;
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(templateFilePath, out message))
			{
				throw new ArgumentException(message, "templateFilePath");
			}

			var templateFolder = System.IO.Path.GetDirectoryName(templateFilePath);

			await this.EnsureWorkspaceManagerOpen(templateFolder);

			#region Attempt To Check Out Template For Edit

			var accessMode = AccessMode.ReadWrite;
			// A failed checkout loads the text document read-only, but the repository context
			// below is still opened read-write.
			if (!await ContentRepository.CheckoutForEditAsync(templateFilePath))
			{
				// It's probably already checked out to us, so use read only
				accessMode = AccessMode.ReadOnly;
			}

			#endregion

			var hostDocument = await TextDocument.LoadAsync(templateFilePath, accessMode);

			//We currently want the TemplateModel to be in ReadWrite mode regardless.
			accessMode = AccessMode.ReadWrite;
			ITemplateRepositoryContext templateRepositoryContext = await ContentRepository.
				GetTemplateRepositoryContextAsync(templateFilePath, accessMode);

			PlainTextTemplateModel model = new PlainTextTemplateModel(
					hostDocument, templateRepositoryContext, _templateTranslationService, new SchedulerProvider());
			var viewModel = new PlainTextTemplateViewModel(
				ContentRepository, 
				model, 
				ContainerLocator.Current.Resolve<IDialogService>(), 
				ContainerLocator.Current.Resolve<IMergeTextService>(),
				ContainerLocator.Current.Resolve<IAdvancedMergeFieldService>(), 
				ContainerLocator.Current.Resolve<IComponentManagementService>(), 
				new EventAggregator(),
				_createTemplateService,
				_editTemplateService,
				_templateTranslationService,
				_testBrowserService);
			var view = new ComposerTemplateView(viewModel);
			// Awaiting so that all RelayCommands get populated, like AddEndVarCommand.
			await viewModel.FieldsViewModel.Initialize();

			// Render the Interview before trying to activate the SelectedInterviewVar.
			await Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (System.Action)(() =>
			{
				model.DoInitialInterviewUpdate();
			}));

			return view;
		}

		private async Task<ITopLevelWindow> CreateIntakeTemplateWindow(string templateFilePath)
		{
			string message = null;
			if (!AuthorWorkspaceUtilities.IsTemplateFilePathLengthValid(templateFilePath, out message))
			{
				throw new ArgumentException(message, "templateFilePath");
			}

			var templateFolder = System.IO.Path.GetDirectoryName(templateFilePath);

			await this.EnsureWorkspaceManagerOpen(templateFolder);

			#region Attempt To Check Out Template For Edit

			var accessMode = AccessMode.ReadWrite;
			if (!await ContentRepository.CheckoutForEditAsync(templateFilePath))
			{
				// It's probably already checked out to us, so use read only
				accessMode = AccessMode.ReadOnly;
			}

			#endregion

			// The checkout result above is overwritten, so an intake template is always opened
			// with a read-write context.
			accessMode = AccessMode.ReadWrite;
			var model = new AnswerIntakeModel( 
				await ContentRepository.GetTemplateRepositoryContextAsync(templateFilePath, accessMode),
				_templateTranslationService, new SchedulerProvider());
			var view = new AnswerIntakeTemplateView(
				new AnswerIntakeViewModel(ContentRepository, model, ContainerLocator.Current.Resolve<IDialogService>(), 
					ContainerLocator.Current.Resolve<IMergeTextService>(), 
					ContainerLocator.Current.Resolve<IAdvancedMergeFieldService>(), 
					ContainerLocator.Current.Resolve<IComponentManagementService>(), 
					new EventAggregator(),
					_createTemplateService, _editTemplateService, _templateTranslationService, _testBrowserService), 
				new AnswerIntakeEditorView());

			model.DoInitialInterviewUpdate();
			return view;
		}

		#endregion

		#region IPC Message Handlers

		/// <summary>
		/// Every request gets exactly one EditTemplateResponse: the window handle on success, or
		/// the exception message on failure.
		/// </summary>
		private void OnEditTemplateRequest(IpcMessage message)
		{
			// This Dispatcher.InvokeAsync(...) is here to avoid a dead-lock situation when we're trying to
			// open a file from Word/Author automation call whilst the Workspace manager is locked, performing some
			// sort of task using the same Podium Content Reppository (because they were done simultaneously).
			Dispatcher.InvokeAsync(async () =>
			{
				string returnValue = string.Empty;
				IntPtr handle = IntPtr.Zero;
				try
				{
					string[] payload = message.Payload as string[];
					if (payload == null || payload.Length != 1)
					{
						throw new ArgumentException(
							String.Format("Invalid payload passed for a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					string templateFilePath = payload[0];
					if (String.IsNullOrEmpty(templateFilePath))
					{
						throw new ArgumentException(
							String.Format("No template file path passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					// calling open file directly assumes this is not triggered by double-clicking a .hdt file or spawning a new instance of Composer from Word
					var commandLine = new CommandSwitchParser(
						Utility.CommandSwitchParserType.TemplateSwitchParser | Utility.CommandSwitchParserType.AuthorSwitchParser, templateFilePath);
					// A result that is not a Window leaves the handle as IntPtr.Zero, which is
					// still sent as a success.
					var window = await this.OpenFileAsync(commandLine, true) as Window;
					if (window != null)
					{
						WindowInteropHelper windowHelper = new WindowInteropHelper(window);
						// EnsureHandle creates the native handle even if the window has not been
						// shown yet, so the caller gets a usable handle.
						handle = windowHelper.EnsureHandle();
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
					returnValue = ex.Message;
				}

				if (String.IsNullOrEmpty(returnValue))
				{
					await message.Sender.PostAsync(IpcMessageType.EditTemplateResponse, handle);
				}
				else
				{
					await message.Sender.PostAsync(IpcMessageType.EditTemplateResponse, returnValue);
				}
			});
		}
		/// <summary>
		/// Replies reuse the EditComponentRequest message type rather than a separate response
		/// type; the sender must expect that type.
		/// </summary>
		private void OnEditComponentRequest(IpcMessage message)
		{
			Dispatcher.InvokeAsync(async () =>
			{
				string returnValue = string.Empty;
				IntPtr handle = IntPtr.Zero;
				try
				{
					// This API expects an two-element string array as the payload.
					// First element should be the full template file path.
					// Second element should be the path to the component that needs to be edited.
					// The component path can be root-relative (e.g. '/MyComponent.hdq') or slash-relative (e.g. 'MyComponent.hdq').
					string[] payload = message.Payload as string[];
					if (payload == null || payload.Length != 2)
					{
						throw new ArgumentException(
							String.Format("Invalid payload passed for a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					string templateFilePath = payload[0];
					if (String.IsNullOrEmpty(templateFilePath))
					{
						throw new ArgumentException(
							String.Format("No template file path passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					string componentName = payload[1];
					if (String.IsNullOrEmpty(componentName))
					{
						throw new ArgumentException(
							String.Format("No component name passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}

					// calling open file directly assumes this is not triggered by double-clicking a .hdt file or spawning a new instance of Composer from Word
					var commandLine = new CommandSwitchParser(
						Utility.CommandSwitchParserType.TemplateSwitchParser | Utility.CommandSwitchParserType.AuthorSwitchParser, templateFilePath);
					// A window that does not implement IParserErrorTargetWindow yields IntPtr.Zero
					// as a successful reply.
					var targetWindow = await this.OpenFileAsync(commandLine, true) as IParserErrorTargetWindow;
					if (targetWindow != null)
					{
						handle = targetWindow.EditComponent(componentName);
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
					returnValue = ex.Message;
				}

				if (String.IsNullOrEmpty(returnValue))
				{
					await message.Sender.PostAsync(IpcMessageType.EditComponentRequest, handle);
				}
				else
				{
					await message.Sender.PostAsync(IpcMessageType.EditComponentRequest, returnValue);
				}

			});
		}

		/// <summary>
		/// The reply carries either the result DTO or the exception message string, so the receiver
		/// must check the payload type.
		/// </summary>
		private void OnFindReplaceRefsRequest(IpcMessage message)
		{
			Dispatcher.InvokeAsync(async () =>
			{
				object returnValue = null;
				try
				{
					FindReplaceRefsPayload payload = message.Payload as FindReplaceRefsPayload;
					if (payload == null)
					{
						throw new ArgumentException(
							String.Format("Invalid payload passed for a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					if (payload.TemplateFilePath == null || String.IsNullOrEmpty(payload.TemplateFilePath))
					{
						throw new ArgumentException(
							String.Format("No template file path passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					if (payload.FindReplaceNameList == null)
					{
						throw new ArgumentException(
							String.Format("No FindReplaceNameList passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					if (payload.FindReplaceTmplList == null)
					{
						throw new ArgumentException(
							String.Format("No FindReplaceTmplList passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					// A zero handle is rejected because the find and replace call needs a parent
					// window.
					if (payload.WindowHandle == IntPtr.Zero)
					{
						throw new ArgumentException(
							String.Format("No window handle passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}

					returnValue = (await _editTemplateService.FindReplaceRefsAsync(payload.TemplateFilePath, payload.FindReplaceNameList, payload.FindReplaceTmplList, payload.ParentComponentName, payload.ConvertMultipleChoice, payload.CreateTextVar, payload.ReadOnly, payload.WindowHandle)).ToFindReplaceRefsResultDTO();
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
					returnValue = ex.Message;
				}

				await message.Sender.PostAsync(IpcMessageType.FindReplaceRefsResponse, returnValue);
			});
		}

		/// <summary>
		/// Replies reuse the GoToParserErrorRequest message type; a null payload or empty file path
		/// is reported back as an error message.
		/// </summary>
		private void OnGoToParserErrorRequest(IpcMessage message)
		{
			Dispatcher.InvokeAsync(async () =>
			{
				string returnValue = string.Empty;
				IntPtr handle = IntPtr.Zero;
				try
				{
					var parserStackEntry = message.Payload as EvmeDex.Platform.Parser.ParserStackEntry;
					if (parserStackEntry == null)
					{
						throw new ArgumentException(
							String.Format("Invalid payload passed for a '{0}' message sent to Composer through an IPC call.", message.Type));
					}
					string templateFilePath = parserStackEntry.FilePath;
					if (String.IsNullOrEmpty(templateFilePath))
					{
						throw new ArgumentException(
							String.Format("No template file path passed in the payload of a '{0}' message sent to Composer through an IPC call.", message.Type));
					}

					// calling open file directly assumes this is not triggered by double-clicking a .hdt file or spawning a new instance of Composer from Word
					var commandLine = new CommandSwitchParser(
						Utility.CommandSwitchParserType.TemplateSwitchParser | Utility.CommandSwitchParserType.AuthorSwitchParser, templateFilePath);
					var targetWindow = await this.OpenFileAsync(commandLine, true) as EvmeDex.Platform.Views.Common.Interfaces.IParserErrorTargetWindow;
					if (targetWindow != null)
					{
						handle = targetWindow.GoToErrorLocation(parserStackEntry);
					}
				}
				catch (Exception ex)
				{
					Logger.Log.Exception(ex);
					returnValue = ex.Message;
				}

				if (String.IsNullOrEmpty(returnValue))
				{
					await message.Sender.PostAsync(IpcMessageType.GoToParserErrorRequest, handle);
				}
				else
				{
					await message.Sender.PostAsync(IpcMessageType.GoToParserErrorRequest, returnValue);
				}

			});
		}
		#endregion

		#endregion

		#endregion
	} //class: App
}
