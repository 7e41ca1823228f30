namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Used to specify the version of EvmeDex for which a template or library should be saved.
	/// </summary>
	public enum SaveAsVersion
	{
		/// <summary>
		/// latest version, don't change anything
		/// </summary>
		CURRENT = 0,
		/// <summary>
		/// Save for EvmeDex 2009 and earlier
		/// </summary>
		EVMEDEX2009 = 4,
		/// <summary>
		/// Save for EvmeDex 11
		/// </summary>
		EVMEDEX11 = 5,
		/// <summary>
		/// Save for EvmeDex 12
		/// </summary>
		EVMEDEX12 = 6
	}
}
