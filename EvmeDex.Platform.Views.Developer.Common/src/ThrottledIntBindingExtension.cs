namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Mark up extension overridden class for integers
    /// </summary>
    public class ThrottledIntBindingExtension : ThrottledBindingExtension<int>
    {
        public ThrottledIntBindingExtension() : base()
        {
            // The intermediate value starts at 0 until the target reports a value.
            SetPropertyDefault(0);
        }
    }
}
