/*
 * Builds LangInfo objects. GetLangInfo connects a language module's delegates to a new LangInfo.
 * Through those delegates it then loads the word lists, day ordinals, separators and fixed
 * strings, and it sets the date order, default date formats and country number. TryGetLangInfo
 * maps an ID, an old ID or another specific culture name to a LangInfo. A custom culture gets the
 * words of a supported language of the same tongue, with its own name and separators. EnsureValid
 * puts the default language's info in place of a null or invalid one.
 */
using System;
using System.Globalization;
using System.Linq;

namespace EvmeDex.Platform.Language
{
	public static partial class Lang
	{
		/// <summary>The languages whose words and numbers this assembly knows (LangEng, LangFra, LangNld, LangSve).</summary>
		public static LanguageCode[] GetSupportedLanguages()
		{
			// TryGetLangInfo searches this list in order, so enu comes before eng: an "en-AU"
			// culture takes US English words and its month-first date order.
			return new[] { LanguageCode.enu, LanguageCode.eng, LanguageCode.fra, LanguageCode.nld, LanguageCode.sve };
		}

		/// <summary>
		/// A new LangInfo for the language, filled from its language module; for noLanguage the
		/// default language's. Null for a language that is not supported.
		/// </summary>
		public static LangInfo GetLangInfo(LanguageCode code)
		{
			// noLanguage is resolved before the switch, so it gets the module of the default
			// language.
			if (code == LanguageCode.noLanguage)
				code = GetDefLang();
			LangInfo li = new LangInfo();
			switch (code)
			{
				// enu and eng share the LangEng module; only the date settings and country number
				// set below tell them apart.
				case LanguageCode.enu:
				case LanguageCode.eng:
					li._lpfnLoadString = LangEng.LoadString;
					li._lpfnDecodeCardinal = LangEng.DecodeCardinal;
					li._lpfnEncodeCardinal = LangEng.EncodeCardinal;
					li._lpfnIsOrdinalSuffix = LangEng.IsOrdinalSuffix;
					li._lpfnGetOrdinalSuffix = LangEng.GetOrdinalSuffix;
					li._lpfnCheckAndUpdateCurrencyToSingular = LangEng.CheckAndUpdateCurrencyToSingular;
					li._hInstLang = nameof(LangEng);
					break;
				case LanguageCode.fra:
					li._lpfnLoadString = LangFra.LoadString;
					li._lpfnDecodeCardinal = LangFra.DecodeCardinal;
					li._lpfnEncodeCardinal = LangFra.EncodeCardinal;
					li._lpfnIsOrdinalSuffix = LangFra.IsOrdinalSuffix;
					li._lpfnGetOrdinalSuffix = LangFra.GetOrdinalSuffix;
					li._lpfnCheckAndUpdateCurrencyToSingular = LangFra.CheckAndUpdateCurrencyToSingular;
					li._hInstLang = nameof(LangFra);
					break;
				case LanguageCode.nld:
					li._lpfnLoadString = LangNld.LoadString;
					li._lpfnDecodeCardinal = LangNld.DecodeCardinal;
					li._lpfnEncodeCardinal = LangNld.EncodeCardinal;
					li._lpfnIsOrdinalSuffix = LangNld.IsOrdinalSuffix;
					li._lpfnGetOrdinalSuffix = LangNld.GetOrdinalSuffix;
					li._lpfnCheckAndUpdateCurrencyToSingular = LangNld.CheckAndUpdateCurrencyToSingular;
					li._hInstLang = nameof(LangNld);
					break;
				case LanguageCode.sve:
					li._lpfnLoadString = LangSve.LoadString;
					li._lpfnDecodeCardinal = LangSve.DecodeCardinal;
					li._lpfnEncodeCardinal = LangSve.EncodeCardinal;
					li._lpfnIsOrdinalSuffix = LangSve.IsOrdinalSuffix;
					li._lpfnGetOrdinalSuffix = LangSve.GetOrdinalSuffix;
					li._lpfnCheckAndUpdateCurrencyToSingular = LangSve.CheckAndUpdateCurrencyToSingular;
					li._hInstLang = nameof(LangSve);
					break;
				// Languages that s_languages lists but that have no module here (de-DE, for
				// example) give null.
				default:
					return null;
			}
			// This must follow the delegate setup because LoadString goes through _lpfnLoadString.
			// An empty string is stored as null, so GetList later falls back to the English list.
			for (int id = LangInfo.DAY_NUM_ORDINAL; id < LangInfo.DAY_NUM_ORDINAL + LangInfo.DATESTR_LIST_CNT; id++)
			{
				li.LoadString(id, out string s);
				li._keyTab[id - LangInfo.DAY_NUM_ORDINAL] = string.IsNullOrEmpty(s) ? null : s.Split('~');
			}
			// DayOrdinalWords reads the _keyTab just filled. When the two ordinal lists do not
			// hold 31 words together, it uses the English "first" to "thirty-first".
			var days = DayOrdinalWords(li);
			Array.Copy(days, li._rgszDayFirst, 31);
			// If the string is missing or empty, the separators fall back to ',' and '.'.
			li._thousandsSep = First(li, LangInfo.THOUSANDS_SEP, ',');
			li._decimalPoint = First(li, LangInfo.DECIMAL_PNT, '.');
			li._minusStr = Text(li, LangInfo.NUM_MINUS);
			li._percentStr = Text(li, LangInfo.NUM_PERCENT);
			li._numFirstLetters = Text(li, LangInfo.NUM_FIRST_LETTERS);
			li._andStr = Text(li, LangInfo.AND_STR);
			li._orStr = Text(li, LangInfo.OR_STR);
			li._defNumFmt = Properties.Resources.NV_DEF_NUM_FMT;
			li._lang = code;
			// For example, fra gets "fr-FR".
			li._id = GetLangID(code);
			// US English writes the month first; the other languages the day.
			if (code == LanguageCode.enu)
			{
				li._country = 1;
				li._dateOrder = "Month Day Year";
				li._defaultDateFormat = "Mmmm d, yyyy";
				li._defaultDateEntryFormat = "m/d/yyyy";
			}
			else
			{
				// Every language except enu takes its day-first formats from its own strings.
				li._country = CountryCode(code);
				li._dateOrder = "Day Month Year";
				li._defaultDateFormat = Text(li, LangInfo.DEFAULT_DATE_FORMAT);
				li._defaultDateEntryFormat = Text(li, LangInfo.DEFAULT_DATE_ENTRY_FORMAT);
			}
			return li;
		}

		private static int CountryCode(LanguageCode code)
		{
			switch (code)
			{
				case LanguageCode.eng: return 44;
				case LanguageCode.fra: return 33;
				case LanguageCode.nld: return 31;
				case LanguageCode.sve: return 46;
				// enu is set to 1 on its own, so any code not listed here gives 0.
				default: return 0;
			}
		}

		private static string Text(LangInfo li, int id)
		{
			li.LoadString(id, out string s);
			return s ?? string.Empty;
		}

		private static char First(LangInfo li, int id, char fallback)
		{
			string s = Text(li, id);
			// Only the first character counts, so a loaded ". " gives '.'.
			return s.Length > 0 ? s[0] : fallback;
		}

		/// <summary>
		/// The language of an ID or old ID. Another culture name (a custom language) gives
		/// noLanguage and the info of the supported language of the same tongue (else the
		/// default), with the culture's name and separators. False for anything else.
		/// </summary>
		public static bool TryGetLangInfo(string langID, out LanguageCode code, out LangInfo langInfo)
		{
			// A supported ID or old ID goes straight to GetLangInfo. A listed but unsupported one
			// such as "de-DE" returns false and keeps its code.
			code = GetLanguage(langID);
			if (code != LanguageCode.noLanguage)
			{
				langInfo = GetLangInfo(code);
				return langInfo != null;
			}
			langInfo = null;
			if (string.IsNullOrWhiteSpace(langID))
				return false;
			CultureInfo culture;
			try
			{
				// An unknown name throws CultureNotFoundException, which is turned into false.
				culture = CultureInfo.GetCultureInfo(langID.Trim());
			}
			catch (CultureNotFoundException)
			{
				return false;
			}
			// Only specific cultures get through; "fr" and the invariant culture are refused.
			if (culture.IsNeutralCulture || culture.Equals(CultureInfo.InvariantCulture))
				return false;
			// The match goes by the two-letter tongue: "fr-CA" gives "fr", which matches "fr-FR",
			// so the French info is used.
			var like = GetSupportedLanguages().FirstOrDefault(l => GetLangID(l).StartsWith(culture.TwoLetterISOLanguageName + "-", StringComparison.OrdinalIgnoreCase));
			langInfo = GetLangInfo(like);
			langInfo._id = culture.Name;
			langInfo._lang = LanguageCode.noLanguage;
			// A culture with an empty separator gives '\0'. FormatNumber and ExtractNumberFormat
			// treat that as unset and use ',' or '.'.
			langInfo._thousandsSep = culture.NumberFormat.NumberGroupSeparator.FirstOrDefault();
			langInfo._decimalPoint = culture.NumberFormat.NumberDecimalSeparator.FirstOrDefault();
			return true;
		}

		/// <summary>The language info itself when it is valid, else the default language's.</summary>
		public static LangInfo EnsureValid(LangInfo langInfo)
		{
			// A null or invalid info is replaced by a new default-language info, never by a
			// repaired copy of the one given.
			return langInfo != null && langInfo.IsValid() ? langInfo : GetLangInfo(GetDefLang());
		}
	}
}
