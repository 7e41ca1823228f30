namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// Represents an answer file in the answer source hierarchy.
	/// </summary>
	public interface IFileAnswerSourceItem : IAnswerSourceItem
	{
	}
}
