/*
 * A UTF-8 encoding that emits a byte order mark and reports an upper-case WebName.
 */
namespace EvmeDex.Platform.Utility
{
    public class UTF8EncodingEx : System.Text.UTF8Encoding
    {
        public UTF8EncodingEx() : base(true) {}

        /// <summary>
        /// ToUpper turns the base name "utf-8" into "UTF-8".
        /// </summary>
        public override string WebName { get { return base.WebName.ToUpper(); } }
    }
}
