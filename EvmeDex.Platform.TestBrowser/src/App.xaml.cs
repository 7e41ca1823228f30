/*
 * Starts the Test Browser: it reads two command-line switches, then registers IPC handlers and
 * opens the browser window. The `/evmedexlauncher=` switch gives the launching process type and
 * `/editorid=` gives an editor id. The IPC handlers take refresh and error messages meant for the
 * parsed process and pass them, on the UI thread, to the main window's view-model. Logging is
 * opened before anything else and closed last in OnExit, after the handlers are unregistered and
 * the listener is stopped.
 */
using System;
using System.Windows;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.TestBrowser
{
    public partial class App : Application
    {
        /// <summary>
        /// Set only once both prefix checks and parsing succeed. It keys the handler registrations
        /// and is passed along with each refresh. OnExit skips unregistering while it is still
        /// null.
        /// </summary>
        private IpcProcess _ipcProcess;
        /// <summary>
        /// Raw text after `/editorid=`, not trimmed, unlike the process switch.
        /// </summary>
        private string _editorId;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Initialize the log file.
            Logger.InitializeLogging();

            // Let the base Application do what it would normally do at startup.
            base.OnStartup(e);

            // Every validation failure below throws into the catch, so no window opens and no IPC
            // handler is registered.
            try
            {
                // Analyze the command-line arguments.
                string encodedProcessType = null;
                // Arguments are matched by prefix and unmatched ones are ignored. When a switch
                // repeats, the last one wins, so "/editorid=a /editorid=b" gives "b".
                foreach(string arg in e.Args)
                {
                    if (arg.StartsWith("/evmedexlauncher="))
                        encodedProcessType = arg.Substring("/evmedexlauncher=".Length).Trim();
                    else if (arg.StartsWith("/editorid="))
                        _editorId = arg.Substring("/editorid=".Length);
                }

                // Check the process switch.
                if (encodedProcessType == null)
                    throw new ArgumentException("Command line switch '/evmedexlauncher=' is missing.");
                else if (string.IsNullOrWhiteSpace(encodedProcessType))
                    throw new ArgumentException("Command line switch '/evmedexlauncher=' is empty.");
                else if (!encodedProcessType.StartsWith(IpcProcess.GetType<AuthorProcess>(), StringComparison.OrdinalIgnoreCase) && 
                        !encodedProcessType.StartsWith(IpcProcess.GetType<WordProcess>(), StringComparison.OrdinalIgnoreCase) && 
                        !encodedProcessType.StartsWith(IpcProcess.GetType<ComposerProcess>(), StringComparison.OrdinalIgnoreCase) &&
                        !encodedProcessType.StartsWith(IpcProcess.GetType<AutomatorProcess>(), StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Command line switch '/evmedexlauncher=' specifies an invalid launch application.");
                // The prefix checks above admit only the four listed process types. FromString
                // must still return an instance, or the switch is rejected.
                _ipcProcess = IpcProcess.FromString(encodedProcessType);
                if (_ipcProcess == null)
                    throw new ArgumentException("Command line switch '/evmedexlauncher=' specifies an invalid IpcProcess type.");

                // Check the editor ID switch.
                if (_editorId == null)
                    throw new ArgumentNullException(nameof(_editorId));
                else if (_editorId.Length < 1)
                    throw new ArgumentOutOfRangeException(nameof(_editorId), "Command line switch '/editorid=' must specify a non-empty editor id.");

                // Register IPC message handlers
                IpcListener.Register(IpcMessageType.RefreshAssemblyWindow, _ipcProcess, RefreshAssemblyWindow);
                IpcListener.Register(IpcMessageType.DisplayAssemblyWindowError, _ipcProcess, DisplayAssemblyWindowError);
                // The listener is started only after both handlers are registered for this
                // process.
                IpcListener.Start();

                // The Test Browser window should remain open until explicitly closed.
                ShutdownMode = ShutdownMode.OnMainWindowClose;

                // Open the Test Browser window.
                TestBrowserWindow tbWindow = new TestBrowserWindow();
                // WPF makes the first window created on this thread the Application.MainWindow,
                // which the IPC handlers below read. Closing it ends the application because of
                // the OnMainWindowClose mode.
                tbWindow.Show();
            }
            catch(Exception ex)
            {
                // The error is shown to the user instead of being rethrown. The application keeps
                // running, with no window open.
                MessageBox.Show("A Test Browser window cannot be launched for the following reason:\r\n\r\n" + ex.Message, "Test Browser Application", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Let the base Application do what it would normally do at exit.
            base.OnExit(e);

            // Unregister IPC message handlers
            if (_ipcProcess != null)
            {
                // Unregistration uses the same message type, process and method pair as
                // registration. It is guarded because registration happens only after _ipcProcess
                // is non-null.
                IpcListener.Unregister(IpcMessageType.RefreshAssemblyWindow, _ipcProcess, RefreshAssemblyWindow);
                IpcListener.Unregister(IpcMessageType.DisplayAssemblyWindowError, _ipcProcess, DisplayAssemblyWindowError);
            }
            // Called whether or not startup reached Start.
            IpcListener.Stop();

            // Close the log file.
            Logger.CloseLogger();
        }

        /// <summary>
        /// Marshals the refresh onto the UI thread with Dispatcher.InvokeAsync, because it touches
        /// MainWindow and its view-model. The payload is read as a string array whose first two
        /// entries are forwarded together with the launching process.
        /// </summary>
        private void RefreshAssemblyWindow(IpcMessage message)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                // A minimized window is restored so the refreshed content can be seen.
                if (MainWindow.WindowState == WindowState.Minimized)
                    MainWindow.WindowState = WindowState.Normal;

                var viewModel = MainWindow.DataContext as TestBrowserWindowViewModel;
                var payload = (string[])message.Payload;
                await viewModel.RefreshAssemblyWindowAsync(payload[0], payload[1], _ipcProcess);
            });
        }

        /// <summary>
        /// Also runs on the UI thread; the first two payload strings are handed to the view-model's
        /// error display.
        /// </summary>
        private void DisplayAssemblyWindowError(IpcMessage message)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var viewModel = MainWindow.DataContext as TestBrowserWindowViewModel;
                var payload = (string[])message.Payload;
                viewModel.DisplayAssemblyWindowErrorAsync(payload[0], payload[1]);
            });
        }
    }
}
