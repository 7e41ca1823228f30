/*
 * Adds a template validity flag to the template creator contract.
 */
namespace EvmeDex.Platform.Views.Developer
{
	public interface ITemplateSelectorVM : ITemplateCreatorVM
	{
		#region Properties

		bool IsValidTemplate { get; }
		#endregion

	}
}
