/*
 * Orders and equates component descriptors by Name alone, so descriptors of different types that
 * share a name count as equal. The hash also depends only on Name, which keeps it consistent with
 * Equals.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class ComparerOfIComponentDescriptor : IComparer<IComponentDescriptor>, IEqualityComparer<IComponentDescriptor>
	{
		public int Compare(IComponentDescriptor x, IComponentDescriptor y)
		{
			return x.Name.CompareTo(y.Name);
		}

		public bool Equals(IComponentDescriptor x, IComponentDescriptor y)
		{
			return x.Name == y.Name;
		}

		public int GetHashCode(IComponentDescriptor obj)
		{
			unchecked
			{
				return 17 * 23 + obj.Name.GetHashCode();
			}
		}
	}
}
