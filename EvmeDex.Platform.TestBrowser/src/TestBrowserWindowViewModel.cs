/*
 * Drives a test-interview browser window for a template. It holds the assembly session, provides
 * commands to open, save and clear answer files, switch themes and edit components, and talks to
 * the hosted page through a script delegate that the view supplies. Most commands run through
 * SafeVoidAsync, which logs any exception and raises a message box request so nothing escapes the
 * command. Before a session is created or recreated, SaveCurrentSessionStateAsync sends an
 * UpdateSessionState script keyed by a new GUID, and the queued work runs when ContinueAjax is
 * called with that GUID. The session ID, current answer file, InterviewUri, CurrentUri and
 * ErrorText are shared across these flows, and the last three together decide InErrorState.
 */
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.TestBrowser.LocalResources;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Triggers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace EvmeDex.Platform.TestBrowser
{
    public class TestBrowserWindowViewModel : BindableBase, IBrowserScriptInvoker, ITestBrowserWebViewApi
    {
        /// <summary>
        /// Shared by all instances; it supplies the localized dialog titles, filter labels and
        /// error messages, looked up by key.
        /// </summary>
        private static readonly ResourceAccessor s_resourceAccessor = new("TestBrowserResources");
        /// <summary>
        /// Folder under the answer files directory that receives the images extracted from an
        /// answer package.
        /// </summary>
        private const string ImageAnswerSubFolder = "Images";

        /// <summary>
        /// Read and written for the interview theme and the Interview2 flag. It falls back to the
        /// static options instance when none is given.
        /// </summary>
        private readonly EvmeDex.Platform.Utility.IOptionsModel _options;
        /// <summary>
        /// Editor process recorded by RefreshAssemblyWindowAsync and reused by EditComponentAsync
        /// when the target is a component file.
        /// </summary>
        private IpcProcess _ipcProcess;
        private string _templateFilePath;
        /// <summary>
        /// Null or empty means no open session. It is set from the create or recreate result and
        /// cleared after the session is closed.
        /// </summary>
        private string _sessionID;
        /// <summary>
        /// Answer file passed when a new session is created, and whose folder seeds the file
        /// dialogs. Null or empty means none.
        /// </summary>
        private string _currentAnswerFile;
        private Uri _currentUri;
        private Uri _interviewUri;
        private string _templateTitle;
        private string _selectedTheme;
        private string _errorText;

        #region Construction and Destruction
        /// <summary>
        /// Uses the static options instance and looks for themes next to the entry assembly.
        /// </summary>
        public TestBrowserWindowViewModel() : this(null, null)
        {
        }

        public TestBrowserWindowViewModel(EvmeDex.Platform.Utility.IOptionsModel options) : this(options, null)
        {
        }
        
        /// <summary>
        /// A null or empty themeFolder makes GetThemes look for a stylesheets folder beside the
        /// entry assembly.
        /// </summary>
        internal TestBrowserWindowViewModel(EvmeDex.Platform.Utility.IOptionsModel options, string themeFolder)
        {
            _options = options ?? EvmeDex.Platform.Utility.OptionsModel.GetStaticInstance();

            AvailableThemes = GetThemes(themeFolder);

            _currentAnswerFile = string.Empty;

            OpenAnswerFileDialogRequest = new OpenFileDialogRequest();
            SaveAnswerFileDialogRequest = new SaveFileDialogRequest();
            MessageBoxRequest = new();

            CloseInterviewWindowCommand = new(CloseInterviewWindow);
            // The CancelEventArgs is not used. Because SafeVoidAsync is async void, the close of
            // the server session starts without holding up the window close.
            ClosingCommand = new(_ => SafeVoidAsync(OnClosingAsync, s_resourceAccessor.GetLocalizedString("CloseInterviewError")));
            // Each command wraps its work in SafeVoidAsync with the localized message for that
            // operation, shown if the work throws.
            OpenAnswerFileCommand = new(() => SafeVoidAsync(OpenAnswersAsync, s_resourceAccessor.GetLocalizedString("OpenAnswersError")));
            SaveAnswersCommand = new(() => SafeVoidAsync(SaveAnswersAsync, s_resourceAccessor.GetLocalizedString("SaveAnswersError")));
            ClearAnswersCommand = new(() => SafeVoidAsync(ClearAnswersAsync, s_resourceAccessor.GetLocalizedString("ClearAnswersError")));
            SelectThemeCommand = new(theme => { SelectedTheme = theme; });
        }

        /// <summary>
        /// Declared async void so command delegates and property setters can start async work
        /// without awaiting it. Callers regain control at the first await, and since no task is
        /// observed, exceptions are caught here. For example, if OpenAnswersAsync throws, the
        /// exception is logged and a message box request is raised with the OpenAnswersError text.
        /// </summary>
        private async void SafeVoidAsync(Func<Task> asyncAction, string errorMessage)
        {
            try
            {
                await asyncAction();
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                RaiseErrorMessage(errorMessage);
            }
        }
        #endregion
        #region Window Properties and Commands

        /// <summary>
        /// Raised by CloseInterviewWindow to ask for the window to close.
        /// </summary>
        public CloseWindowRequest CloseWindowRequest { get; } = new CloseWindowRequest();

        /// <summary>
        /// With TemplateTitle "Lease" this gives "Lease - " followed by the localized TestInterview
        /// text. An empty title gives the localized text alone.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return string.IsNullOrEmpty(TemplateTitle)
                    ? TestBrowserResources.TestInterview
                    : TemplateTitle + " - " + TestBrowserResources.TestInterview;
            }
        }

        #region CloseInterviewWindowCommand

        public DelegateCommand CloseInterviewWindowCommand { get; }

        private void CloseInterviewWindow()
        {
            CloseWindowRequest.Raise();
        }

        #endregion

        #region ClosingCommand

        public DelegateCommand<CancelEventArgs> ClosingCommand { get; }

        private Task OnClosingAsync()
        {
            // Without a session there is nothing to close on the service, so a completed task is
            // returned.
            return (_sessionID == null) ? Task.CompletedTask : TestBrowserService.CloseAssemblySessionAsync(_sessionID);
        }

        #endregion

        /// <summary>
        /// Records the template, title and editor process, then refreshes. A null or empty path
        /// throws ArgumentNullException, including when it is empty.
        /// </summary>
        public async Task RefreshAssemblyWindowAsync(string templatePath, string templateTitle, IpcProcess process)
        {
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new ArgumentNullException("templatePath");
            }

            _ipcProcess = process;
            _templateFilePath = templatePath;
            TemplateTitle = templateTitle;

            await Task.CompletedTask;
            await RefreshAssemblyWindowAsync();
        }

        /// <summary>
        /// Does nothing until a template path is known. When a session is open, the work is queued
        /// behind the UpdateSessionState script and runs only once ContinueAjax receives the
        /// matching GUID.
        /// </summary>
        private async Task RefreshAssemblyWindowAsync()
        {
            if (string.IsNullOrEmpty(_templateFilePath))
            {
                return;
            }

            await SaveCurrentSessionStateAsync(async () =>
            {
                // The lambda is converted to an Action, so it runs as async void and an exception
                // would not reach any awaiting caller. Failures are therefore reported inside it.
                try
                {
                    // With no session, a new one is created from the template and the current
                    // answer file, where empty means no answers. Otherwise the existing session is
                    // recreated under the same ID after the UpdateSessionState call.
                    var result = string.IsNullOrEmpty(_sessionID)
                        ? await TestBrowserService.CreateAssemblySessionAsync(_templateFilePath, _currentAnswerFile)
                        : await TestBrowserService.RecreateAssemblySessionAsync(_templateFilePath, _sessionID);
                    _sessionID = result.SessionID;
                    // ErrorText is cleared before the new address is set, so InErrorState is not
                    // recomputed against an old error.
                    ErrorText = null;
                    InterviewUri = result.InterviewUrl;
                }
                catch (Exception ex)
                {
                    Logger.Log.Exception(ex);
                    // The localized text's {0} placeholder is filled with the template path.
                    string msg = string.Format(s_resourceAccessor.GetLocalizedString("LoadInterviewError"), _templateFilePath);
                    RaiseErrorMessage(msg);
                }
            });
        }

        #endregion

        #region Private helpers
        /// <summary>
        /// Pending actions keyed by GUID string. SaveCurrentSessionStateAsync adds them, and
        /// ContinueAjax removes and runs them.
        /// </summary>
        private readonly Dictionary<string, Action> _ajaxActions = new Dictionary<string, Action>();
        #endregion

        #region Uri handling

        /// <summary>
        /// The address the browser shows. Assigning null stores about:blank instead, and any change
        /// also notifies InErrorState.
        /// </summary>
        public Uri CurrentUri
        {
            get { return _currentUri; }
            set
            {
                if (SetProperty(ref _currentUri, value ?? new Uri("about:blank")))
                {
                    RaisePropertyChanged("InErrorState");
                }
            }
        }

        /// <summary>
        /// A changed interview address is also pushed into CurrentUri, so setting null leaves
        /// CurrentUri at about:blank.
        /// </summary>
        public Uri InterviewUri
        {
            get { return _interviewUri; }
            set
            {
                if (SetProperty(ref _interviewUri, value))
                {
                    CurrentUri = _interviewUri; // Will raise the PropertyChanged event
                    RaisePropertyChanged("InErrorState");
                }
            }
        }

        #endregion

        #region Browser interaction

        /// <summary>
        /// Set by the view and not readable from outside. RunScriptAsync throws
        /// TaskCanceledException while it is unset.
        /// </summary>
        public ScriptActionDelegateAsync InvokeScriptActionAsync { private get; set; }

        /// <summary>
        /// Every script goes through the single page function "HDInvoke" with the script name as
        /// its first argument. For example, RunScriptAsync("UpdateSessionState", guid) sends
        /// ["UpdateSessionState", guid]. The returned string is deserialized as JSON into TResult.
        /// </summary>
        private async Task<TResult> RunScriptAsync<TResult>(string scriptName, params object[] scriptArguments)
        {
            if (InvokeScriptActionAsync == null)
            {
                throw new TaskCanceledException("Script action delegate not set up.");
            }

            // With no interview loaded, no script is sent and default(TResult) is returned.
            if ((InterviewUri == null) || (CurrentUri == null))
            {
                return default(TResult);
            }

            object[] args = new object[scriptArguments.Length + 1];
            args[0] = scriptName;
            scriptArguments.CopyTo(args, 1);
            return JsonConvert.DeserializeObject<TResult>(await InvokeScriptActionAsync("HDInvoke", args));
        }

        /// <summary>
        /// Used for scripts whose result is not needed. The reply is deserialized as a string and
        /// discarded.
        /// </summary>
        private Task RunScriptAsync(string scriptName, params object[] scriptArguments)
        {
            return RunScriptAsync<string>(scriptName, scriptArguments);
        }

        /// <summary>
        /// Unknown GUIDs are ignored. The entry is removed before it runs, so each queued action
        /// runs at most once.
        /// </summary>
        public void ContinueAjax(string guid)
        {
            if (_ajaxActions.TryGetValue(guid, out var method))
            {
                _ajaxActions.Remove(guid);
                method();
            }
        }
        #endregion

        #region Theme handling

        /// <summary>
        /// The selector is offered only when at least two themes exist.
        /// </summary>
        public bool ShowThemeSelection
        {
            get { return AvailableThemes != null && AvailableThemes.Count() > 1; }
        }

        public IEnumerable<string> AvailableThemes { get; }

        /// <summary>
        /// Lists the .css file names without their extension and skips hdssystem.css, compared
        /// case-insensitively. For example, default.css, blue.css and HDSSystem.css give "default"
        /// and "blue". A missing folder or a failure gives an empty list.
        /// </summary>
        private IEnumerable<string> GetThemes(string themeFolder = null)
        {
            if (string.IsNullOrEmpty(themeFolder))
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    // With no entry assembly, themeFolder stays null, and Directory.Exists(null)
                    // is false, so the list is empty.
                    themeFolder = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), "stylesheets");
                }
            }

            if (!Directory.Exists(themeFolder))
            {
                return new string[0];
            }

            try
            {
                return (from f in Directory.GetFiles(themeFolder, "*.css")
                        where !Path.GetFileName(f).Equals("hdssystem.css", StringComparison.OrdinalIgnoreCase)
                        select Path.GetFileNameWithoutExtension(f));
            }
            catch (Exception e)
            {
                Logger.Log.Exception(e);
                return new string[0];
            }
        }

        /// <summary>
        /// The getter lazily reads the Interview/Theme option, defaulting to "default.css", and
        /// strips the extension, so "blue.css" reads as "blue". The setter trims its value, and a
        /// blank stored value is read again from the options.
        /// </summary>
        public string SelectedTheme
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_selectedTheme))
                {
                    string cssFile = _options.GetRegString("Interview", "Theme", "default.css");
                    _selectedTheme = Path.GetFileNameWithoutExtension(cssFile);
                }
                return _selectedTheme;
            }
            set
            {
                if (SetProperty(ref _selectedTheme, value.Trim()))
                {
                    // Persisting and reloading run in the background. A failure shows the
                    // ThemeError message.
                    SafeVoidAsync(() => UpdateThemeAsync(value), s_resourceAccessor.GetLocalizedString("ThemeError"));
                }
            }
        }

        /// <summary>
        /// Appends ".css" when the extension differs, so "blue" becomes "blue.css", and a null
        /// theme becomes "default.css". The value is written to the options, and the session is
        /// then refreshed so the interview picks it up.
        /// </summary>
        private async Task UpdateThemeAsync(string theme)
        {
            // Translate the default theme name for use
            string cssFile = theme ?? "default.css";
            if (Path.GetExtension(cssFile) != ".css")
            {
                cssFile += ".css";
            }

            _options.WriteRegString("Interview", "Theme", cssFile);
            await RefreshAssemblyWindowAsync();
        }

        public DelegateCommand<string> SelectThemeCommand { get; }
        /// <summary>
        /// Read from the options on every access, defaulting to false.
        /// </summary>
        public bool IsInterview2Enabled => _options.GetRegBool("Internal", "Use Interview2", false);
        /// <summary>
        /// Null reads as empty. The setter trims its value and, on a change, also notifies
        /// WindowTitle.
        /// </summary>
        public string TemplateTitle
        {
            get { return _templateTitle ?? string.Empty; }
            set
            {
                if (SetProperty(ref _templateTitle, value.Trim()))
                {
                    RaisePropertyChanged("WindowTitle");
                }
            }
        }
        #endregion
        #region Answer files
        /// <summary>
        /// Without a session, the action runs immediately. Otherwise it is queued under a new GUID
        /// and the UpdateSessionState script is sent with that GUID, so this method can finish
        /// before the action has run.
        /// </summary>
        private async Task SaveCurrentSessionStateAsync(Action action)
        {
            if (string.IsNullOrEmpty(_sessionID))
            {
                // If we don't have a session, there's nothing to save
                action();
            }
            else
            {
                string guid = Guid.NewGuid().ToString();
                _ajaxActions.Add(guid, action);
                await RunScriptAsync("UpdateSessionState", guid);
            }
        }

        #region Opening Answer Files

        public OpenFileDialogRequest OpenAnswerFileDialogRequest { get; }
        public DelegateCommand OpenAnswerFileCommand { get; }

        private async Task OpenAnswersAsync()
        {
            string defaultExt = ".anx";
            var extensions = new List<string>
            {
                s_resourceAccessor.GetLocalizedString("EvmeDexAnswerFiles") + "|*.anx", 
                s_resourceAccessor.GetLocalizedString("EvmeDexAnswerPackages") + "|*.zip",
                s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*"
            };
            // Label and pattern pairs are joined with "|" into one dialog filter string, in the
            // form "label|*.anx|label|*.zip|label|*.*".
            string filter = string.Join("|", extensions);
            string context = s_resourceAccessor.GetLocalizedString("OpenAnswers_Title");

            string directory;
            // The dialog starts in the folder of the last answer file, or in the answer files
            // directory, which is created if missing.
            if (string.IsNullOrEmpty(_currentAnswerFile))
            {
                directory = EvmeDex.Platform.Utility.HdDir.GetDirectory(EvmeDex.Platform.Utility.EvmeDexDirectories.AnswerFiles);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            else
            {
                directory = Path.GetDirectoryName(_currentAnswerFile);
            }

            var requestContext = new OpenFileDialogRequestContext(context)
            {
                AddExtension = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true,
                DefaultExt = defaultExt,
                Filter = filter,
                FilterIndex = 0,
                ValidateNames = true,
                Multiselect = false,
                ShowReadOnly = true,
                InitialDirectory = directory,
            };
            OpenAnswerFileDialogRequest.Raise(requestContext);
            // Continues only when the dialog was confirmed and the chosen file exists.
            if (requestContext.DialogResult && File.Exists(requestContext.FileName))
            {
                string fileToOpen;
                // A package is first extracted to a temporary .anx file, which is then opened as
                // if it had been picked.
                if (requestContext.FileName.EndsWith(".zip"))
                {
                    using var package = File.OpenRead(requestContext.FileName);
                    fileToOpen = ExtractAnswerPackage(package);
                }
                else
                {
                    fileToOpen = requestContext.FileName;
                }
                // If this fails, an error is shown and _currentAnswerFile keeps its old value, but
                // the steps below still close the session and refresh.
                OpenAnswerFile(fileToOpen);

                // Closing and clearing the session makes the refresh create a new session from the
                // chosen answer file rather than recreate the old one.
                if (!string.IsNullOrEmpty(_sessionID))
                {
                    await TestBrowserService.CloseAssemblySessionAsync(_sessionID);
                    _sessionID = null;
                }

                await RefreshAssemblyWindowAsync();
            }
        }

        /// <summary>
        /// Copies the first entry whose name ends with ".anx" into a new temporary file and returns
        /// that file's path. If there is no such entry, FileNotFoundException is thrown. Entries
        /// under "Images/" that have a file name, which excludes folder entries, are copied flat
        /// into the Images subfolder of the answer files directory.
        /// </summary>
        private string ExtractAnswerPackage(Stream answerPackage)
        {
            // File.Create replaces any existing file at targetPath, so re-extracted images
            // overwrite earlier ones with the same name.
            void SaveEntryAs(System.IO.Compression.ZipArchiveEntry entry, string targetPath)
            {
                using var stream = entry.Open();
                using var outputFile = File.Create(targetPath);
                stream.CopyTo(outputFile);
            }
            // GetTempFileName creates an empty file, which SaveEntryAs then overwrites.
            var answerFile = Path.GetTempFileName();
            using var zipFile = new System.IO.Compression.ZipArchive(answerPackage, System.IO.Compression.ZipArchiveMode.Read);
            var answerEntry = zipFile.Entries.FirstOrDefault(e => e.Name.EndsWith(".anx"));
            if (answerEntry == null)
            {
                throw new FileNotFoundException("An answer file with an .anx extension could not be found in the package.");
            }
            SaveEntryAs(answerEntry, answerFile);
            var imageEntries = zipFile.Entries.Where(e => e.FullName.StartsWith("Images/") && !string.IsNullOrEmpty(e.Name));
            if (imageEntries.Any())
            {
                string imageFolder = Path.Combine(EvmeDex.Platform.Utility.HdDir.GetDirectory(EvmeDex.Platform.Utility.EvmeDexDirectories.AnswerFiles), ImageAnswerSubFolder);
                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }
                foreach (var e in imageEntries)
                {
                    SaveEntryAs(e, Path.Combine(imageFolder, e.Name));
                }
            }
            return answerFile;
        }

        /// <summary>
        /// Opens the file with the XML answer storage to check that it loads. On success only the
        /// path is kept, and the storage object is discarded.
        /// </summary>
        private void OpenAnswerFile(string filePath)
        {
            EvmeDex.Platform.Answers.IAnswerSetStorage storage = new EvmeDex.Platform.Answers.AnswerSetStorage_XML();
            var retVal = storage.Open(new EvmeDex.Platform.Answers.AnswerSetLocation_File(filePath));
            if (retVal != EvmeDex.Platform.Answers.AnswerSetError.ANS_IO_OK)
            {
                string error = s_resourceAccessor.GetLocalizedString("OpenAnswersError");
                RaiseErrorMessage(error);
            }
            else
            {
                _currentAnswerFile = filePath;
            }
        }
        #endregion

        #region Saving Answer Files

        public SaveFileDialogRequest SaveAnswerFileDialogRequest { get; }

        public DelegateCommand SaveAnswersCommand { get; }

        /// <summary>
        /// Does nothing without a session. The dialog and the save run as the queued action, after
        /// the UpdateSessionState round trip.
        /// </summary>
        private async Task SaveAnswersAsync()
        {
            if (string.IsNullOrEmpty(_sessionID))
            {
                return;
            }

            await SaveCurrentSessionStateAsync(async () =>
            {
                string defaultExt = ".anx";
                var extensions = new List<string>
                {
                    s_resourceAccessor.GetLocalizedString("EvmeDexAnswerFiles") + "|*.anx",
                    s_resourceAccessor.GetLocalizedString("AllFiles") + "|*.*"
                };
                string filter = string.Join("|", extensions);
                string context = s_resourceAccessor.GetLocalizedString("SaveAnswers_Title");

                string directory;
                // Same starting-folder rule as when opening answers.
                if (string.IsNullOrEmpty(_currentAnswerFile))
                {
                    directory = EvmeDex.Platform.Utility.HdDir.GetDirectory(EvmeDex.Platform.Utility.EvmeDexDirectories.AnswerFiles);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }
                else
                {
                    directory = Path.GetDirectoryName(_currentAnswerFile);
                }

                // The file name is pre-filled with the current answer file's name, if there is
                // one.
                var requestContext = new SaveFileDialogRequestContext(context)
                {
                    AddExtension = false,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    DereferenceLinks = true,
                    DefaultExt = defaultExt,
                    Filter = filter,
                    FilterIndex = 0,
                    ValidateNames = true,
                    OverwritePrompt = true,
                    InitialDirectory = directory,
                    FileName = string.IsNullOrEmpty(_currentAnswerFile) ? string.Empty : Path.GetFileName(_currentAnswerFile),
                };
                SaveAnswerFileDialogRequest.Raise(requestContext);
                if (requestContext.DialogResult)
                {
                    try
                    {
                        _currentAnswerFile = requestContext.FileName;
                        // The service writes the session's answers to the chosen path.
                        await TestBrowserService.SaveAssemblySessionAnswersAsync(_sessionID, _currentAnswerFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Exception(ex);
                        string error = s_resourceAccessor.GetLocalizedString("SaveAnswersError");
                        RaiseErrorMessage(error);
                    }
                }
            });
        }
        #endregion

        #region Clearing Answer Files

        public DelegateCommand ClearAnswersCommand { get; private set; }

        /// <summary>
        /// Setting InterviewUri to null first shows about:blank and makes InErrorState true until
        /// the refresh sets a new address. Clearing the answer file and closing the session make
        /// the refresh create a fresh session with no answers.
        /// </summary>
        private async Task ClearAnswersAsync()
        {
            InterviewUri = null;
            _currentAnswerFile = null;

            if (!string.IsNullOrEmpty(_sessionID))
            {
                await TestBrowserService.CloseAssemblySessionAsync(_sessionID);
                _sessionID = null;
            }

            await RefreshAssemblyWindowAsync();
        }
        #endregion
        #endregion
        #region Edit Components

        /// <summary>
        /// Runs in the background. A failure shows EditComponentError formatted with the component
        /// and template names.
        /// </summary>
        public void EditComponent(string componentName, string templateFileName)
        {
            SafeVoidAsync(() => EditComponentAsync(componentName, templateFileName), 
                string.Format(s_resourceAccessor.GetLocalizedString("EditComponentError"), componentName, templateFileName));
        }

        /// <summary>
        /// Provides an asynchrnous task that performs the work required to launch an editor for 
        /// the specified component.
        /// </summary>
        /// <param name="componentName">The name of a component contained in the supplied Template</param>
        /// <param name="templateFileName">A Template which contains the provided subtemplate</param>
        protected async Task EditComponentAsync(string componentName, string templateFileName)
        {
            try
            {
                IpcProcess ipcProcess;

                // Start the appropriate template editor and find the component definition.
                switch (EvmeDex.Platform.Utility.Util.GetTemplateType(templateFileName))
                {
                    case EvmeDex.Platform.Utility.FileType.MSWordTemplate:
                    case EvmeDex.Platform.Utility.FileType.MSWordTemplateX:
                    case EvmeDex.Platform.Utility.FileType.MSWordTemplateM:
                        ipcProcess = await IpcProcess.FindOrStartAsync<WordProcess>();
                        break;
                    case EvmeDex.Platform.Utility.FileType.PlainTextTemplate:
                    case EvmeDex.Platform.Utility.FileType.IntakeTemplate:
                        ipcProcess = await IpcProcess.FindOrStartAsync<ComposerProcess>();
                        break;
                    case EvmeDex.Platform.Utility.FileType.AutomatorTemplate:
                    case EvmeDex.Platform.Utility.FileType.AutomatorPdfTemplate:
                        ipcProcess = await IpcProcess.FindOrStartAsync<AutomatorProcess>();
                        break;
                    case EvmeDex.Platform.Utility.FileType.ComponentFile:
                        ipcProcess = _ipcProcess;
                        break;
                    default:
                        throw new Exception(String.Format("A template of type '{0}' is not supported.",
                            EvmeDex.Platform.Utility.Util.GetTemplateType(templateFileName)));
                }

                // The request carries the template path, resolved against the folder of the
                // current template, plus the component name. The call waits for a reply of the
                // same message type.
                var ipcMessage = await ipcProcess.PostAndGetResponseAsync(EvmeDex.Platform.Ipc.IpcMessageType.EditComponentRequest,
                    new string[] { Path.Combine(Path.GetDirectoryName(_templateFilePath), templateFileName), componentName },
                    EvmeDex.Platform.Ipc.IpcMessageType.EditComponentRequest);

                // A non-empty string payload is treated as an error and thrown. An IntPtr payload
                // is a window handle, which is brought to the foreground.
                if (ipcMessage.Payload is string)
                {
                    var errorString = ipcMessage.Payload.ToString();
                    if (!string.IsNullOrEmpty(errorString))
                    {
                        throw new Exception(errorString);
                    }
                }
                else if (ipcMessage.Payload is IntPtr)
                {
                    var processHandle = (IntPtr)ipcMessage.Payload;
                    // Delay a bit so that the target window can get its act together
                    await Task.Delay(50);
                    WindowManager.BringWindowToForeGround(processHandle);
                }
            }
            catch (EvmeDex.Platform.Ipc.IpcProcessTerminatedException)
            {
            }
        }
        #endregion
        #region Messaging
        public MessageBoxRequest MessageBoxRequest { get; private set; }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (SetProperty(ref _errorText, value))
                {
                    RaisePropertyChanged("InErrorState");
                }
            }
        }

        /// <summary>
        /// True when there is no interview address, or when the browser has moved off the interview
        /// address and an error text is set. With CurrentUri equal to InterviewUri it is false even
        /// if ErrorText is set.
        /// </summary>
        public bool InErrorState
        {
            get { return (this.InterviewUri == null) || ((InterviewUri != CurrentUri) && !string.IsNullOrEmpty(ErrorText)); }
        }

        /// <summary>
        /// A null message throws ArgumentNullException, a blank one throws ArgumentException, and a
        /// null description throws ArgumentNullException, though an empty description is accepted.
        /// For example, "Timeout" and "server slow" become ErrorText "Timeout: server slow". The
        /// _setError script is sent only while the interview page is showing and the delegate is
        /// set.
        /// </summary>
        public async Task DisplayAssemblyWindowErrorAsync(string errorMessage, string errorDescription)
        {
            if (errorMessage == null)
            {
                throw new ArgumentNullException("errorMessage");
            }
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                throw new ArgumentException("errorMessage", "ErrorMessage must contain at least one non-whitespace character.");
            }
            if (errorDescription == null)
            {
                throw new ArgumentNullException("errorDescription");
            }

            ErrorText = errorMessage + ": " + errorDescription;
            if (!InErrorState && InvokeScriptActionAsync != null)
            {
                await RunScriptAsync("_setError", errorMessage, errorDescription);
            }
        }

        /// <summary>
        /// Hand selects the stop/error icon for the message box request.
        /// </summary>
        private void RaiseErrorMessage(string message)
        {
            var messageBoxRequestContext = new MessageBoxRequestContext(message) { Image = MessageBoxImage.Hand };
            MessageBoxRequest.Raise(messageBoxRequestContext);
        }
        #endregion
    }
}
