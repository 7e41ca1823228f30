/*
 * Dialog request state: a title and context in, a Confirmed result out, and a close-aware data
 * context.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    public interface IRequestContext
    {
        bool Confirmed { get; set; }
        string Title { get; }
        object Context { get; }
        ICloseDialogAware DataContext { get; set; }
    }
}
