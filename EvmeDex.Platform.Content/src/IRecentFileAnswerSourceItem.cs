namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// Represents a file in the Recently Used section of the recent file system in the answer source hierarchy.
	/// </summary>
	public interface IRecentFileAnswerSourceItem : IFileAnswerSourceItem
	{
		/// <summary>
		/// Returns true if this file is configured to stay in the Recently Used list when other items are added to it.
		/// Returns false if the file is not configured to do so.
		/// </summary>
		bool IsPinned { get; set; }
	}
}
