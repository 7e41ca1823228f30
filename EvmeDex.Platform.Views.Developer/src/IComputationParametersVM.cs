using EvmeDex.Platform.Parser.Fields;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Provides the layer between the Condition Statement Ribbon Button and the Ribbon Gallery that shows 
    /// a parameter token when applicable. 
    /// </summary>
    public interface IComputationParametersVM<T> where T:Field
    {
        /// <summary>
        /// HasParameters is about presence and AreParametersValid about values. Both are meant to
        /// be read after ValidateParameters finishes.
        /// </summary>
        bool HasParameters { get; }
        bool AreParametersValid { get; }
        /// <summary>
        /// Parameters in the current field. 
        /// </summary>
        ObservableCollection<FieldComputationParameter<T>> Parameters { get; }
        /// <summary>
        /// The conditional field that is passed to this interface
        /// This field is referenced by parameters
        /// </summary>
        T SelectedField { get; set; }
        /// <summary>
        /// Refreshes the shown parameters for the given variable name.
        /// </summary>
        void UpdateParametersForView(string variableName);

        Task ValidateParameters();

        event EventHandler ParametersValuesChanged;
        /// <summary>
        /// Raises ParametersValuesChanged for listeners.
        /// </summary>
        void RaiseParametersValuesHaveChanged();

        /// <summary>
        /// Rebuilds the parameters from the given field.
        /// </summary>
        void UpdateFieldParametersForSelectedField(T field);
	}
}
