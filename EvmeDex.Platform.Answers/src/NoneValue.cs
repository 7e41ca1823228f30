using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Represents an empty answer; it formats as an empty string.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class NoneValue : Value
    {
        /// <summary>
        /// constructor
        /// </summary>
        public NoneValue() { }
        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="other"></param>
        public NoneValue(NoneValue other) : base(other)
        {
        }
        /// <summary>
        /// type accessor.
        /// </summary>
        /// <returns></returns>
        public override ValType Type()
        {
            return ValType.None;
        }
        /// <summary>
        /// type name accessor.
        /// </summary>
        /// <returns></returns>
        public override string TypeName() //override in derived classes
        {
            return ValueName(Type());
        }
        /// <summary>
        /// format.
        /// </summary>
        /// <param name="pValFmt"></param>
        /// <param name="pLangInfo"></param>
        /// <param name="fst"></param>
        /// <param name="betweenTextValue"></param>
        /// <returns></returns>
        public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
        {
            // A none value is not expected to be formatted with a multiple-choice format.
            Debug.Assert(pValFmt.Type() != ValueFormat.VALUE_FORMAT_TYPE.VALFORMAT_MULTCHOICE);
            return string.Empty;
        }
        /// <summary>
        /// ValueCopy.
        /// </summary>
        /// <returns></returns>
        public override Value ValueCopy()
        {
            return new NoneValue(this);
        }
        [ExcludeFromCodeCoverage]
        internal override string DebuggerDisplay
        {
            get
            {
                return "None";
            }
        }
    }
}
