/*
 * Validates spreadsheet width text: the literal "Calculated" passes, and other text is parsed as
 * an integer that must lie within Min and Max inclusive.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Common.Validation
{
    public class SpreadsheetWidthRule : ValidationRule
    {
        private int _min;
        private int _max;

        public SpreadsheetWidthRule()
        {
        }

        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if ((string)value == "Calculated")
                return new ValidationResult(true, null);

            // Empty text leaves val at 0, so it passes only when Min is 0 or less; with Min 10 and
            // Max 500, "" and "600" fail while "250" passes.
            int val = 0;
            try
            {
                //If the string is empty, pass it along.  We'll validate non-empty values
                if ((((string)value).Length) > 0)
                    val = int.Parse((string)value);
            }
            catch (Exception e)
            {
                // Parse failures such as "12a", or numbers beyond the int range, are reported with
                // the exception's own message appended.
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if ((val < Min) || (val > Max))
                return new ValidationResult(false, "Please enter a value in the range: " + Min + " - " + Max + ".");
            else
                return new ValidationResult(true, null);

        }

    }

}
