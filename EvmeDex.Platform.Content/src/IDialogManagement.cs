using System.Threading.Tasks;

namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// Provides access to information and settings related to dialogs in a template.
	/// </summary>
	public interface IDialogManagement
	{
		/// <summary>
		/// Gets and returns a list of dialogs in the template that are configured to repeat their data.
		/// </summary>
		/// <param name="constraints">Supported query constraints are: Offset, Count, SortFields.</param>
		Task<IQueryResult<IComponentDescriptor>> GetRepeatedDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints);

		/// <summary>
		/// Gets and returns a list of dialogs in the template that can be linked to and used to supply data for interview questions.
		/// </summary>
		/// <param name="constraints">Supported query constraints are: Offset, Count, SortFields.</param>
		Task<IQueryResult<IComponentDescriptor>> GetLinkableDialogsAsync(IQueryConstraints<IComponentDescriptor> constraints);
		
		/// <summary>
		/// Gets and returns the descriptor of the dialog to which the specified interview question is linked. If the specified interview question item is not associated with a linked dialog then no descriptor is returned.
		/// </summary>
		Task<IComponentDescriptor> GetVariableLinkedDialogAsync(string dialogItemName);

		/// <summary>
		/// Gets and returns the descriptor of the dialog to which the specified interview question is linked. If the specified interview question item is not associated with a linked dialog then no descriptor is returned.
		/// </summary>
		IComponentDescriptor GetVariableLinkedDialog(string dialogItemName);

		/// <summary>
		/// Sets the dialog to which the specified interview question is linked.
		/// </summary>
		Task<bool> SetVariableLinkedDialogAsync(string dialogItemName, string dialogName);
	}
}
