/*
 * Contract for an editor that combines comparison and expression editors. It has a visibility flag
 * for each, validation state with its change events, and a step that creates missing components.
 */
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public interface ICompositeExpressionEditorVM
    {
        bool IsComparisonEditorVisible { get; }
        bool IsExpressionEditorVisible { get; }

        bool HasNoErrors { get; }
        bool IsValidationPending { get; }

        void Validate();
        event EventHandler IsValidationPendingChanged;
        Task CreateMissingComponents();

        event EventHandler OnHasErrorUpdated;
    }
}
