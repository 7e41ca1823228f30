/*
 * Declares calls on a document window: refreshing its title, toolbar, status and field info,
 * jumping to a variable, condition or wizard, and editing a component.
 */
namespace EvmeDex.Platform.Utility
{
    public interface IHotFormsDocWin
    {
        nint GetHwndOwner();
        void InvalidateTitle();
        void InvalidateToolbar();
        void UpdateStatusText(string text);
        void UpdateCoordinates(string sx, string sy);
        void UpdateFieldInfo();
        bool Apply();
        void GoToVariable();
        void GoToCondition();
        void GoToWizard();
        void EditComponent();
    }
}
