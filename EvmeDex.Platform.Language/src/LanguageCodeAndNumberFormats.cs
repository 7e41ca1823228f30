/*
 * Declares the language codes, internal numbering styles and combinable number-format flags for
 * this namespace.
 */
namespace EvmeDex.Platform.Language
{
	public enum LanguageCode
	{
		enu, eng, deu, dea, des, fra, esn, nld, ita, nor, sve, ara, ptb, csy, are, chs,
		dan, jpn, plk, rus, tha, zhh, bel, eti, lth, lvi, noLanguage
	}
	internal enum NumFormat
	{ 
		/// <summary>
		/// Numbering starts at 1, so members run 1 through 21 and none equals the default 0.
		/// </summary>
		globalFormat=1, cardinalFormat, binaryFormat, octalFormat, loHexFormat, hiHexFormat, 
		remainderFormat, divisorFormat, ordinalFormat, decWOZeroesFormat, decWZeroesFormat, 
		decDashFormat, alphaCardinalFormat, alphaRemainderFormat, alphaOrdinalFormat, 
		romanFormat, abcFormat, bracketFormat, minusFormat, plusMinusFormat, alphaMinusFormat
	}
	[System.Flags]
	public enum NumberFormatFlags
	{
		/// <summary>
		/// Each value is a distinct power of two, so flags combine: NF_COMMA | NF_PERCENT equals 9.
		/// </summary>
		NF_COMMA = 1,
		NF_PLUS = 2,
		NF_ZERO_DEC = 4,
		NF_PERCENT = 8,
		NF_GT_1000 = 16
	}
}
