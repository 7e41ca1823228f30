namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// Units of length for measurements (Util.StrToUnit, Util.GetUnitName); PtBare is points written without a unit.
	/// </summary>
	public enum Unit
	{
		Inch,
		Pt,
		Pica,
		Mm,
		Mil,
		Cm,
		PtBare
	}
}
