namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    /// <summary>
    /// EventArgs to set to the focus to the Component Name Selector after adding the database field.
    /// </summary>
    public class SetFocusToComponentNameSelectorEventArgs : System.EventArgs
    {
    }
}
