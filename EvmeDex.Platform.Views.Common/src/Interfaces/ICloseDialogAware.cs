namespace EvmeDex.Platform.Views.Common.Interfaces
{
    /// <summary>
    /// IWindowedDialogViewModel interface that listens for a request to close and sets the confirmed variable accordingly.
    /// </summary>
    public interface ICloseDialogAware
    {
        /// <summary>
        /// Called to ask the dialog view model to close; the owner reads the confirmed state
        /// afterward.
        /// </summary>
        void RaiseRequestClose();
    }
}
