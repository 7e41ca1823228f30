/*
 * A string field property named VariableName, whose owner is the repeat specification and whose
 * governor is that specification's FieldSpec. The repeat specification must be non-null, because
 * FieldSpec is read while the base constructor's arguments are evaluated. Equality and hash code
 * both use ResolvedChoice. So two items that resolve to the same variable name count as one in
 * sets and dictionaries.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Views.Developer
{
	public class RepeatedVariableItem : FieldProperty<string>, IEquatable<RepeatedVariableItem>
	{
		private IRepeatFieldSpecification _repeatSpec;

		/// <summary>
		/// Constructor for a FieldProperty object that lives outside the scope of the Field class.
		/// </summary>
		public RepeatedVariableItem(IRepeatFieldSpecification repeatSpec)
			: base("", repeatSpec, repeatSpec.FieldSpec, "VariableName")
		{
			_repeatSpec = repeatSpec;
		}

		internal RepeatedVariableItem(IRepeatFieldSpecification repeatSpec, EvmeDex.Platform.Content.IComponentDescriptor cd)
			: base("", repeatSpec, repeatSpec.FieldSpec, "VariableName")
		{
			_repeatSpec = repeatSpec;
		}

		public bool Equals(RepeatedVariableItem other)
		{
			return this.ResolvedChoice == other.ResolvedChoice;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is RepeatedVariableItem))
			{
				return false;
			}
			else
			{
				return this.ResolvedChoice == ((RepeatedVariableItem)obj).ResolvedChoice;
			}
		}

		public override int GetHashCode()
		{
			return this.ResolvedChoice.GetHashCode();
		}
	}
}
