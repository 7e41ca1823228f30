/*
 * Converts between ValType values and two-letter value codes, in both directions, through one
 * static ValueMap that both methods share.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	public static class AnswerJSUtils
	{
		/// <summary>
		/// Fourteen pairs, one code per type; ValType.Undefined and "TX" go to ValueMap as extra
		/// arguments, and ValueMap decides how Convert treats types or codes outside the table.
		/// </summary>
		private static readonly ValueMap<ValType, string> s_map =
			new ValueMap<ValType, string>
			(
				new[]
				{
					new System.Tuple<ValType, string>(ValType.Unanswered, "UN"),
					new System.Tuple<ValType, string>(ValType.UntypedList, "EL"),
					new System.Tuple<ValType, string>(ValType.Number, "NU"),
					new System.Tuple<ValType, string>(ValType.NumberList, "NL"),
					new System.Tuple<ValType, string>(ValType.Date, "DA"),
					new System.Tuple<ValType, string>(ValType.Image, "IM"),
					new System.Tuple<ValType, string>(ValType.DateList, "DL"),
					new System.Tuple<ValType, string>(ValType.TrueFalse, "TF"),
					new System.Tuple<ValType, string>(ValType.TrueFalseList, "FL"),
					new System.Tuple<ValType, string>(ValType.MultipleChoice, "MC"),
					new System.Tuple<ValType, string>(ValType.Record, "RE"),
					new System.Tuple<ValType, string>(ValType.RecordList, "RL"),
					new System.Tuple<ValType, string>(ValType.Text, "TX"),
					new System.Tuple<ValType, string>(ValType.TextList, "TL")
				},
				ValType.Undefined,
				"TX"
			);

		public static string ValTypeToJSValueCode(ValType valType)
		{
			return s_map.Convert(valType);
		}

		/// <summary>
		/// Uses the string overload of Convert, so for example "MC" comes back as
		/// ValType.MultipleChoice.
		/// </summary>
		public static ValType JSValueCodeToValType(string valueCode)
		{
			return s_map.Convert(valueCode);
		}
	}
}
