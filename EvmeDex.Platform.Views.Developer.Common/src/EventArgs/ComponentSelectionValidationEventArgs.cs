using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    /// <summary>
    /// The EventArgs passed when the ComponentSelection is validated through which Component Selection is decided to Allow/Block the ComponentNameSelector
    /// </summary>
    public class ComponentSelectionValidationEventArgs : System.EventArgs
    {
        /// <summary>
        /// Flag to re-set the search text if in case it is not valid.
        /// </summary>
        public bool IsExistingComponentNameSelected;

        /// <summary>
        /// Flag to check if the search text is valid in the acutal component list or not.
        /// </summary>
        public bool IsValidComponentName;

        /// <summary>
        /// Event argument for the component collection changed if any.
        /// </summary>
        public ComponentCollectionChangedEventArgs ComponentCollectionChangedEventArgs;

        /// <summary>
        /// All fields start false or null, and the validating handler fills them in.
        /// </summary>
        public ComponentSelectionValidationEventArgs()
        {
        }
    }
}
