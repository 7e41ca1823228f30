/*
 * Connects a native forms engine to managed objects. Native code calls the static callbacks here
 * with a pointer to a callback struct; each one reads a 32-bit GCHandle slot at callback + 4 or +
 * 8, turns it back into a managed interface, copies UTF-16 strings into System.String and maps
 * bools to 1 or 0. Every slot type goes through Alloc, Set, Get and Free helpers. Module load and
 * unload share the counter fq and an error-message slot at the start of the LanguageSupport block,
 * so LoadCppModule, ReleaseAfterFailure and OnUnloadEvent each take or drop exactly one reference.
 */
using System;

internal partial class Module1
{
    #region Variables
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the life of the app
    /// domain, so native code may hold a pointer to them. ResetUnloadProgress is the only code in
    /// this class that writes this one, and it sets it to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress UnloadProgress;
    /// <summary>
    /// Claim flag for unload teardown. OnUnloadEvent swaps in 1 with Interlocked.Exchange and goes
    /// on only if the old value was 0, so when several unload events fire, only the first runs the
    /// exit callback and touches fq. ResetUnloadClaim puts it back to 0 so that a later event can
    /// claim it again.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int UnloadClaimed;
    /// <summary>
    /// Set to NotStarted by ResetShutdownProgress; no other method in this class reads or writes
    /// it.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress ShutdownProgress;
    /// <summary>
    /// Gate for OnUnloadEvent. While it is 0 the handler returns at once, without claiming
    /// UnloadClaimed or decrementing fq. ResetUnloadRegistrations sets it to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int UnloadRegistrations;
    /// <summary>
    /// Set to NotStarted by ResetRegistrationProgress.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress RegistrationProgress;
    /// <summary>
    /// Set to false by ResetInitializationFlag. GetInitializationFlag reads fn rather than this
    /// field.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool InitializationFlag;
    /// <summary>
    /// Set to NotStarted by ResetStartupProgress.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static d.Progress StartupProgress;
    /// <summary>
    /// End of the app-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
    /// so the list starts with no entries. Both fields hold the value returned by EncodePointer, so
    /// any reader must pass them through DecodePointer before dereferencing them.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the stored object. GetStoredValue turns it back into a GCHandle only
    /// when it is non-null. SetStoredValue clears it to null before handing the new value to mw.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* StoredHandle;
    /// <summary>
    /// Count of references taken through AcquireReference. IncrementReference restarts it at 0
    /// whenever no stored value exists, and DecrementReference calls my when the count falls to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int ReferenceCount;
    /// <summary>
    /// Capacity of the app-domain exit list, in entries. _initatexit_app_domain sets it to 32 for a
    /// 128-byte block. That is 4 bytes per entry, which matches the 32-bit pointer width that the
    /// Int32 handle casts in this class assume.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Start of the app-domain exit list. It is an encoded pointer to an unmanaged block from
    /// Marshal.AllocHGlobal, so decode it with DecodePointer before use.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    #endregion

    #region NativeFunctions
    /// <summary>
    /// Win32 call that reverses EncodePointer within the same process. The exit-list pointers are
    /// stored only in encoded form, so they must come back through here before anyone dereferences
    /// them.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* DecodePointer(void* _Ptr);
    /// <summary>
    /// Win32 call that encodes a pointer with a per-process secret, so the stored value cannot be
    /// used until DecodePointer turns it back. _initatexit_m and _initatexit_app_domain store their
    /// list pointers through it.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCriticalAttribute()]
    public static extern unsafe void* EncodePointer(void* _Ptr);
    /// <summary>
    /// Declarations marked MethodImplOptions.Unmanaged without a DllImport bind to native functions
    /// in this same image, not to a named DLL. PreserveSig returns the Int32 result unchanged, so
    /// callers must check it themselves; no exception is raised on a failure code.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSaveAs(void* p0, char* p1, char* p2, System.UInt32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerNotifyInstantUpdateSwitchedOn(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe HWND__* HF_ViewerCreate(System.UInt32 p0, System.Int32 p1, System.Int32 p2, System.Int32 p3, System.Int32 p4, HWND__* p5, void* p6);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocPageCount(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGetStatusText(HWND__* p0, char* p1, System.UInt32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocHasOldFormWizard(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGetCurrentDoc(HWND__* p0, void** p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_GetFieldLocationText(char* p0, System.UInt32 p1, char* p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern System.Int32 HF_HasBasicPDFSupport();
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionPrintCurrentDoc(void* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocNew(void* p0, void** p1, System.Int32 p2, char* p3, System.UInt32 p4);
    /// <summary>
    /// Win32 PostMessageW queues the message and returns without waiting for it to be handled; a
    /// nonzero result means it was queued. SetLastError = true lets callers read the failure code
    /// with Marshal.GetLastWin32Error.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "PostMessageW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 PostMessageW(HWND__* p0, System.UInt32 p1, System.UInt32 p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void HF_SessionFillCtrlClose(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsValid(void* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGotoFieldLocation(HWND__* p0, void* p1, char* p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionEndModalDialogBox(void* p0, HWND__* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocInsertPages(void* p0, System.Int32 p1, void* p2, System.Int32 p3, System.Int32 p4, char* p5, System.UInt32 p6);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetEvmeDexAsmCallbacks(void* p0, IAssembly* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionGetCurrentPrinter(void* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsTemplate(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetCurrentPrinter(void* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_MayUpdateViewer(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSaveCopyAs(void* p0, char* p1, char* p2, System.UInt32 p3);
    /// <summary>
    /// Win32 SendMessageW differs from PostMessageW above: it waits until the target window
    /// procedure has processed the message, and it returns that procedure's result.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "SendMessageW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 SendMessageW(HWND__* p0, System.UInt32 p1, System.UInt32 p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionCloseOvflOptDlg(void* p0);
    /// <summary>
    /// C++ runtime entry that raises a native C++ exception from an object pointer and its throw
    /// description.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerCheckOverflowDecision(HWND__* p0, void* p1, char* p2, System.Int32 p3, System.Int32* p4, System.Int32* p5);
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void AssignStr(char* p0, System.UInt32 p1, char* p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocOpen(void* p0, void** p1, char* p2, char* p3, System.UInt32 p4);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerDestroy(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintDuplex(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocOpenEx(void* p0, void** p1, char* p2, char* p3, char* p4, System.UInt32 p5);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocOpen2(void* p0, void** p1, char* p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void DestroyStringTable(StrTable* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe @string* GetStringTableEntry(StrTable* p0, System.Int32 p1, System.Int32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void ClearStringTable(StrTable* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintPaperSource(void* p0, System.Int16 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGetCmdStatus(HWND__* p0, System.Int32 p1, System.Int32* p2, System.Int32* p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsDocument(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocCanSaveAsFillablePDF(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocGetSaveAsInfo(void* p0, char* p1, System.UInt32 p2, char* p3, System.UInt32 p4, System.Int32* p5);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerSetDocWin(HWND__* p0, IHFDocWin* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSetModified(void* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe CHFProc* AttachProcToDoc(CHFProc* p0, Doc* p1, System.Int32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void ReleaseCHFProc(CHFProc* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerMayDropText(HWND__* p0, System.Int32 p1, System.Int32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionGetDefaultAppViewerRect(void* p0, System.Int32* p1, System.Int32* p2, System.Int32* p3, System.Int32* p4);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionFillCtrlFinish(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintMode(void* p0, System.Int32 p1, System.Int32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocGetMetadata(void* p0, char* p1, char* p2, System.UInt32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionOnCommand(void* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintCopies(void* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionDestroy(void** p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void CloseDocHandle(Doc* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocGetFileName(void* p0, char* p1, System.UInt32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionFillCtrlFinishWithoutChecks(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocHasInterview(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerMayGotoFirstField(HWND__* p0, void* p1, char* p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsModified(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetAppCallbacks(void* p0, IHFApp* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintPaperSizeText(void* p0, char* p1);
    /// <summary>
    /// Native sized deallocation, which takes the pointer and a UInt32 size. The three-argument
    /// managed delete further down has the same name but frees nothing.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void delete(void* p0, System.UInt32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionRecovery(void* p0, HWND__* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSaveCopyAsEx(void* p0, char* p1, char* p2, System.UInt32 p3, System.Int32 p4, System.Int32 p5, HWND__* p6, _HDPDFSecurityData* p7);
    /// <summary>
    /// Each MLProp bool return is marshalled as U1, so the marshaller reads a single byte. That
    /// matches a C++ bool rather than a 4-byte Win32 BOOL.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropSessionInit(MLPropSession* p0, StrTable* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropHasValue(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropSetInt(MLPropSession* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropSetIndex(MLPropSession* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropSetText(MLPropSession* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropSetName(MLPropSession* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropSetTitle(MLPropSession* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropIsEmpty(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropReset(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropIsActive(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropClear(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropIsLocked(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropUnlock(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool MLPropIsDirty(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void MLPropFlush(MLPropSession* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void HF_SessionFillCtrlDestroy(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionCreate(void** p0, System.Int32 p1, char* p2, System.UInt32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGotoFirstField(HWND__* p0, void* p1, char* p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerCheckOverflowDecisionForAddendum(HWND__* p0, void* p1, System.Int32* p2, System.Int32* p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsOpen(void* p0, char* p1, void** p2);
    /// <summary>
    /// Capability queries that take no arguments and return a raw Int32 answer.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern System.Int32 HF_HasPDFPageRotationSupport();
    /// <summary>
    /// U1 marshalling here too, so only one byte of the native bool result is read.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool BitmapsEqual(Bitmap* p0, Bitmap* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionInitPrinting(void* p0, HWND__* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSetEvmeDexEditCallbacks(void* p0, IEditDoc* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionEditColorsDlg(void* p0, HWND__* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 SaveProperties(Properties* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 LoadProperties(Properties* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerOpenDoc(HWND__* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintPaperSize(void* p0, System.Int16 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionIsViewerMessage(void* p0, HWND__* p1, tagMSG* p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionSetPrintPaperSourceText(void* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocMakeFilled(void* p0, void** p1, char* p2, System.UInt32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerCheckOverflowDecision2(HWND__* p0, void* p1);
    /// <summary>
    /// Win32 SetErrorMode installs new error-mode flags for the process and returns the previous
    /// flags, so a caller can restore them afterwards.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "SetErrorMode", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.UInt32 SetErrorMode(System.UInt32 p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSave(void* p0, char* p1, System.UInt32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern System.Int32 HF_HasPDFSecuritySupport();
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerGetTitle(HWND__* p0, char* p1, System.UInt32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern System.Int32 HF_BasicPDFSupportExists();
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* HF_FieldGetNext(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionGetPrevTitle(void* p0, System.Int32 p1, System.Int32 p2, char* p3, System.UInt32 p4);
    /// <summary>
    /// Native allocation by a UInt32 byte count. It returns raw unmanaged memory that the garbage
    /// collector does not track.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* @new(System.UInt32 p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe Frame* GetPFrame(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe @string* StringAppendText(@string* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe @string* StringAppendString(@string* p0, @string* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void StringRelease(@string* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe char* StringGetChars(@string* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerCheckOverflow(HWND__* p0, void* p1);
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void HaltA(char* p0, System.Int32 p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionRemoveTempFiles(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocMayNeedUpdate(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerOpen(HWND__* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionBeginModalDialogBox(void* p0, HWND__* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocClose(void** p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocGetTitle(void* p0, char* p1, System.UInt32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerClose(HWND__* p0);
    /// <summary>
    /// Field validity check with a one-byte bool return, like the MLProp queries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool FieldIsValid(Field* p0);
    /// <summary>
    /// The field setters share the prefix Field*, Doc*, Int32. They differ only in the last value:
    /// a native string, a string plus Int16 flags, a string plus an enabled bool marshalled as one
    /// byte, a number, or an order.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetText(Field* p0, Doc* p1, System.Int32 p2, @string* p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetValue(Field* p0, Doc* p1, System.Int32 p2, @string* p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetFlags(Field* p0, Doc* p1, System.Int32 p2, @string* p3, System.Int16 p4);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetEnabled(Field* p0, Doc* p1, System.Int32 p2, @string* p3, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool p4);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetNumber(Field* p0, Doc* p1, System.Int32 p2, System.Int32 p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FieldSetOrder(Field* p0, Doc* p1, System.Int32 p2, System.Int32 p3);
    /// <summary>
    /// Win32 GetParent returns the parent or owner window, or null when there is none. SetLastError
    /// lets callers tell a real error apart from a top-level window.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "GetParent", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe HWND__* GetParent(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocIsFilled(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_IsViewer(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* HF_DocGetAddendumText(void* p0, System.Int32 p1, System.Int32 p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* HF_FieldGetFirst(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionNotifyOptionsChange(void* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSetMetadata(void* p0, char* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void FreeSizedBlock(void* p0, System.UInt32 p1);
    /// <summary>
    /// Releases the message data held by a C++ std::exception object.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_ViewerDropText(HWND__* p0, System.Int32 p1, System.Int32 p2, char* p3);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_SessionOnWinIniChange(void* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 HF_DocSaveAsEx(void* p0, char* p1, char* p2, System.UInt32 p3, System.Int32 p4, System.Int32 p5, HWND__* p6);
    /// <summary>
    /// C++ runtime unwinding filter. It receives the same _EXCEPTION_POINTERS layout that
    /// FilterCppException reads.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe System.Int32 __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    /// <summary>
    /// Returns the C++ runtime's per-thread slot for the context of the exception being handled.
    /// FilterCppException writes the context pointer through it.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void** __current_exception_context();
    /// <summary>
    /// C++ runtime terminate, which ends the process by default. FilterCppException calls it once
    /// it has recorded the exception.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void terminate();
    /// <summary>
    /// Returns the C++ runtime's per-thread slot for the exception record currently being handled.
    /// FilterCppException stores the record pointer there.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void** __current_exception();
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern unsafe void* _getFiberPtrId();
    /// <summary>
    /// C runtime _cexit runs exit-time cleanup, such as registered atexit handlers, and returns
    /// without ending the process. RunExitCallbacks calls it only while fu is set.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void _cexit();
    /// <summary>
    /// Win32 Sleep suspends the calling thread for the given number of milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void Sleep(System.UInt32 p0);
    /// <summary>
    /// C runtime abort ends the process abnormally without running exit handlers.
    /// </summary>
    [System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void abort();
    /// <summary>
    /// Initializes the C runtime buffer-overrun security cookie. It has to run before any function
    /// that checks the cookie.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static extern void __security_init_cookie();
    #endregion

    #region MètBódžs
    /// <summary>
    /// Placement form of delete, selected by its __clr_placement_new_t tag. It returns without
    /// freeing anything, so the memory at pointer and place stays with whoever owns it.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place, e.__clr_placement_new_t tag)
    {
        return;
    }

    /// <summary>
    /// Constant IHFApp callbacks that ignore their arguments. MarshalAs U1 on each return makes
    /// native code read exactly one byte, so these signatures line up with native bool-returning
    /// slots. HFAppNotSupported and HFAppAlwaysFalse give the same false result.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HFAppNotSupported(IHFApp* app)
    {
        bool result = false;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HFAppAlwaysFalse(IHFApp* app)
    {
        bool result = false;
        return result;
    }

    /// <summary>
    /// The only constant callback here that answers true, whatever app pointer it receives.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HFAppAlwaysTrue(IHFApp* app)
    {
        bool result = true;
        return result;
    }

    /// <summary>
    /// Fixed-answer callbacks with the same (app, tmplPath, varName, index) signature as the
    /// interview-navigation callbacks below. Each returns false without reading any argument, so
    /// native code gets false from every one of them.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ReturnFalseForAnswer(IHFApp* app, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = false;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ReturnFalseForRepetition(IHFApp* app, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = false;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ReturnFalseForFieldValue(IHFApp* app, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = false;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ReturnFalseForRepeatVariable(IHFApp* app, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = false;
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ReturnFalseForCondition(IHFApp* app, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = false;
        return result;
    }

    /// <summary>
    /// Native code passes the address of its callback struct, and the 4-byte slot at callback + 4
    /// holds the GCHandle of the assembly object. For example, a struct at 0x1000 has its handle
    /// read from 0x1004. Both strings are copied from null-terminated UTF-16 before the call, and a
    /// null char* becomes an empty string, as String(char*) defines.
    /// </summary>
    internal static unsafe System.Int32 AssemblyGetFillerComponentInfo(EvmeDex.Platform.Native.FormView.IAssemblyCallback* callback, char* tmplPath, char* varName)
    {
        System.String templatePath = null;
        System.String variableName = null;
        templatePath = new System.String(tmplPath);
        variableName = new System.String(varName);
        System.Int32 result;
        // GetAssembly throws InvalidOperationException if the slot has been freed to 0. If the
        // handle target is still null, calling GetFillerComponentInfo throws
        // NullReferenceException. Either exception travels back toward the native caller.
        System.Int32 info = GetAssembly(( AssemblyHandle* )((System.IntPtr)callback + 4)).GetFillerComponentInfo(templatePath, variableName);
        result = info;
        return result;
    }

    /// <summary>
    /// Same slot lookup as above. The managed bool is turned into 1 or 0 because the native side
    /// expects an Int32.
    /// </summary>
    internal static unsafe System.Int32 AssemblyGetDefaultInterview(EvmeDex.Platform.Native.FormView.IAssemblyCallback* callback, char* tmplPath)
    {
        System.String str = null;
        str = new System.String(tmplPath);
        System.Int32 result;
        System.Int32 value;
        if (GetAssembly(( AssemblyHandle* )((System.IntPtr)callback + 4)).GetDfltIntvw(str))
        {
            value = 1;
        }
        else
        {
            value = 0;
        }
        result = value;
        return result;
    }

    /// <summary>
    /// IHFApp callbacks keep two handle slots in their struct: the app object at callback + 8 and
    /// the session at callback + 4. This one returns the owner window, converting the managed
    /// IntPtr straight back to an HWND__*.
    /// </summary>
    internal static unsafe HWND__* AppGetOwnerHwnd(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        HWND__* result;
        System.IntPtr owner = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).GetHwndOwner();
        result = ( HWND__* )owner.ToPointer();
        return result;
    }

    /// <summary>
    /// The OPENFILENAMEW block stays in native memory and only its address goes to the managed
    /// side, so whatever the app writes lands in the caller's struct. The bool reply becomes a
    /// Win32-style 1 or 0.
    /// </summary>
    internal static unsafe System.Int32 AppGetOpenFileName(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, tagOFNW* lpof)
    {
        System.Int32 result;
        System.IntPtr info = new System.IntPtr((void*)lpof);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).GetOpenFileNameW(info))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Save counterpart of AppGetOpenFileName, with the same in-place contract on lpof and the same
    /// 1 or 0 result.
    /// </summary>
    internal static unsafe System.Int32 AppGetSaveFileName(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, tagOFNW* lpof)
    {
        System.Int32 result;
        System.IntPtr info = new System.IntPtr((void*)lpof);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).GetSaveFileNameW(info))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Copies the file name before the call, so a null filename reaches Open as an empty string,
    /// not as null.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppOpenDocument(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* filename)
    {
        bool result;
        System.String str = new System.String(filename);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).Open(str))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Uses both slots. First the session at + 4 maps the native document pointer to its managed
    /// document with GetDoc; only then does the app at + 8 open a viewer for it. Both handles must
    /// therefore hold live targets before native code calls this.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppOpenViewer(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, void* pdoc)
    {
        bool result;
        System.IntPtr doc = new System.IntPtr(pdoc);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).OpenViewer(GetHotFormsSession(( HotFormsSessionHandle* )((System.IntPtr)callback + 4)).GetDoc(doc)))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Window handles cross as IntPtr values. This one passes the viewer to close straight through
    /// to CloseViewer on the app object.
    /// </summary>
    internal static unsafe void AppCloseViewer(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndCtrl)
    {
        System.IntPtr hwnd = new System.IntPtr((void*)hwndCtrl);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).CloseViewer(hwnd);
    }

    /// <summary>
    /// Returns the app's current viewer; an IntPtr.Zero reply reaches native code as a null
    /// HWND__*.
    /// </summary>
    internal static unsafe HWND__* AppGetCurrentViewer(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        HWND__* result;
        System.IntPtr viewer = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).GetCurrentViewer();
        result = ( HWND__* )viewer.ToPointer();
        return result;
    }

    internal static unsafe void AppSetCurrentViewer(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndCtrl)
    {
        System.IntPtr hwnd = new System.IntPtr((void*)hwndCtrl);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).SetCurrentViewer(hwnd);
    }

    internal static unsafe void AppCondRestoreViewer(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndCtrl)
    {
        System.IntPtr hwnd = new System.IntPtr((void*)hwndCtrl);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).CondRestore(hwnd);
    }

    /// <summary>
    /// Both titles are copied into managed strings before the call, so the app can keep them after
    /// the native buffers are gone.
    /// </summary>
    internal static unsafe void AppUpdateViewerTitle(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndCtrl, char* shorttitle, char* longtitle)
    {
        System.IntPtr hwnd = new System.IntPtr((void*)hwndCtrl);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).UpdateTitle(hwnd, new System.String(shorttitle), new System.String(longtitle));
    }

    /// <summary>
    /// Coordinates arrive as text, not numbers, and are passed on as strings without parsing.
    /// </summary>
    internal static unsafe void AppUpdateCoordinates(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* sx, char* sy)
    {
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).UpdateCoordinates(new System.String(sx), new System.String(sy));
    }

    internal static unsafe void AppShowHelpContents(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).ShowHelpContents();
    }

    internal static unsafe void AppShowHelpTopic(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, System.Int32 helpid)
    {
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).ShowHelpTopic(helpid);
    }

    internal static unsafe void AppHelpTableNotImplemented(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hDlg, System.UInt32* helptable, System.Int32 ctrlid)
    {
        EvmeDex.Platform.Utility.Util.NotImplemented();
    }

    internal static unsafe void AppCloseSplashScreen(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).CloseSplashScreen();
    }

    /// <summary>
    /// Hands the owner window to StartSpellCheck as an IntPtr and returns the app's answer as a
    /// one-byte bool.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppStartSpellCheck(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndOwner)
    {
        bool result;
        System.IntPtr owner = new System.IntPtr((void*)hwndOwner);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).StartSpellCheck(owner))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// result is a void** out slot. Its address is wrapped in an IntPtr so the app can write a
    /// pointer back into native memory, and multiline arrives as a one-byte bool. The return value
    /// only reports whether SpellCheckText returned true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppSpellCheckText(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndOwner, char* text, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] System.Boolean multiline, void** result)
    {
        bool checkedOk;
        System.IntPtr resultPtr = new System.IntPtr((void*)result);
        System.IntPtr owner = new System.IntPtr((void*)hwndOwner);
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).SpellCheckText(owner, new System.String(text), multiline, resultPtr))
        {
            checkedOk = true;
        }
        else
        {
            checkedOk = false;
        }
        return checkedOk;
    }

    internal static unsafe void AppEndSpellCheck(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).EndSpellCheck();
    }

    /// <summary>
    /// Query callbacks that map the app's bool to an explicit true or false and return it as one
    /// byte.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppIsInstantUpdateOn(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        bool result;
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).IsInstantUpdateOn())
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppIsInterviewTabVisible(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        bool result;
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).IsInterviewTabVisible())
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppIsDocumentTabActive(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        bool result;
        if (GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).IsDocumentTabActive())
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Interview-navigation callbacks. The template path and variable name are copied into managed
    /// strings and index is passed unchanged. The app's bool is returned directly, without the 1 or
    /// 0 mapping used by the Int32-returning callbacks.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppGoToAnswerInInterview(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).GoToAnswerInInterview(new System.String(tmplPath), new System.String(varName), index);
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppInsertRepetition(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).InsertRepetition(new System.String(tmplPath), new System.String(varName), index);
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppDeleteRepetition(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).DeleteRepetition(new System.String(tmplPath), new System.String(varName), index);
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppMoveRepetitionUp(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).MoveRepetitionUp(new System.String(tmplPath), new System.String(varName), index);
        return result;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AppMoveRepetitionDown(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, char* tmplPath, char* varName, System.Int32 index)
    {
        bool result = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).MoveRepetitionDown(new System.String(tmplPath), new System.String(varName), index);
        return result;
    }

    /// <summary>
    /// The grid is created on the managed side and handed to native code as an ITextGrid*.
    /// AppDestroyTextGrid is the callback that hands the same pointer back to the app object for
    /// disposal.
    /// </summary>
    internal static unsafe ITextGrid* AppCreateTextGrid(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback)
    {
        ITextGrid* result;
        System.IntPtr grid = GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).CreateTextGrid();
        result = ( ITextGrid* )grid.ToPointer();
        return result;
    }

    internal static unsafe void AppDestroyTextGrid(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, ITextGrid* pgrid)
    {
        System.IntPtr grid = new System.IntPtr((void*)pgrid);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).DestroyTextGrid(grid);
    }

    /// <summary>
    /// Modeless-state notifications that carry the owner window to the app as an IntPtr.
    /// </summary>
    internal static unsafe void AppNotifyDisableModeless(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndOwner)
    {
        System.IntPtr owner = new System.IntPtr((void*)hwndOwner);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).NotifyDisableModeless(owner);
    }

    internal static unsafe void AppNotifyEnableModeless(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, HWND__* hwndOwner)
    {
        System.IntPtr owner = new System.IntPtr((void*)hwndOwner);
        GetHotFormsApp(( HotFormsAppHandle* )((System.IntPtr)callback + 8)).NotifyEnableModeless(owner);
    }

    /// <summary>
    /// Unlike the other IHFApp callbacks, this one goes to the session slot at callback + 4 and
    /// passes the closed document's native pointer to NotifyDocClosed.
    /// </summary>
    internal static unsafe void AppNotifyDocClosed(EvmeDex.Platform.Native.FormView.IHFAppCallback* callback, void* pdoc)
    {
        System.IntPtr doc = new System.IntPtr(pdoc);
        GetHotFormsSession(( HotFormsSessionHandle* )((System.IntPtr)callback + 4)).NotifyDocClosed(doc);
    }

    /// <summary>
    /// IHFDocWin callbacks keep one slot, at callback + 4, holding the GCHandle of the
    /// document-window object. Each call resolves it with GetDocWin and forwards to the matching
    /// method.
    /// </summary>
    internal static unsafe HWND__* DocWinGetOwnerHwnd(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        HWND__* result;
        System.IntPtr owner = GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).GetHwndOwner();
        result = ( HWND__* )owner.ToPointer();
        return result;
    }

    internal static unsafe void DocWinInvalidateTitle(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).InvalidateTitle();
    }

    internal static unsafe void DocWinInvalidateToolbar(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).InvalidateToolbar();
    }

    /// <summary>
    /// Status text is copied from native UTF-16 into a managed string first; a null pointer becomes
    /// an empty string.
    /// </summary>
    internal static unsafe void DocWinUpdateStatusText(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback, char* text)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).UpdateStatusText(new System.String(text));
    }

    internal static unsafe void DocWinUpdateCoordinates(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback, char* sx, char* sy)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).UpdateCoordinates(new System.String(sx), new System.String(sy));
    }

    internal static unsafe void DocWinUpdateFieldInfo(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).UpdateFieldInfo();
    }

    /// <summary>
    /// Apply's bool result is returned as a one-byte bool, with no 1 or 0 mapping.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool DocWinApply(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        bool result = GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).Apply();
        return result;
    }

    internal static unsafe void DocWinGoToVariable(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).GoToVariable();
    }

    internal static unsafe void DocWinGoToCondition(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).GoToCondition();
    }

    internal static unsafe void DocWinGoToWizard(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).GoToWizard();
    }

    internal static unsafe void DocWinEditComponent(EvmeDex.Platform.Native.FormView.IHFDocWinCallback* callback)
    {
        GetDocWin(( DocWinHandle* )((System.IntPtr)callback + 4)).EditComponent();
    }

    /// <summary>
    /// IEditDoc callbacks read their slot at callback + 4 and resolve it through
    /// GetEditDocFromHandle. Bool answers are widened to 1 or 0 because the native side takes an
    /// Int32.
    /// </summary>
    internal static unsafe System.Int32 EditDocIsTemplateModified(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result;
        System.Int32 value;
        if (GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).IsTemplateModified())
        {
            value = 1;
        }
        else
        {
            value = 0;
        }
        result = value;
        return result;
    }

    /// <summary>
    /// Int32 results from the edit document pass through untouched, so native code sees the managed
    /// status codes as they are.
    /// </summary>
    internal static unsafe System.Int32 EditDocSaveTemplate(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).SaveTemplate();
        return result;
    }

    internal static unsafe System.Int32 EditDocCloseTemplate(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).CloseTemplate();
        return result;
    }

    internal static unsafe System.Int32 EditDocCreateTemplate(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* filename)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).CreateTemplate(new System.String(filename));
        return result;
    }

    internal static unsafe System.Int32 EditDocSetIntvwName(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* szIntvw)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).SetIntvwName(new System.String(szIntvw));
        return result;
    }

    /// <summary>
    /// Treats any nonzero isDefault as true. For example, 2 gives flag 1 and SetDfltIntvw(true),
    /// while 0 gives false.
    /// </summary>
    internal static unsafe System.Int32 EditDocSetDfltIntvw(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, System.Int32 isDefault)
    {
        System.Byte flag;
        if (isDefault != 0)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).SetDfltIntvw(flag != 0);
        return result;
    }

    internal static unsafe System.Int32 EditDocGetDfltIntvw(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result;
        if (GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).GetDfltIntvw())
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe System.Int32 EditDocIsHD2005OrEarlier(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result;
        if (GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).IsHD2005OrEarlierFormat())
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe void EditDocInvalidateIntvw(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).InvalidateIntvw();
    }

    /// <summary>
    /// Unlike the callbacks that copy with String(char*) directly, this one keeps a null pointer as
    /// a null string. DisplayVariableDlg therefore receives null, rather than an empty string, when
    /// no text is given.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayVariableDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* selectedText)
    {
        System.String str;
        if (selectedText != null)
        {
            str = new System.String(selectedText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayVariableDlg(str);
        return result;
    }

    internal static unsafe System.Int32 EditDocDisplayAskDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayAskDlg();
        return result;
    }

    internal static unsafe System.Int32 EditDocDisplayRepeatDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayRepeatDlg();
        return result;
    }

    /// <summary>
    /// Same null-preserving copy, forwarding the text to DisplayIfDlg.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayFieldTextDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* fieldText)
    {
        System.String str;
        if (fieldText != null)
        {
            str = new System.String(fieldText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayIfDlg(str);
        return result;
    }

    internal static unsafe System.Int32 EditDocDisplayInsertDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayInsertDlg();
        return result;
    }

    /// <summary>
    /// Same null-preserving copy, forwarding to DisplayFieldDlg.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayFieldDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* fieldText)
    {
        System.String str;
        if (fieldText != null)
        {
            str = new System.String(fieldText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayFieldDlg(str);
        return result;
    }

    /// <summary>
    /// Same null-preserving copy, forwarding to DisplayWizardDlg.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayWizardDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* fieldText)
    {
        System.String str;
        if (fieldText != null)
        {
            str = new System.String(fieldText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayWizardDlg(str);
        return result;
    }

    /// <summary>
    /// Same null-preserving copy, forwarding to DisplayCustomInterviewDlg.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayCustomInterviewDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* fieldText)
    {
        System.String str;
        if (fieldText != null)
        {
            str = new System.String(fieldText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayCustomInterviewDlg(str);
        return result;
    }

    internal static unsafe System.Int32 EditDocDisplayComponentStudioDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayComponentStudioDlg();
        return result;
    }

    internal static unsafe System.Int32 EditDocDisplayTemplatePropertiesDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback)
    {
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayTemplatePropertiesDlg();
        return result;
    }

    /// <summary>
    /// Same null-preserving copy, forwarding to DisplayEditComponentDlg.
    /// </summary>
    internal static unsafe System.Int32 EditDocDisplayEditComponentDlg(EvmeDex.Platform.Native.FormView.IEditDocCallback* callback, char* selectedText)
    {
        System.String str;
        if (selectedText != null)
        {
            str = new System.String(selectedText);
        }
        else
        {
            str = null;
        }
        System.Int32 result = GetEditDocFromHandle(( EditDocHandle* )((System.IntPtr)callback + 4)).DisplayEditComponentDlg(str);
        return result;
    }

    /// <summary>
    /// Reads the 32-bit value in the slot, widens it to an IntPtr and converts it back to a
    /// GCHandle; the explicit conversion is GCHandle.FromIntPtr. A slot zeroed by FreeEditDocHandle
    /// makes that conversion throw InvalidOperationException. A handle still holding null from
    /// AllocEditDocHandle yields null. A target of another type throws InvalidCastException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IEditDoc GetEditDocFromHandle(EditDocHandle* handle)
    {
        EvmeDex.Platform.Utility.IEditDoc result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IEditDoc )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Replaces the target of the existing GCHandle in place, so the slot value does not change.
    /// Callbacks that read this slot later see the new object, but copies made by CopyEditDocHandle
    /// hold their own handles and still point to the old target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe EditDocHandle* SetEditDocHandle(EditDocHandle* handle, EvmeDex.Platform.Utility.IEditDoc target)
    {
        EditDocHandle* result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        // If Free has already zeroed the slot, the conversion just above throws first, so Set
        // works only between Alloc and Free.
        gcHandle.Target = ( System.Object )target;
        result = handle;
        return result;
    }

    /// <summary>
    /// Frees the GCHandle and writes 0 to the slot. A later Get, Set or second Free then fails in
    /// the IntPtr conversion instead of touching a released handle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeEditDocHandle(EditDocHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Copy-constructor style. It allocates a fresh normal GCHandle on the source's current target
    /// and writes it into the destination slot. The two slots then own separate handles, each must
    /// be freed on its own, and freeing one leaves the other valid.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe EditDocHandle* CopyEditDocHandle(EditDocHandle* handle, EditDocHandle* source)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(source) )));
        System.IntPtr ptr2;
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        // GCHandle.Alloc with the default type makes a strong handle, so the target stays alive as
        // long as either slot holds it.
        ptr2 = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(gcHandle.Target);
        *( (System.Int32* )(handle) ) = ptr2.ToInt32();
        return handle;
    }

    /// <summary>
    /// Default-constructor style. It allocates a normal GCHandle with a null target and stores its
    /// 32-bit value in the slot. Get returns null until Set supplies a target, and Free must be
    /// called once to release the handle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe EditDocHandle* AllocEditDocHandle(EditDocHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// Document-window resolver, with the same conversion and failure cases as
    /// GetEditDocFromHandle, cast to the document-window interface.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsDocWin GetDocWin(DocWinHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsDocWin result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsDocWin )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Same free-and-zero step as FreeEditDocHandle, for document-window slots.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeDocWinHandle(DocWinHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Same copy behaviour as CopyEditDocHandle: the destination gets its own handle to the same
    /// target.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe DocWinHandle* CopyDocWinHandle(DocWinHandle* handle, DocWinHandle* source)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(source) )));
        System.IntPtr ptr2;
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        ptr2 = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(gcHandle.Target);
        *( (System.Int32* )(handle) ) = ptr2.ToInt32();
        return handle;
    }

    /// <summary>
    /// Same null-target allocation as AllocEditDocHandle. No setter for this slot type appears in
    /// this class.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe DocWinHandle* AllocDocWinHandle(DocWinHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// Resolves the app slot that every IHFApp callback reads at callback + 8.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsApp GetHotFormsApp(HotFormsAppHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsApp result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsApp )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Swaps the app target without reallocating the handle. Native structs that already hold this
    /// slot pick up the new object on their next callback, because each callback reads the slot
    /// afresh.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe HotFormsAppHandle* SetHotFormsApp(HotFormsAppHandle* handle, EvmeDex.Platform.Utility.IHotFormsApp target)
    {
        HotFormsAppHandle* result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Target = ( System.Object )target;
        result = handle;
        return result;
    }

    /// <summary>
    /// Frees the app handle and zeroes the slot; app callbacks made after this throw in the
    /// conversion.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHotFormsAppHandle(HotFormsAppHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Gives the destination slot its own strong handle to the same app object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe HotFormsAppHandle* CopyHotFormsAppHandle(HotFormsAppHandle* handle, HotFormsAppHandle* source)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(source) )));
        System.IntPtr ptr2;
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        ptr2 = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(gcHandle.Target);
        *( (System.Int32* )(handle) ) = ptr2.ToInt32();
        return handle;
    }

    /// <summary>
    /// Allocates an app slot with a null target; app callbacks fail until SetHotFormsApp has run.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe HotFormsAppHandle* AllocHotFormsAppHandle(HotFormsAppHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// Resolves the session slot that AppOpenViewer and AppNotifyDocClosed read at callback + 4.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsSession GetHotFormsSession(HotFormsSessionHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsSession result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsSession )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Replaces the session target in place, as the other Set helpers do.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe HotFormsSessionHandle* SetHotFormsSession(HotFormsSessionHandle* handle, EvmeDex.Platform.Utility.IHotFormsSession target)
    {
        HotFormsSessionHandle* result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Target = ( System.Object )target;
        result = handle;
        return result;
    }

    /// <summary>
    /// Frees the session handle and zeroes the slot.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHotFormsSessionHandle(HotFormsSessionHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Gives the destination its own handle to the same session object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe HotFormsSessionHandle* CopyHotFormsSessionHandle(HotFormsSessionHandle* handle, HotFormsSessionHandle* source)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(source) )));
        System.IntPtr ptr2;
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        ptr2 = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(gcHandle.Target);
        *( (System.Int32* )(handle) ) = ptr2.ToInt32();
        return handle;
    }

    /// <summary>
    /// Allocates a session slot with a null target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe HotFormsSessionHandle* AllocHotFormsSessionHandle(HotFormsSessionHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// Resolves the assembly slot that both assembly callbacks read at callback + 4.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IAssembly GetAssembly(AssemblyHandle* handle)
    {
        EvmeDex.Platform.Utility.IAssembly result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IAssembly )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Replaces the assembly target in place.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe AssemblyHandle* SetAssembly(AssemblyHandle* handle, EvmeDex.Platform.Utility.IAssembly target)
    {
        AssemblyHandle* result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Target = ( System.Object )target;
        result = handle;
        return result;
    }

    /// <summary>
    /// Frees the assembly handle and zeroes the slot.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeAssemblyHandle(AssemblyHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Gives the destination its own handle to the same assembly object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe AssemblyHandle* CopyAssemblyHandle(AssemblyHandle* handle, AssemblyHandle* source)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(source) )));
        System.IntPtr ptr2;
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        ptr2 = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(gcHandle.Target);
        *( (System.Int32* )(handle) ) = ptr2.ToInt32();
        return handle;
    }

    /// <summary>
    /// Allocates an assembly slot with a null target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe AssemblyHandle* AllocAssemblyHandle(AssemblyHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// The Read helpers repeat the matching Get conversions step for step, so both return the same
    /// target for the same slot and fail in the same cases.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IEditDoc ReadEditDoc(EditDocHandle* handle)
    {
        EvmeDex.Platform.Utility.IEditDoc result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IEditDoc )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Document-window read, identical to GetDocWin.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsDocWin ReadDocWin(DocWinHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsDocWin result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsDocWin )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// App read, identical to the app resolver used by the callbacks.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsApp ReadHotFormsApp(HotFormsAppHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsApp result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsApp )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Session read, identical to the session resolver.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IHotFormsSession ReadHotFormsSession(HotFormsSessionHandle* handle)
    {
        EvmeDex.Platform.Utility.IHotFormsSession result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IHotFormsSession )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Assembly read, identical to GetAssembly.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe EvmeDex.Platform.Utility.IAssembly ReadAssembly(AssemblyHandle* handle)
    {
        EvmeDex.Platform.Utility.IAssembly result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( EvmeDex.Platform.Utility.IAssembly )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Exception filter for native exceptions. The first pointer in _EXCEPTION_POINTERS is the
    /// exception record, whose first field is the exception code. Any code other than the one
    /// constant checked here returns 0, which tells the system to keep searching for a handler. A
    /// match records the exception and its context for the C++ runtime and calls terminate.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Assert, UnmanagedCode=true)]
    internal static unsafe System.Int32 FilterCppException(_EXCEPTION_POINTERS* pExPtrs)
    {
        // Reads pExPtrs as an Int32 to get the record address, which relies on 4-byte pointers
        // like the handle casts elsewhere.
        EHExceptionRecord* record = ( EHExceptionRecord* )(*( (System.Int32* )(pExPtrs) ));
        if (*( (System.Int32* )(record) ) != -529697949)
        {
            return (System.Int32) 0;
        }
        *( (System.Int32* )(__current_exception()) ) = ( System.Int32 )record;
        // The context-record pointer is the second pointer in _EXCEPTION_POINTERS, at byte offset
        // 4. It goes into the runtime's current-context slot next to the record stored just
        // before.
        System.Int32 context = *( ( System.Int32* )((System.IntPtr)pExPtrs + 4) );
        *( (System.Int32* )(__current_exception_context()) ) = context;
        // Under the C++ rules terminate does not return, so the return after it only satisfies the
        // signature.
        terminate();
        return (System.Int32) 0;
    }

    /// <summary>
    /// Used when cleanup after a failed load throws in turn. It keeps the original failure as
    /// innerException and the cleanup failure as nestedException, so neither is lost.
    /// </summary>
    internal static void ThrowNestedLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new d.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module " + "to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(System.String errorMessage)
    {
        throw new d.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// LoadCppModule calls this with the message currently held in the LanguageSupport error slot.
    /// </summary>
    internal static void ThrowModuleLoadExceptionWithInner(System.String errorMessage, System.Exception innerException)
    {
        throw new d.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Registers handler with the module uninitializer; SetUnloadRegistrationFailure uses it to
    /// attach OnUnloadEvent.
    /// </summary>
    internal static void AddUninitializerHandler(System.EventHandler handler)
    {
        d.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        return;
    }

    /// <summary>
    /// Builds a System.Guid from the native GUID layout: a 4-byte Data1, a 2-byte Data2 at offset
    /// 4, a 2-byte Data3 at offset 6, and eight single bytes at offsets 8 through 15. Each byte is
    /// read as an sbyte and cast to byte, which keeps the bit pattern; a stored 0xFF reads as -1
    /// and becomes 255.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Guid GuidFromPointer(_GUID* guid)
    {
        // Data1 is read as an Int32 and reinterpreted as a UInt32, so a stored 0x80000000 keeps
        // its value instead of becoming negative.
        System.UInt32 data1 = (System.UInt32) (*( (System.Int32* )(guid) ));
        System.UInt16 data2 = *( (System.UInt16* )((System.IntPtr)guid + 4) );
        System.UInt16 data3 = *( (System.UInt16* )((System.IntPtr)guid + 6) );
        System.Guid result = new System.Guid(data1, data2, data3, ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 8) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 9) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 10) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 11) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 12) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 13) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 14) )), ( System.Byte ) (*( (System.SByte* )((System.IntPtr)guid + 15) )));
        return result;
    }

    /// <summary>
    /// Reads __scrt_native_dllmain_reason and returns false for 0 and for 1, and true for any other
    /// value; for example, 2 gives true.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        System.UInt32 reason = __scrt_native_dllmain_reason;
        if (reason != 0)
        {
            if (reason != 1)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Ignores cookie, passes a boxed constant to GC.KeepAlive and returns 0 in every case.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Int32 KeepAliveSentinel(void* cookie)
    {
        System.GC.KeepAlive(2147483647);
        return (System.Int32) 0;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the test is (lp() &amp;&amp; !fp) || (lq() &amp;&amp;
    /// !fx &amp;&amp; startup state == 0). For example, if lp() is true and fp is false, the result
    /// is true and lq() is never called. If fp is true, the result depends on lq(), fx and the
    /// native startup state.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Security.SecuritySafeCritical]
    internal static bool IsStartupInProgress()
    {
        System.Int32 inProgress;
        if (lp() && !fp || lq() && !fx && (( int ) (__scrt_current_native_startup_state)) == 0)
        {
            inProgress = 1;
        }
        else
        {
            inProgress = 0;
        }
        return (System.Byte) inProgress != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool GetInitializationFlag()
    {
        return fn;
    }

    /// <summary>
    /// These reset helpers return the unload and startup bookkeeping to its starting values:
    /// counters and claim flags go to 0 or false, and the Progress fields go to NotStarted.
    /// </summary>
    internal static void ResetUnloadRegistrations()
    {
        UnloadRegistrations = 0;
    }

    internal static void ResetUnloadClaim()
    {
        UnloadClaimed = 0;
    }

    internal static void ResetInitializationFlag()
    {
        InitializationFlag = false;
    }

    internal static void ResetStartupProgress()
    {
        StartupProgress = d.Progress.NotStarted;
    }

    internal static void ResetRegistrationProgress()
    {
        RegistrationProgress = d.Progress.NotStarted;
    }

    internal static void ResetUnloadProgress()
    {
        UnloadProgress = d.Progress.NotStarted;
    }

    internal static void ResetShutdownProgress()
    {
        ShutdownProgress = d.Progress.NotStarted;
    }

    /// <summary>
    /// The LanguageSupport block is reinterpreted as an ErrorMessageHandle, so its first 4 bytes
    /// are the error-message slot that InitLanguageSupport allocated. This stores the
    /// default-appdomain failure text there, so the next GetLoadErrorMessage returns it, and then
    /// calls lt.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe void SetDefaultAppDomainFailure(d.LanguageSupport* support)
    {
        SetLoadErrorMessage(( ErrorMessageHandle* )support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        lt();
        return;
    }

    /// <summary>
    /// Stores the registration failure text in the same slot and attaches OnUnloadEvent to the
    /// module uninitializer, so the unload teardown can still run.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void SetUnloadRegistrationFailure(d.LanguageSupport* support)
    {
        SetLoadErrorMessage(( ErrorMessageHandle* )support, "The C++ module failed to load during registration for the unload events.\n");
        AddUninitializerHandler(new System.EventHandler(OnUnloadEvent));
        return;
    }

    /// <summary>
    /// Calls _app_exit_callback. OnUnloadEvent and ReleaseAfterFailure both use it, so they share
    /// one exit path.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
        return;
    }

    /// <summary>
    /// Runs _exit_callback and clears fp. Only when fu is set does it then run _cexit, mark the
    /// native startup state uninitialized and clear fu. It clears fx last, ignores cookie and
    /// returns 0. IsStartupInProgress reads fp, fx and the startup state, so after this call its
    /// answer depends on lp() and lq() alone.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe System.Int32 RunExitCallbacks(void* cookie)
    {
        _exit_callback();
        fp = false;
        if (fu)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            fu = false;
        }
        fx = false;
        return (System.Int32) 0;
    }

    /// <summary>
    /// Unload handler that does its teardown at most once. It needs UnloadRegistrations to be
    /// nonzero and must win the UnloadClaimed swap. The winner decrements fq, runs the app exit
    /// callback, and calls mk only when that decrement reached 0. For example, with fq at 2 the
    /// decrement leaves 1, the callback runs and mk is skipped.
    /// </summary>
    [System.Runtime.ConstrainedExecution.PrePrepareMethodAttribute()]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void OnUnloadEvent(System.Object sender, System.EventArgs e)
    {
        // Interlocked.Exchange returns the previous value, so only the caller that sees 0 goes on;
        // every later caller sees 1 and returns. The registration test runs first, so a handler
        // that finds UnloadRegistrations at 0 leaves the claim untouched.
        if ((UnloadRegistrations != 0) && (System.Threading.Interlocked.Exchange(ref UnloadClaimed, 1) == 0))
        {
            // The decrement happens before the callback, so the last-reference decision is fixed
            // before any exit code runs.
            bool lastReference = System.Threading.Interlocked.Decrement(ref fq) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                mk();
            }
        }
        return;
    }

    /// <summary>
    /// Undoes the fq increment from LoadCppModule after a load failure, using the same decrement,
    /// callback and mk sequence as OnUnloadEvent. Any exception raised here is rethrown wrapped
    /// together with the original failure, so the caller's ModuleLoadException is replaced by the
    /// nested one.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void ReleaseAfterFailure(d.LanguageSupport* support, System.Exception innerException)
    {
        try
        {
            bool lastReference;
            if (System.Threading.Interlocked.Decrement(ref fq) == 0)
            {
                lastReference = true;
            }
            else
            {
                lastReference = false;
            }
            RunAppExitCallback();
            if (lastReference)
            {
                mk();
            }
        }
        catch (System.Exception nestedException)
        {
            ThrowNestedLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedLoadException(innerException, null);
        }
        return;
    }

    /// <summary>
    /// Allocates the GCHandle error-message slot at the start of support. It must run before
    /// LoadCppModule or any failure setter writes through that slot, and ReleaseLanguageSupport
    /// must be called to match it.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe d.LanguageSupport* InitLanguageSupport(d.LanguageSupport* support)
    {
        AllocLoadErrorMessage(( ErrorMessageHandle* )support);
        return support;
    }

    /// <summary>
    /// Frees the message handle and zeroes the slot, so reading or setting the message afterwards
    /// throws in the conversion.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void ReleaseLanguageSupport(d.LanguageSupport* support)
    {
        FreeLoadErrorMessage(( ErrorMessageHandle* )support);
        return;
    }

    /// <summary>
    /// Load sequence: store the default failure text, take a reference on fq, then call mh. On any
    /// failure the reference is released through ReleaseAfterFailure. A ModuleLoadException is then
    /// thrown with whatever message the slot holds at that moment and the original exception
    /// inside.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void LoadCppModule(d.LanguageSupport* support)
    {
        bool referenced = false;
        // PrepareConstrainedRegions marks the try that follows as a constrained region, so the
        // runtime prepares its handlers in advance and they are less likely to fail for lack of
        // resources.
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetLoadErrorMessage(( ErrorMessageHandle* )support, "The C++ module failed to load.\n");
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and the referenced flag sit in the finally block of an empty try,
            // where a thread abort cannot cut in between them. That keeps referenced true exactly
            // when fq was incremented, which the catch blocks rely on so that they decrement only
            // once.
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref fq);
                referenced = true;
            }
            // If mh throws, fq has already been incremented, so the catch below has to undo it.
            mh(support);
        }
        catch (System.Exception ex)
        {
            // When referenced is false, the release is skipped so that a count this call never
            // raised is not decremented; for example, when SetLoadErrorMessage itself throws.
            if (referenced)
            {
                ReleaseAfterFailure(support, ex);
            }
            // If ReleaseAfterFailure throws, that nested exception leaves first and this
            // ModuleLoadException is never raised.
            ThrowModuleLoadExceptionWithInner(GetLoadErrorMessage(( ErrorMessageHandle* )support), ex);
        }
        catch
        {
            if (referenced)
            {
                ReleaseAfterFailure(support, null);
            }
            ThrowModuleLoadExceptionWithInner(GetLoadErrorMessage(( ErrorMessageHandle* )support), null);
        }
        return;
    }

    /// <summary>
    /// Returns the current error text, or null if nothing has been set since AllocLoadErrorMessage.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.String GetLoadErrorMessage(ErrorMessageHandle* handle)
    {
        System.String result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        result = ( System.String )gcHandle.Target;
        return result;
    }

    /// <summary>
    /// Replaces the message in place, so the last setter to run before a failure decides what
    /// LoadCppModule reports.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe ErrorMessageHandle* SetLoadErrorMessage(ErrorMessageHandle* handle, System.String target)
    {
        ErrorMessageHandle* result;
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Target = ( System.Object )target;
        result = handle;
        return result;
    }

    /// <summary>
    /// Frees the message handle and writes 0 to the slot; a second free throws in the conversion.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeLoadErrorMessage(ErrorMessageHandle* handle)
    {
        System.IntPtr ptr = new System.IntPtr(( void* )(*( (System.Int32* )(handle) )));
        System.Runtime.InteropServices.GCHandle gcHandle = ( System.Runtime.InteropServices.GCHandle )ptr;
        gcHandle.Free();
        *( (System.Int32* )(handle) ) = 0;
        return;
    }

    /// <summary>
    /// Allocates the message handle with a null target, so GetLoadErrorMessage returns null until a
    /// setter runs.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe ErrorMessageHandle* AllocLoadErrorMessage(ErrorMessageHandle* handle)
    {
        System.IntPtr ptr = ( System.IntPtr )System.Runtime.InteropServices.GCHandle.Alloc(null);
        *( (System.Int32* )(handle) ) = ptr.ToInt32();
        return handle;
    }

    /// <summary>
    /// Turns StoredHandle back into a GCHandle and returns that GCHandle boxed as a ValueType, not
    /// the object it refers to. Returns null when StoredHandle is null.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe System.ValueType GetStoredValue()
    {
        if (StoredHandle != null)
        {
            System.IntPtr ptr = new System.IntPtr(StoredHandle);
            System.ValueType valueType = ( System.ValueType )System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
            return valueType;
        }
        return null;
    }

    /// <summary>
    /// Clears StoredHandle before passing value to mw, so GetStoredValue returns null until
    /// StoredHandle is written again.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void SetStoredValue(System.Object value)
    {
        StoredHandle = null;
        mw(value);
        return;
    }

    /// <summary>
    /// Existence test based on mx(): true when mx() returns non-null, false otherwise.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static bool HasStoredValue()
    {
        System.Int32 hasValue;
        if (mx() == null)
        {
            hasValue = 0;
        }
        else
        {
            hasValue = 1;
        }
        return (System.Byte) hasValue != 0;
    }

    /// <summary>
    /// On the first call, or whenever HasStoredValue is false, a fresh object is stored and the
    /// count restarts at 0; the increment then makes it 1. Later calls just add one, so three calls
    /// in a row give 3.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void IncrementReference()
    {
        if (!HasStoredValue())
        {
            SetStoredValue(new System.Object());
            ReferenceCount = 0;
        }
        ReferenceCount++;
        return;
    }

    /// <summary>
    /// Subtracts one and calls my when the count reaches 0. For example, after two increments the
    /// second decrement triggers my.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void DecrementReference()
    {
        ReferenceCount--;
        if (ReferenceCount == 0)
        {
            my();
        }
        return;
    }

    /// <summary>
    /// Takes a reference and returns true only if a stored value exists afterwards. Both exit-list
    /// initializers check this before allocating.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static bool AcquireReference()
    {
        IncrementReference();
        return HasStoredValue();
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ReleaseReference()
    {
        DecrementReference();
        return;
    }

    /// <summary>
    /// Sets up an exit list when AcquireReference returns true. It allocates 128 bytes with
    /// Marshal.AllocHGlobal, stores the encoded address as both begin (gh) and end (gl) so the list
    /// starts empty, and sets gi to 32 entries. Returns 1 on that path; otherwise it returns 0 and
    /// leaves gh, gl and gi as they were.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe System.Int32 _initatexit_m()
    {
        bool expected = true;
        System.Int32 result = 0;
        if (AcquireReference() == expected)
        {
            // AllocHGlobal throws OutOfMemoryException instead of returning null when the block
            // cannot be allocated, so no null check follows.
            System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            gh = ( delegate*<void>* ) EncodePointer(ptr.ToPointer());
            gl = gh;
            gi = (System.UInt32) 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the app-domain exit-list fields, but it returns 1 in both branches. When
    /// AcquireReference returns false, the three list fields are left untouched.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe System.Int32 _initatexit_app_domain()
    {
        bool expected = true;
        if (AcquireReference() == expected)
        {
            System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = ( delegate*<void>* ) EncodePointer(ptr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = (System.UInt32) 32;
        }
        return (System.Int32) 1;
    }

    /// <summary>
    /// Handle of the module that defines d.ThisModule. Metadata tokens are resolved against this
    /// module.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        System.ModuleHandle handle = typeof(d.ThisModule).Module.ModuleHandle;
        return handle;
    }

    /// <summary>
    /// Treats the bits of methodToken as a metadata method token, resolves it in this module and
    /// returns the native entry point from RuntimeMethodHandle.GetFunctionPointer. A token that
    /// does not name a method in this module makes ResolveMethodHandle throw instead of returning a
    /// pointer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        System.IntPtr value;
        System.RuntimeMethodHandle handle;
        System.ModuleHandle moduleHandle = GetThisModuleHandle();
        // The cast through void* to Int32 keeps the low 32 bits of the pointer value, and those
        // bits are what ResolveMethodHandle receives as the token.
        handle = moduleHandle.ResolveMethodHandle((System.Int32)(void*)methodToken);
        value = handle.GetFunctionPointer();
        return (delegate*<void*>)value.ToPointer();
    }
    #endregion
}
