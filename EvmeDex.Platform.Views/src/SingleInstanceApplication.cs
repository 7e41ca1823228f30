using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Common.LocalResources;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// An application that only allows a single instance and activates that instance
    /// if the application is started for a second time.
    /// </summary>
    public abstract class SingleInstanceApplication : PrismApplication, ISingleInstanceApp, IOpenFileService
    {
        /// <summary>
        /// Serializes OpenFileAsync so two command lines arriving close together cannot both miss
        /// FindWindow and create duplicate windows for the same file.
        /// </summary>
        private readonly AsyncLock _openFileLock = new AsyncLock();
        private const int SplashScreenCloseFadeMilliseconds = 1000;
        /// <summary>
        /// Set only by the first instance in StartApplication; OnExit skips it when null, so a
        /// second instance that never started has nothing to clean up.
        /// </summary>
        private static Action cleanUp;

        private SplashScreen _splashScreen;
        private SplashScreenViewModel _splashScreenVM;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected SingleInstanceApplication() : base()
        {
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
        }

        /// <summary>
        /// Creates a new window to display a top-level item with the specified file path or undefined if it could not be created.
        /// </summary>
        /// <param name="commandLine">A <see cref="CommandSwitchParser"/> for parsing the command line arguements.</param>
        /// <returns>A <see cref="Task{TResult}"/> that contains the window.</returns>
        public abstract Task<ITopLevelWindow> CreateWindow(CommandSwitchParser commandLine);

        /// <summary>
        /// Retrieves the file path to open based on the specified command line argument.
        /// </summary>
        /// <param name="commandLine">The command line to parse.</param>
        /// <returns>The top-level item's file path; otherwise, null if not command is present.</returns>
        public abstract string GetFilePathToOpen(CommandSwitchParser commandLine);

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        protected abstract string ApplicationName { get; }

        /// <summary>
        /// Initializes the application.
        /// </summary>
        protected abstract void InitializeApplication();

        /// <summary>
        /// Parses the application's command line arguments.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>The parsed command line.</returns>
        protected abstract CommandSwitchParser ParseCommandLine(IEnumerable<string> args);

        /// <summary>
        /// Shows the specified window.
        /// </summary>
        /// <param name="window">The window to show.</param>
        /// <exception cref="System.ArgumentNullException">Occurs when window is null.</exception>
        public void ShowWindow(ITopLevelWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            window.Show();
            ActivateWindow(window);
        }

        /// <summary>
        /// Finds the window with the specified file path.
        /// </summary>
        /// <param name="filePath">The top-level item's file path.</param>
        /// <returns>A <see cref="ITopLevelWindow"/> representing the window; otherwise, null if not found.</returns>
        /// <exception cref="ArgumentNullException">Occurs when filePath is null.</exception>
        public ITopLevelWindow FindWindow(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // Null throws, but an empty or blank path is not an error and simply finds nothing.
            if (String.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            // The match ignores case, so "C:\Doc.xml" and "c:\doc.xml" find the same window; only
            // windows implementing ITopLevelWindow are considered.
            return Windows.Cast<Window>()
                .Where(w => w is ITopLevelWindow)
                .Cast<ITopLevelWindow>()
                .FirstOrDefault(sw => String.Equals(sw.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the currently active window.
        /// </summary>
        public ITopLevelWindow ActiveWindow
        {
            get
            {
                return Windows.Cast<Window>()
                    .Where(w => w is ITopLevelWindow)
                    .Cast<ITopLevelWindow>()
                    .FirstOrDefault(sw => sw.IsActive);
            }
        }

        /// <summary>
        /// Gets the number of windows that have been created for this application
        /// </summary>
        public int WindowCount
        {
            get
            {
                return Windows.Cast<Window>().Count(w => w is ITopLevelWindow);
            }
        }

        /// <summary>
        /// Gets the last known window placement or null, if there are no open windows or the last known window placement could not be found.
        /// </summary>
        public string PlacementStr { get; set; }

        /// <summary>
        /// Gets the last known position of the active window.
        /// Will be null if there are no active windows.
        /// </summary>
        public Point? LastActiveWindowPosition { get; private set; }

        /// <summary>
        /// Prehandler of the command line input used to open the application. Does nothing by default;
        /// derived applications may override it to adjust the command line before it is processed.
        /// </summary>
        /// <param name="commandLine">An object of the class CommandSwitchParser that runs the logic separating the input.
        /// </param>
        public virtual void PrehandleCommandLine(CommandSwitchParser commandLine)
        {
        }

        /// <summary>
        /// Determines whether an empty file path used to open a window is allowed.
        /// </summary>
        /// <returns>true if an empty target file path is allowed.</returns>
        protected virtual bool IsEmptyFilePathAllowed()
        {
            // By default an empty path is accepted only while no top-level window is open, so a
            // bare launch opens the first window but later bare launches do nothing.
            return !Windows.Cast<Window>().Any(w => w is ITopLevelWindow);
        }

        /// <summary>
        /// Opens the object in the command line argument
        /// </summary>
        /// <param name="commandLine">The command line received from another process via IPC.</param>
        /// <param name="openInNewWindow">true to open a new window instead of reusing the active one.</param>
        /// <returns>The window showing the object; otherwise, null.</returns>
        public virtual async Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException("commandLine");
            }

            ITopLevelWindow window = null;

            using (await _openFileLock.LockAsync())
            {
                // Runs inside the lock so an override can rewrite the command line before either
                // lookup reads it.
                PrehandleCommandLine(commandLine);

                // The raw command target is tried first; the path from GetFilePathToOpen is used
                // only when that finds no window.
                window = FindWindow(commandLine.CommandTarget ?? string.Empty);
                if (window == null)
                {
                    string filePath = this.GetFilePathToOpen(commandLine);
                    // Returning null here means nothing is opened or activated.
                    if (string.IsNullOrWhiteSpace(filePath) && !this.IsEmptyFilePathAllowed())
                    {
                        return null;
                    }
                    window = FindWindow(filePath ?? string.Empty);
                }

                if (window != null)
                {
                    // An already open window for the file is brought forward instead of opening
                    // the file a second time.
                    ActivateWindow(window);
                    return window;
                }
                else
                {
                    // if there is a currently active window we'll check if we can reuse it
                    ITopLevelWindow currentWindow = ActiveWindow;
                    // Reuse is attempted only when the caller did not ask for a new window; a null
                    // result from ReuseWindow falls through to creating one.
                    if (currentWindow != null && !openInNewWindow)
                    {
                        window = await ReuseWindow(currentWindow, commandLine);
                        if (window != null)
                        {
                            ActivateWindow(window);
                            return window;
                        }
                    }

                    // Reset LastActiveWindowPosition
                    LastActiveWindowPosition = null;
                    // Records where the previous active window sat so CreateWindow can place the
                    // new one relative to it; stays null when no window was active.
                    if (currentWindow != null)
                    {
                        LastActiveWindowPosition = new Point(currentWindow.Left, currentWindow.Top);
                    }

                    window = await CreateWindow(commandLine);
                    if (window != null)
                    {
                        ShowWindow(window);
                    }
                }
            }

            return window;
        }

        /// <summary>
        /// Signals the arguments that were passed into the application by an external source
        /// </summary>
        /// <param name="args">The arguments passed into the application</param>
        public void SignalExternalCommandLineArgs(IList<string> args)
        {
            // The IPC message can arrive off the UI thread, so opening is marshalled onto the
            // dispatcher before any window is touched.
            Dispatcher.InvokeAsync(async () =>
            {
                // Skip 1 since the first argument is the path to the executable
                CommandSwitchParser commandLine = ParseCommandLine(args.Skip(1));

                try
                {
                    // Files from a second instance always open in a new window rather than
                    // replacing the active one.
                    await OpenFileAsync(commandLine, true);
                }
                catch (Exception exc)
                {
                    // Failures are shown to the user here because nothing awaits this dispatcher
                    // callback, so an exception would otherwise be lost.
                    Logger.Log.Exception(exc);
                    MessageBox.Show(
                        string.Format(ViewsResources.ProcessCommandLineError, ApplicationName, commandLine.CommandLine, exc.Message),
                        ApplicationName,
                        MessageBoxButton.OK);
                }
            });
        }

        /// <summary>
        /// Gets the content repository.
        /// </summary>
        protected static IContentRepository ContentRepository { get; private set; }

        /// <summary>
        /// Start the application once it's been created
        /// </summary>
        /// <typeparam name="TApp">The type of the app that should be created</typeparam>
        /// <param name="app">The app to start</param>
        /// <returns>True if this was the first instance opened</returns>
        protected static bool StartApplication<TApp>(SingleInstanceApplication app) where TApp : SingleInstanceApplication, new()
        {
            // The mutex name comes from the application type's full name, so each derived
            // application is single-instance on its own.
            bool isFirstInstance = SingleInstance<TApp>.InitializeAsFirstInstance(typeof(TApp).FullName);
            if (isFirstInstance)
            {
                // Logging, the repository, tooltip settings and application setup happen only in
                // the first instance; a second instance hands its arguments over and stops.
                Logger.InitializeLogging();

                // Create the content repository
                ContentRepository = new FileSystemContentRepository();

                // Keep tooltips open for almost the longest duration possible.
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue - 100));

                app.InitializeApplication();
                cleanUp = SingleInstance<TApp>.Cleanup;
            }

            return isFirstInstance;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs" /> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SourceControlResolver.LoadPlugins();
            // The application ends when the last window closes, so closing the splash screen or a
            // dialog does not count while a top-level window is open.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            OnRegisterIPCMessages();
        }

        /// <summary>
        /// Allows an application to respond to the session ending event, and returns
        /// whether the system should allow the application to close
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);

            // Each window is closed in turn; if a window stays open because a handler cancelled
            // its close, the session end is cancelled and the remaining windows are left open.
            foreach (Window w in Windows)
            {
                bool windowClosed = false;
                // Closed fires only when the close really happens, so the flag tells a cancelled
                // close from a completed one.
                EventHandler handler = (s, ev) => windowClosed = true;
                w.Closed += handler;
                w.Close();
                w.Closed -= handler;
                if (!windowClosed)
                {
                    e.Cancel = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Exit"/> event. 
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.ExitEventArgs"/> that contains the event data.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            if (cleanUp != null)
            {
                // Cleanup runs before the logger closes, so the logger is still open while it
                // runs.
                cleanUp();
            }

            Logger.CloseLogger();

            OnUnregisterIPCMessages();

            // Close the content repository
            ContentRepository?.Dispose();
        }

        /// <summary>
        /// Registers hooks for wndproc messages from other processes.
        /// </summary>
        protected virtual void OnRegisterIPCMessages()
        {
            IpcListener.Start();
        }

        /// <summary>
        /// Unregisters hooks for wndproc messages from other processes.
        /// </summary>
        protected virtual void OnUnregisterIPCMessages()
        {
            IpcListener.Stop();
        }

        /// <summary>
        /// Opens the splash screen displayed before the main window is loaded.
        /// </summary>
        /// <param name="imageSource">Source of the image to display.</param>
        protected void OpenSplashScreen(string imageSource)
        {
            if (String.IsNullOrWhiteSpace(imageSource))
            {
                throw new ArgumentException("An valid image source must be provided", "imageSource");
            }

            // A second call while a splash screen exists is ignored, keeping the first image.
            if (_splashScreen == null)
            {
                _splashScreenVM = new SplashScreenViewModel { Source = imageSource };

                _splashScreen = new SplashScreen(
                    GetSplashCenterRect(PlacementStr),
                    TimeSpan.FromMilliseconds(SplashScreenCloseFadeMilliseconds))
                { DataContext = _splashScreenVM };
                _splashScreen.Show();
            }
        }

        /// <summary>
        /// Closes the splash screen.
        /// </summary>
        protected void CloseSplashScreen()
        {
            if (_splashScreen != null)
            {
                // Close starts the 1000 ms fade; the field is cleared at once so later calls treat
                // the splash screen as gone.
                _splashScreen.Close();
                _splashScreen = null;
            }
        }

        /// <summary>
        /// Shows the splash screen.
        /// </summary>
        protected void ShowSplashScreen()
        {
            if ((_splashScreen != null) && (!_splashScreen.IsVisible))
            {
                _splashScreen.Show();
            }
        }

        /// <summary>
        /// Hides the splash screen.
        /// </summary>
        protected void HideSplashScreen()
        {
            if ((_splashScreen != null) && (_splashScreen.IsVisible))
            {
                _splashScreen.Hide();
            }
        }

        /// <summary>
        /// Updates the splash screen status message.
        /// </summary>
        /// <param name="status">The new status.</param>
        protected void UpdateSplashScreenStatus(string status)
        {
            if (status == null)
            {
                throw new ArgumentNullException("status");
            }

            // Status updates before the splash screen opens or after it closes are dropped.
            if (_splashScreen != null)
            {
                _splashScreenVM.Status = status;
            }
        }

        /// <summary>
        /// Gets the position and dimensions of the rectangle that will be the center of the splash screen, based on the provided window placement str.  If 
        /// WindowPlacement cannot be extracted from the supplied string, the system work area will be used as a default
        /// </summary>
        /// <param name="placementStr">String containing window placement data</param>
        /// <returns>Rect that will serve as the center of the splash screen</returns>
        private static Rect GetSplashCenterRect(string placementStr)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // Both parses must succeed; if either fails the work area is used.
            if (
                WindowPlacement.AdjustedPlacementFromString(placementStr, out placement) &&
                WindowPlacement.DIPRectFromString(placementStr, out Rect dipRect)
                )
            {
                return dipRect;
            }
            else
            {
                //Placement str was missing or invalid, return working area as default 
                return SystemParameters.WorkArea;
            }
        }

        /// <summary>
        /// Normalizes the command line arguements into a single string based on the supplied enumeration.
        /// </summary>
        /// <param name="args">Entries that will be normalized</param>
        /// <returns>A string value containing all the arguements.</returns>
        protected string NormalizeCommandLineArgs(IEnumerable<string> args)
        {
            StringBuilder sb = new StringBuilder();
            int argCount = 0;
            foreach (string s in args)
            {
                // Arguments are joined with single spaces; an empty sequence gives an empty
                // string.
                if (argCount > 0)
                {
                    sb.Append(' ');
                }

                int pos = s.IndexOf('=');
                // Only a value after an equals sign is quoted, and only when the sign is neither
                // the first nor the last character; for example name=a b becomes name="a b", while
                // =x and key= are copied unchanged.
                if (pos > 0 && pos < s.Length - 1)
                {
                    sb.Append(s.Substring(0, pos + 1));
                    sb.Append('"'); // Quote anything following the equals sign
                    sb.Append(s.Substring(pos + 1));
                    sb.Append('"');
                }
                else
                {
                    sb.Append(s);
                }

                argCount++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ensures the Workspace Manager is open with the specified workspace folder path.
        /// </summary>
        /// <param name="workspaceFolderPath">The workspace folder path to be used.</param>
        protected async Task EnsureWorkspaceManagerOpen(string workspaceFolderPath)
        {
            if (workspaceFolderPath == null)
            {
                throw new ArgumentNullException("workspaceFolderPath");
            }

            if (string.IsNullOrWhiteSpace(workspaceFolderPath))
            {
                throw new ArgumentException("Cannot be an empty string.", "workspaceFolderPath");
            }

            // Starts the workspace services process if it is not already running, then waits for
            // its reply to the folder change.
            var wsProc = await IpcProcess.FindOrStartAsync<WorkspaceServicesProcess>();
            await wsProc.PostAndGetResponseAsync(IpcMessageType.ChangeWorkingFolderRequest, new string[] { workspaceFolderPath },
                    IpcMessageType.ChangeWorkingFolderResponse, CancellationToken.None);
        }

        /// <summary>
        /// Reuses the specified window and command line to open a new window instead of creating a new window.
        /// </summary>
        /// <param name="window">A window.</param>
        /// <param name="commandLine">A command line.</param>
        /// <returns>the re-used window, or undefined if its not going to be re-used</returns>
        protected virtual Task<ITopLevelWindow> ReuseWindow(ITopLevelWindow window, CommandSwitchParser commandLine)
        {
            // By default no window is reused, so OpenFileAsync always creates a new one.
            return Task.FromResult<ITopLevelWindow>(null);
        }

        /// <summary>
        /// Callback for unhandled exceptions. Logs the exception and shows a message box to the user.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">the exception</param>
        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; such objects are ignored by
            // HandleException.
            HandleException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Logs the exception and shows a message box to the user.
        /// </summary>
        /// <param name="ex">the exception</param>
        private void HandleException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            Logger.Log.Exception(ex);
            MessageBox.Show(
                string.Format(ViewsResources.UnhandledExceptionMessage, ApplicationName, ex.Message),
                ApplicationName,
                MessageBoxButton.OK);
        }

        /// <summary>
        /// Activates the specified window.
        /// </summary>
        /// <param name="window">The top-level window to show.</param>
        private void ActivateWindow(ITopLevelWindow window)
        {
            // put it on top of the all the other windows
            if (window.WindowState == WindowState.Minimized)
            {
                // Activate alone does not restore a minimized window, so it is restored first.
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
        }
    }
}
