using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Repository access for repeat fields, on top of the variable field helper. Both
    /// CreateOrUpdate methods take the full repeated variable list, so calling one again with the
    /// same name is meant to bring the existing component in line rather than add a second one.
    /// FindDialogFromEffectiveRepository returns null when no dialog of that name is found.
    /// </summary>
    public interface IRepeatFieldRepositoryHelper :
        IVariableFieldRepositoryHelper
    {
        #region methods
        /// <summary>
        /// This returns the name and component type of a suggested component we can
        /// use to display the text from a repeated list.  If the suggestedVars passed in
        /// are from the same dialog, or the same repeat, and a component (that isn't currently in use
        /// by another repeated list) exists with those variables in the correct order, it suggests that
        /// component to re-use (a dialog, datasource, or subdocument)
        /// </summary>
        Task<Component> CalculateSuggestedRepeatComponentAsync(IEnumerable<string> suggestedVars);

        /// <summary>
        /// Creates a DataSource or Dialog component with the given name and repeatedVariables (in
        /// addition to the standard id_text column)
        /// </summary>
        void CreateOrUpdateDialog(string name, ObservableCollection<RepeatedVariableItem> repeatedVariables);

        /// <summary>
        /// Creates a DataSource or Dialog component with the given name and repeatedVariables (in
        /// addition to the standard id_text column)
        /// </summary>
        void CreateOrUpdateDatabaseSource(string name, ObservableCollection<RepeatedVariableItem> repeatedVariables);
        /// <summary>
        /// Finds a dialog from the list taken from the effective repository context
        /// </summary>
        Dialog? FindDialogFromEffectiveRepository(string name);

        /// <summary>
        /// Gets a usage name for a new repeat component, starting with "myrpt" or "myrptsrc"
        /// </summary>
        string GetDefaultName(CompType compType);

        /// <summary>
        /// Gets a list of dialogs from the effective repository context, asynchronously.
        /// </summary>
        Task<IEnumerable<IComponentDescriptor>> GetRepeatedDialogsAsync();
        #endregion
    }
}
