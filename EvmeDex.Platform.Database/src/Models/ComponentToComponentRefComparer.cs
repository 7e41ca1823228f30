/*
 * Treats two component references as equal when their source components match and their target
 * components match under ComponentKeyComparer. The hash XORs the two component hashes, so A→B and
 * B→A share a hash, yet Equals keeps them apart because it compares in order.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Database.Models
{
	public class ComponentToComponentRefComparer : EqualityComparer<ComponentToComponentRef>
	{
		public override bool Equals(ComponentToComponentRef x, ComponentToComponentRef y)
		{
			return _componentComparer.Equals(x.SourceComponent, y.SourceComponent)
						 && _componentComparer.Equals(x.TargetComponent, y.TargetComponent);
		}

		public override int GetHashCode(ComponentToComponentRef obj)
		{
			return _componentComparer.GetHashCode(obj.SourceComponent) ^ _componentComparer.GetHashCode(obj.TargetComponent);
		}

		/// <summary>
		/// One inner comparer per instance, shared by Equals and GetHashCode.
		/// </summary>
		ComponentKeyComparer _componentComparer = new ComponentKeyComparer();
	}
}
