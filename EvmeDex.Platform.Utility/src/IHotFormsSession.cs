/*
 * Declares a session that creates and opens documents, hands them back through out parameters with
 * a bool result, and creates, tests and destroys viewers by window handle. It also covers printer
 * choice and print settings, modal dialog bracketing and message filtering. SetEvmeDexAsmCallbacks
 * and SetAppCallbacks hand it the IAssembly and IHotFormsApp implementations it calls back into.
 * GetDoc maps a native document handle to its managed IHotFormsDocument, and NotifyDocClosed takes
 * the same kind of handle.
 */
using System;

namespace EvmeDex.Platform.Utility
{
    public interface IHotFormsSession
    {
        bool IsValid(IHotFormsDocument doc);
        bool IsOpen(string filename, out IHotFormsDocument doc);
        bool GetOpenInfo(out string initialDir);
        bool New(out IHotFormsDocument doc, bool isPDF, out string errmsg);
        bool Open(out IHotFormsDocument doc, string filename, out string errmsg);
        /// <summary>
        /// OpenEx takes a template name and a separate temporary file name; Open2 differs from Open
        /// by having no error-message out parameter.
        /// </summary>
        bool OpenEx(out IHotFormsDocument doc, string tmplfilename, string tempfilename, out string errmsg);
        bool Open2(out IHotFormsDocument doc, string filename);
        IHotFormsViewer CreateViewer(uint style, int x, int y, int w, int h, nint hwndParent);
        bool DestroyViewer(IHotFormsViewer viewer);
        bool IsViewer(nint hwnd);
        bool IsViewer(nint hwnd, out IHotFormsViewer viewer);
        bool RemoveTempFiles();
        bool SetCurrentPrinter(string pname);
        bool GetCurrentPrinter(out string pname);
        bool GetDefaultAppViewerRect(out int x, out int y, out int w, out int h);
        /// <summary>
        /// Takes the fields of a Win32 MSG unpacked as separate arguments (window, message, wParam,
        /// lParam, point and time), along with the viewer control's handle.
        /// </summary>
        bool IsViewerMessage(nint hwndCtrl, nint hwnd, int message, nint wParam, nint lParam, int pt_x, int pt_y, int time);
        bool GetPrevTitle(int i, bool abbrev, out string title);
        bool OnWinIniChange(string lpszSectionName);
        bool NotifyOptionsChange();
        bool FillCtrlFinish();
        bool FillCtrlFinishWithoutChecks();
        void FillCtrlClose();
        void FillCtrlDestroy();
        /// <summary>
        /// Begin and end calls that each take the owner window handle.
        /// </summary>
        bool BeginModalDialogBox(nint hwndOwner);
        bool EndModalDialogBox(nint hwndOwner);
        bool CloseOvflOptDlg();
        bool InitPrinting(nint hwndOwner);
        bool Recovery(nint hwndOwner);
        bool OnCommand(int id);
        bool EditColorsDlg(nint hwndOwner);
        /// <summary>
        /// Each setter returns a bool, and paper size and source can be given either as an Int16
        /// code or as text.
        /// </summary>
        bool SetPrintMode(bool form, bool data);
        bool SetPrintCopies(int copies);
        bool SetPrintDuplex();
        bool SetPrintPaperSize(Int16 psize);
        bool SetPrintPaperSizeText(string psize);
        bool SetPrintPaperSource(Int16 psrc);
        bool SetPrintPaperSourceText(string psrc);
        bool PrintCurrentDoc(bool showDlg);
        bool SetEvmeDexAsmCallbacks(IAssembly pasmdoc);
        bool SetAppCallbacks(IHotFormsApp papp);
        IHotFormsDocument GetDoc(nint nativeDoc);
        void NotifyDocClosed(nint nativeDoc);
    }
}
