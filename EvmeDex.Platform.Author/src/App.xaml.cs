using EvmeDex.Licensing.Client;
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Author.Services;
using EvmeDex.Platform.Author.ViewMonitors;
using EvmeDex.Platform.Author.Views.Authentication;
using EvmeDex.Platform.Author.Views.Import;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Author.Views.Upload;
using EvmeDex.Platform.Author.Views.Workspace;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EvmeDex.Platform.Author
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : EvmeDex.Platform.Views.SingleInstanceApplication, IOpenRecentFileService, IOpenFileService
    {
        #region Fields

        private EvmeDex.Platform.Author.Services.IAuthorCreateTemplateService _createTemplateService;
        private IEditTemplateService _editTemplateService;
        private IComponentTranslationService _componentTranslationService;
        private ITestBrowserService _testBrowserService;
        /// <summary>
        /// Created with the instance, but it is only checked in OnStartup, before any command line
        /// or IPC handling.
        /// </summary>
        private ILicensing _licensing = new EvmeDex.Licensing.Client.Licensing(ProductType.EvmeDexAuthor);
        private Window _selectWorkspaceFolderWindow;
        /// <summary>
        /// Set by SelectWorkspaceFolderWindow_Closing, because ShowDialog on a window whose close
        /// is cancelled gives no usable return value.
        /// </summary>
        private bool _selectWorkspaceFolderDialogResult;
        /// <summary>
        /// Most recent first and capped at 10 entries. This order is the order saved to the
        /// registry on exit.
        /// </summary>
        private ObservableCollection<RecentFileItem> _recentLibraries = new ObservableCollection<RecentFileItem>();
        /// <summary>
        /// Comes from the command line and is used once. OpenFileAsync clears it after the
        /// manage-destinations command runs.
        /// </summary>
        private UploadDestination _uploadDestinationConfig;
        /// <summary>
        /// Cached after the first valid reply from the workspace services process. It stays null if
        /// the reply was not an absolute URI.
        /// </summary>
        private Uri _baseWebServiceUrl;
        #endregion

        #region Methods

        #region Overridable

        protected override Window CreateShell()
        {
            // We return null here because our startup is asynchronous, but we want/need to handle
            // command line switches synchronously. As a result, this should never be called.
            if (!StartApplication<App>(this))
            {
                // Ends the process at once with exit code 0.
                Environment.Exit(0);
            }
            return null;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<NewWorkspaceView, NewWorkspaceViewModel>();
            containerRegistry.RegisterDialog<UploadDestinationsView, UploadDestinationsViewModel>();
            containerRegistry.RegisterDialog<UploadDestinationEditorView, UploadDestinationEditorViewModel>();
            containerRegistry.RegisterDialog<ConfirmDiscardChangesView, ConfirmDiscardChangesViewModel>();
            containerRegistry.RegisterDialog<PublishCommentView, PublishCommentViewModel>();
            containerRegistry.RegisterDialog<UploadDestinationConfirmationView, UploadDestinationConfirmationViewModel>();
            containerRegistry.RegisterDialog<UploadDestinationEditorView, UploadDestinationEditorViewModel>();
            containerRegistry.RegisterDialog<ConfirmDiscardChangesView, ConfirmDiscardChangesViewModel>();
            containerRegistry.RegisterDialog<NewTemplateView, WorkspaceNewTemplateViewModel>("WorkspaceNewTemplateView");
            containerRegistry.RegisterDialog<CopyTemplateView, WorkspaceCopyTemplateViewModel>();
            containerRegistry.RegisterDialog<ImportTemplatesView, ImportTemplatesViewModel>();
            containerRegistry.RegisterDialog<ConfirmRemoveTemplatesView, ConfirmRemoveTemplatesViewModel>();
            containerRegistry.RegisterDialog<PublishTemplatesView, PublishTemplatesViewModel>();
            containerRegistry.RegisterDialog<HubAuthenticationView, HubAuthenticationViewModel>();

            // Register Developer project services
            EvmeDex.Platform.Views.Developer.RegisterServices.Register(containerRegistry);

            // Register Developer project dialogs
            EvmeDex.Platform.Views.Developer.RegisterDialogs.RegisterTypes(containerRegistry);

            // Register dialogs common to multiple EvmeDex applications.
            EvmeDex.Platform.Views.RegisterDialogs.RegisterTypes(containerRegistry);
        }

        /// <summary>
        /// Returning null means no window is opened. An empty target opens an empty workspace
        /// instead.
        /// </summary>
        public override async Task<ITopLevelWindow> CreateWindow(CommandSwitchParser commandLine)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException(nameof(commandLine));
            }

            var filePath = GetFilePathToOpen(commandLine);

            if (filePath == null)
            {
                //it will be null if we needed to return because we couldn't open/create the library.
                return null;
            }
            else if (filePath == string.Empty)
            {
                // The user had previously closed the last open workspace, so open an empty one.
                return await CreateEmptyWorkspaceWindow();
            }

            // In Author we currently support a workspace file or a component file being
            // passed as a command line parameter. A workspace file is converted to its
            // workspace folder path here.

            if (Path.GetFileName(filePath).Equals("AuthorWorkspace.hdw", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    return await CreateWorkspaceWindow(Path.GetDirectoryName(filePath));
                }
                catch (Exception ex)
                {
                    // if a different workspace failed to open we need to keep the original window open.
                    if (Windows.Count > 0)
                    {
                        // Another window is already open, so the failure goes to the caller and
                        // the existing window stays as it is.
                        throw;
                    }
                    MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.WorkspaceFolderPathError, Path.GetDirectoryName(filePath), ex.Message), ApplicationName, MessageBoxButton.OK);
                    // With no other window open, an empty workspace is shown so the application
                    // still has a top-level window.
                    return await CreateEmptyWorkspaceWindow();
                }
            }
            else
            {
                var fileType = Util.GetFileType(filePath);
                if (fileType == FileType.ComponentFile)
                {
                    return await CreateComponentStudioWindow(filePath);
                }
                else
                {
                    // Only AuthorWorkspace.hdw and component files can open top-level windows.
                    // GetFilePathToOpen filters out everything else first.
                    throw new InvalidOperationException($"Cannot open as a top level window a '{Util.GetFileTypeName(fileType)}'.");
                }
            }
        }

        public override void PrehandleCommandLine(CommandSwitchParser commandLine)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException(nameof(commandLine));
            }

            // GetFilePathToOpen and IsEmptyFilePathAllowed both read this field, so it has to be
            // set before either runs. A missing or unreadable file leaves it null.
            _uploadDestinationConfig = GetCommandLineRepoConfiguration(commandLine);
        }
        
        protected override bool IsEmptyFilePathAllowed()
        {
            // With an upload destinations file on the command line, a workspace has to be chosen,
            // so an empty target is not accepted.
            return (_uploadDestinationConfig == null && base.IsEmptyFilePathAllowed());
        }

        /// <summary>
        /// Gets the path to the library that should be opened, converting it to a workspace folder path if the passed in path is a file within the workspace folder.
        /// </summary>
        /// <param name="commandLine">The command line</param>
        /// <returns>The path of the file that should be opened.</returns>
        public override string GetFilePathToOpen(CommandSwitchParser commandLine)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException(nameof(commandLine));
            }

            var commandTarget = commandLine.CommandTarget;
            if (string.IsNullOrWhiteSpace(commandTarget))
            {
                // With a repo configuration, the user picks the workspace folder instead of
                // reusing the last opened one. Cancelling returns null, which leads to the
                // empty-string branch.
                string workspaceFolderPath = _uploadDestinationConfig == null ? GetLastOpenedWorkspaceFolderPath() : GetWorkspaceFolderPathForRepoConfig(_uploadDestinationConfig.Name);
                if (!string.IsNullOrWhiteSpace(workspaceFolderPath))
                {
                    if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(workspaceFolderPath, out string message))
                    {
                        MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.WorkspaceFolderPathError, workspaceFolderPath, message), ApplicationName, MessageBoxButton.OK);
                        return null;
                    }

                    // Rewrites the target to the hdw file inside the folder, so CreateWindow and
                    // ReuseWindow see a normal workspace file.
                    commandLine.Switches.CommandTarget = Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw");

                    return commandLine.CommandTarget;
                }
                else
                {
                    // Empty string, unlike null, means "open an empty workspace" rather than
                    // "abort".
                    return string.Empty;
                }
            }

            Uri commandLineUri;
            if (!Uri.TryCreate(commandTarget.Trim(), UriKind.Absolute, out commandLineUri) || !commandLineUri.IsFile)
            {
                MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.NotFileSystemPathError, commandTarget), ApplicationName, MessageBoxButton.OK);
                return null;
            }

            string commandLinePath = commandLineUri.LocalPath;

            // Only a hdw file is supported as a command line parameter for a workspace.
            if (Path.GetFileName(commandLinePath).Equals("AuthorWorkspace.hdw", StringComparison.OrdinalIgnoreCase))
            {
                if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(Path.GetDirectoryName(commandLinePath), out string message))
                {
                    MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.WorkspaceFolderPathError, commandLinePath, message), ApplicationName, MessageBoxButton.OK);
                    return null;
                }
                // The file name is matched case-insensitively, but the folder is what gets
                // validated. The hdw file itself need not exist for this check.
                return commandLinePath;
            }
            // Otherwise, it should be a component file path of any kind.
            else if (Util.GetFileType(commandLinePath) == FileType.ComponentFile)
            {
                if (!AuthorWorkspaceUtilities.IsComponentFilePathValid(commandLinePath, out string message))
                {
                    MessageBox.Show(message, ApplicationName, MessageBoxButton.OK);
                    return null;
                }
                return commandLinePath;
            }
            else
            {
                MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.InvalidCommandLineFileError, commandLinePath), ApplicationName, MessageBoxButton.OK);
                return null;
            }
        }

        public IEnumerable<RecentFileItem> RecentFiles => _recentLibraries;

        protected override string ApplicationName => LocalResources.WorkspaceViewResources.ApplicationName;

        /// <summary>
        /// Runs before the shell is shown, so PlacementStr is already in place for the first
        /// window.
        /// </summary>
        protected override void InitializeApplication()
        {
            InitializeComponent();

            // set our placement registry key to use for saving the position of any new windows we open, before the Shell is rendered.
            PlacementStr = Util.GetHDRegString("Window", "Author", null);

            _createTemplateService = new AuthorCreateTemplateService(ContentRepository);
            _editTemplateService = new AuthorEditTemplateService(ContentRepository);
            _componentTranslationService = new ComponentTranslationService(ContentRepository);
            _testBrowserService = new TestBrowserService();
        }

        /// <summary>
        /// Checks the files specified in the UploadDestinations.hdRepoConfig command line argument
        /// and returns an UploadDestination object, if any were found and loaded successfully.
        /// </summary>
        /// <returns>UploadDestination object or null.</returns>
        private UploadDestination GetCommandLineRepoConfiguration(CommandSwitchParser commandLine)
        {
            UploadDestination cmdLineRepoConfig = null;
            try
            {
                // Any failure while reading the file is logged and treated as no configuration, so
                // startup carries on normally.
                string hdRepoConfigPath = commandLine.GetStringValue(AuthorSwitchEnum.RepoConfigFile);

                if (!string.IsNullOrEmpty(hdRepoConfigPath) && File.Exists(hdRepoConfigPath))
                {
                    cmdLineRepoConfig = HdRepoConfigReader.Read(hdRepoConfigPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                cmdLineRepoConfig = null;
            }

            return cmdLineRepoConfig;
        }

        /// <summary>
        /// Initializes the application shell and all services that can be initialized before command line arguments are
        /// processed, including the splash screen and Content Repository.
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Log.AuthorProcessStarted();

            base.OnStartup(e);

            // We dispatch the startup process here because we want to show the splash screen and perform other initialization actions
            // that can be done before we even process the command line arguments. We do this asynchronously instead of in CreateShell
            // because we don't want to block app startup while opening the splash screen.
            Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // if the user isn't licensed to use author, shutdown before registering commandline switches.
                    if (!_licensing.Licensed())
                    {
                        // Shuts down before the command line is parsed or workspace services are
                        // started, so an unlicensed run opens nothing.
                        Shutdown();
                        return;
                    }

                    // parse the command line and take action on anything we can before we create the shell.
                    var commandLine = ParseCommandLine(e.Args);

                    // Started with the splash screen and awaited together with OpenFileAsync, so
                    // the splash stays up for at least 3 seconds even when opening is faster.
                    var splashScreenDurationTask = Task.CompletedTask;

                    OpenSplashScreen("Images/hdsplash.bmp");
                    splashScreenDurationTask = Task.Delay(TimeSpan.FromSeconds(3));

                    // We can load this pretty quickly, so we don't need to be updating the splash screen as we go along.
                    LoadRecentLibrariesList();
                    
                    UpdateSplashScreenStatus(EvmeDex.Platform.Author.LocalResources.SplashScreenResources.InitializingWorkspaceServices);
                    // Starts the workspace services process if none is running. The URL it returns
                    // is cached here so later windows skip this round trip.
                    var sender = await IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
                    var response = await sender.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl, string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess, default(CancellationToken));

                    // A non-string or invalid reply leaves the URL null. GetBaseWebServiceUrl then
                    // asks again and throws if it still fails.
                    if (response.Payload is string responseString)
                    {
                        if (!string.IsNullOrEmpty(responseString) && Uri.TryCreate(responseString, UriKind.Absolute, out Uri baseUri))
                        {
                            _baseWebServiceUrl = baseUri;
                            HelpFileHelper.Initialize(this._baseWebServiceUrl);
                        }
                    }

                    UpdateSplashScreenStatus(EvmeDex.Platform.Author.LocalResources.SplashScreenResources.InitializingAuthorWindow);

                    await Task.WhenAll(new Task[]
                    {
                        // Handle command line on this thread -- could block or show dialogs.
                        OpenFileAsync(commandLine, false),
                        splashScreenDurationTask
                    });

                    CloseSplashScreen();
                }
                catch (Exception exception)
                {
                    // The splash is closed before the error box so it is not left open behind it.
                    CloseSplashScreen();

                    Logger.Log.Exception(exception);

                    MessageBox.Show(string.Format(EvmeDex.Platform.Author.LocalResources.WorkspaceViewResources.ApplicationStartupError, exception.Message), ApplicationName, MessageBoxButton.OK);

                    // Exit code -1 marks a failed startup.
                    Current.Shutdown(-1);
                }
            });
        }

        /// <summary>
        /// Open a file based on the various command line options.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <param name="openInNewWindow">if set to <c>true</c> then the file should be opened in a new window.</param>
        /// <returns>The window that was opened</returns>
        /// <remarks>
        /// This method performs the logic of figuring out what to do with a command line after the Author window is open.
        /// </remarks>
        public override async Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow)
        {
            // The base class decides whether to create a new window or reuse one, calling
            // CreateWindow or ReuseWindow.
            var topWindow = await base.OpenFileAsync(commandLine, openInNewWindow);
            // The Closing handler detached itself when the selection dialog ended, so this Close
            // is not cancelled again.
            _selectWorkspaceFolderWindow?.Close();

            // If we have the commandline arg to edit repositories, bring up the dialog.
            if (_uploadDestinationConfig != null && topWindow is WorkspaceView)
            {
                // Runs the manage-destinations command on the UI thread. It only happens when the
                // opened window is a WorkspaceView.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (((WorkspaceView)topWindow).DataContext as WorkspaceViewModel)?.ManageUploadDestinationsCommand.Execute(_uploadDestinationConfig);
                    _uploadDestinationConfig = null; // Only prompt once.
                });
            }

            return topWindow;
        }

        /// <summary>
        /// Gets the workspace folder path to open from a file or folder path specified in the upload destinations config for a repo.
        /// </summary>
        /// <param name="configName">The name of the upload destinations config.</param>
        /// <returns>The path or null.</returns>
        private string GetWorkspaceFolderPathForRepoConfig(string configName)
        {
            HideSplashScreen(); // Because we would otherwise have no GUI event loop running. :-/

            _selectWorkspaceFolderWindow = new SelectWorkspaceFolderView
            {
                Title = ApplicationName
            };
            _selectWorkspaceFolderWindow.Closing += SelectWorkspaceFolderWindow_Closing;

            var viewModel = _selectWorkspaceFolderWindow.DataContext as SelectWorkspaceFolderViewModel;
            viewModel.RecentWorkspaces = _recentLibraries.Select(item => item.FullFilePath);
            viewModel.Prompt = string.Format(LocalResources.UploadDestinationsViewResources.Upload_Select_Workspace, configName);

            // Reset before showing, so a result from an earlier showing is not reused.
            _selectWorkspaceFolderDialogResult = false;
            _selectWorkspaceFolderWindow.ShowDialog();

            if (_selectWorkspaceFolderDialogResult)
            {
                ShowSplashScreen(); // Back the way it was.
                return viewModel.SelectedWorkspace;
            }

            return null;
        }

        private void SelectWorkspaceFolderWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden instead. ShowDialog then returns, and the
            // view model is still readable for SelectedWorkspace. The handler detaches itself so a
            // later Close goes through.
            _selectWorkspaceFolderDialogResult = _selectWorkspaceFolderWindow.DialogResult ?? false;
            _selectWorkspaceFolderWindow.Hide();
            _selectWorkspaceFolderWindow.Closing -= SelectWorkspaceFolderWindow_Closing;

            e.Cancel = true;
        }

        /// <summary>
        /// Parses the command line into a CommandSwitchParser object.
        /// </summary>
        /// <param name="args">
        /// Command line arguments. This parameter is overridden in this class to allow us to split mulitple items within a single quoted item into separate entries in the args array parameter.
        /// </param>
        /// <returns>An instance of a CommandSwitchParser class</returns>
        protected override CommandSwitchParser ParseCommandLine(IEnumerable<string> args)
        {
            // the default command switch parse type should be Author.
            var commandLineSwitches = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, NormalizeCommandLineArgs(args));

            // check to see if a value for /v= has been set and the commandTarget hasn't via a /o also being passed..
            if (string.IsNullOrEmpty(commandLineSwitches.CommandTarget))
            {
                // /v names a folder. It is turned into that folder's AuthorWorkspace.hdw path so
                // it follows the same route as an hdw target.
                var workspaceFilePath = commandLineSwitches.Switches.GetStringValue(AuthorSwitchEnum.Workspace);

                if (!string.IsNullOrEmpty(workspaceFilePath))
                {
                    commandLineSwitches.Switches.CommandTarget = Path.Combine(workspaceFilePath, "AuthorWorkspace.hdw");

                    //blank out the edit workspace folder value so it doesn't create a new top level win
                    commandLineSwitches.SetStringValue(AuthorSwitchEnum.Workspace, System.String.Empty);
                }
            }
            return commandLineSwitches;
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The recent list is written to the registry only here in this class, so it is saved
            // when the application exits.
            SaveRecentLibrariesList();
            _createTemplateService.Dispose();
            _componentTranslationService.Dispose();
            _testBrowserService.Dispose();
            base.OnExit(e);
            Logger.Log.AuthorProcessExited();

        }

        protected override void OnRegisterIPCMessages()
        {
            base.OnRegisterIPCMessages();

            // Register the OpenWorkspace RequestResponse listener.
            IpcListener.Register(IpcMessageType.OpenWorkspace, OnOpenWorkspace);

            // EditComponent is accepted only from the test browser process type.
            IpcListener.Register(IpcMessageType.EditComponentRequest, IpcProcess.GetType<TestBrowserProcess>(), EditComponent);

            WorkspaceModel.RegisterIPCMessages();

            TrackingDatabaseManager.RegisterIpcListener(Dispatcher);
        }

        private void EditComponent(IpcMessage message)
        {
            Dispatcher.InvokeAsync(async () => 
            {
                var returnValue = string.Empty;
                System.IntPtr handle = System.IntPtr.Zero;
                try
                {
                    // The payload must be exactly two strings: the template file path, then the
                    // component name. Anything else is answered with an error message.
                    if (message.Payload is string[] { Length: 2 } args)
                    {
                        var templateFilePath = args[0];
                        if (string.IsNullOrEmpty(templateFilePath))
                        {
                            throw new ArgumentNullException("templateFilePath", $"No template file path passed to Author through an IPC call.");
                        }
                        var componentName = args[1];
                        if (string.IsNullOrEmpty(componentName))
                        {
                            throw new ArgumentNullException("componentName", $"No component name passed to Author through an IPC call.");
                        }

                        // Opened in a new window. Only a component studio window gets the
                        // EditComponent call.
                        var commandLine = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, templateFilePath);
                        var topWindow = await OpenFileAsync(commandLine, true);
                        topWindow?.Show();

                        if (topWindow is ComponentStudioView ecsView && ecsView.DataContext is ComponentStudioViewModel ecsViewModel)
                        {
                            ecsViewModel.EditComponent(componentName);
                        }

                    }
                    else
                    {
                        throw new ArgumentException("Invalid payload passed to Author through an IPC call.", "Payload");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    returnValue = ex.Message;
                }

                // Return the result of our efforts.
                if (string.IsNullOrEmpty(returnValue))
                {
                    await message.Sender.PostAsync(IpcMessageType.EditComponentRequest, handle, default(CancellationToken));
                }
                else
                {
                    await message.Sender.PostAsync(IpcMessageType.EditComponentRequest, returnValue, default(CancellationToken));
                }
            });
        }

        protected override void OnUnregisterIPCMessages()
        {
            base.OnUnregisterIPCMessages();

            // Unregister the OpenWorkspace RequestResponse listener.
            IpcListener.Unregister(IpcMessageType.OpenWorkspace, OnOpenWorkspace);

            WorkspaceModel.UnregisterIPCMessages();

            TrackingDatabaseManager.UnregisterIpcListener();
        }

        /// <summary>
        /// Reuses a workspace window for the workspace named on the command line.
        /// </summary>
        /// <param name="window">The window to reuse.</param>
        /// <param name="commandLine">The command line.</param>
        protected override async Task<ITopLevelWindow> ReuseWindow(ITopLevelWindow window, CommandSwitchParser commandLine)
        {
            // Only windows that can take a new workspace model are reused. Any other window gives
            // null.
            var workspaceWindow = window as IReusableWindow<IWorkspaceModel>;
            if (workspaceWindow != null)
            {
                var commandTarget = commandLine.CommandTarget;
                // Only an AuthorWorkspace.hdw target can replace the model of an existing
                // workspace window. Null tells the caller not to reuse it.
                if (string.IsNullOrEmpty(commandTarget) || !Path.GetFileName(commandTarget).Equals("AuthorWorkspace.hdw", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                // Check the path of the new library before re-opening the window, because the view model will create the new library
                // when it gets the model passed to it during OpenFileAsync below, and we want to control whether it gets created.
                string workspaceFolderPath = Path.GetDirectoryName(commandTarget);
                if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(workspaceFolderPath, out string message))
                {
                    MessageBox.Show(string.Format(EvmeDex.Platform.Author.Properties.Resources.WorkspaceFolderPathError, workspaceFolderPath, message), ApplicationName, MessageBoxButton.OK);
                    return null;
                }

                await EnsureWorkspaceManagerOpen(workspaceFolderPath);

                workspaceWindow.SetNewModel(await WorkspaceModel.CreateModelAsync(workspaceFolderPath, ContentRepository, this));

                // Recorded only after the new model was created and set, so a workspace that
                // failed to load is never marked as last opened.
                SetLastOpenedWorkspaceFolderPath(workspaceFolderPath);
            }

            return workspaceWindow as ITopLevelWindow;
        }

        private async Task<ITopLevelWindow> CreateComponentStudioWindow(string componentFilePath)
        {
            await EnsureWorkspaceManagerOpen(Path.GetDirectoryName(componentFilePath));

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The wait cursor covers loading the repository context and building the view
                // model. It is reset once the view model exists or its creation fails.
                Mouse.OverrideCursor = Cursors.Wait;
            });

            try
            {
                // Open the library.
                var context = await ContentRepository.GetComponentRepositoryContextAsync(componentFilePath, AccessMode.ReadWrite);
                var view = new EvmeDex.Platform.Views.Developer.ComponentStudio.ComponentStudioView();
                var viewModel = new WorkspaceComponentStudioViewModel(
                    ContentRepository,
                    context,
                    _editTemplateService,
                    ContainerLocator.Current.Resolve<IDialogService>(),
                    ContainerLocator.Current.Resolve<IMergeTextService>(),
                    ContainerLocator.Current.Resolve<IAdvancedMergeFieldService>(),
                    ContainerLocator.Current.Resolve<IComponentManagementService>(),
                    new EventAggregator(),
                    new WindowInteropHelper(view).EnsureHandle(),
                    _componentTranslationService,
                    _testBrowserService);

                view.DataContext = viewModel;

                return view;
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        private async Task<ITopLevelWindow> CreateEmptyWorkspaceWindow()
        {
            var eventAggregator = new EventAggregator();

            var tutorialModel = new TutorialCopier(eventAggregator, true);
            var tutorialViewModel = new TutorialViewModel(tutorialModel, await GetBaseWebServiceUrl());
            tutorialModel.TutorialUser = tutorialViewModel;
            var viewMonitor = new ComponentStudioViewMonitor();

            // A null model gives a workspace window with no workspace loaded.
            var viewModel = new WorkspaceViewModel(null, _createTemplateService, _editTemplateService, this, ContainerLocator.Current.Resolve<IDialogService>(), eventAggregator, new SchedulerProvider(), _licensing, tutorialViewModel, tutorialModel, viewMonitor);

            var view = new WorkspaceView()
            {
                DataContext = viewModel
            };

            return view;
        }

        private async Task<ITopLevelWindow> CreateWorkspaceWindow(string workspaceFolderPath)
        {
            await EnsureWorkspaceManagerOpen(workspaceFolderPath);

            var eventAggregator = new EventAggregator();
            var model=await WorkspaceModel.CreateModelAsync(workspaceFolderPath, ContentRepository, this);

            var tutorialModel = new TutorialCopier(eventAggregator, true);
            var tutorialViewModel = new TutorialViewModel(tutorialModel, await GetBaseWebServiceUrl());
            tutorialModel.TutorialUser = tutorialViewModel;
            var viewMonitor = new ComponentStudioViewMonitor();

            var viewModel = new WorkspaceViewModel(model, _createTemplateService, _editTemplateService, this, ContainerLocator.Current.Resolve<IDialogService>(), eventAggregator, new SchedulerProvider(), _licensing, tutorialViewModel, tutorialModel, viewMonitor);

            // Reached only after CreateModelAsync succeeded. A failed load throws earlier and
            // leaves the last opened setting unchanged.
            SetLastOpenedWorkspaceFolderPath(workspaceFolderPath);


            return new WorkspaceView()
            {
                DataContext = viewModel
            };
        }

        private async Task<Uri> GetBaseWebServiceUrl()
        {
            // Returns the URL cached during startup when there is one. Otherwise workspace
            // services are asked again.
            if (_baseWebServiceUrl != null)
            {
                return _baseWebServiceUrl;
            }
            var sender = await IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
            var response = await sender.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl, string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess, default(CancellationToken));

            if (response.Payload is string responseString)
            {
                if (!string.IsNullOrEmpty(responseString) && Uri.TryCreate(responseString, UriKind.Absolute, out Uri baseUri))
                {
                    _baseWebServiceUrl = baseUri;
                    return _baseWebServiceUrl;
                }
            }

            // Window creation fails when workspace services do not give back an absolute URI.
            throw new Exception("Unable communication with Workspace Services.");
        }

        #endregion

        #endregion

        #region External Event Handlers

        #region IPC Handlers

        /// <summary>
        /// Opens the workspace folder passed by another process.
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnOpenWorkspace(IpcMessage message)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                var returnValue = string.Empty;
                var handle = System.IntPtr.Zero;
                try
                {
                    // The payload must be exactly one string: the workspace folder, which is
                    // turned into its AuthorWorkspace.hdw path.
                    if (message.Payload is string[] { Length: 1 } args)
                    {
                        var workspaceFolderPath = args[0];
                        if (string.IsNullOrEmpty(workspaceFolderPath))
                        {
                            throw new ArgumentNullException("workspaceFolderPath", $"No workspace folder path passed to Author through an IPC call.");
                        }
                        var commandLine = new CommandSwitchParser(CommandSwitchParserType.AuthorSwitchParser, Path.Combine(workspaceFolderPath, "AuthorWorkspace.hdw"));
                        ITopLevelWindow window = await OpenFileAsync(commandLine, true);
                        var handleSource = new WindowInteropHelper(window as Window);
                        // EnsureHandle creates the native handle even if the window has not been
                        // shown yet, so the caller always gets a non-zero handle on success.
                        handle = handleSource.EnsureHandle();
                    }
                    else
                    {
                        throw new ArgumentException("Invalid payload passed to Author through an IPC call.", "messagePayload");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    returnValue = ex.Message;
                }

                // Return the result of our efforts.
                if (string.IsNullOrEmpty(returnValue))
                {
                    // Success and failure both use OpenWorkspaceSuccess. The caller tells them
                    // apart by payload: a handle, or an error message string.
                    await message.Sender.PostAsync(IpcMessageType.OpenWorkspaceSuccess, handle, default(CancellationToken));
                }
                else
                {
                    await message.Sender.PostAsync(IpcMessageType.OpenWorkspaceSuccess, returnValue, default(CancellationToken));
                }
            });
        }

        #endregion

        #region Recent documents list Handlers

        /// <summary>
        /// Gets the path of last library file to open (if any) before the user closed the last open library during the last run of HDA.
        /// </summary>
        /// <returns>The path of the last library file to open or an empty string.</returns>
        /// <remarks>
        /// This should only be executed when a library view needs to be opened and there isn't one open already.
        /// </remarks>
        private string GetLastOpenedWorkspaceFolderPath()
        {
            var path = string.Empty;

            try
            {
                // An empty result means nothing was stored, and the caller then opens an empty
                // workspace.
                path = Util.GetHDRegString("Recent", "Workspace", null);

                // if the stored workspace no longer exists, clear the setting.
                if (!string.IsNullOrEmpty(path) && !AuthorWorkspaceUtilities.WorkspaceConfigExists(path))
                {
                    // A stored workspace whose configuration no longer exists is cleared from the
                    // registry, so it is not tried again on the next start.
                    path = string.Empty;
                    SetLastOpenedWorkspaceFolderPath(path);
                }
            }
            catch
            {
                // Any registry failure is treated as nothing stored.
                path = string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Sets the last opened library path.
        /// </summary>
        /// <param name="workspaceFolderPath">The library file path.</param>
        private void SetLastOpenedWorkspaceFolderPath(string workspaceFolderPath)
        {
            try
            {
                // An empty path skips the list update but still reaches the registry write below,
                // which clears the last opened setting.
                if (!string.IsNullOrWhiteSpace(workspaceFolderPath))
                {
                    // Matching ignores case, so the same folder typed with different casing
                    // updates one entry instead of adding a second one.
                    var rf = _recentLibraries.FirstOrDefault(r => r.FullFilePath.Equals(workspaceFolderPath, StringComparison.OrdinalIgnoreCase));
                    if (rf != null)
                    {
                        rf.LastOpened = DateTime.Now;

                        var index = this._recentLibraries.IndexOf(rf);
                        // Moving the existing entry to the front keeps the list most-recent-first
                        // without changing its pinned state.
                        _recentLibraries.Move(index, 0);
                    }
                    else
                    {
                        rf = new RecentFileItem(workspaceFolderPath, DateTime.Now, false, 50);
                        _recentLibraries.Insert(0, rf);
                        // Keeps the list at 10. After inserting the 11th entry, the last unpinned
                        // entry is removed. If every entry is pinned, the last entry is removed
                        // instead, and that can be the one just inserted at index 0 only when it
                        // is alone.
                        if (_recentLibraries.Count > 10)
                        {
                            var itemSix = _recentLibraries.LastOrDefault(r => !r.IsPinned);
                            if (itemSix == null)
                            {
                                itemSix = _recentLibraries.Last();
                            }
                            _recentLibraries.Remove(itemSix);
                        }
                    }
                }
                // Always written, even when the path is empty, so this also clears the stored last
                // opened workspace.
                Util.WriteHDRegString("Recent", "Workspace", workspaceFolderPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the recent libraries list.
        /// </summary>
        private void LoadRecentLibrariesList()
        {
            // Reads at most 10 entries and skips blank paths, matching the cap kept by
            // SetLastOpenedWorkspaceFolderPath.
            foreach (var rf in Util.ReadHDRegMRUEntries("Recent", "Workspace {0}", 10).Where(rf => !string.IsNullOrWhiteSpace(rf.FilePath)))
            {
                _recentLibraries.Add(new RecentFileItem(rf.FilePath, rf.LastOpened, rf.IsPinned, 50));
            }
        }

        /// <summary>
        /// Saves the recent libraries list.
        /// </summary>
        private void SaveRecentLibrariesList()
        {
            // Saved in current list order with pinned flags, so the most recent entry stays first
            // on the next load.
            Util.WriteHDRegMRUEntries("Recent", "Workspace {0}", _recentLibraries.Select(d => new MRUEntry(d.FullFilePath, d.LastOpened, d.IsPinned)));
        }
        #endregion
    }

    #endregion
}
