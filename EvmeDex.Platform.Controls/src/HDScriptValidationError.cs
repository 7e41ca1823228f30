/*
 * Holds one script validation failure: a position span, a message and an empty-script flag.
 */
namespace EvmeDex.Platform.Controls
{
    public class HDScriptValidationError
    {
        public int StartPosition { get; set; }

        public int EndPosition { get; set; }
        public string Message { get; set; }

        public bool IsEmptyScript { get; set; }
    }
}
