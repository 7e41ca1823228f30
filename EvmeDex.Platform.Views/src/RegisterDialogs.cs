using EvmeDex.Platform.Views.Options;
using Prism.Ioc;
using Prism.Regions;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// Registers the app's dialogs with the Prism container.
    /// </summary>
    public static class RegisterDialogs
    {
        public static void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A null registry is ignored silently instead of throwing.
            if (containerRegistry == null)
            {
                return;
            }
            containerRegistry.RegisterDialog<OptionsView, OptionsViewModel>();
            // The options dialog's view model is made with the options model the programs share.
            containerRegistry.RegisterInstance(typeof(EvmeDex.Platform.Utility.IOptionsModel), EvmeDex.Platform.Utility.OptionsModel.GetStaticInstance());
        }
    }
}
