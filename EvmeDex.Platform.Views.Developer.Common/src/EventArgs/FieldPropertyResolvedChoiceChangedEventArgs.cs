/*
 * Event data whose IsLoadingNewField starts false and can be set after construction.
 */
namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class FieldPropertyResolvedChoiceChangedEventArgs : System.EventArgs
    {
        public FieldPropertyResolvedChoiceChangedEventArgs()
            : base()
        {
            IsLoadingNewField = false;
        }

        public bool IsLoadingNewField { get; set; }
    }
}
