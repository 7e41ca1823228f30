/*
 * Internal contract: tests merge text, and maps an answer value with merge text to a string.
 */
namespace EvmeDex.Platform.Language.Currency
{
    interface ICurrencyFormatter
    {
        bool IsCurrencyFormat(string mergeText);
        string CheckAndUpdateCurrencyToSingular(double answerValue, string mergeText);
    }
}
