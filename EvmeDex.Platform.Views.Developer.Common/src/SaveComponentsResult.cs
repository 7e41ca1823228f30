namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Gives the three outcomes of saving components: save, don't save or cancel.
	/// </summary>
	public enum SaveComponentsResult
	{
		Save,
		DontSave,
		Cancel
	}
}
