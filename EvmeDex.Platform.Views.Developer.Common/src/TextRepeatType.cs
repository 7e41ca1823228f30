namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Says whether text repeats not at all, as standard or as a table; IRepeatFieldModelHelper
	/// takes it.
	/// </summary>
	public enum TextRepeatType
	{
		None,
		Standard,
		Table
	}
}
