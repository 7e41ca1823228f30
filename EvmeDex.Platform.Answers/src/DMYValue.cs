/*
 * Holds a numeric amount paired with a date unit. DateValue.Plus and Minus read both parts to
 * shift a date by that many days, months or years.
 */
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	public class DMYValue : Value
	{
		private double _number;
		private DateUnit _unit;

		public DMYValue(double val, DateUnit valUnit)
		{
			_number = val;
			_unit = valUnit;
		}

		public override ValType Type() => ValType.DMY;

		public override string TypeName() => Value.ValueName(Type());

		public double GetDMY() => _number;

		public DateUnit GetUnit() => _unit;
	}
}
