/*
 * Implements the callbacks the forms viewer makes into the application, tied to WPF windows.
 * Window lookups scan Application.Current.Windows for IHotFormsWindow instances and match them on
 * viewer control handle or current document. File dialogs, help and text grid calls are forwarded
 * to a helper app obtained at construction, which may be null. NotifyDisableModeless and
 * NotifyEnableModeless work as a pair: the first disables the other enabled windows and records
 * them, and the second re-enables those recorded and clears the modal flag. Spell check, interview
 * and repetition members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
    public class HotFormsApp : IHotFormsAppExt, IHotFormsApp
    {
        IHotFormsApp _helperApp;
        /// <summary>
        /// Windows this object disabled while a modal dialog is up. NotifyEnableModeless re-enables
        /// exactly these and empties the list.
        /// </summary>
        List<Window> _disabledWindows = new List<Window>();
        /// <summary>
        /// True between NotifyDisableModeless and NotifyEnableModeless. CondDisableNewWindow acts
        /// only while it is set.
        /// </summary>
        bool _inModalDialog = false;
        /// <summary>
        /// Setting name passed to Util.GetHDRegBool. When the setting is true, help requests go to
        /// the helper app instead of HelpFileHelper.
        /// </summary>
        const string HD11HelpKey = "Use CHM Helps";

        public IHotFormsWindow CurrentWindow { get; set; }
        public bool InModalDialog
        {
            get { return _inModalDialog; }
        }

        public HotFormsApp()
        {
            // A failed load is only reported. Construction continues and the helper app is still
            // requested.
            if (!UIHelper.Load(out string errmsg))
            {
                MessageBox.Show($"Calling UIHelper.Load failed: {errmsg}\r\n", "HotFormsApp()");
            }

	        _helperApp = UIHelper.CreateHotFormsApp();
	        // A null helper app is kept. Each forwarding member checks for it and falls back to
	        // false, zero, a message box or doing nothing.
	        if (_helperApp == null)
            {
                MessageBox.Show("Calling UIHelper.CreateHotFormsApp returned null", "HotFormsApp()");
            }
        }

        /// <summary>
        /// Builds a new list on each access from the windows that implement IHotFormsWindow, in
        /// Application.Current.Windows order.
        /// </summary>
        public static IEnumerable<IHotFormsWindow> HotFormsWindows
        {
            get 
            {
                IHotFormsWindow wnd;
                var wnds = new List<IHotFormsWindow>();
                foreach (var obj in Application.Current.Windows)
                {
                    wnd = obj as IHotFormsWindow;
                    if (wnd != null)
                    {
                        wnds.Add(wnd);
                    }
                }
                return wnds;
            }
        }

        /// <summary>
        /// Returns the first open window whose FormViewCtrl equals hwndCtrl, or null when none
        /// matches.
        /// </summary>
        public static IHotFormsWindow FindHotFormsWindow(IntPtr hwndCtrl)
        {
            IHotFormsWindow wnd;
            foreach (var obj in Application.Current.Windows)
            {
                wnd = obj as IHotFormsWindow;
                if (wnd != null && wnd.FormViewCtrl == hwndCtrl)
                {
                    return wnd;
                }
            }
            return null;
        }

        /// <summary>
        /// The == test on the interface compares references, so every window showing the same
        /// document object is returned.
        /// </summary>
        public static IEnumerable<IHotFormsWindow> FindHotFormsWindows(IHotFormsDocument doc)
        {
            var wnds = new List<IHotFormsWindow>();
            foreach (var wnd in HotFormsWindows)
            {
                if (wnd.CurrentDoc == doc)
                    wnds.Add(wnd);
            }
            return wnds;
        }

        /// <summary>
        /// Disables a window opened while a modal dialog is up and adds it to the list, so
        /// NotifyEnableModeless re-enables it later. Windows that are already disabled are left off
        /// the list, so they stay disabled afterwards.
        /// </summary>
        public void CondDisableNewWindow(Window window)
        {
            if (InModalDialog && (window != null) && window.IsEnabled)
            {
                window.IsEnabled = false;
                _disabledWindows.Add(window);
            }
        }

        #region Virtual Methods
		protected static void Trace(string funcName)
		{
		}
        #endregion

        #region Implement IHotFormsApp
        /// <summary>
        /// IntPtr.Zero when no window is current.
        /// </summary>
        public IntPtr GetHwndOwner()
        {
            return (CurrentWindow == null) ? IntPtr.Zero : CurrentWindow.Hwnd;
        }

        public bool GetOpenFileNameW(IntPtr lpof)
        {
            return (_helperApp != null) && _helperApp.GetOpenFileNameW(lpof); 
        }

        public bool GetSaveFileNameW(IntPtr lpof)
        {
            return (_helperApp != null) && _helperApp.GetSaveFileNameW(lpof);
        }

        /// <summary>
        /// isTpl becomes true only when the path has the automator template file type and the file
        /// exists. warnMsg is empty on every path.
        /// </summary>
        public virtual void PreOpen(string filePath, out bool isTpl, out string warnMsg)
        {
            // Starting with webview, the dashboard designer no longer creates skeleton files.
            // filePath is a skeleton with an empty template.  We need to know that
            // prior to loading the document in HotFormsViewer.

            isTpl = false;
            warnMsg = string.Empty;

            var tmplType = Util.GetFileType(filePath);
            // Only checks that the file exists; its content is not read here.
            var isSkel = System.IO.File.Exists(filePath);

            if ((tmplType != FileType.AutomatorTemplate)||(!isSkel))
            {
                return;
            }
            isTpl = true;
            warnMsg = string.Empty;
        }

        public bool Open(string filename)
        {
            // False when there is no current window; otherwise the result of that window's
            // OpenDoc.
            return CurrentWindow != null && CurrentWindow.OpenDoc(filename);
        }

        public bool OpenViewer(IHotFormsDocument pdoc)
        {
            return CurrentWindow != null && CurrentWindow.OpenDoc(pdoc);
        }

        public void CloseViewer(IntPtr hwndCtrl)
        {
        }

        public IntPtr GetCurrentViewer()
        {
            return (CurrentWindow == null) ? IntPtr.Zero : CurrentWindow.FormViewCtrl;
        }

        public void SetCurrentViewer(IntPtr hwndCtrl)
        {
            // The match must also be a WPF Window. An IHotFormsWindow that is not a Window gives
            // null, and nothing happens.
            var wnd = FindHotFormsWindow(hwndCtrl) as Window;
            if (wnd != null && !wnd.IsActive)
            {
                wnd.Activate();
            }
        }

        public void CondRestore(IntPtr hwndCtrl)
        {
            var wnd = FindHotFormsWindow(hwndCtrl) as Window;
            // Only a minimized window is restored; maximized or normal windows keep their state.
            if (wnd != null && wnd.WindowState == WindowState.Minimized)
            {
                wnd.WindowState = WindowState.Normal;
            }
        }

        public void UpdateTitle(IntPtr hwndCtrl, string shorttitle, string longtitle)
        {
        }

        public void UpdateCoordinates(string sx, string sy)
        {
            if (CurrentWindow != null)
            {
                // Shows "x, y" only when both parts are non-empty. For example, "12" and "40" give
                // "12, 40", while an empty y clears the status text.
                CurrentWindow.StatusXY = (!string.IsNullOrEmpty(sx) && !string.IsNullOrEmpty(sy)) ? string.Format("{0}, {1}", sx, sy) : string.Empty;
            }
        }

        public void ShowHelpContents()
        {
            // The default is false, so help goes through HelpFileHelper unless the setting is
            // turned on.
            if (Util.GetHDRegBool("Internal", HD11HelpKey, false))
            {
                if (_helperApp != null)
                    _helperApp.ShowHelpContents();
                else
                    System.Windows.MessageBox.Show("Not Implemented", "ShowHelpContents()");
            }
            else
                HelpFileHelper.ShowHelp(HDHelp.Automator_Main);
        }

		public void ShowHelpTopic(int helpid)
        {
            if (Util.GetHDRegBool("Internal", HD11HelpKey, false))
            {
                if (_helperApp != null)
                    _helperApp.ShowHelpTopic(helpid);
                else
                    System.Windows.MessageBox.Show("Not Implemented", string.Format("ShowHelpTopic({0})", helpid));
            }
            else
            {
                // The numeric id is passed straight to HelpFileHelper.
                HelpFileHelper.ShowHelp(helpid);
            }
        }

        public void ShowPopupHelp(IntPtr hDlg, uint[] helptable, int ctrlid)
        {
        }

        public void CloseSplashScreen()
        {
        }

        /// <summary>
        /// Spell checking is not provided here: this method and SpellCheckText return false, and
        /// EndSpellCheck does nothing.
        /// </summary>
        public bool StartSpellCheck(IntPtr hwndOwner)
        {
            return false;
        }

        public bool SpellCheckText(IntPtr hwndOwner, string text, bool multiline, IntPtr result)
        {
            return false;
        }


        public void EndSpellCheck()
        {
        }

        /// <summary>
        /// Fixed answers: instant update is off, the interview tab is hidden and the document tab
        /// is active.
        /// </summary>
        public bool IsInstantUpdateOn()
        {
            return false;
        }

        public bool IsInterviewTabVisible()
        {
            return false;
        }

        public bool IsDocumentTabActive()
        {
            return true;
        }

        /// <summary>
        /// Interview navigation and the repetition edits below all return false without acting.
        /// </summary>
        public bool GoToAnswerInInterview(string tmplFilePath, string varName, int index)
        {
            return false;
        }

        public bool InsertRepetition(string tmplFilePath, string varName, int index)
        {
            return false;
        }

        public bool DeleteRepetition(string tmplFilePath, string varName, int index)
        {
            return false;
        }

        public bool MoveRepetitionUp(string tmplFilePath, string varName, int index)
        {
            return false;
        }

        public bool MoveRepetitionDown(string tmplFilePath, string varName, int index)
        {
            return false;
        }

        public IntPtr CreateTextGrid()
        {
            return (_helperApp == null) ? IntPtr.Zero : _helperApp.CreateTextGrid();
        }

        public void DestroyTextGrid(IntPtr pgrid)
        {
            if (_helperApp != null)
                _helperApp.DestroyTextGrid(pgrid);
        }

        public void NotifyDisableModeless(IntPtr hwndOwner)
        {
            Trace("HotFormsApp.NotifyDisableModeless");
            // Disable any top level windows except this owner.
            foreach (var app in Application.Current.Windows)
            {
                if (app is Window win)
                {
                    if (win.IsEnabled)
                    {
                        // The owner is compared by native handle, so it stays enabled. Windows
                        // that are already disabled are neither touched nor recorded, so they stay
                        // disabled after the matching enable.
                        if (new WindowInteropHelper(win).Handle != hwndOwner)
                        {
                            win.IsEnabled = false;
                            _disabledWindows.Add(win);
                        }
                    }
                }
            }
            _inModalDialog = true; // note not reentrant
        }

        public void NotifyEnableModeless(IntPtr hwndOwner)
        {
            Trace("HotFormsApp.NotifyEnableModeless");
            // Re-enable any windows we disabled
            foreach (var wnd in _disabledWindows)
            {
                wnd.IsEnabled = true;
            }
            // Clearing after re-enabling keeps the next disable and enable pair from touching
            // windows left from an earlier dialog.
            _disabledWindows.Clear();
            _inModalDialog = false;
        }

        public void NotifyDocClosed(IHotFormsDocument pdoc)
        {
            Trace("HotFormsApp.NotifyDocClosed");
            // Forwarded to the current window only; when there is none, the notification is
            // dropped.
            if (CurrentWindow != null)
            {
                CurrentWindow.NotifyDocClosed(pdoc);
            }
        }
        #endregion
    }
}
