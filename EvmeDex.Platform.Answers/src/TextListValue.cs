/*
 * Holds a list value whose items may only be text or unanswered; the checking constructor rejects
 * any other item type, and Create builds every new list through it.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;
using System.Linq;

namespace EvmeDex.Platform.Answers {
	public sealed class TextListValue : ListValue {
		public TextListValue() {
		}

		public TextListValue(IEnumerable<Value> textValues) : base(textValues) {
			if (textValues.Any(v => v.Type() != ValType.Text && v.Type() != ValType.Unanswered)) {
				throw new ArgumentException($"A text list value can only contain text and unanswered values.", nameof(textValues));
			}
		}

		public override ValType Type() => ValType.TextList;

		protected override ListValue Create(IEnumerable<Value> values) => new TextListValue(values);
	}
}
