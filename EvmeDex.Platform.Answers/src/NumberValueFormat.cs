/*
 * Number format whose two separator characters NumberValue.Format reads and passes to number
 * formatting. Both are '\0' until set.
 */
namespace EvmeDex.Platform.Answers
{
    public class NumberValueFormat : ValueFormat
    {
        public NumberValueFormat()
        {
        }

        public NumberValueFormat(string sFormat) : base(sFormat)
        {
        }

        public override VALUE_FORMAT_TYPE Type()
        {
            return VALUE_FORMAT_TYPE.VALFORMAT_NUMBER;
        }

        public char ThousandsSeparator { get; set; }
        public char DecimalSeparator { get; set; }
    }
}
