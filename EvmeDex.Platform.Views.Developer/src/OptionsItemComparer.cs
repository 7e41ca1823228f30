/*
 * Treats two options items as equal when OptionListVM.IsMatch says so, but hashes each item by its
 * own GetHashCode.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	internal class OptionsItemComparer : IEqualityComparer<IOptionsItem>
	{
		public bool Equals(IOptionsItem x, IOptionsItem y)
		{
			return OptionListVM.IsMatch(x, y);
		}

		public int GetHashCode(IOptionsItem obj)
		{
			return obj.GetHashCode();
		}
	}
}
