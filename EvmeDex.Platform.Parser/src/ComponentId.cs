using System;
using System.Diagnostics;

using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Identifies a component by its name and type; used as a key in the component reference maps.
	/// </summary>
	[DebuggerDisplay("{Name}, {Type}")]
	public sealed class ComponentId : IEquatable<ComponentId>
	{
		public ComponentId(string name, CompType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }
		public CompType Type { get; }

		public ComponentIdDTO ToComponentIdDTO() => new ComponentIdDTO { Name = Name, Type = Type };

		public bool Equals(ComponentId other) => other != null && Type == other.Type && string.Equals(Name, other.Name, StringComparison.Ordinal);

		public override bool Equals(object obj) => Equals(obj as ComponentId);

		public override int GetHashCode() => ((Name ?? string.Empty).GetHashCode() * 397) ^ (int)Type;

		public override string ToString() => $"{Name}:{Type}";

		public string StringDump => string.Format("{0}:{1}", Name, Type);
	}
}
