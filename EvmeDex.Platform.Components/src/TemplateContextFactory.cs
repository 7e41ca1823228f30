using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// A delegate for a function that produces a template context object given a path to a template file.
	/// </summary>
	/// <param name="templateFilePath">The template file.</param>
	/// <returns>The template context object.</returns>
	public delegate ITemplateContext TemplateContextFactory(string templateFilePath, Dictionary<string, ComponentCollection> cmpCache = null, Dictionary<string, IComponentContext> ctxCache = null);

	/// <summary>
	/// The async form loads the component collection through the given factory and honours the
	/// cancellation token.
	/// </summary>
	public delegate Task<ITemplateContext> TemplateContextFactoryAsync(string templateFilePath, AccessMode accessMode, ComponentCollectionFactoryAsync componentCollectionFactory, System.Threading.CancellationToken cancellationToken);
}
