/*
 * A mutable holder for a focused property's name, two indexes, offsets, field number, extra data
 * and container tag, with no logic.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
    public sealed class FocusedProperty
    {
        public string PropertyName { get; set; }
        public int PropertyIndex { get; set; }
        public int PropertyIndex2 { get; set; }
        public int FieldOffset { get; set; }
        public int FieldNumber { get; set; }
        public int Offset { get; set; }
        public object FocusData { get; set; }
        public ExpanderTag ContainerTag { get; set; }
    }
}
