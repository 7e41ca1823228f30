using System;
using System.Linq;

namespace EvmeDex.Platform.Answers
{
    public abstract partial class ListValue
    {
        /// <summary>
        /// Gets the value at the given position in the list.
        /// </summary>
        public Value this[int index]
        {
            get { return _values[index]; }
        }

        /// <summary>
        /// Compares two lists item by item, as RecordValue compares fields: lists of different lengths are unequal, an
        /// item comparison that gives null or Unanswered decides the result, and the first unequal pair gives false.
        /// </summary>
        private Value InnerEqual(ListValue other)
        {
            if (Count != other.Count)
                return new TrueFalseValue(false);

            for (int i = 0; i < Count; i++)
            {
                Value val = _values[i].Equal(other._values[i]);
                if (val == null || val.Type() == ValType.Unanswered)
                    return val;
                var tf = val as TrueFalseValue;
                if (tf == null)
                    throw new InvalidOperationException("List item value equality test returned an invalid result.");
                if (!tf.GetBool())
                    return tf;
            }
            return new TrueFalseValue(true);
        }
    }
}
