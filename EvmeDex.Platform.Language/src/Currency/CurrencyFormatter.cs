/*
 * Turns plural currency and fractional-unit names in text into singular forms when an amount needs
 * it, keeping the casing the text already uses. IsCurrencyFormat tests the text against the stored
 * regular expression to decide whether this formatter applies. CheckAndUpdateCurrencyToSingular
 * inspects the amount and, for each unit that needs the singular, finds the plural as written in
 * the text and swaps it through ReplaceKeepOriginalCase.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Language.Currency {
    internal class CurrencyFormatter : ICurrencyFormatter {
        private readonly string _currencyNameSingular;
        private readonly string _currencyNamePlural;
        private readonly string _fractionalUnitNameSingular;
        private readonly string _fractionalUnitNamePlural;
        private readonly string _currencyFormatRegexPattern;

        public CurrencyFormatter(string currencyNameSingular, string currencyNamePlural, string fractionalUnitNameSingular,
            string fractionalUnitNamePlural, string currencyFormatRegexPattern) {
            _currencyNameSingular = currencyNameSingular;
            _currencyNamePlural = currencyNamePlural;
            _fractionalUnitNameSingular = fractionalUnitNameSingular;
            _fractionalUnitNamePlural = fractionalUnitNamePlural;
            _currencyFormatRegexPattern = currencyFormatRegexPattern;
        }

        /// <summary>
        /// The whole part and the cents are checked separately: 1.01 makes both names singular,
        /// 2.01 only the fractional unit, and 1.50 only the currency name. Cents are the fraction
        /// times 100, rounded, so 1.01, whose fraction lies slightly above 0.01 in floating point,
        /// still yields 1.
        /// </summary>
        public string CheckAndUpdateCurrencyToSingular(double answerValue, string mergeText) {
            var wholeNumberPortion = Math.Floor(answerValue);
            if (wholeNumberPortion == 1) {
                mergeText = MakeCurrencyNameSingular(mergeText);
            }

            if (Math.Round((answerValue - wholeNumberPortion)*100d) == 1) {
                mergeText = MakeFractionalUnitNameSingular(mergeText);
            }

            return mergeText;
        }

        public bool IsCurrencyFormat(string mergeText) {
            return Regex.Match(mergeText, _currencyFormatRegexPattern, RegexOptions.IgnoreCase).Success;
        }

        protected virtual string MakeCurrencyNameSingular(string mergeText) {
            var originalCurrencyText = GetOriginalCurrencyText(mergeText, _currencyNamePlural);
            return ReplaceKeepOriginalCase(mergeText, originalCurrencyText, _currencyNameSingular);
        }

        protected virtual string MakeFractionalUnitNameSingular(string mergeText) {
            var originalCurrencyText = GetOriginalCurrencyText(mergeText, _fractionalUnitNamePlural);
            return ReplaceKeepOriginalCase(mergeText, originalCurrencyText, _fractionalUnitNameSingular);
        }

        /// <summary>
        /// Returns the first case-insensitive match as the text spells it. If the name is absent,
        /// IndexOf gives -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        protected string GetOriginalCurrencyText(string mergeText, string currencyUnitName) {
            var startOfCurrencyUnitNamePlural = mergeText.IndexOf(currencyUnitName, StringComparison.OrdinalIgnoreCase);
            return mergeText.Substring(startOfCurrencyUnitNamePlural, currencyUnitName.Length);
        }

        /// <summary>
        /// Replaces only when the matched text is all upper, all lower or title case, as in COINS,
        /// coins or Coins. Mixed forms like CoINS, or text containing a space or other non-letter,
        /// leave the text unchanged. Replace is case-sensitive, so each occurrence with exactly
        /// that casing changes.
        /// </summary>
        protected string ReplaceKeepOriginalCase(string originalString, string oldValue, string newValue) {
            if (oldValue.All(x => char.IsUpper(x))) {
                return originalString.Replace(oldValue, newValue.ToUpper());
            }

            if (oldValue.All(x => char.IsLower(x))) {
                return originalString.Replace(oldValue, newValue.ToLower());
            }

            if (char.IsUpper(oldValue[0])) { // title case
                if (oldValue.Skip(1).All(x => char.IsLower(x))) {
                    return originalString.Replace(oldValue, ConvertToTitleCase(newValue));
                }
            }

            return originalString;
        }

        protected string ConvertToTitleCase(string newValue) {
            return char.ToUpper(newValue[0]) + newValue.Substring(1);
        }
    }
}
