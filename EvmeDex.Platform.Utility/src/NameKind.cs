/*
 * Five kinds of named item, numbered from zero in declaration order.
 */
namespace EvmeDex.Platform.Utility
{
    public enum NameKind
    {
        Component,
        Parameter,
        LocalVariable,
        RecordField,
        TableColumn
    }
}
