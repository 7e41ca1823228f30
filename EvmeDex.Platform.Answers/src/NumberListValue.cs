/*
 * Holds a list value that may only contain numbers and unanswered entries. Create lets the
 * ListValue base build new lists of this same kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Answers
{
    public sealed class NumberListValue : ListValue
    {
        public NumberListValue()
        {
        }

        public NumberListValue(IEnumerable<Value> numberValues)
            : base(numberValues)
        {
            // This check runs after the base constructor has taken the values, and a single
            // element of any other type fails the whole construction.
            if (numberValues.Any(v => v.Type() != ValType.Number && v.Type() != ValType.Unanswered))
            {
                throw new ArgumentException("A number list value can only contain number and unanswered values.", "numberValues");
            }
        }

        public override ValType Type()
        {
            return ValType.NumberList;
        }

        protected override ListValue Create(IEnumerable<Value> values)
        {
            return new NumberListValue(values);
        }
    }
}
