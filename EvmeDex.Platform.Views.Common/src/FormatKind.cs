/*
 * Categories of value format; None is first and so is the default.
 */
namespace EvmeDex.Platform.Views.Common
{
    public enum FormatKind
    {
        None,
        Text,
        Number,
        Date,
        TrueFalse,
        List
    }
}
