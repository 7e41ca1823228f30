/*
 * Pairs a request context that carries only a dialog title with a view model that adds nothing to
 * its dialog base class, for confirming that changes are discarded.
 */
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public sealed class ConfirmDiscardChangesRequestContext : RequestContextBase
    {
        public ConfirmDiscardChangesRequestContext(string title)
        {
            Title = title;
        }

        public override string Title { get; }
    }

    public class ConfirmDiscardChangesViewModel : DialogViewModelBase<ConfirmDiscardChangesRequestContext>
    {
    }
}
