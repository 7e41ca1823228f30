namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Mark up extension overridden class for text fields
    /// </summary>
    public class ThrottledTextBindingExtension : ThrottledBindingExtension<string>
    {
        public ThrottledTextBindingExtension() : base()
        {
            // The intermediate value starts as an empty string, not null.
            SetPropertyDefault(string.Empty);
        }
    }
}
