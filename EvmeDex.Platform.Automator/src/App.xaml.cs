using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EvmeDex.Platform.Automator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : SingleInstanceApplication
    {
        #region Startup, Initialization

        /// <summary>
        /// Run the message loop only when StartApplication returns true; otherwise this process
        /// ends without opening a window.
        /// </summary>
        [STAThread()]
        public static void Main()
        {
            App app = new App();
            if (SingleInstanceApplication.StartApplication<App>(app))
                app.Run();
        }


        /// <summary>
        /// There is no Prism shell. Windows are created later by CreateWindow from OpenFileAsync,
        /// once startup has finished.
        /// </summary>
        protected override Window CreateShell()
        {
            return null;
        }


        protected override void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
        {
            RegisterServices.Register(containerRegistry);
            Views.Developer.RegisterDialogs.RegisterTypes(containerRegistry);
            Platform.Views.RegisterDialogs.RegisterTypes(containerRegistry);
        }

        #endregion


        #region Window and Document Management

        /// <summary>
        /// Always returns a new, unshown FormWindow. The command line is only null-checked here;
        /// OpenFileAsync shows the window and passes it the command line.
        /// </summary>
        public override Task<ITopLevelWindow> CreateWindow(CommandSwitchParser commandLine)
        {
            if (commandLine == null)
                throw new ArgumentNullException(nameof(commandLine));

            return Task.FromResult<ITopLevelWindow>(new FormWindow());
        }


        public override string GetFilePathToOpen(CommandSwitchParser commandLine)
        {
            if (commandLine == null)
                throw new ArgumentNullException(nameof(commandLine));

            return commandLine.CommandTarget;
        }


        public override async Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow)
        {
            if (commandLine == null)
                throw new ArgumentNullException(nameof(commandLine));

            // At this time, only one documement is expected to be open for a component/interview/test
            // file, so we just find the window for the first one we get from the command line.
            string filePath = GetFilePathToOpen(commandLine);

            // Open the window for the file and show it
            ITopLevelWindow window = base.FindWindow(filePath);
            // Lookup order is: a window already holding this file, then the current
            // HotFormsWindow, then a new window. So a second file request reuses the open window
            // rather than adding one.
            if (window == null) {
                window = HotFormsWindow.CurrentWindow as ITopLevelWindow;
                if (window == null) {
                    // No window or document window open - create a new document
                    window = await CreateWindow(commandLine);
                    if (window != null)
                        base.ShowWindow(window);
                }
            }

            // Both found and newly created windows get the command line, so an existing window is
            // handed the new file too.
            if (window != null && window is FormWindow windowout)
                windowout.ProcessAutomatorCommandLine(commandLine);

            return window;
        }

        #endregion


        protected override string ApplicationName
        {
            get { return EvmeDex.Platform.Automator.Properties.Resources.ApplicationName; }
        }


        // Initialize the application from command line arguments, if any
        protected override void InitializeApplication()
        {
            // This will be generated as part of building this project in Visual Studio. See the Automator.g.i.cs file.
            this.InitializeComponent();

            // Window placement comes from the Window/Automator setting, with null when nothing is
            // stored.
            base.PlacementStr = Util.GetHDRegString("Window", "Automator", null);
            // These static FormDocument services are shared by every window and must be set before
            // any document opens. OnExit disposes the translation and test browser services.
            FormDocument.ContentRepository = SingleInstanceApplication.ContentRepository;
            FormDocument.TemplateTranslationService = new TemplateTranslationService(SingleInstanceApplication.ContentRepository);
            FormDocument.TestBrowserService = new TestBrowserService();
            FormDocument.EditTemplateService = new AutomatorEditTemplateService(SingleInstanceApplication.ContentRepository, this);
            // Needed for form diagnostics to work
            HotFormsWindow.TheHotFormsApp = new AutomatorHotFormsApp();
        }


        // We can't do anything until the form session and IPs are available, so wait until the OnStartup()
        // event happens before opening any files. This override call for the IPs only applies to the first 
        // process created.
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Log.AutomatorProcessStarted();
            base.OnStartup(e);

            // Deferred through the dispatcher so base startup completes first. Steps run in order:
            // parse the arguments, make sure the workspace services process is running, then open
            // the file. Any failure is logged and ends the process with exit code -1.
            Dispatcher.CurrentDispatcher.InvokeAsync(async () => {
                try {
                    CommandSwitchParser commandLine = ParseCommandLine(e.Args);
                    var workspaceServicesProcess = await Ipc.IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
                    // Help pages are served by WorkspaceServices, as for Author and Composer.
                    IpcMessage response = await workspaceServicesProcess.PostAndGetResponseAsync(IpcMessageType.GetWorkspaceServicesBaseUrl,
                        string.Empty, IpcMessageType.GetWorkspaceServicesBaseUrlSuccess);
                    if (response.Payload is string url && Uri.TryCreate(url, UriKind.Absolute, out Uri helpBaseUrl))
                        HelpFileHelper.Initialize(helpBaseUrl);
                    await OpenFileAsync(commandLine, true);
                } catch (Exception ex) {
                    Logger.Log.Exception(ex);
                    Shutdown(-1);
                }
            });
        }


        protected override CommandSwitchParser ParseCommandLine(IEnumerable<string> args)
        {
            return new CommandSwitchParser(CommandSwitchParserType.AutomatorSwitchParser, base.NormalizeCommandLineArgs(args));
        }


        /// <summary>
        /// Both services are disposed before base shutdown, and the exit is logged last.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            FormDocument.TemplateTranslationService.Dispose();
            FormDocument.TestBrowserService.Dispose();
            base.OnExit(e);
            Logger.Log.AutomatorProcessExited();
        }


        protected override void OnRegisterIPCMessages()
        {
            base.OnRegisterIPCMessages();
            IpcListener.Register(
                IpcMessageType.EditTemplateRequest,
                EditTemplate
            );

            TrackingDatabaseManager.RegisterIpcListener(Dispatcher.CurrentDispatcher);
        }


        /// <summary>
        /// Unregistering needs the same message type and handler that were registered (from any sender:
        /// Author, Composer and the Word add-in send EditTemplateRequest for form templates).
        /// </summary>
        protected override void OnUnregisterIPCMessages()
        {
            base.OnUnregisterIPCMessages();
            IpcListener.Unregister(
                IpcMessageType.EditTemplateRequest,
                EditTemplate
            );

            TrackingDatabaseManager.UnregisterIpcListener();
        }


        /// <summary>
        /// Returns null when the window is not a FormWindow.
        /// </summary>
        protected override Task<ITopLevelWindow> ReuseWindow(ITopLevelWindow window, CommandSwitchParser commandLine)
        {
            FormWindow autoWindow = window as FormWindow;
            if (autoWindow != null)
                autoWindow.ProcessAutomatorCommandLine(commandLine);

            return Task.FromResult<ITopLevelWindow>(autoWindow);
        }

        /*****************  IPC MESSAGE HANDLING  *****************/
        #region Ipc Message Handling

        // EditTemplate() handles the IPC message that the command line has sent to tell
        // Automator to open or switch to a template file (currently HPT's are the only
        // type of files Automator handles). The HPT should be opened and a handle to the template
        // window should be returned so the application can switch to it and foreground it.
        // If this method is not successful, an error message is returned.
        private void EditTemplate(IpcMessage message)
        {
            // The sender always gets exactly one EditTemplateResponse: the window handle
            // on success, or the exception text on failure.
            Dispatcher.InvokeAsync(async () => {
                string returnValue = string.Empty;
                IntPtr handle = IntPtr.Zero;

                try {
                    // The payload must be a string array holding one non-empty template path.
                    // Anything else is reported back as an error.
                    if (!(message.Payload is string[] messagePayload) || messagePayload.Length != 1)
                        throw new ArgumentException("Invalid payload passed to Automator through an IPC call.", "messagePayload");

                    string templateFilePath = messagePayload[0];
                    if (string.IsNullOrEmpty(templateFilePath))
                        throw new ArgumentNullException("templateFilePath", "No template file path passed to Automator through an IPC call.");

                    // The path goes through Util.InQuotes and becomes the command target read by
                    // GetFilePathToOpen.
                    var commandLine = new CommandSwitchParser(CommandSwitchParserType.AutomatorSwitchParser, Util.InQuotes(templateFilePath));
                    // If OpenFileAsync returns something that is not a Window, the helper
                    // constructor throws, and the message is sent back as the error.
                    var wih = new WindowInteropHelper((await OpenFileAsync(commandLine, true)) as Window);
                    // EnsureHandle creates the native handle if the window has none yet, so the
                    // caller gets a usable handle to bring to the front.
                    handle = wih.EnsureHandle();
                } catch (Exception ex) {
                    Logger.Log.Exception(ex);
                    returnValue = ex.Message;
                }

                if (string.IsNullOrEmpty(returnValue))
                    await message.Sender.PostAsync(IpcMessageType.EditTemplateResponse, handle);
                else
                    await message.Sender.PostAsync(IpcMessageType.EditTemplateResponse, returnValue);
            });
        }
        #endregion
    }
}
