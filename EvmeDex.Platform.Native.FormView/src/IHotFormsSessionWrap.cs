/*
 * Wraps a native form session pointer behind the IHotFormsSession interface. Most methods pass the
 * stored pointer, and any window handle or value they take, to a matching Module1.HF_ call and
 * turn the int result into a bool. Two result conventions are mixed: some calls treat zero as
 * success and others treat nonzero as true, so each method's test must stay matched to its native
 * function. Document wrappers are created on demand in GetDoc, cached by the 32-bit value of the
 * native pointer, and disposed and dropped in NotifyDocClosed. Dispose(true) hands off to
 * ReleaseNativeSession.
 */
namespace EvmeDex.Platform.Native.FormView
{
    using EvmeDex.Platform.Utility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    public partial class IHotFormsSessionWrap : IHotFormsSession, IDisposable
    {
        /// <summary>
        /// Set once by the constructor; every HF_Session call and the offset read in GetOpenInfo go
        /// through it, and GetNativeSession exposes it as an IntPtr.
        /// </summary>
        private unsafe Session* _nativeSession;
        /// <summary>
        /// Maps nativeDoc.ToInt32() to its wrapper, so one native document has one wrapper; GetDoc
        /// adds entries and NotifyDocClosed removes them one at a time.
        /// </summary>
        private Dictionary<int, IHotFormsDocumentWrap> _docs;
        /// <summary>
        /// This field and _nativeAsm form a managed and native pair that the constructor leaves
        /// empty.
        /// </summary>
        private IAssembly _managedAsm;
        private unsafe IAssemblyCallback* _nativeAsm;
        /// <summary>
        /// When not null, this app is told about each closed document before that document's
        /// wrapper is disposed; the constructor leaves it and _nativeApp empty.
        /// </summary>
        private IHotFormsApp _managedApp;
        private unsafe IHFAppCallback* _nativeApp;

        /// <summary>
        /// The pointer is stored without a null check, and the document cache starts empty.
        /// </summary>
        public unsafe IHotFormsSessionWrap(Session* nativeSession)
        {
            this._nativeSession = nativeSession;
            this._docs = new Dictionary<int, IHotFormsDocumentWrap>();
            this._managedAsm = null;
            this._nativeAsm = (IAssemblyCallback*) 0;
            this._managedApp = null;
            this._nativeApp = (IHFAppCallback*) 0;
        }

        public unsafe IntPtr GetNativeSession()
        {
            // Returns the stored pointer unchanged; a null session pointer comes back as
            // IntPtr.Zero.
            IntPtr ptr = new IntPtr(this._nativeSession);
            IntPtr ptr2 = ptr;
            // GC.KeepAlive keeps the wrapper reachable until this point, so it cannot be collected
            // or finalized while its native pointer is still in use; the other methods end with
            // the same call for the same reason.
            GC.KeepAlive(this);
            return ptr2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsValid(IHotFormsDocument doc)
        {
            bool flag;
            // A null document reports false and is never passed to native code.
            if (doc == null)
            {
                flag = false;
            }
            else
            {
                bool flag2;
                Doc* ptr;
                // The cast requires an IHotFormsDocumentWrap; any other IHotFormsDocument
                // implementation throws InvalidCastException here.
                IntPtr ptr2 = ((IHotFormsDocumentWrap) doc).GetNativeDoc();
                ptr = (Doc*) ptr2.ToPointer();
                // The session and the document pointer go to native code together; a nonzero
                // result means valid.
                int num = Module1.HF_DocIsValid(this._nativeSession, ptr);
                if (num != 0)
                {
                    num = 1;
                }
                else
                {
                    num = 0;
                }
                flag2 = num != 0;
                GC.KeepAlive(this);
                flag = flag2;
            }
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetOpenInfo(out string initialDir)
        {
            // Reads the native string stored 1348 bytes into the session structure and copies its
            // characters up to the terminating null into a new managed string. The offset has to
            // agree with the native layout. The method always returns true.
            initialDir = new string(Module1.StringGetChars((@string*) ((byte*) this._nativeSession + 1348)));
            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool DestroyViewer(IHotFormsViewer viewer)
        {
            int num;
            Frame* ptr;
            bool flag2;
            // As in IsValid, the viewer must be an IHotFormsViewerWrap or the cast throws.
            IntPtr ptr1 = ((IHotFormsViewerWrap) viewer).GetNativeViewer();
            ptr = (Frame*) ptr1.ToPointer();
            // The && skips the read when the frame pointer is null, giving false. Otherwise the
            // int stored 12 bytes into the frame goes to HF_ViewerDestroy, where zero means
            // success: a native 0 gives true and 5 gives false.
            if (ptr != null && Module1.HF_ViewerDestroy(*(int*) ((byte*) ptr + 12)) == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsViewer(IntPtr hwnd, out IHotFormsViewer viewer)
        {
            Util.NotImplemented();
            viewer = null;
            GC.KeepAlive(this);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsViewer(IntPtr hwnd)
        {
            bool flag2;
            // Only the window handle is passed; this overload does not use the session pointer.
            int num = Module1.HF_IsViewer((HWND__*) hwnd.ToPointer());
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool RemoveTempFiles()
        {
            bool flag2;
            int num = Module1.HF_SessionRemoveTempFiles(this._nativeSession);
            // Zero means success here: a native 0 maps to true and any other value maps to false.
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool NotifyOptionsChange()
        {
            bool flag2;
            int num = Module1.HF_SessionNotifyOptionsChange(this._nativeSession);
            // Same zero-means-success test as RemoveTempFiles.
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool FillCtrlFinish()
        {
            bool flag2;
            int num = Module1.HF_SessionFillCtrlFinish(this._nativeSession);
            // Unlike the two methods above it, this one treats a nonzero native result as true.
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool FillCtrlFinishWithoutChecks()
        {
            bool flag2;
            // Nonzero means true, as in FillCtrlFinish.
            int num = Module1.HF_SessionFillCtrlFinishWithoutChecks(this._nativeSession);
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        public virtual unsafe void FillCtrlClose()
        {
            // The caller gets no status back from this call or from FillCtrlDestroy.
            Module1.HF_SessionFillCtrlClose(this._nativeSession);
            GC.KeepAlive(this);
        }

        public virtual unsafe void FillCtrlDestroy()
        {
            Module1.HF_SessionFillCtrlDestroy(this._nativeSession);
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool BeginModalDialogBox(IntPtr hwndOwner)
        {
            bool flag2;
            // The owner window handle is passed through to native code, and zero means success.
            int num = Module1.HF_SessionBeginModalDialogBox(this._nativeSession, (HWND__*) hwndOwner.ToPointer());
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool EndModalDialogBox(IntPtr hwndOwner)
        {
            bool flag2;
            // Same zero-means-success test as BeginModalDialogBox.
            int num = Module1.HF_SessionEndModalDialogBox(this._nativeSession, (HWND__*) hwndOwner.ToPointer());
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool CloseOvflOptDlg()
        {
            bool flag2;
            // A native 0 maps to true.
            int num = Module1.HF_SessionCloseOvflOptDlg(this._nativeSession);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool InitPrinting(IntPtr hwndOwner)
        {
            bool flag2;
            // The owner window handle is passed through, and a native zero means success.
            int num = Module1.HF_SessionInitPrinting(this._nativeSession, (HWND__*) hwndOwner.ToPointer());
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Recovery(IntPtr hwndOwner)
        {
            bool flag2;
            // Nonzero means true here, the reverse of InitPrinting just above.
            int num = Module1.HF_SessionRecovery(this._nativeSession, (HWND__*) hwndOwner.ToPointer());
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool OnCommand(int id)
        {
            bool flag2;
            // The command id goes to native code unchanged, and zero means success.
            int num = Module1.HF_SessionOnCommand(this._nativeSession, id);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool EditColorsDlg(IntPtr hwndOwner)
        {
            bool flag2;
            // Nonzero means true, the same as Recovery.
            int num = Module1.HF_SessionEditColorsDlg(this._nativeSession, (HWND__*) hwndOwner.ToPointer());
            if (num != 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPrintMode([MarshalAs(UnmanagedType.U1)] bool form, [MarshalAs(UnmanagedType.U1)] bool data)
        {
            bool flag2;
            // Each bool becomes 1 or 0 for the native call; for example, form true and data false
            // send 1 and 0.
            int num3 = form ? 1 : 0;
            int p_if = data ? 1 : 0;
            int num = Module1.HF_SessionSetPrintMode(this._nativeSession, num3, p_if);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPrintCopies(int copies)
        {
            bool flag2;
            // The copy count is forwarded without any range check here, and a native zero means
            // success.
            int num = Module1.HF_SessionSetPrintCopies(this._nativeSession, copies);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPrintDuplex()
        {
            bool flag2;
            int num = Module1.HF_SessionSetPrintDuplex(this._nativeSession);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPrintPaperSize(short psize)
        {
            bool flag2;
            // The short value is forwarded unchanged; the same zero-means-success test applies
            // here and in SetPrintPaperSource.
            int num = Module1.HF_SessionSetPrintPaperSize(this._nativeSession, psize);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPrintPaperSource(short psrc)
        {
            bool flag2;
            int num = Module1.HF_SessionSetPrintPaperSource(this._nativeSession, psrc);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool PrintCurrentDoc([MarshalAs(UnmanagedType.U1)] bool showDlg)
        {
            bool flag2;
            // showDlg is sent as 1 or 0, and a native result of 0 maps to true.
            int p_if = showDlg ? 1 : 0;
            int num = Module1.HF_SessionPrintCurrentDoc(this._nativeSession, p_if);
            if (num == 0)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            flag2 = num != 0;
            GC.KeepAlive(this);
            return flag2;
        }

        public virtual unsafe IHotFormsDocument GetDoc(IntPtr nativeDoc)
        {
            IHotFormsDocumentWrap result = null;
            Doc* ptr;
            // The pointer's 32-bit value is the cache key, and NotifyDocClosed builds the same
            // key.
            int num = nativeDoc.ToInt32();
            ptr = (Doc*) nativeDoc.ToPointer();
            result = null;
            // A null pointer returns null and adds nothing to the cache.
            if (ptr == null)
            {
                GC.KeepAlive(this);
                return null;
            }
            // A pointer seen before returns the cached wrapper, so two calls with the same pointer
            // give the same object.
            if (this._docs.TryGetValue(num, out result))
            {
                GC.KeepAlive(this);
                return result;
            }
            // A new wrapper gets this session and the pointer, then is cached under the key so
            // later lookups reuse it.
            result = new IHotFormsDocumentWrap(this, ptr);
            this._docs[num] = result;
            GC.KeepAlive(this);
            return result;
        }

        public virtual void NotifyDocClosed(IntPtr nativeDoc)
        {
            IHotFormsDocumentWrap result = null;
            IHotFormsDocumentWrap wrap2;
            // The key is built the same way as in GetDoc, so a pointer that never went through
            // GetDoc finds nothing and the call does nothing.
            int key = nativeDoc.ToInt32();
            result = null;
            if (this._docs.TryGetValue(key, out result))
            {
                // The app is notified before Dispose, so it still receives a live wrapper.
                if (this._managedApp != null)
                {
                    this._managedApp.NotifyDocClosed(result);
                }
                wrap2 = result;
                if (wrap2 != null)
                {
                    wrap2.Dispose();
                }
                // The entry is removed after disposal, so a later GetDoc with the same pointer
                // creates a fresh wrapper instead of returning the disposed one.
                this._docs.Remove(key);
            }
            GC.KeepAlive(this);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing)
            {
                this.ReleaseNativeSession();
            }
        }

        public void Dispose()
        {
            // The release runs first; SuppressFinalize then takes the object off the finalization
            // queue.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
