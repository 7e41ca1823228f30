/*
 * Holds a language field's code and its optional custom thousands and decimal separators, and
 * marks the field dirty whenever any of them changes. Duplicate copies all three after the base
 * state. ValidateField runs the local checks before the base checks and stops at the first
 * failure, recording the message through SetLastError.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using static EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser.Fields
{
	public class LanguageField : Field
	{
		#region Instance Fields

		private string _languageCode = "";
		private char _thousandsSeparator;
		private char _decimalSeparator;

		#endregion

		// constructor(s) follow(s)

		#region Constructors

		public LanguageField(string fieldID) : base(fieldID, FieldType.Language)
		{
		}

		#endregion

		#region Methods

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			LanguageField lf = (LanguageField)src;

			LanguageCode = lf.LanguageCode;
			ThousandsSeparator = lf.ThousandsSeparator;
			DecimalSeparator = lf.DecimalSeparator;
		}

		#endregion

		#region Properties

		public string LanguageCode
		{
			get
			{
				return _languageCode;
			}
			set
			{
				if (_languageCode != value)
				{
					_languageCode = value;
					MakeDirty();
				}
			}
		}

		public char ThousandsSeparator
		{
			get => _thousandsSeparator;
			set
			{
				if (_thousandsSeparator != value)
				{
					_thousandsSeparator = value;
					MakeDirty();
				}
			}
		}

		public char DecimalSeparator
		{
			get => _decimalSeparator;
			set
			{
				if (_decimalSeparator != value)
				{
					_decimalSeparator = value;
					MakeDirty();
				}
			}
		}

		#endregion

		#region Validation

		public bool Validate()
		{
			// The code is trimmed first, so surrounding spaces neither break the lookup nor appear
			// in the error message.
			string lc = LanguageCode.Trim();

			// A code passes if the lookup resolves it or if, after trimming, it is exactly
			// DEFAULT. The DEFAULT exception is compared case-sensitively.
			if (Lang.GetLanguage(lc) == global::EvmeDex.Platform.Language.LanguageCode.noLanguage && lc != "DEFAULT")
			{
				SetLastError("The language code \"" + lc + "\" is not supported.");
				return false;
			}

			// A zero char means no custom separator, so this rejects only the case where both are
			// set and both are letters. A single letter paired with a non-letter or an unset
			// separator passes.
			if (
				(ThousandsSeparator != '\0') &&
				(DecimalSeparator != '\0') &&
				Util.IsAsciiLetter(ThousandsSeparator) &&
				Util.IsAsciiLetter(DecimalSeparator))
			{
				SetLastError("The thousands and decimal separators cannot both be letters");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The &amp;&amp; short-circuits, so base validation is skipped once the language checks
		/// fail, and only the first error is recorded.
		/// </summary>
		public override bool ValidateField(IFieldComponentCollection collection) => Validate() && base.ValidateField(collection);

		#endregion
	}
}
