/*
 * Holds a list value whose entries may only be records or unanswered values, rejecting any other
 * type once the base list has been built. Create makes new lists of this same kind through the
 * checking constructor, and Format always throws instead of producing text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
    public sealed class RecordListValue : ListValue
    {
        public RecordListValue()
        {
        }

        /// <summary>
        /// The type check runs after the base constructor has already read the sequence, so
        /// recordValues is enumerated a second time here.
        /// </summary>
        public RecordListValue(IEnumerable<Value> recordValues) : base(recordValues)
        {
            // Unanswered entries are allowed beside records; any other type rejects the whole
            // list.
            if (recordValues.Any(v => v.Type() != ValType.Record && v.Type() != ValType.Unanswered))
                throw new ArgumentException("A record list value can only contain record and unanswered values.", nameof(recordValues));
        }

        public override ValType Type()
        {
            return ValType.RecordList;
        }

        /// <summary>
        /// Lists made here go through the checking constructor, so a non-record entry throws
        /// ArgumentException.
        /// </summary>
        protected override ListValue Create(IEnumerable<Value> values)
        {
            return new RecordListValue(values);
        }

        public override string Format(
            ValueFormat pValFmt, LangInfo pLangInfo,
            FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
        {
            // A record list cannot be formatted directly into text; every call throws.
            throw new NotSupportedException("Directly merging a list of records is not supported");
        }
    }
}
