/*
 * Keeps the parameter list of a ComputationField in step with the parameters edited in this view
 * model. SetFieldParameters loads the editor from the selected field, and
 * UpdateFieldParametersForSelectedField writes the edited expressions back into a given field.
 */
using System;
using System.Linq;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
    public class PlaceholderComputationParametersVM : ComputationParametersVM<ComputationField>
    {
        #region constructors

        public PlaceholderComputationParametersVM(IFieldPropertyGovernor fieldPropertyGovernor,
            IFieldEditorRepositoryHelper repositoryHelper,
            WritableTrimmedStringFieldProperty<IVariableField> variableName,
            IDialogService dialogService, IEventAggregator eventAggregator)
            : base(fieldPropertyGovernor, repositoryHelper, variableName, dialogService, eventAggregator)
        {
        }

        #endregion

        #region methods

        protected override void SetFieldParameters()
        {
            FieldParameters = SelectedField.Parameters;
        }

        public override void UpdateFieldParametersForSelectedField(ComputationField field)
        {
            if (field == null)
            {
                return;
            }

            // When the editor has no parameters, any parameters left on the field are removed and
            // nothing else is written.
            if (!HasParameters && field.Parameters.Count > 0)
            {
                field.Parameters.Clear();
                return;
            }

            // With equal counts, only positions whose expression differs are overwritten; for
            // example, editor [a, c] against field [a, b] replaces only index 1.
            if (Parameters.Count == field.Parameters.Count)
            {
                // Just update the parameters.
                for (int i = 0; i < Parameters.Count; ++i)
                {
                    if (field.Parameters[i] != Parameters[i].Expression)
                    {
                        field.Parameters[i] = Parameters[i].Expression;
                    }
                }
            }
            else
            {
                // Any count mismatch rebuilds the field's list from scratch in editor order; for
                // example, editor [a] and field [a, b] leave the field as [a].
                field.Parameters.Clear();
                foreach (FieldComputationParameter<ComputationField> parm in Parameters)
                {
                    field.Parameters.Add(parm.Expression);
                }
            }
        }

        #endregion
    }
}
