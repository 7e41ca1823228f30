/*
 * Three-state marker for whether a dialog item is a key, is not, or neither applies.
 */
namespace EvmeDex.Platform.Views.Common
{
    public enum DlgItemKeyType
    {
        IsKey,
        IsNotKey,
        NotAvailable
    }
}
