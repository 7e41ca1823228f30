/*
 * Keeps a running numeric total over values passed to IncrementTotal, with a state that records
 * whether any value was unanswered or non-numeric. GetTotal returns the sum only when at least one
 * value was seen and every value was a number. Call ResetTotal before reusing an instance.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser {
	public class EvalParserComputationInfo : ParserCompListEntry{
		
		public enum TotalType {
			noTotal = 0,
			unansTotal = 1,
			validTotal = 2,
			nonNumeric = 3
		}

		TotalType _totalType;
		double _total;

		public EvalParserComputationInfo () {
			ResetTotal ();
		}

		public EvalParserComputationInfo (string compName) : base(compName, CompType.expressionType) {
			ResetTotal ();
		}

		public void ResetTotal () {
			_totalType = TotalType.noTotal;
			_total = 0;
		}

		public void IncrementTotal (Value val) {
			// compute _total
			if (val == null || val.Type() == ValType.Unanswered) {
				// The non-numeric state is sticky: an unanswered value does not replace it.
				if (_totalType != TotalType.nonNumeric)
					_totalType = TotalType.unansTotal;
			} else {
				if (val.Type () != ValType.Number) {
					_totalType = TotalType.nonNumeric ;
				} else {
					// Numbers are added only while no other kind of value has been seen. Example:
					// 2 then 3 gives a total of 5, but 2, an unanswered value, then 3 leaves the
					// state as unanswered, so GetTotal returns an unanswered value.
					if (_totalType == TotalType.noTotal || _totalType == TotalType.validTotal) {
						_totalType = TotalType.validTotal;
						_total += ((NumberValue)val).GetNumber ().GetDouble ();
					}
				}
			}
		}

		public Value GetTotal () {
			if (_totalType == TotalType.validTotal)
				return new NumberValue (_total);
			return new UnansweredValue ();
		}

	}
}
