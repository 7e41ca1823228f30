/*
 * Implements the IHotFormsApp host callbacks as overridable virtual members. The two file-dialog
 * methods pass a caller-supplied tagOFNW pointer to native Module1 functions. Every other member
 * calls Util.NotImplemented and returns a fixed default. Subclasses override the members they
 * support, and extend cleanup through Dispose(bool), which Dispose() calls with true before
 * suppressing finalization.
 */
using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Native.UIHelper
{
	public class IHotFormsAppWrap : IHotFormsApp, IDisposable
	{
		public IHotFormsAppWrap()
		{
		}

        #region IHotFormsApp Members

        public virtual IntPtr GetHwndOwner()
        {
            Util.NotImplemented();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reinterprets lpof as a tagOFNW pointer, so the caller must pass the address of a valid
        /// structure whose memory stays in place for the whole native call. A nonzero native result
        /// becomes true, and 0 becomes false. GC.KeepAlive keeps this wrapper reachable until the
        /// native call has returned.
        /// </summary>
        public unsafe virtual bool GetOpenFileNameW(IntPtr lpof)
        {
            bool retVal = (Module1.HotFormsGetOpenFileName((tagOFNW*)lpof.ToPointer()) != 0);
            GC.KeepAlive(this);
            return retVal;
        }

        /// <summary>
        /// Follows the same path as GetOpenFileNameW but calls HotFormsGetSaveFileName; the
        /// structure is handed to native code unchanged, and a native result of 0 yields false.
        /// </summary>
        public unsafe virtual bool GetSaveFileNameW(IntPtr lpof)
        {
            bool retVal = (Module1.HotFormsGetSaveFileName((tagOFNW*)lpof.ToPointer()) != 0);
            GC.KeepAlive(this);
            return retVal;
        }

        /// <summary>
        /// Both out parameters are assigned before Util.NotImplemented runs, so a normal return
        /// always leaves isTpl false and warnMsg null.
        /// </summary>
        public virtual void PreOpen(String filePath, out bool isTpl, out string warnMsg)
        {
            isTpl = false;
            warnMsg = null;
            Util.NotImplemented();
        }

        public virtual bool Open(String filename)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool OpenViewer(IHotFormsDocument pdoc)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual void CloseViewer(IntPtr hwndCtrl)
        {
            Util.NotImplemented();
        }

        public virtual IntPtr GetCurrentViewer()
        {
            Util.NotImplemented();
            return IntPtr.Zero;
        }

        public virtual void SetCurrentViewer(IntPtr hwndCtrl)
        {
            Util.NotImplemented();
        }

        public virtual void CondRestore(IntPtr hwndCtrl)
        {
            Util.NotImplemented();
        }

        public virtual void UpdateTitle(IntPtr hwndCtrl, String shorttitle, String longtitle)
        {
            Util.NotImplemented();
        }

        public virtual void UpdateCoordinates(String sx, String sy)
        {
            Util.NotImplemented();
        }

        public virtual void ShowPopupHelp(IntPtr hDlg, uint[] helptable, int ctrlid)
        {
            Util.NotImplemented();
        }

		public virtual void CloseSplashScreen() 
		{
			Util.NotImplemented();
        }

        public virtual bool StartSpellCheck(IntPtr hwndOwner)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool SpellCheckText(IntPtr hwndOwner, String text, bool multiline, IntPtr result)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual void EndSpellCheck()
        {
            Util.NotImplemented();
        }

        public virtual bool IsInstantUpdateOn()
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool IsInterviewTabVisible()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// After Util.NotImplemented, this returns true; it is the only boolean member here whose
        /// fixed default is true rather than false.
        /// </summary>
        public virtual bool IsDocumentTabActive()
        {
            Util.NotImplemented();
            return true;
        }

        public virtual bool GoToAnswerInInterview(String tmplPath, String varName, int index)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool InsertRepetition(String tmplPath, String varName, int index)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool DeleteRepetition(String tmplPath, String varName, int index)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool MoveRepetitionUp(String tmplPath, String varName, int index)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual bool MoveRepetitionDown(String tmplPath, String varName, int index)
        {
            Util.NotImplemented();
            return false;
        }

        public virtual void NotifyDisableModeless(IntPtr hwndOwner)
        {
            Util.NotImplemented();
        }

        public virtual void NotifyEnableModeless(IntPtr hwndOwner)
        {
            Util.NotImplemented();
        }

        public virtual void NotifyDocClosed(IHotFormsDocument pdoc)
        {
            Util.NotImplemented();
        }
        #endregion

        /// <summary>
        /// Empty hook for subclasses. The disposing argument is true when the call comes from
        /// Dispose(), which lets overrides tell an explicit disposal apart from other callers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize runs after Dispose(true), so a finalizer that a subclass declares
            // is not run again for an object that is already disposed.
            GC.SuppressFinalize(this);
        }

        #endregion
	}
}
