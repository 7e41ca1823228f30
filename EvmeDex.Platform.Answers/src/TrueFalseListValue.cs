using System;
using System.Linq;
using System.Collections.Generic;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Represents a list of true/false answers.
    /// </summary>
    public sealed class TrueFalseListValue : ListValue
    {
        /// <summary>
        /// Creates a true/false list.
        /// </summary>
        public TrueFalseListValue()
        {
        }

        /// <summary>
        /// Creates a true/false list prepopulated with the specified <paramref name="trueFalseValues"/>.
        /// </summary>
        /// <param name="trueFalseValues">A sequence of true/false values.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="trueFalseValues"/> contains a non-true/false value.</exception>
        public TrueFalseListValue(IEnumerable<Value> trueFalseValues) : base(trueFalseValues)
        {
            // Both true/false and unanswered items are accepted, so a list may hold gaps; any
            // other item type throws after the base has already taken the values.
            if (trueFalseValues.Any(v => v.Type() != ValType.TrueFalse && v.Type() != ValType.Unanswered))
                throw new ArgumentException($"A true/false list value can only contain true/false and unanswered values.", nameof(trueFalseValues));
        }

        /// <summary>
        /// Gets the type of this value.
        /// </summary>
        /// <returns>The <see cref="ValType"/> that describes this <see cref="Value"/>.</returns>
        public override ValType Type() => ValType.TrueFalseList;

        /// <summary>
        /// Creates a new <see cref="ListValue"/> object of the same type as this instance using the specified values.
        /// </summary>
        /// <param name="values">The values to add to the <see cref="ListValue"/>.</param>
        /// <returns>A new <see cref="ListValue"/> object containing the specified <paramref name="values"/>.</returns>
        protected override ListValue Create(IEnumerable<Value> values) => new TrueFalseListValue(values);
    }
}
