/*
 * Field editor node that holds child editors per option value and activates the child for a given
 * option.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IFieldEditorBranchVM<TOption> : IFieldEditorNodeVM
    {
        void AddChildFieldEditor(TOption option, IFieldEditorNodeVM fieldEditorNodeVM);
        void ActivateChild(TOption option);
    }
}
