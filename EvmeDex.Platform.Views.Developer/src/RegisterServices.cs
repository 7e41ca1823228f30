using EvmeDex.Platform.Views.Developer.Services;
using Prism.Ioc;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Responsible for registering all the MIF services
    /// </summary>
    public static class RegisterServices
    {
        /// <summary>
        /// Register all the MIF services
        /// </summary>
        /// <param name="containerRegistry">Container that the services are registered with</param>
        public static void Register(IContainerRegistry containerRegistry)
		{
            // A null registry is ignored and nothing is registered.
            if (containerRegistry == null) { return; }

            // These are singletons, so one instance and its state are shared by all consumers for
            // the life of the container.
            containerRegistry.RegisterSingleton<IComponentEnumerationService, ComponentEnumerationService>();
            containerRegistry.RegisterSingleton<IMergeTextService, MergeTextService>();
            containerRegistry.RegisterSingleton<IAdvancedMergeFieldService, AdvancedMergeFieldService>();
            containerRegistry.RegisterSingleton<IComponentManagementService, ComponentManagementService>();
        }
	}
}
