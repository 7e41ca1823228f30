/*
 * Wraps a Guid as a Value. Equality compares the Guids when the operand is an ImageValue. NotEqual
 * negates Equal, so non-image operands still reach the base Value comparison.
 */
using System;
using System.Diagnostics;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class ImageValue : Value
	{
		/// <summary>
		/// Starts from the default Guid value.
		/// </summary>
		public ImageValue() : this(default(Guid))
		{

		}

		public ImageValue(Guid value)
		{
			Value = value;
		}

		public override ValType Type() => ValType.Image;

		public override Value ValueCopy()
		{
			return new ImageValue(Value);
		}

		public Guid Value { get; set; }

		public override string ToString()
		{
			return Value.ToString();
		}

		internal override string DebuggerDisplay
		{
			get
			{
				return Value.ToString();
			}
		}

		public override Value Equal(Value operand)
		{
			if (operand is ImageValue imgVal)
				return new TrueFalseValue(imgVal.Value == Value);

			return base.Equal(operand);
		}

		public override Value NotEqual(Value operand)
		{
			return Equal(operand).Not();
		}
	}
}
