namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    /// <summary>
    /// A set of event data for a changed field property (checkbox or selection) event.
    /// </summary>
    public class FieldPropertyChangedEventArgs : System.EventArgs
    {
        public bool LoadingFieldProperties { get; }

        /// <summary>
        /// Constructor for the FieldPropertyChangedEventArgs class.
        /// </summary>
        public FieldPropertyChangedEventArgs(bool loadingFieldProperties)
        {
            // This is true when the change comes from loading a field's properties rather than
            // from a user edit.
            LoadingFieldProperties = loadingFieldProperties;
        }
    }
}
