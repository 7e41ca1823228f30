/*
 * Contract for a comparison editor's view model. It covers validation state with a pending flag
 * and its change event, an error-update event, computation parameters for a BranchExpressionField,
 * and an asynchronous step that creates missing components.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IComparisonEditorVM
    {
        Task CreateMissingComponents();

        bool HasNoErrors { get;}

        IComputationParametersVM<BranchExpressionField> ComputationParametersViewModel { get; }

        bool IsValidationPending { get; }

        void Validate();

        event EventHandler IsValidationPendingChanged;

        event ComponentSelectionValidationEvent OnHasErrorUpdated;
    }
}
