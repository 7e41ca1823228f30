/*
 * Tests the Lang module through pairs of calls: an Extract method turns an example string into a
 * format, and the matching Format method applies that format to a value. Date examples are
 * formatted against one fixed date and number examples against given values. Where a language's
 * LangInfo is passed, it supplies words and date order. Other tests cover date parsing and
 * language code lookups.
 */
using System;
using EvmeDex.Platform.Language;
using Xunit;

namespace EvmeDex.Tests.Language
{
	public class LangTests
	{
		/// <summary>
		/// The fixed date every date example is applied to.
		/// </summary>
		private static readonly DateTime? s_date = new DateTime(2024, 3, 15);

		private static string FormatDateLike(string example)
		{
			// The int ExtractDateFormat reports is passed unchanged into FormatDate.
			Assert.True(Lang.ExtractDateFormat(example, out string format, null, out int info));
			Lang.FormatDate(format, s_date, out string result, null, info);
			return result;
		}

		/// <summary>
		/// Example: "6/3/90" is read as month, day, two-digit year, so the fixed date prints as
		/// "3/15/24". A pattern such as "d Mmmm yyyy" works as well as an example.
		/// </summary>
		[Theory]
		[InlineData("June 3, 1990", "March 15, 2024")]
		[InlineData("03 JUN 90", "15 MAR 24")]
		[InlineData("6/3/90", "3/15/24")]
		[InlineData("06/03/1990", "03/15/2024")]
		[InlineData("3rd day of June, 1990", "15th day of March, 2024")]
		[InlineData("Third day of June, 1990", "Fifteenth day of March, 2024")]
		[InlineData("Sunday, June 3, 1990", "Friday, March 15, 2024")]
		[InlineData("d Mmmm yyyy", "15 March 2024")]
		public void DateFormats_AreExamplesOfTheExampleDate_OrPatterns(string example, string expected)
		{
			Assert.Equal(expected, FormatDateLike(example));
		}

		[Fact]
		public void DateFormat_WithoutADatePart_IsRefused()
		{
			Assert.False(Lang.ExtractDateFormat("no date here", out _, null, out _));
			Assert.False(Lang.ExtractDateFormat("", out _, null, out _));
		}

		[Fact]
		public void DecodeDate_ReadsNamesAndNumbers_AndRejectsImpossibleDates()
		{
			DateTime? date = null;
			Assert.True(Lang.DecodeDate("June 3, 1990", null, ref date, null));
			Assert.Equal(new DateTime(1990, 6, 3), date);

			// With the format "d/m/yyyy", "3/6/1990" is the 3rd of June.
			Assert.True(Lang.DecodeDate("3/6/1990", null, ref date, "d/m/yyyy"));
			Assert.Equal(new DateTime(1990, 6, 3), date);

			// The 31st of February and the year 0999 are refused, and date keeps the value from
			// the last successful call.
			Assert.False(Lang.DecodeDate("31/2/2020", null, ref date, "d/m/yyyy"));
			Assert.False(Lang.DecodeDate("1/1/0999", null, ref date, "d/m/yyyy"));
			Assert.Equal(new DateTime(1990, 6, 3), date);
		}

		/// <summary>
		/// Examples: "9999" drops the decimals, so 1234.5 becomes "1235"; "09" pads 7 to "07";
		/// "9.9" rounds 2.25 to "2.3"; "IX" writes 1990 as "MCMXC".
		/// </summary>
		[Theory]
		[InlineData("9,999.00", 1234.5, "1,234.50")]
		[InlineData("9999", 1234.5, "1235")]
		[InlineData("09", 7, "07")]
		[InlineData("9.9", 2.25, "2.3")]
		[InlineData("+9", 3, "+3")]
		[InlineData("9%", 0.25, "25%")]
		[InlineData("IX", 1990, "MCMXC")]
		[InlineData("ix", 14, "xiv")]
		[InlineData("9th", 22, "22nd")]
		public void NumberFormats_AreExamplesOfNine(string example, double value, string expected)
		{
			NumberFormatFlags flags = 0;
			int gender = 0;
			Assert.True(Lang.ExtractNumberFormat(example, out string format, ref flags, null, ref gender));
			// The two '\0' separator arguments keep the format's own separators; the next test
			// passes '.' and ',' instead.
			Lang.FormatNumber(format, value, out string result, null, gender, '\0', '\0');
			Assert.Equal(expected, result);
		}

		[Fact]
		public void NumberFormat_FlagsTellWhatTheExampleShows_AndSeparatorsCanBeChosen()
		{
			NumberFormatFlags flags = 0;
			int gender = 0;
			Assert.True(Lang.ExtractNumberFormat("9,999.00", out string format, ref flags, null, ref gender));
			// For "9,999.00" only NF_COMMA is set.
			Assert.Equal(NumberFormatFlags.NF_COMMA, flags);
			Lang.FormatNumber(format, 1234.5, out string result, null, 0, '.', ',');
			Assert.Equal("1.234,50", result);

			Assert.True(Lang.ExtractNumberFormat("9999", out _, ref flags, null, ref gender));
			// The second call replaces the flags rather than adding to them: NF_COMMA from the
			// first call is gone.
			Assert.Equal(NumberFormatFlags.NF_GT_1000 | NumberFormatFlags.NF_ZERO_DEC, flags);

			Assert.False(Lang.ExtractNumberFormat("LIKE THIS", out _, ref flags, null, ref gender));
		}

		[Fact]
		public void LanguageIds_ReadNewAndOldCodes()
		{
			// GetLanguage takes an old code in any case and a culture name; an unknown culture
			// gives noLanguage.
			Assert.Equal(LanguageCode.enu, Lang.GetLanguage("ENU"));
			Assert.Equal(LanguageCode.eng, Lang.GetLanguage("en-gb"));
			Assert.Equal(LanguageCode.noLanguage, Lang.GetLanguage("xx-YY"));
			Assert.Equal("fr-FR", Lang.GetLangID(LanguageCode.fra));
			Assert.Equal("SVE", Lang.GetOldLangID(LanguageCode.sve));
			Assert.True(Lang.IsOldLanguageCode("nld"));
			Assert.False(Lang.IsOldLanguageCode("nl-NL"));
		}
	
		/// <summary>
		/// Examples: the example's capitals carry into the words, so "NINTH" gives "TWENTY-SECOND".
		/// The eng entry puts "and" before the tens, unlike enu. The Swedish words come out joined.
		/// </summary>
		[Theory]
		[InlineData(LanguageCode.enu, "Nine", 1234, "One thousand two hundred thirty-four")]
		[InlineData(LanguageCode.eng, "nine", 1234, "one thousand two hundred and thirty-four")]
		[InlineData(LanguageCode.enu, "NINTH", 22, "TWENTY-SECOND")]
		[InlineData(LanguageCode.enu, "Nine Thousand", 2005, "Two Thousand Five")]
		[InlineData(LanguageCode.enu, "NONE", 0, "NONE")]
		[InlineData(LanguageCode.fra, "neuf", 21000000, "vingt et un millions")]
		[InlineData(LanguageCode.sve, "nio tusen", 2005, "tvåtusenfem")]
		public void NumbersInWords_ComeFromTheLanguageModule(LanguageCode language, string example, double value, string expected)
		{
			LangInfo langInfo = Lang.GetLangInfo(language);
			NumberFormatFlags flags = 0;
			int gender = 0;
			Assert.True(Lang.ExtractNumberFormat(example, out string format, ref flags, langInfo, ref gender));
			Lang.FormatNumber(format, value, out string result, langInfo, gender, '\0', '\0');
			Assert.Equal(expected, result);
		}

		[Fact]
		public void LanguageInfo_GivesTheLanguagesDateOrderAndSeparators()
		{
			LangInfo uk = Lang.GetLangInfo(LanguageCode.eng);
			DateTime? date = null;
			// The same digits decode by the language's order: UK "3/6/1990" and US "6/3/1990" are
			// both 3 June 1990.
			Assert.True(Lang.DecodeDate("3/6/1990", uk, ref date, null));
			Assert.Equal(new DateTime(1990, 6, 3), date);
			Assert.True(Lang.DecodeDate("6/3/1990", Lang.GetLangInfo(LanguageCode.enu), ref date, null));
			Assert.Equal(new DateTime(1990, 6, 3), date);

			LangInfo french = Lang.GetLangInfo(LanguageCode.fra);
			Lang.FormatDate("d mmmm yyyy", new DateTime(1990, 6, 3), out string frenchDate, french, 0);
			Assert.Equal("3 juin 1990", frenchDate);

			// jpn has no LangInfo.
			Assert.Null(Lang.GetLangInfo(LanguageCode.jpn));
			Assert.False(Lang.TryGetLangInfo("not a language", out _, out _));
			// A culture name with no LanguageCode of its own still yields a LangInfo, with the
			// code noLanguage and the culture name as its _id.
			Assert.True(Lang.TryGetLangInfo("en-AU", out LanguageCode custom, out LangInfo australian));
			Assert.Equal(LanguageCode.noLanguage, custom);
			Assert.Equal("en-AU", australian._id);
		}
}
}
