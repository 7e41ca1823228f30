/*
 * Holds a name, a component type and notes, all set once by the constructor and exposed through
 * get-only properties.
 */
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Content
{
    public class VariableDictionaryEntry
    {
        public VariableDictionaryEntry(string name, CompType componentType, string notes)
        {
            Name = name;
            ComponentType = componentType;
            Notes = notes;
        }

        public string Name { get; }
        public CompType ComponentType { get; }
        public string Notes { get; }
    }
}
