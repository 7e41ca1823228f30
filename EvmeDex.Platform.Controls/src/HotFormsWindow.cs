/*
 * Provides a WPF ribbon window base that hosts a FormView and ties it to one process-wide HotForms
 * session and app object, both held in static fields shared by every window. The constructor
 * creates the shared app if it is absent, hooks the window lifecycle events and binds the routed
 * commands. A derived class creates the session through CondCreateSession. CondInitSession then
 * sets up printing, recovery and the keyboard filter once, either when content first renders or
 * when a document is first opened. A Win32 hook passes field-info notifications and dropped files
 * to the view. Close(bool) and Window_Closing exchange a keep-last-window request and a
 * cancellation result through static flags.
 */
using EvmeDex.Platform.Controls.Properties;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// The base window to build a HotForms Automator/Filler interface.
    /// </summary>
    public class HotFormsWindow : ActiproSoftware.Windows.Controls.Ribbon.RibbonWindow, IHotFormsWindow, IHotFormsDocWin
    {
        #region Static fields
        /// <summary>
        /// Session shared by all windows; assign it through the HotFormsSession property so the
        /// FormView type sees the same instance.
        /// </summary>
        private static IHotFormsSession     s_hotFormsSession;
        private static IHotFormsAppExt      s_hotFormsApp;  // associated app
        /// <summary>
        /// Set once by CondInitSession and never reset, so printing setup, recovery and the
        /// keyboard filter run once per process, not once per window.
        /// </summary>
        private static bool                 s_isSessionInitialized;
        /// <summary>
        /// Handoff from Close(bool) to Window_Closing; Window_Closing copies it and clears it at
        /// once, so it applies to a single close attempt only.
        /// </summary>
        private static bool                 s_keepLastWindowOpen;
        /// <summary>
        /// Saved placement is restored only for the first window whose HWND is created; later
        /// windows keep their default position.
        /// </summary>
        private static bool                 s_isFirstWindowRestored;
        /// <summary>
        /// Result channel for Close(bool): Window_Closing sets it whenever it cancels, and
        /// Close(bool) returns its negation.
        /// </summary>
        private static bool                 s_closingCancelled;
        #endregion

        #region Win32 constants
        /// <summary>
        /// Inclusive range of keyboard messages that the thread filter offers to the session.
        /// </summary>
        const int  WM_KEYFIRST  = 0x0100;
        const int  WM_KEYLAST   = 0x0109;
        /// <summary>
        /// WM_COMMAND is inspected for the HFN_UPDATE_FIELDINFO notification in its high word.
        /// </summary>
        const int  WM_COMMAND   = 0x0111;
        /// <summary>
        /// Delivered only after DragAcceptFiles has registered the window in
        /// Window_SourceInitialized.
        /// </summary>
        const int  WM_DROPFILES = 0x0233;
        /// <summary>
        /// Character count passed to DragQueryFile when reading each dropped file name.
        /// </summary>
        const uint MAX_PATH     = 260;
        #endregion

        #region DllImports
        /// <summary>
        /// Shell file-drop API: DragAcceptFiles registers the window, DragQueryFile reads the count
        /// and the names, and DragFinish releases the drop handle.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern void DragAcceptFiles(IntPtr hwnd, bool fAccept);

        [DllImport("shell32.dll")]
        static extern uint DragQueryFile(IntPtr hDrop, uint iFile, [Out] StringBuilder filename, uint cch);

        [DllImport("shell32.dll")]
        static extern void DragFinish(IntPtr hDrop);
        #endregion

        #region Properties
        /// <summary>
        /// The setter also pushes the session to the FormView type's static HotFormsSession, so the
        /// view and the windows always refer to the same session, including null after it is
        /// destroyed.
        /// </summary>
        public static IHotFormsSession HotFormsSession {
            get { return s_hotFormsSession; }
            private set { s_hotFormsSession = value; FormView.HotFormsSession = s_hotFormsSession; }
        }

        /// <summary>
        /// A new helper is made on each read; the handle is IntPtr.Zero until the window's HWND
        /// exists, that is, before SourceInitialized.
        /// </summary>
        public IntPtr Hwnd {
            get {
                var helper = new WindowInteropHelper(this);
                return helper.Handle;
            }
        }

        /// <summary>
        /// Yields IntPtr.Zero when no FormView has been assigned.
        /// </summary>
        public IntPtr FormViewCtrl {
            get { return ( FormView == null ) ? IntPtr.Zero : FormView.HwndCtrl; }
        }

        /// <summary>
        /// The FormView.
        /// </summary>
        public FormView FormView { get; protected set; }

        /// <summary>
        /// Null when no app object exists; otherwise whichever window Window_Activated last
        /// recorded.
        /// </summary>
        public static IHotFormsWindow CurrentWindow {
            get {
                return s_hotFormsApp?.CurrentWindow;
            }
        }

        /// <summary>
        /// The current EvmeDex document being displayed.
        /// </summary>
        public IHotFormsDocument CurrentDoc {
            get { return FormView?.CurrentDoc; }
        }

        /// <summary>
        /// False when no document is open.
        /// </summary>
        public bool IsTemplate {
            get {
                IHotFormsDocument doc = CurrentDoc;
                return ( doc != null && doc.IsTemplate() );
            }
        }

        public IHotFormsFieldInfo FieldInfo {
            get {
                return FormView?.FieldInfo;
            }
        }

        /// <summary>
        /// False when there is no app object; Window_Closing uses it to refuse closes while a modal
        /// dialog is running.
        /// </summary>
        public static bool InModalDialog {
            get {
                return s_hotFormsApp != null && s_hotFormsApp.InModalDialog;
            }
        }

        public static IHotFormsAppExt TheHotFormsApp {
            get { return s_hotFormsApp; }
            set { s_hotFormsApp = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Every window hooks its own lifecycle events, but the app object is shared by all of
        /// them.
        /// </summary>
        public HotFormsWindow()
        {
            #region Create the associated app
            // Only the first window creates the app, unless TheHotFormsApp was set earlier.
            if ( s_hotFormsApp == null )
                s_hotFormsApp = new HotFormsApp();
            #endregion

            #region Hook these events, used in conjunction with HotFormsApp.HotFormsWindows
            // These handlers run in the order SourceInitialized, Activated, Loaded,
            // ContentRendered, and later Closing and Closed; session initialization depends on
            // this order.
            SourceInitialized += Window_SourceInitialized;
            Activated += Window_Activated;
            Loaded += Window_Loaded;
            ContentRendered += Window_ContentRendered;
            Closing += Window_Closing;
            Closed += Window_Closed;
            #endregion

            // Binds the static routed commands to this window's CommandBindings.
            InitCommands();
        }
        #endregion

        #region Debug
        /// <summary>
        /// The Trace overloads have empty bodies, so every Trace call in this class does nothing at
        /// run time.
        /// </summary>
        protected static void Trace(string funcName)
        {
        }

        public static void Trace(string format, object arg0)
        {
        }

        public static void Trace(string format, params object[] args)
        {
        }
        #endregion

        #region Create / Init / Close Session
        /// <summary>
        /// Create a HotForms session if s_hotFormsSession is null.
        /// Defaults to HF_STYPE.Automator.
        /// </summary>
        protected void CondCreateSession(HF_STYPE stype, string appName = null)
        {
            // Returns early once a session exists or initialization has run, so only the first
            // successful call in the process creates a session.
            if ( s_isSessionInitialized || HotFormsSession != null )
                return;

            Trace("HotFormsWindow.CondCreateSession");

            // Any type other than FILLER is coerced to AUTOMATOR; a null or empty appName falls
            // back to the matching resource string used in titles.
            if ( stype == HF_STYPE.FILLER ) {
                s_appName = !String.IsNullOrEmpty(appName) ? appName : Properties.Resources.FV_Filler;
            } else {
                stype = HF_STYPE.AUTOMATOR;
                s_appName = !String.IsNullOrEmpty(appName) ? appName : Properties.Resources.FV_Automator;
            }

            s_stype = stype;
            // On failure the session stays null and the error is shown; the other methods check
            // for null and then do nothing.
            HotFormsSession = HotForms.CreateSession(stype, out string error);

            if ( HotFormsSession == null ) {
                MessageBox.Show(error, "Loading FormView dll failed");
                return;
            }

            // Lets the session call back into the shared app object.
            if ( s_hotFormsApp != null )
                HotFormsSession.SetAppCallbacks(s_hotFormsApp);

            // Registered only after a successful create, so temp files are removed and the session
            // destroyed when the application exits.
            Application.Current.Exit += ( o, e ) => { CondCloseSession(); };
        }

        /// <summary>
        /// Needs a real HWND for printing and recovery, so it is called from ContentRendered and
        /// from the open and command-line paths rather than from the constructor.
        /// </summary>
        private void CondInitSession()
        {
            if ( s_isSessionInitialized || HotFormsSession == null )
                return;

            Trace("HotFormsWindow.CondInitSession");
            // The flag is set before the session calls, so a second call returns at the check
            // above.
            s_isSessionInitialized = true;

            IntPtr hwnd = Hwnd;
            HotFormsSession.InitPrinting(hwnd);
            HotFormsSession.Recovery(hwnd);

            // Used to capture dialog messages so the application can use the keyboard to navigate in modeless dialogs.
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(ComponentDispatcherThreadFilterMessage);
        }

        /// <summary>
        /// s_isSessionInitialized stays true afterwards, so CondCreateSession will not create a new
        /// session in the same process.
        /// </summary>
        private static void CondCloseSession()
        {
            if ( HotFormsSession != null ) {
                Trace("HotFormsWindow.CondCloseSession");
                HotFormsSession.RemoveTempFiles();
                HotForms.DestroySession(HotFormsSession);
                HotFormsSession = null;
            }
        }

        /// <summary>
        /// s_stype stays AUTOMATOR until CondCreateSession records the chosen type.
        /// </summary>
        public static bool IsAutomator()
        {
            return s_stype == HF_STYPE.AUTOMATOR;
        }

        public static bool IsFiller()
        {
            return s_stype == HF_STYPE.FILLER;
        }

        /// <summary>
        /// Only key messages from 0x0100 to 0x0109 that nothing has handled yet are offered to the
        /// session; if the session claims one, handled becomes true and WPF does not dispatch it
        /// further.
        /// </summary>
        static void ComponentDispatcherThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if ( WM_KEYFIRST <= msg.message && msg.message <= WM_KEYLAST && !handled && HotFormsSession != null )
                handled = HotFormsSession.IsViewerMessage(IntPtr.Zero, msg.hwnd, msg.message, msg.wParam, msg.lParam, msg.pt_x, msg.pt_y, msg.time);
        }
        #endregion

        #region IHotFormsWindow
        /// <summary>
        /// Virtual so a derived window can bind these to its status bar; the base only stores the
        /// values.
        /// </summary>
        public virtual string StatusText { get; set; }
        public virtual string StatusXY   { get; set; }

        /// <summary>
        /// Empties both status fields; used on load and after a document is closed.
        /// </summary>
        void ClearStatusbar()
        {
            StatusText = String.Empty;
            StatusXY   = String.Empty;
        }

        /// <summary>
        /// Overridable. Called after a document has been opened in this window.
        /// Base implementation does nothing.
        /// </summary>
        public virtual void NotifyDocOpened(IHotFormsDocument pdoc)
        {
            Trace("HotFormsWindow.NotifyDocOpened");
        }

        /// <summary>
        /// Overridable. Called *before* a document has been closed in this window.
        /// Base implementation does nothing.
        /// </summary>
        public virtual void NotifyDocClosed(IHotFormsDocument pdoc)
        {
            Trace("HotFormsWindow.NotifyDocClosed");
        }

        /// <summary>
        /// Create a new window. Base implementation does nothing.
        /// </summary>
        public virtual IHotFormsWindow CreateNewWindow()
        {
            return null;
        }

        /// <summary>
        /// Prefers the file name without its directory, then the document title, then the bare app
        /// name. For example, appName "A" and path "C:\d\f.pdf" give "A - [f.pdf]".
        /// </summary>
        public virtual void UpdateTitle()
        {
            IHotFormsDocument doc = CurrentDoc;
            string            filePath = String.Empty;
            string            title = String.Empty;
            string            appName = s_appName;
            if ( doc != null && doc.GetFileName(out filePath) && !String.IsNullOrEmpty(filePath) ) {
                title = String.Format("{0} - [{1}]", appName, Path.GetFileName(filePath));
            } else if ( doc != null && doc.GetTitle(out filePath) && !String.IsNullOrEmpty(filePath) ) {
                title = String.Format("{0} - [{1}]", appName, filePath);
            }
            if ( String.IsNullOrEmpty(title) )
                title = appName;
            DocumentName = title;
        }
        #endregion

        #region IHotFormsApp
        /// <summary>
        /// Returns null when there is no app or session; because a using block accepts null,
        /// callers can wrap dialogs unconditionally.
        /// </summary>
        public static IDisposable ModalDialog(IntPtr hwndOwner)
        {
            if ( s_hotFormsApp == null || HotFormsSession == null )
                return null;

            // Begin is called when the Raii is constructed and End when it is disposed, so each
            // Begin is paired with an End even if the dialog throws.
            return new Raii<IntPtr>(
                // constructor
                o => { HotFormsSession.BeginModalDialogBox(o); },
                // dispose
                o => { HotFormsSession.EndModalDialogBox(o); },
                hwndOwner );
        }

        /// <summary>
        /// Works from the owner's HWND, which is IntPtr.Zero if the owner has not been shown yet.
        /// </summary>
        public static IDisposable ModalDialog(Window owner)
        {
            var helper = new WindowInteropHelper(owner);
            return ModalDialog(helper.Handle);
        }

        /// <summary>
        /// Uses this window as the owner.
        /// </summary>
        public IDisposable ModalDialog()
        {
            return ModalDialog(this);
        }
        #endregion

        #region IHotFormsDocWin
        /// <summary>
        /// Open a HotForms document into the FormView. Supports HTML, PDF, RTF.
        /// </summary>
        /// <param name="filePath">Path to file. Supports HTML, PDF, RTF.</param>
        public bool OpenDoc(string filePath)
        {
            // Initializes the session first, then returns false if there is no session or
            // FormView, or if the path is null or empty.
            bool result = false;

            Trace("HotFormsWindow.OpenDoc(string filePath)");
            CondInitSession();

            if ( HotFormsSession != null && FormView != null && !String.IsNullOrEmpty(filePath) )
                result = FormView.OpenDoc(filePath);

            return result;
        }

        /// <summary>
        /// Open one or more HotForms documents into the FormView. Supports HTML, PDF, RTF.
        /// </summary>
        /// <param name="filePaths">Paths to files. Supports HTML, PDF, RTF.</param>
        public bool OpenDocs(IEnumerable<string> filePaths)
        {
            // Tries every path, even after a failure; it returns true if any file opened, and
            // false for an empty list.
            bool result = false;

            Trace("HotFormsWindow.OpenDocs(string filePath)");
            foreach ( string filePath in filePaths ) {
                if ( OpenDoc(filePath) )
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Open a HotForms document into the FormView. Supports HTML, PDF, RTF.
        /// </summary>
        /// <param name="doc">HotForms document (can be a form or a template)</param>
        public bool OpenDoc(IHotFormsDocument doc)
        {
            // Also runs CondInitSession, so it works before ContentRendered.
            bool result = false;

            Trace("HotFormsWindow.OpenDoc(IHotFormsDocument doc)");
            CondInitSession();

            if ( doc != null && HotFormsSession != null && FormView != null ) {
                // An empty window shows the document itself; a window that already has a document
                // asks CreateNewWindow for another one, which returns null in the base class, so
                // the result stays false there.
                if ( CurrentDoc == null ) {
                    result = FormView.OpenView(doc);
                    if ( result )
                        NotifyDocOpened(doc);

                } else {
                    IHotFormsWindow win = CreateNewWindow();
                    if ( win != null && win.FormView != null ) {
                        // The new window is passed to the app's CondDisableNewWindow before the
                        // document is opened in it.
                        if ( s_hotFormsApp != null )
                            s_hotFormsApp.CondDisableNewWindow(win as Window);

                        result = win.FormView.OpenView(doc);
                        if ( result )
                            win.NotifyDocOpened(doc);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Close the current document. Derived class must clean up variables,
        /// clear status bar, etc.
        /// </summary>
        /// <param name="keepLastWindowOpen">
        /// If true, the window is not closed unless it's the last window.
        /// If it's the last window, the window is closed, unless it's the
        /// last window *and* it's the main window. If the main window is
        /// the last window, the doc is closed, but the window remains.
        /// </param>
        /// <returns>true if closing was successful</returns>
        public bool Close(bool keepLastWindowOpen)
        {
            // Restores a minimized window and activates it before closing.
            Trace("HotFormsWindow.Close(bool keepLastWindowOpen)");
            CondRestoreAndActivate();
            // Must be stored before Close(), which raises Closing synchronously; Window_Closing
            // reads the flag and clears it.
            s_keepLastWindowOpen = keepLastWindowOpen;

            Close();
            // False when Window_Closing cancelled, because of a modal dialog, a cancelled document
            // close or the keep-last-window rule.
            return !s_closingCancelled;
        }

        /// <summary>
        /// Opens the command target first and stops if that fails; later switches act on the open
        /// document.
        /// </summary>
        public virtual void ProcessAutomatorCommandLine(CommandSwitchParser commandLine)
        {
            string commandTarget = commandLine.CommandTarget;

            Trace("HotFormsWindow.ProcessAutomatorCommandLine(CommandSwitchParser commandLine)");
            CondInitSession();

            if ( HotFormsSession == null )
                return;

            if ( !String.IsNullOrEmpty(commandTarget) )
                if ( !OpenDoc(commandTarget) )
                    return;

            // The print-mode switches run in order, so the last one given wins; for example, both
            // IsPrintBoth and IsPrintAnswersOnly end as SetPrintMode(false, true).
            if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintBoth) )
                HotFormsSession.SetPrintMode(true, true);

            if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintFormOnly) )
                HotFormsSession.SetPrintMode(true, false);

            if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintAnswersOnly) )
                HotFormsSession.SetPrintMode(false, true);

            string iniValue = commandLine.GetStringValue(AutomatorSwitchEnum.PrintCopies);
            int cpy;
            // Text that is not a number is ignored, and values below 1 are raised to 1, so "0" or
            // "-3" give one copy.
            if ( !String.IsNullOrEmpty(iniValue) && Int32.TryParse(iniValue, out cpy) )
                HotFormsSession.SetPrintCopies(Math.Max(1, cpy));

            if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintDuplex) )
                HotFormsSession.SetPrintDuplex();

            iniValue = commandLine.GetStringValue(AutomatorSwitchEnum.PageSize);
            if ( !String.IsNullOrEmpty(iniValue) )
                HotFormsSession.SetPrintPaperSizeText(iniValue);

            iniValue = commandLine.GetStringValue(AutomatorSwitchEnum.PaperTray);
            if ( !String.IsNullOrEmpty(iniValue) )
                HotFormsSession.SetPrintPaperSourceText(iniValue);

            // Printing without dialogs takes precedence; IsPrint with dialogs is used only when it
            // is absent.
            if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrintWithoutDialogs) ) {
                HotFormsSession.PrintCurrentDoc(false);

            } else if ( commandLine.GetBooleanValue(AutomatorSwitchEnum.IsPrint) ) {
                HotFormsSession.PrintCurrentDoc(true);
            }
        }

        /// <summary>
        /// Same sequence as the automator version, but it reads FillerSwitchEnum switches.
        /// </summary>
        public virtual void ProcessFillerCommandLine(CommandSwitchParser commandLine)
        {
            string commandTarget = commandLine.CommandTarget;

            Trace("HotFormsWindow.ProcessFillerCommandLine(CommandSwitchParser commandLine)");
            CondInitSession();

            if ( HotFormsSession == null )
                return;

            if ( !String.IsNullOrEmpty(commandTarget) )
                if ( !OpenDoc(commandTarget) )
                    return;

            // As in the automator path, the last print-mode switch given decides the mode.
            if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrintBoth) )
                HotFormsSession.SetPrintMode(true, true);

            if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrintFormOnly) )
                HotFormsSession.SetPrintMode(true, false);

            if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrintAnswersOnly) )
                HotFormsSession.SetPrintMode(false, true);

            string iniValue = commandLine.GetStringValue(FillerSwitchEnum.PrintCopies);
            int cpy;
            // A copy count below 1 is raised to 1, and text that is not a number is ignored.
            if ( !String.IsNullOrEmpty(iniValue) && Int32.TryParse(iniValue, out cpy) )
                HotFormsSession.SetPrintCopies(Math.Max(1, cpy));

            if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrintDuplex) )
                HotFormsSession.SetPrintDuplex();

            iniValue = commandLine.GetStringValue(FillerSwitchEnum.PageSize);
            if ( !String.IsNullOrEmpty(iniValue) )
                HotFormsSession.SetPrintPaperSizeText(iniValue);

            iniValue = commandLine.GetStringValue(FillerSwitchEnum.PaperTray);
            if ( !String.IsNullOrEmpty(iniValue) )
                HotFormsSession.SetPrintPaperSourceText(iniValue);

            // Silent printing wins over IsPrint when both switches are given.
            if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrintWithoutDialogs) ) {
                HotFormsSession.PrintCurrentDoc(false);

            } else if ( commandLine.GetBooleanValue(FillerSwitchEnum.IsPrint) ) {
                HotFormsSession.PrintCurrentDoc(true);
            }
        }

        /// <summary>
        /// Get the native window handle.
        /// </summary>
        public IntPtr GetHwndOwner()
        {
            return Hwnd;
        }

        /// <summary>
        /// Update the title bar.
        /// </summary>
        public void InvalidateTitle()
        {
            UpdateTitle();
        }

        /// <summary>
        /// Update the toolbar.
        /// </summary>
        public void InvalidateToolbar()
        {
            // No effect before a FormView is assigned.
            FormView?.InvalidateCommands();
        }

        /// <summary>
        /// Update the status text.
        /// </summary>
        /// <param name="text">The text</param>
        public void UpdateStatusText(string text)
        {
            StatusText = text;
        }

        /// <summary>
        /// Update the mouse coordinates. Should be called by FormView when the mouse moves in the view.
        /// If both coordinates are empty or null, then the coordinates display is cleared.
        /// </summary>
        /// <param name="sx">x-coordinate</param>
        /// <param name="sy">y-coordinate</param>
        public void UpdateCoordinates(string sx, string sy)
        {
            // "12" and "34" give "12, 34"; if either is null or empty, the display is cleared.
            StatusXY = !String.IsNullOrEmpty(sx) && !String.IsNullOrEmpty(sy) ? String.Format("{0}, {1}", sx, sy) : String.Empty;
        }

        /// <summary>
        /// Update the status bar fields to show field name, type, etc.
        /// </summary>
        public void UpdateFieldInfo()
        {
            FormView?.UpdateFieldInfo();
        }

        /// <summary>
        /// Apply current field control changes. Fill field controls need
        /// to call this to move focus to a different field.
        /// </summary>
        public virtual bool Apply()
        {
            // The base accepts every change; overrides return false to block the move.
            return true;
        }

        public virtual void GoToVariable()
        {

        }

        public virtual void GoToCondition()
        {

        }

        public virtual void GoToWizard()
        {

        }

        public virtual void EditComponent()
        {

        }
        #endregion

        #region Window event overrides
        /// <summary>
        /// Registers WndProc on the window's HwndSource and gives the FormView this window as its
        /// document window; RemoveHook undoes both.
        /// </summary>
        void AddHook()
        {
            if ( PresentationSource.FromVisual(this) is HwndSource hs ) 
                hs.AddHook(WndProc);

            if ( FormView != null )
                FormView.SetDocWin(this);
        }

        void RemoveHook()
        {
            if ( PresentationSource.FromVisual(this) is HwndSource hs ) 
                hs.RemoveHook(WndProc);

            if ( FormView != null )
                FormView.SetDocWin(null);
        }

        // called immediately after loading window has been set by windows
        // good place for changing window style, positing windows, etc
        public virtual void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The HWND exists from here on, so the message hook and file dropping can be
            // registered.
            Trace("HotFormsWindow.Window_SourceInitialized");
            AddHook();
            DragAcceptFiles(Hwnd, true);
            if ( !s_isFirstWindowRestored ) {
                this.RestorePlacement();
                s_isFirstWindowRestored = true;
            }
        }

        public virtual void Window_Activated(object sender, EventArgs e)
        {
            // Marks this window as the app's current one, which CurrentWindow and Window_Closed
            // use.
            Trace("HotFormsWindow.Window_Activated");
            if ( s_hotFormsApp != null )
                s_hotFormsApp.CurrentWindow = this;
        }

        public virtual void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Trace("HotFormsWindow.Window_Loaded");
            // Runs before the session is initialized, so the title may still show the bare app
            // name.
            UpdateTitle();
            ClearStatusbar();
        }

        public virtual void Window_ContentRendered(object sender, EventArgs e)
        {
            Trace("HotFormsWindow.Window_ContentRendered");
            // Session setup waits until the first window's content has rendered; later windows
            // find it already done.
            CondInitSession();
        }

        public virtual void Window_Closing(object sender, CancelEventArgs e)
        {
            IHotFormsDocument doc = CurrentDoc;
            List<IHotFormsWindow> windows;
            // The flag is copied and then cleared, so a cancelled attempt does not affect the next
            // close.
            bool keepLastWindowOpen = s_keepLastWindowOpen;

            Trace("HotFormsWindow.Window_Closing");
            s_keepLastWindowOpen = false;

            s_closingCancelled = false;
            // A close is refused while a modal dialog runs, and the refusal is reported through
            // s_closingCancelled.
            if ( InModalDialog ) {    // do not allow subwindow to be close first
                s_closingCancelled = true;
                e.Cancel = true;
                return;
            }

            // Without a view there is no document to close, so the window unhooks and saves its
            // placement.
            if ( FormView == null ) {
                RemoveHook();
                this.SavePlacement();
                return;
            }

            // Doc might need to be closed before we can close the window.
            if ( doc != null ) {
                // If other windows show the same document, only this window's view is closed and
                // the document stays open for them.
                windows = new List<IHotFormsWindow>(HotFormsApp.FindHotFormsWindows(doc));
                if ( windows.Count > 1 ) {
                    FormView.CloseView();   // Close doc in this window's view only.

                    RemoveHook();
                    this.SavePlacement();
                    return;
                } else {        // Close doc across all windows.
                    // The last view closes the document itself, which may be cancelled; CurrentDoc
                    // is read again because a non-null result means the close did not happen.
                    FormView.Close();

                    // Sometimes if user cancels close, mainwin.close doesn't return false.
                    doc = CurrentDoc;   // revalidate
                    if ( doc != null ) {    // The doc closure was cancelled
                        s_closingCancelled = true;
                        e.Cancel = true;
                        return;
                    }
                    ClearStatusbar();
                }
            }

            // If automatic close is disabled, do not allow window to close unless
            // there is at least one more window open.
            if ( keepLastWindowOpen ) {
                // With keep-last-window set, the close is cancelled when at most one window
                // remains, and the survivor's title is refreshed because its document has gone.
                windows = new List<IHotFormsWindow>(HotFormsApp.HotFormsWindows);
                if ( windows.Count <= 1 ) {
                    s_closingCancelled = true;
                    e.Cancel = true;
                    if ( windows.Count == 1 ) {
                        windows[0].UpdateTitle();
                    }
                    return;
                }
            }
            // Unhooks and saves placement only when the close goes ahead.
            RemoveHook();
            this.SavePlacement();
        }

        public virtual void Window_Closed(object sender, EventArgs e)
        {
            Trace("HotFormsWindow.Window_Closed");
            // Clears the current window only if it is this one, so it does not overwrite a window
            // that was activated meanwhile.
            if ( s_hotFormsApp != null ) {
                if ( s_hotFormsApp.CurrentWindow == this )
                    s_hotFormsApp.CurrentWindow = null;
            }
        }
        #endregion

        #region Window event handler code
        /// <summary>
        /// Takes the upper 16 bits of the low 32 bits; for example, 0x00050010 gives 5.
        /// </summary>
        private static int HIWORD(IntPtr p)
        {
            return (int)( (uint)p.ToInt32() >> 16 );
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_COMMAND is left unhandled so other hooks and the window still see it; dropped
            // files are marked handled here.
            if ( msg == WM_COMMAND ) {
                if ( HIWORD(wParam) == HotForms.HFN_UPDATE_FIELDINFO && FormView != null ) {
                    FormView.UpdateFieldInfo();
                }
            } else if ( msg == WM_DROPFILES ) {
                handled = true;
                return HandleDropFiles(wParam);
            }

            return IntPtr.Zero;
        }

        IntPtr HandleDropFiles(IntPtr hDrop)
        {
            var filePaths = new List<string>();

            // Passing 0xFFFFFFFF as the index makes DragQueryFile return the number of dropped
            // files.
            uint uCount = DragQueryFile(hDrop, UInt32.MaxValue, null, 0);

            for ( uint iFile = 0; iFile < uCount; iFile++ ) {

                // A null buffer returns the name's length without its terminator, so one more
                // character is added for it.
                var filepath = new StringBuilder((int)DragQueryFile(hDrop, iFile, null, 0) + 1);
                DragQueryFile(hDrop, iFile, filepath, MAX_PATH);
                filePaths.Add(filepath.ToString());
            }

            // The drop handle is released once all names are read, before the documents are
            // opened.
            DragFinish(hDrop);

            OpenDocs(filePaths);

            return IntPtr.Zero;
        }

        public void CondRestoreAndActivate()
        {
            // Brings the window back from minimized and activates it if it is not already active.
            if ( WindowState == WindowState.Minimized )
                WindowState = WindowState.Normal;

            if ( !IsActive )
                Activate();
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Enabled only while a document is open.
        /// </summary>
        public bool CanFileSaveAs()
        {
            return CurrentDoc != null;
        }

        public void FileSaveAs()
        {
            if ( CurrentDoc != null ) {
                CondRestoreAndActivate();
                // CurrentDoc is non-null only through FormView, so FormView is set here.
                FormView.SaveAs();
            }
        }

        public bool CanFileClose()
        {
            return CurrentDoc != null;
        }

        public void FileClose()
        {
            // Passes true, so the last window stays open with its document closed.
            Close(true);
        }

        public bool CanFileCloseAll()
        {
            return CurrentDoc != null;
        }

        public void FileCloseAll()
        {
            // Stops at the first window whose close is cancelled; the windows before it have
            // already closed.
            foreach ( IHotFormsWindow win in HotFormsApp.HotFormsWindows ) {
                if ( !win.Close(true) )
                    return; // User cancelled
            }
        }

        public bool CanFileExit()
        {
            return true;
        }

        public void FileExit()
        {
            // Passes false, so the last window closes too, which can end the application.
            foreach ( IHotFormsWindow win in HotFormsApp.HotFormsWindows ) {
                if ( !win.Close(false) )
                    return; // User cancelled
            }
        }

        public bool CanToolsOptions()
        {
            return HotFormsSession != null;
        }

        public void ToolsOptions()
        {
            if ( HotFormsSession == null )
                return;

            // If the current fill control cannot finish, the options dialog is not shown.
            if ( !HotFormsSession.FillCtrlFinish() )
                return;

            IntPtr hwnd = Hwnd;
            bool changed = false;

            CondRestoreAndActivate();
            // The dialog runs inside the session's modal bracket, so InModalDialog blocks window
            // closes while it is open.
            using ( ModalDialog(hwnd) ) {
                changed = UIHelper.ShowOptionsDialog(hwnd);
            }

            // The session is notified only when the dialog reports a change.
            if ( changed )
                HotFormsSession.NotifyOptionsChange();
        }
        #endregion

        #region Command Data
        /// <summary>
        /// Filled in by CondCreateSession, either from appName or from a resource default.
        /// </summary>
        static string s_appName = String.Empty;         // Used for window title.
        /// <summary>
        /// Recorded by CondCreateSession; IsAutomator and IsFiller read it.
        /// </summary>
        static HF_STYPE s_stype = HF_STYPE.AUTOMATOR;

        /// <summary>
        /// The commands are static and shared; each window binds them to its own handlers in
        /// InitCommands.
        /// </summary>
        public static RoutedUICommand FileSaveAsCommand = new RoutedUICommand(Properties.Resources.FV_SaveAs, "FileSaveAs", typeof(HotFormsWindow));
        public static RoutedUICommand FileCloseCommand = new RoutedUICommand(Properties.Resources.FV_Close, "FileClose", typeof(HotFormsWindow));
        public static RoutedUICommand FileCloseAllCommand = new RoutedUICommand(Properties.Resources.FV_CloseAll, "FileCloseAll", typeof(HotFormsWindow));
        public static RoutedUICommand FileExitCommand = new RoutedUICommand(Properties.Resources.FV_Exit, "FileExit", typeof(HotFormsWindow));
        public static RoutedUICommand ToolsOptionsCommand = new RoutedUICommand(Properties.Resources.FV_Options, "ToolsOptions", typeof(HotFormsWindow));

        /// <summary>
        /// Each binding pairs an Execute handler with a CanExecute check that enables or disables
        /// the command.
        /// </summary>
        protected void InitCommands()
        {
            CommandBindings.Add(new CommandBinding(FileSaveAsCommand,
                ( o, e ) => { FileSaveAs(); },
                ( o, e ) => { e.CanExecute = CanFileSaveAs(); }
            ));

            CommandBindings.Add(new CommandBinding(FileCloseCommand,
                ( o, e ) => { FileClose(); },
                ( o, e ) => { e.CanExecute = CanFileClose(); }
            ));

            CommandBindings.Add(new CommandBinding(FileCloseAllCommand,
                ( o, e ) => { FileCloseAll(); },
                ( o, e ) => { e.CanExecute = CanFileCloseAll(); }
            ));

            CommandBindings.Add(new CommandBinding(FileExitCommand,
                ( o, e ) => { FileExit(); },
                ( o, e ) => { e.CanExecute = CanFileExit(); }
            ));

            CommandBindings.Add(new CommandBinding(ToolsOptionsCommand,
                ( o, e ) => { ToolsOptions(); },
                ( o, e ) => { e.CanExecute = CanToolsOptions(); }
            ));
        }
        #endregion
    }
}
