/*
 * Sorts an index map by one or two parallel arrays of values, a primary key and a tie-breaking
 * secondary key. SortValList checks that all three arrays are non-null and as long as valMax, then
 * sorts valMap in place with ValueComparer. The comparer looks up the values each index points to
 * and passes them to SortCompare, which compares them by type. Unanswered or null values sort
 * after answered ones, and Backward negates every nonzero result, that one included.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	using SortOrder = EvmeDex.Platform.Utility.SortOrder;

	public static class SortVal
	{
		private static int SortCompare(Value aVal, Value bVal, SortOrder sortOrder) {
			var aIsUnanswered = aVal == null || aVal.Type() == ValType.Unanswered;
			var bIsUnanswered = bVal == null || bVal.Type() == ValType.Unanswered;

			var cmpRslt = 0;

			if (aIsUnanswered && bIsUnanswered) {
				cmpRslt = 0;
			}
			else if (aIsUnanswered) {
				// E.g. a unanswered and b = 5 gives +1; with Backward this becomes -1, so
				// unanswered values come first.
				cmpRslt = +1;
			}
			else if (bIsUnanswered) {
				cmpRslt = -1;
			}
			else {
				// aVal's type picks the branch and bVal is cast to the same type, so compared
				// positions must hold matching types; types with no case leave 0 and fall through
				// to the secondary key.
				var type = aVal.Type();
				switch (type) {
					case ValType.Text:
						cmpRslt = String.Compare(((TextValue)aVal).GetText(), ((TextValue)bVal).GetText(), StringComparison.CurrentCulture);
						break;

					case ValType.Number:
						{
							var a = ((NumberValue)aVal).GetNumber().GetDouble();
							var b = ((NumberValue)bVal).GetNumber().GetDouble();
							if (a < b) {
								cmpRslt = -1;
							}
							else if (a > b) {
								cmpRslt = +1;
							}
						}
						break;

					case ValType.Date:
						{
							var a = ((DateValue)aVal).GetDate();
							var b = ((DateValue)bVal).GetDate();
							if (a < b) {
								cmpRslt = -1;
							}
							else if (a > b) {
								cmpRslt = +1;
							}
						}
						break;

					case ValType.TrueFalse:
						{
							var a = ((TrueFalseValue)aVal).GetBool();
							var b = ((TrueFalseValue)bVal).GetBool();
							// In Forward order true sorts before false.
							if (a && !b) {
								cmpRslt = -1;
							}
							else if (b && !a) {
								cmpRslt = +1;
							}
						}
						break;

					case ValType.MultipleChoice:
						{
							var a = String.Empty;
							// Only the first choice is compared; a value with no choices compares
							// as the empty string and sorts before any nonempty choice.
							if (((MultipleChoiceValue)aVal).GetNumChoices() > 0) {
								a = ((MultipleChoiceValue)aVal).GetChoice(0);
							}

							var b = String.Empty;
							if (((MultipleChoiceValue)bVal).GetNumChoices() > 0) {
								b = ((MultipleChoiceValue)bVal).GetChoice(0);
							}

							cmpRslt = String.Compare(a, b, StringComparison.CurrentCulture);
						}
						break;
				}
			}

			if (cmpRslt != 0 && sortOrder == SortOrder.Backward) {
				cmpRslt = -cmpRslt;
			}

			return cmpRslt;
		}

		public static void SortValList(int valMax, int[] valMap, Value[] val1, Value[] val2, SortOrder order1, SortOrder order2)
        {
            // An empty sort returns before validation, so null arrays are accepted when valMax is
            // 0.
            if (valMax == 0)
            {
				return;
			}

			if (valMap == null)
			{
				throw new ArgumentNullException(nameof (valMap));
			}

			if (val1 == null)
			{
				throw new ArgumentNullException(nameof(val1));
			}

			if (val2 == null)
			{
				throw new ArgumentNullException(nameof(val2));
			}

			if (valMax < 0 || valMax != valMap.Length || valMax != val1.Length || valMax != val2.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(valMax));
			}

			// Array.Sort is not stable, so indices equal on both keys may end up in any order.
			Array.Sort(valMap, new ValueComparer(val1, val2, order1, order2));
        }

		private class ValueComparer : IComparer<int>
		{
			private Value[] _val1;
			private Value[] _val2;
			private SortOrder _order1;
			private SortOrder _order2;

			public ValueComparer(Value[] val1, Value[] val2, SortOrder order1, SortOrder order2)
			{
				_val1 = val1;
				_val2 = val2;
				_order1 = order1;
				_order2 = order2;
			}

			private int SortValue(int a, int b) {
				var value1 = _val1[a];
				var value2 = _val1[b];

				var cmpRslt = SortCompare(value1, value2, _order1);

				// E.g. primary 3 vs 3 with secondary "b" vs "a" in Forward order gives +1.
				if (cmpRslt == 0 && _order2 != SortOrder.None) {
					var value3 = _val2[a];
					var value4 = _val2[b];

					cmpRslt = SortCompare(value3, value4, _order2);
				}

				return cmpRslt;
			}

			public int Compare(int x, int y)
			{
				return SortValue(x, y);
			}
		}
	}
}
