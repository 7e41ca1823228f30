using System;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// Represents a file system directory in the answer source hierarchy.
	/// </summary>
	public interface IFolderAnswerSourceItem : IAnswerSourceItem
	{
		/// <summary>
		/// The children of this folder.
		/// </summary>
		ObservableCollection<IAnswerSourceItem> ChildItems { get; }
		/// <summary>
		/// The last modified date and time of this folder.
		/// </summary>
		DateTime LastModifiedDateTime { get; set; }
	}
}
