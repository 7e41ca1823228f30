/*
 * Describes a component that supplies options as indexed fields, some of them keys. IsLocalName
 * maps a name to an index that GetLocalName and GetLocalIsKey then accept.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Components
{
	public interface IOptionSourceComponent : IComponent
	{
		bool HasFields { get; }
		int FieldsCount { get; }
		bool HasAnyKey { get; }
		bool HasSingleKey { get; }
		int KeyCount { get; }
		int FirstKeyIndex { get; }
		int LastKeyIndex { get; }
		IEnumerable<int> KeyIndices { get; }
		bool IsLocalName(string name, out int index);
		string GetLocalName(int index);
		bool GetLocalIsKey(int index);
	}
}
