/*
 * Picks the first formatter in list order whose IsCurrencyFormat accepts the text and lets it make
 * the names singular; with no match, or an empty list, the text comes back unchanged.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Language.Currency {
    internal class CurrencyFormatterService {
        public string CheckAndUpdateCurrencyToSingular(List<ICurrencyFormatter> supportedCurrencyFormatters, double answerValue, string mergeText) {
            foreach (var currencyFormatter in supportedCurrencyFormatters) {
                if (currencyFormatter.IsCurrencyFormat(mergeText)) {
                    return currencyFormatter.CheckAndUpdateCurrencyToSingular(answerValue, mergeText);
                }
            }
            return mergeText;
        }
    }
}
