/*
 * A number variable that holds display settings (decimal places, currency symbol, minimum and
 * maximum) on top of the base Variable. Every constructor sets all four fields. The copy
 * constructor lets the base copy everything else, then copies these four fields. Each setter goes
 * through SetValue, so edits follow the same change path as other component properties. A static
 * helper turns a NumberValidationResult into a short English message.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	public class NumberVariable : Variable
	{
		#region constructors and overrides

		/// Construct a new NumberVariable object
		public NumberVariable()
		{
			_decimalPlaces = 0;
			_currencySymbol = string.Empty;
			_min = 0;
			_max = 0;
		}

		public NumberVariable(string name)
			: base(name)
		{
			_decimalPlaces = 0;
			_currencySymbol = string.Empty;
			_min = 0;
			_max = 0;
		}

		/// <summary>
		/// A min and max of 0 are the same values the other constructors use.
		/// </summary>
		public NumberVariable(string name, int decimalPlaces, string currencySymbol = "", double min = 0, double max = 0)
			: base(name)
		{
			_decimalPlaces = decimalPlaces;
			_currencySymbol = currencySymbol;
			_min = min;
			_max = max;
		}

		/// NumberVariable copy constructor
		/// <param name="other">NumberVariable instance to be copied</param>
		public NumberVariable(NumberVariable other, bool readOnly = false) : base(other, readOnly)
		{
			// readOnly is passed only to the base constructor. These four fields are plain values
			// and a string, so copying them directly gives the copy no shared mutable state.
			_decimalPlaces = other._decimalPlaces;
			_currencySymbol = other._currencySymbol;
			_min = other._min;
			_max = other._max;
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			// Declared as returning Component so it can be called on any component, but it always
			// builds a NumberVariable with the same four settings as this one.
			return new NumberVariable(this, readOnly);
		}
		#endregion

		#region accessors

		public override CompType CompType => CompType.numberVarType;

		public override DialogItemType Type => DialogItemType.NumberVariable;

		[System.ComponentModel.Browsable(false)]
		public override ValType ValType => ValType.Number;

		private int _decimalPlaces;
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("NU_DecimalPlaces_DisplayName")]
		[LocalizedDescription("NU_DecimalPlaces_Description")]
		public int DecimalPlaces
		{
			get => _decimalPlaces;
			// Clamped to 0 through 7; for example 9 is stored as 7 and -2 as 0.
			set => SetValue(ref _decimalPlaces, Math.Max(0, Math.Min(value, 7)));
		}

		private string _currencySymbol;
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("NU_CurrencySymbol_DisplayName")]
		[LocalizedDescription("NU_CurrencySymbol_Description")]
		public string CurrencySymbol
		{
			get => _currencySymbol;
			// The currency symbol is stored exactly as given, with no trimming or checking. The
			// constructors start it as an empty string.
			set => SetValue(ref _currencySymbol, value);
		}

		private double _min;
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("NU_Min_DisplayName")]
		[LocalizedDescription("NU_Min_Description")]
		public double Min
		{
			get => _min;
			// The Min and Max setters do not compare the two values, so Min can be set higher than
			// Max. A pair of 0 and 0 is what the constructors set by default.
			set => SetValue(ref _min, value);
		}

		private double _max;
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("NU_Max_DisplayName")]
		[LocalizedDescription("NU_Max_Description")]
		public double Max
		{
			get => _max;
			set => SetValue(ref _max, value);
		}
		#endregion

		/// <summary>
		/// Unlisted results give an empty string.
		/// </summary>
		public static string GetNumberValidationResultMessage(NumberValidationResult result)
		{
			// The switch has no default case, so any result not listed below keeps this empty
			// string.
			var message = "";

			switch (result)
			{
				case NumberValidationResult.Valid:
					message = "valid";
					break;
				case NumberValidationResult.ErrorNotANumber:
					message = "not a number";
					break;
				case NumberValidationResult.ErrorTooBig:
					message = "too big";
					break;
				case NumberValidationResult.ErrorTooSmall:
					message = "too small";
					break;
				case NumberValidationResult.ErrorOutOfRange:
					message = "out of range";
					break;
			}
			return message;
		}

		#region methods

		public NumberValidationResult CheckMinMax(NumberValue value)
		{
			Util.NotImplemented();
			return NumberValidationResult.Valid;
		}
		#endregion
	}
}
