/*
 * Keeps one template context per file path, creating missing ones through a factory delegate and
 * caching them case-insensitively. CreateTemplateContext and the TemplateContextFactory delegate
 * both route back into GetTemplateContext, so callers holding the delegate reuse the same cache.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Parser {
	public class AssemblyBase : AssemblyContext {
		public AssemblyBase(TemplateContextFactory templateContextFactory) {
			_templateContextFactory = templateContextFactory;
		}

		public AssemblyBase(ITemplateContext templateContext) {
			_contextCache[templateContext.FilePath] = templateContext;
		}

		public TemplateContextFactory TemplateContextFactory => new TemplateContextFactory(CreateTemplateContext);

		public override ITemplateContext GetTemplateContext(string templateFilePath) {
			if (!_contextCache.TryGetValue(templateFilePath, out var templateContext)) {
				// On a miss the path is normalized by Util.EnforceActualFileName, and the new
				// context is stored under the normalized path rather than the key first looked up.
				templateFilePath = Util.EnforceActualFileName(templateFilePath);
				// Every context built here receives the same two component caches.
				templateContext = _templateContextFactory(templateFilePath, _cmpCache, _ctxCache);
				_contextCache[templateFilePath] = templateContext;
			}

			return templateContext;
		}

		public virtual ITemplateContext CreateTemplateContext(string templateFilePath, Dictionary<string, ComponentCollection> cmpCache = null, Dictionary<string, IComponentContext> ctxCache = null) {
			// The cache arguments are ignored.
			return GetTemplateContext(templateFilePath);
		}

		protected readonly TemplateContextFactory _templateContextFactory;
		protected readonly Dictionary<string, ComponentCollection> _cmpCache = new Dictionary<string, ComponentCollection>(StringComparer.OrdinalIgnoreCase);
		protected readonly Dictionary<string, IComponentContext> _ctxCache = new Dictionary<string, IComponentContext>(StringComparer.OrdinalIgnoreCase);
		protected readonly Dictionary<string, ITemplateContext> _contextCache = new Dictionary<string, ITemplateContext>(StringComparer.OrdinalIgnoreCase);
	}
}
