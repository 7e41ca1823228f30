/*
 * Gives callers an IHotFormsSession object that can be constructed and passed around but performs
 * no session work. Each interface member here throws NotSupportedException, so none of the bool
 * results is ever returned, false included, and the out parameters are never filled. The failure
 * reaches the caller only as an exception. The class holds no state, so there is no call order to
 * keep and every instance behaves the same.
 */
using System;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
	/// An implementation of IHotFormsSession that supports no operation.
	/// </summary>
	public class DummyHotFormsSession : IHotFormsSession
	{
		/// <summary>
		/// Takes no arguments and sets nothing, so constructing an instance never fails; only
		/// calling its interface members does.
		/// </summary>
		public DummyHotFormsSession() {}

        #region IHotFormsSession Members

        /// <summary>
        /// Throws instead of answering false, so a caller cannot use this to test a document; the
        /// exception propagates out of any code path that reaches it.
        /// </summary>
        public bool IsValid(IHotFormsDocument doc)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Leaving the out parameter doc unassigned compiles because the throw ends the method
        /// before it must be set; callers never receive a value.
        /// </summary>
        public bool IsOpen(string filename, out IHotFormsDocument doc)
        {
            throw new NotSupportedException();
        }

        public bool GetOpenInfo(out string initialDir)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// errmsg is never filled in, so a caller that checks the bool and then reads errmsg gets
        /// no message; the NotSupportedException is the only report, and isPDF is not examined.
        /// </summary>
        public bool New(out IHotFormsDocument doc, bool isPDF, out string errmsg)
        {
            throw new NotSupportedException();
        }

        public bool Open(out IHotFormsDocument doc, string filename, out string errmsg)
        {
            throw new NotSupportedException();
        }

        public bool OpenEx(out IHotFormsDocument doc, string tmplfilename, string tempfilename, out string errmsg)
        {
            throw new NotSupportedException();
        }

        public bool Open2(out IHotFormsDocument doc, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No window is created under hwndParent and no viewer is returned; the style and geometry
        /// arguments are ignored.
        /// </summary>
        public IHotFormsViewer CreateViewer(uint style, int x, int y, int w, int h, IntPtr hwndParent)
        {
            throw new NotSupportedException();
        }

        public bool DestroyViewer(IHotFormsViewer viewer)
        {
            throw new NotSupportedException();
        }

        public bool IsViewer(IntPtr hwnd)
        {
            throw new NotSupportedException();
        }

        public bool IsViewer(IntPtr hwnd, out IHotFormsViewer viewer)
        {
            throw new NotSupportedException();
        }

        public bool RemoveTempFiles()
        {
            throw new NotSupportedException();
        }

        public bool SetCurrentPrinter(string pname)
        {
            throw new NotSupportedException();
        }

        public bool GetCurrentPrinter(out string pname)
        {
            throw new NotSupportedException();
        }

        public bool GetDefaultAppViewerRect(out int x, out int y, out int w, out int h)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any message-loop code that routes messages here gets an exception for every message, not
        /// a false result meaning the message was not handled.
        /// </summary>
        public bool IsViewerMessage(IntPtr hwndCtrl, IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, int pt_x, int pt_y, int time)
        {
            throw new NotSupportedException();
        }

        public bool GetPrevTitle(int i, bool abbrev, out string title)
        {
            throw new NotSupportedException();
        }

        public bool OnWinIniChange(string lpszSectionName)
        {
            throw new NotSupportedException();
        }

        public bool NotifyOptionsChange()
        {
            throw new NotSupportedException();
        }

        public bool FillCtrlFinish()
        {
            throw new NotSupportedException();
        }

        public bool FillCtrlFinishWithoutChecks()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Although it returns nothing, this still throws, so it cannot be called as a harmless
        /// cleanup step.
        /// </summary>
        public void FillCtrlClose()
        {
            throw new NotSupportedException();
        }

        public void FillCtrlDestroy()
        {
            throw new NotSupportedException();
        }

        public bool BeginModalDialogBox(IntPtr hwndOwner)
        {
            throw new NotSupportedException();
        }

        public bool EndModalDialogBox(IntPtr hwndOwner)
        {
            throw new NotSupportedException();
        }

        public bool CloseOvflOptDlg()
        {
            throw new NotSupportedException();
        }

        public bool InitPrinting(IntPtr hwndOwner)
        {
            throw new NotSupportedException();
        }

        public bool Recovery(IntPtr hwndOwner)
        {
            throw new NotSupportedException();
        }

        public bool OnCommand(int id)
        {
            throw new NotSupportedException();
        }

        public bool EditColorsDlg(IntPtr hwndOwner)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintMode(bool form, bool data)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintCopies(int copies)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintDuplex()
        {
            throw new NotSupportedException();
        }

        public bool SetPrintPaperSize(short psize)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintPaperSizeText(string psize)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintPaperSource(short psrc)
        {
            throw new NotSupportedException();
        }

        public bool SetPrintPaperSourceText(string psrc)
        {
            throw new NotSupportedException();
        }

        public bool PrintCurrentDoc(bool showDlg)
        {
            throw new NotSupportedException();
        }

        public bool SetEvmeDexAsmCallbacks(IAssembly pasmdoc)
        {
            throw new NotSupportedException();
        }

        public bool SetAppCallbacks(IHotFormsApp papp)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No lookup of nativeDoc takes place; the method throws instead of returning null for an
        /// unknown handle.
        /// </summary>
        public IHotFormsDocument GetDoc(IntPtr nativeDoc)
        {
            throw new NotSupportedException();
        }

        public void NotifyDocClosed(IntPtr nativeDoc)
        {
            throw new NotSupportedException();
        }

     #endregion
   }
}
