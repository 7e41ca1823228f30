namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Represents a group of related preferences in the UI.
	/// </summary>
	public enum PreferenceClass
	{
		General = 0,
		Interview = 1,
		Assembly = 2,
		HiddenData = 3,
		Server = 4,
		AnswerUpload = 5,
		Miscellaneous = 6
	}
}
