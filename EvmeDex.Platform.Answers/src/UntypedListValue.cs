/*
 * Represents a list whose elements must all be unanswered values. Create is overridden so that
 * lists derived from it stay UntypedListValue, which re-applies the element check in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Answers
{
	public sealed class UntypedListValue : ListValue
	{
		public UntypedListValue()
		{
		}

		public UntypedListValue(IEnumerable<Value> unansweredValues) : base(unansweredValues)
		{
			// The check runs after the base constructor has received the values. It throws as soon
			// as any element reports a type other than Unanswered.
			if (unansweredValues.Any(v => v.Type() != ValType.Unanswered))
				throw new ArgumentException("An untyped list value can only contain unanswered values.", nameof(unansweredValues));
		}

		public override ValType Type() => ValType.UntypedList;

		protected override ListValue Create(IEnumerable<Value> values)
		{
			return new UntypedListValue(values);
		}
	}
}
