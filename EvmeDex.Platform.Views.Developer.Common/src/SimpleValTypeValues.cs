/*
 * Offers shared static lists of value types. ResultValues repeats Values, in the same order, and
 * adds Undefined at the end.
 */
using EvmeDex.Platform.Answers;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class SimpleValTypeValues
	{
		public static List<ValType> Values { get; } = new List<ValType> { ValType.Text, ValType.Number, ValType.Date, ValType.TrueFalse };
		public static List<ValType> ResultValues { get; } = new List<ValType> { ValType.Text, ValType.Number, ValType.Date, ValType.TrueFalse, ValType.Undefined };
	}
}
