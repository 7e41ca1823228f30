/*
 * Life cycle contract for a field editor node. It covers activation state, asynchronous
 * initialisation, updates, writing to and loading from a Field, clearing advanced mode and
 * choices, and reacting to navigation outside the field.
 */
using EvmeDex.Platform.Parser.Fields;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IFieldEditorNodeVM
    {
        void Activate();
        void Deactivate();
        bool IsActive { get; }
        Task Initialize();
        void Update();
        void PersistField(Field field);
        void ClearAdvancedMode();
        Task OnClearAllChoices();
        bool GetInReplaceMode();
        void OnNavigationOutsideField();

        void OnLoadedPropertiesFromField(Field field);
    }
}
