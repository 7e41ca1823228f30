using System;
namespace EvmeDex.Platform.Language
{
	public class LangInfo
	{
		/*---------------------------------------------------------------------*/
		////////////////////////////////////////
		//  StringId definitions start here    //
		////////////////////////////////////////


		////////////
		//  NUMBERS
		////////////

		public const int DAY_NUM_ORDINAL          = 111;    // The numeric form of the ordinal suffixes
		/// <summary>
		/// Both ids are needed to cover all 31 spelled days, because the French list is split over
		/// two strings.
		/// </summary>
		public const int DAY_ALPHA_ORDINAL        = 112;
		public const int DAY_ALPHA_ORDINAL1       = 113;
		public const int MONTH_LONG               = 114;    // The full names for the months
		public const int MONTH_SHORT              = 115;    // The abbreviations for the months
		public const int WEEKDAY_LONG             = 116;    // The full names for the weekdays
		public const int WEEKDAY_SHORT            = 117;    // The abbreviations for the weekdays
		public const int YEAR_ONE                 = 118;    // word(s) used for year of 1000
		public const int AND_STR                  = 119;    // this language's textual version of the word and
		public const int OR_STR                   = 120;    // this language's textual version of the word or
		public const int NUM_MINUS                = 121;    // textual version of negative signs
		public const int NUM_PERCENT              = 122;    // textual version of percent signs
		public const int THOUSANDS_SEP            = 123;    // character used to separate the thousands
		public const int DECIMAL_PNT              = 124;    // decimal point for this language
		public const int NUM_FIRST_LETTERS        = 125;    // first letters of the 'power' words

		////////////
		//  TIMES
		////////////

		public const int DEFAULT_DATE_FORMAT      = 126;    // Initial default date format for this language
		public const int DEFAULT_DATE_ENTRY_FORMAT = 127;    // Initial default date entry format for this language

		// Number of entries in DateStrings
		public const int DATESTR_LIST_CNT         = 17;

		/*---------------------------------------------------------------------*/
	
		internal LOADSTRPROC _lpfnLoadString;
		/// <summary>
		/// These hooks are null after construction; each wrapper below calls its delegate directly
		/// and fails when the hook is not set.
		/// </summary>
		internal DECCARDPROC _lpfnDecodeCardinal;
		internal ENCCARDPROC _lpfnEncodeCardinal;
		internal ISORDSFXPROC _lpfnIsOrdinalSuffix;
		internal GETORDSFXPROC _lpfnGetOrdinalSuffix;
		internal UPDATECURRENCYTOSINGULARPROC _lpfnCheckAndUpdateCurrencyToSingular;

		public char _decimalPoint;
		public char _thousandsSep;

		public string _minusStr;
		public string _percentStr;
		public string _numFirstLetters;
	
		public string _defNumFmt;
		public int _defNumGender;		// Default Number Gender
	
		public int _country;
		public string _dateOrder;
	
		public string _defaultDateFormat;
		public string _defaultDateEntryFormat;

		public string[] _rgszDayFirst = new string[31];		
		/// <summary>
		/// One slot for each StringId, all null until filled.
		/// </summary>
		public string[][] _keyTab = new string[DATESTR_LIST_CNT][];

		public string _andStr;
		public string _orStr;
	
		public string _hInstLang;
		public LanguageCode _lang;
		public string _id;

		public LangInfo()
		{
			this._lpfnLoadString = null;
			this._lpfnDecodeCardinal = null;
			this._lpfnEncodeCardinal = null;
			this._lpfnIsOrdinalSuffix = null;
			this._lpfnGetOrdinalSuffix = null;
			this._lpfnCheckAndUpdateCurrencyToSingular = null;
			int i;
			for(i = 0; i < this._rgszDayFirst.Length; i++)
				this._rgszDayFirst[i] = null;
			this._decimalPoint = (char)(0);
			this._thousandsSep = (char)(0);
			this._minusStr = string.Empty;
			this._percentStr = string.Empty;
			this._numFirstLetters = string.Empty;
			this._defNumFmt = string.Empty;
			this._defNumGender = 0;
			this._country = 0;
			// Any other text here makes IsMonthFirst return true.
			this._dateOrder = "Day Month Year";
			this._defaultDateFormat = "d Mmmm yyyy";
			this._defaultDateEntryFormat = "m/d/yyyy";
			for (i = 0; i < DATESTR_LIST_CNT; i++)
				this._keyTab[i] = null;
			this._andStr = string.Empty;
			this._orStr = string.Empty;
			this._hInstLang = null;
			this._lang = LanguageCode.noLanguage;
			this._id = string.Empty;
		}

		/// <summary>
		/// Validity depends only on _hInstLang; the delegates are not checked.
		/// </summary>
		public bool IsValid() {
			return this._hInstLang != null;
		}
	
		/*************************************************************************
			Wrapped Calls to the APIs
		 *************************************************************************/

		public void LoadString(int id, out string s)
		{
			var pfnFunction = this._lpfnLoadString;
			pfnFunction(id, out s);
		}
	
		public bool DecodeCardinal(out double num, string str, out int actLen, out bool ordinal, out char spaceChar, out int gender)
		{
			var pfnFunction = this._lpfnDecodeCardinal;
			return pfnFunction(out num, str, out actLen, out ordinal, out spaceChar, out gender);
		}

		public string EncodeCardinal(double num, out string numStr, bool ordinal, char spaceChar, int gender)
		{
			var pfnFunction = this._lpfnEncodeCardinal;
			// The country comes from this instance, not from the caller.
			return pfnFunction(num, out numStr, ordinal, spaceChar, gender, this._country);
		}

		public string CheckAndUpdateCurrencyToSingular(double answerValue, string mergeText)
		{
			var pfnFunction = this._lpfnCheckAndUpdateCurrencyToSingular;
			return pfnFunction(answerValue, mergeText);
		}

		public int IsOrdinalSuffix(int val, string buf)
		{
			var pfnFunction = this._lpfnIsOrdinalSuffix;
			return pfnFunction(val, buf);
		}
	
		public void GetOrdinalSuffix(int val, out string buf)
		{
			var pfnFunction = this._lpfnGetOrdinalSuffix;
			pfnFunction(val, out buf);
		}

		public bool IsMonthFirst() {
			// Exactly "Day Month Year", in any letter case, counts as day-first; any other value,
			// null included, counts as month-first.
			return !string.Equals(this._dateOrder, "Day Month Year", StringComparison.OrdinalIgnoreCase);
		}
	
		public string GetDefaultDateFormat() {
			// An empty or null format falls back to the resource default.
			if(string.IsNullOrEmpty(this._defaultDateFormat))
				return Properties.Resources.DEF_DATE_FORMAT;	// default date format
			return this._defaultDateFormat;
		}
	
		public string GetDefaultDateEntryFormat() {
			if(string.IsNullOrEmpty(this._defaultDateEntryFormat))
				return Properties.Resources.DEF_DATE_ENTRY_FORMAT;	// default date entry format
			return this._defaultDateEntryFormat;
		}
	}
}
