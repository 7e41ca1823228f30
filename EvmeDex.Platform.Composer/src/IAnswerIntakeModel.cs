using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Composer
{
	/// <summary>
	/// The model of an answer intake template (.hdint): a template with no text of its own whose
	/// interview component, in its component file, is edited in the component studio.
	/// </summary>
	internal interface IAnswerIntakeModel : ITemplateModel
	{
	}
}
