/*
 * Declares a viewer window that belongs to a session, shows a current document and exposes command
 * status and dispatch by integer id. It also offers navigation to field locations and variables,
 * text dropping at coordinates, and overflow checks that run before saving. SetDocWin attaches an
 * IHotFormsDocWin for the viewer to call back into.
 */
namespace EvmeDex.Platform.Utility
{
    public interface IHotFormsViewer
    {
        IHotFormsSession Session { get; }
        nint GetHwnd();
        bool GetCurrentDoc(out IHotFormsDocument doc);
        bool OpenDoc(string filename);
        bool Open(IHotFormsDocument pdoc);
        bool Close();
        bool GetCmdStatus(int id, out bool isEnabled, out bool isChecked);
        void SendCmd(int id);
        void PostCmd(int id);
        bool GetStatusText(out string text);
        bool GetTitle(out string title);
        bool GotoFieldLocation(IHotFormsDocument pdoc, string location, int offset);
        bool MayGotoFirstField(IHotFormsDocument pdoc, string varName, int index);
        bool GotoFirstField(IHotFormsDocument pdoc, string varName, int index);
        bool MayDropText(int x, int y);
        bool DropText(int x, int y, string text);
        /// <summary>
        /// asked and forceAdm are passed by ref, so the call can both read and update the caller's
        /// flags.
        /// </summary>
        bool CheckOverflowDecision(IHotFormsDocument pdoc, string filename, HF_CONVERT convOpt, ref bool asked, ref bool forceAdm);
        bool CheckOverflowDecision2(IHotFormsDocument pdoc);
        bool CheckOverflowDecisionForAddendum(IHotFormsDocument pdoc, ref bool forceAdm, ref bool fillable);
        bool CheckOverflow(IHotFormsDocument pdoc);
        bool NotifyInstantUpdateSwitchedOn();
        bool MayUpdateViewer();
        bool SetDocWin(IHotFormsDocWin pdocwin);
        IHotFormsFieldInfo FieldInfo { get; }
        void UpdateFieldInfo();
    }
}
