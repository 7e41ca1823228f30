namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Keys by which item lists can be sorted.
	/// </summary>
	public enum SortOption
	{
		Title,
		Type,
		Status,
		FileName,
		RecentlyModified,
		Name,
		// Author's template list: the file name with its path relative to the workspace.
		FileNameRelativePath
	}
}
