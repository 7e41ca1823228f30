using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Generates sequential field ids for PlainText templates.
    /// This class is not currently thread-safe.
    /// </summary>
    public class PlainTextFieldIDGenerator : IFieldIDGenerator
    {
        /// <summary>
        /// Ids start at "1" and increase by one per call for as long as this instance lives.
        /// Concurrent callers can receive the same id.
        /// </summary>
        int _nextId = 1;

        public string NewFieldId()
        {
            return _nextId++.ToString();
        }
    }
}
