using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// interface used in the developer studio to connect the conditional statement ribbon 
    /// selection to the component repository for fast lookup. 
    /// </summary>
    public interface IComputationVariableParameterWatcher
    {
        /// <summary>
        /// Repository used to look up the variables of the parameters.
        /// </summary>
        IComponentRepositoryContext ComponentRepository { get; set; }
        void RaiseParametersValuesHaveChanged();
    }
}
