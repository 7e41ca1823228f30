/*
 * Declares the host application's callbacks. Window handles are passed as nint, and native
 * structures such as the file-dialog struct and a helper result are passed as raw nint pointers,
 * as the inline comments mark. Repetition calls all take a template path, a variable name and an
 * index. Some calls are declared in pairs, such as StartSpellCheck and EndSpellCheck,
 * CreateTextGrid and DestroyTextGrid, and the disable and enable modeless notices; the interface
 * itself does not enforce their order.
 */
namespace EvmeDex.Platform.Utility
{
    public interface IHotFormsApp
    {
        nint GetHwndOwner();

        /// <summary>
        /// The struct arrives only as an nint, so the caller owns its native memory and must keep
        /// it valid for the length of the call.
        /// </summary>
        bool GetOpenFileNameW(/*LPOPENFILENAMEW*/ nint lpof);
        bool GetSaveFileNameW(/*LPOPENFILENAMEW*/ nint lpof);

        void PreOpen(string filePath, out bool isTpl, out string warnMsg);
        bool Open(string filename);
        bool OpenViewer(IHotFormsDocument pdoc);
        void CloseViewer(nint hwndCtrl);
        nint GetCurrentViewer();
        void SetCurrentViewer(nint hwndCtrl);
        void CondRestore(nint hwndCtrl);
        void UpdateTitle(nint hwndCtrl, string shorttitle, string longtitle);
        void UpdateCoordinates(string sx, string sy);
        void ShowHelpContents();
        void ShowHelpTopic(int helpid);
        void ShowPopupHelp(nint hDlg, uint[] helptable, int ctrlid);
        void CloseSplashScreen();
        bool StartSpellCheck(nint hwndOwner);
        bool SpellCheckText(nint hwndOwner, string text, bool multiline, nint /*HELPER_RESULT* */ result);
        void EndSpellCheck();
        bool IsInstantUpdateOn();
        bool IsInterviewTabVisible();
        bool IsDocumentTabActive();
        bool GoToAnswerInInterview(string tmplFilePath, string varName, int index);
        bool InsertRepetition(string tmplFilePath, string varName, int index);
        bool DeleteRepetition(string tmplFilePath, string varName, int index);
        bool MoveRepetitionUp(string tmplFilePath, string varName, int index);
        bool MoveRepetitionDown(string tmplFilePath, string varName, int index);
        nint /*HELPER_TEXTGRID*/ CreateTextGrid();
        void DestroyTextGrid(nint /*HELPER_TEXTGRID*/ pgrid);
        void NotifyDisableModeless(nint hwndOwner);
        void NotifyEnableModeless(nint hwndOwner);
        void NotifyDocClosed(IHotFormsDocument pdoc);
    }
}
