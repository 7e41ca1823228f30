namespace EvmeDex.Platform.Content
{
	/// <summary>
	/// A callback that is invoked for a library item, together with caller-supplied state.
	/// </summary>
	public delegate bool LibraryItemVisitor(LibraryItem libraryItem, object userState);
}
