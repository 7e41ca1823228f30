/*
 * Parses templates and loads component collections for an assembly context, sharing concurrent
 * work through per-path asynchronous caches. Each lookup first checks an optional preset
 * dictionary given at construction, keyed by file path ignoring case, and falls back to parsing or
 * loading only on a miss. Subclasses supply ParseTemplateAsync. Metadata flows from there through
 * the cache into the ProcessTemplate methods, and the recursive variants follow each metadata's
 * referenced template paths. CreateParseItem pairs a template context with a form processor chosen
 * by file type and returns an initialized parse item. The synchronous GetTemplateContext blocks on
 * the async path.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static EvmeDex.Platform.FormProc.FormProcMode;

namespace EvmeDex.Platform.Parser
{
    public abstract class ParallelParsingContext<TMetadata, TProgress> : AssemblyContext
        where TMetadata : ITemplateReferences<TMetadata>
    {
        /// <summary>
        /// Preset metadata by template path; a hit bypasses both the cache and parsing. It is null
        /// when no collection was supplied, so every lookup null-checks it first.
        /// </summary>
        private readonly ImmutableDictionary<string /* Template File Path */, TMetadata> _initialTemplateMetadataDict;

        /// <summary>
        /// Preset field lists; when a path is present, GetFormProcessorAsync builds the processor
        /// from these fields instead of opening the template file.
        /// </summary>
        private readonly ImmutableDictionary<string /* Template File Path */, IImmutableList<TemplateField>> _initialTemplateFieldsDict;

        private readonly ImmutableDictionary<string /* Template File Path */, ITemplateContext> _initialTemplateContextDict;

        /// <summary>
        /// Preset component collections, consulted before the component cache; like the other
        /// presets it stays null unless supplied.
        /// </summary>
        private readonly ImmutableDictionary<string /* Component File Path */, ComponentCollection> _initialComponentCollectionDict;

        /// <summary>
        /// Cache whose factory is CreateTemplateMetadataAsync; keys use the same case-insensitive
        /// comparer as the presets.
        /// </summary>
        private readonly AsyncCacheExt<string /* Template File Path*/, TMetadata, TProgress> _templateMetadataCache;

        /// <summary>
        /// Cache filled by CreateComponentCollectionAsync; the access mode reaches that factory as
        /// the cache's user state.
        /// </summary>
        private readonly AsyncCacheExt<string /* Component File Path*/, ComponentCollection, TProgress> _componentCollectionCache;

        #region Constructors

        protected ParallelParsingContext()
            : this(null, null, null, null)
        {
        }

        protected ParallelParsingContext(IEnumerable<KeyValuePair<string, TMetadata>> initialTemplateMetadata)
            : this(initialTemplateMetadata, null, null, null)
        {
        }

        protected ParallelParsingContext(IEnumerable<KeyValuePair<string, IImmutableList<TemplateField>>> initialTemplateFields)
            : this(null, initialTemplateFields, null, null)
        {
        }

        protected ParallelParsingContext(IEnumerable<KeyValuePair<string, ITemplateContext>> initialTemplateContexts)
            : this(null, null, initialTemplateContexts, null)
        {
        }

        protected ParallelParsingContext(IEnumerable<KeyValuePair<string, TMetadata>> initialTemplateMetadata, IEnumerable<KeyValuePair<string, IImmutableList<TemplateField>>> initialTemplateFields, IEnumerable<KeyValuePair<string, ITemplateContext>> initialTemplateContexts)
            : this(initialTemplateMetadata, initialTemplateFields, initialTemplateContexts, null)
        {
        }

        /// <summary>
        /// Each preset collection becomes a case-insensitive dictionary only when supplied. The two
        /// caches are always created, so lookups that miss the presets still work when no presets
        /// are given at all.
        /// </summary>
        protected ParallelParsingContext(IEnumerable<KeyValuePair<string, TMetadata>> initialTemplateMetadata, IEnumerable<KeyValuePair<string, IImmutableList<TemplateField>>> initialTemplateFields, IEnumerable<KeyValuePair<string, ITemplateContext>> initialTemplateContexts, IEnumerable<KeyValuePair<string, ComponentCollection>> initialComponentCollections)
        {
            if (initialTemplateMetadata != null)
                _initialTemplateMetadataDict = ImmutableDictionary.CreateRange<string, TMetadata>(StringComparer.OrdinalIgnoreCase, initialTemplateMetadata);
            if (initialTemplateFields != null)
                _initialTemplateFieldsDict = ImmutableDictionary.CreateRange<string, IImmutableList<TemplateField>>(StringComparer.OrdinalIgnoreCase, initialTemplateFields);
            if (initialTemplateContexts != null)
                _initialTemplateContextDict = ImmutableDictionary.CreateRange<string, ITemplateContext>(StringComparer.OrdinalIgnoreCase, initialTemplateContexts);
            if (initialComponentCollections != null)
                _initialComponentCollectionDict = ImmutableDictionary.CreateRange<string, ComponentCollection>(StringComparer.OrdinalIgnoreCase, initialComponentCollections);
            _templateMetadataCache = new AsyncCacheExt<string, TMetadata, TProgress>(StringComparer.OrdinalIgnoreCase, CreateTemplateMetadataAsync);
            _componentCollectionCache = new AsyncCacheExt<string, ComponentCollection, TProgress>(StringComparer.OrdinalIgnoreCase, CreateComponentCollectionAsync);
        }

        #endregion

        #region Abstracts

        /// <summary>
        /// Reached only through the metadata cache, on a thread-pool thread started by
        /// CreateTemplateMetadataAsync.
        /// </summary>
        protected abstract Task<TMetadata> ParseTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress);

        #endregion

        #region HDThreadableInterface Overrides

        private Task<TMetadata> CreateTemplateMetadataAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress, object userState)
        {
            Logger.Log.LoadingTemplateMetadataIntoCache(templateFilePath);
            // Task.Run moves the parse off the caller's thread, so synchronous work before the
            // subclass's first await does not run on the thread that asked the cache.
            return Task.Run(() => ParseTemplateAsync(templateFilePath, cancellationToken, progress));
        }

        private Task<ComponentCollection> CreateComponentCollectionAsync(string componentFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress, object userState)
        {
            Logger.Log.LoadingComponentCollectionIntoCache(componentFilePath);
            // userState is unboxed to AccessMode; GetComponentCollectionAsync supplies it, and any
            // other state type would make this cast throw.
            return ComponentContext.CreateComponentCollectionAsync(componentFilePath, (AccessMode)userState, cancellationToken);
        }

        private Task<TMetadata> GetTemplateMetadataAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            // The throw happens synchronously, before a task exists, so ProcessTemplatesAsync with
            // a null or empty path in its list throws from the call itself rather than returning a
            // faulted task.
            if (string.IsNullOrEmpty(templateFilePath))
                throw new ArgumentNullException(nameof(templateFilePath));

            if (_initialTemplateMetadataDict != null && _initialTemplateMetadataDict.TryGetValue(templateFilePath, out var result))
            {
                Logger.Log.UsingPresetTemplateMetadata(templateFilePath);
                return Task.FromResult(result);
            }

            Logger.Log.TemplateMetadataCacheLookup(templateFilePath);
            return _templateMetadataCache[templateFilePath, cancellationToken, progress];
        }

        /// <summary>
        /// Builds the processor synchronously and wraps it in a completed task, so failures surface
        /// as exceptions thrown by the call, not through the task.
        /// </summary>
        private Task<IFormProc> GetFormProcessorAsync(string templateFilePath, IFormProcFactory formProcFactory, IHotFormsSession session, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            IFormProc result = null;
            var fileType = Util.GetFileType(templateFilePath);
            try
            {
                // Preset fields take priority over the file: the processor is built from field
                // definitions alone, and a null entry counts as an empty field list.
                if (_initialTemplateFieldsDict != null && _initialTemplateFieldsDict.TryGetValue(templateFilePath, out var fields))
                {
                    if (fields == null)
                        fields = ImmutableList<TemplateField>.Empty;

                    // Automator templates use the graphical processor, and every other file type
                    // uses the text processor.
                    if (fileType == FileType.AutomatorTemplate || fileType == FileType.AutomatorPdfTemplate)
                        result = formProcFactory.CreateGraphicTemplateFieldFormProc(fileType, fields);
                    else
                        result = formProcFactory.CreateTextTemplateFieldFormProc(fileType, fields);
                }
                else if (fileType == FileType.AutomatorTemplate || fileType == FileType.AutomatorPdfTemplate)
                    result = formProcFactory.CreateGraphicFormProc(templateFilePath, null, session, FormProcMode.TEMPLATE_READ_ONLY);
                else
                    result = formProcFactory.CreateTextFormProc(templateFilePath, FormProcMode.TEMPLATE_READ_ONLY);
            }
            catch
            {
                if (result != null)
                    formProcFactory.FreeFormProc(result);
                throw;
            }

            // A processor that reports an error is freed, and its error text becomes the exception
            // message, so callers receive either a usable processor or an exception.
            if (result.HasError())
            {
                var errorText = result.GetErrorText();
                formProcFactory.FreeFormProc(result);
                throw new Exception(errorText);
            }

            return Task.FromResult(result);
        }

        protected Task<ITemplateContext> GetTemplateContextAsync(string templateFilePath, CancellationToken cancellationToken = default(CancellationToken), IProgress<TProgress> progress = null)
        {
            if (_initialTemplateContextDict != null && _initialTemplateContextDict.TryGetValue(templateFilePath, out var templateContext))
            {
                Logger.Log.UsingPresetTemplateContext(templateFilePath);
                return Task.FromResult(templateContext);
            }

            // A preset miss creates a new read-only context and hands it
            // GetComponentCollectionAsync as its loader, so component loads also go through the
            // presets and the shared cache.
            return TemplateContext.CreateTemplateContextAsync(templateFilePath, AccessMode.ReadOnly, GetComponentCollectionAsync, cancellationToken);
        }

        private Task<ComponentCollection> GetComponentCollectionAsync(string componentFilePath, AccessMode accessMode, CancellationToken cancellationToken)
        {
            if (_initialComponentCollectionDict != null && _initialComponentCollectionDict.TryGetValue(componentFilePath, out var componentCollection))
            {
                Logger.Log.UsingPresetComponentCollection(componentFilePath);
                return Task.FromResult(componentCollection);
            }

            Logger.Log.ComponentCollectionCacheLookup(componentFilePath);
            // Progress is not forwarded to the component cache, and the access mode travels as
            // user state; the cache key is the path alone.
            return _componentCollectionCache[componentFilePath, cancellationToken, null, accessMode];
        }

        public override ITemplateContext GetTemplateContext(string templateFilePath)
        {
            // Runs the async lookup inside a single-threaded AsyncContext and blocks until it
            // finishes, with the default token and no progress.
            return AsyncContext.Run(() => GetTemplateContextAsync(templateFilePath));
        }

        #endregion

        /// <summary>
        /// The convenience overloads fill in CancellationToken.None or null progress, and all of
        /// them end at GetTemplateMetadataAsync.
        /// </summary>
        protected Task<TMetadata> ProcessTemplateAsync(string templateFilePath)
        {
            return ProcessTemplateAsync(templateFilePath, CancellationToken.None, null);
        }

        protected Task<TMetadata> ProcessTemplateAsync(string templateFilePath, CancellationToken cancellationToken)
        {
            return ProcessTemplateAsync(templateFilePath, cancellationToken, null);
        }

        protected Task<TMetadata> ProcessTemplateAsync(string templateFilePath, IProgress<TProgress> progress)
        {
            return ProcessTemplateAsync(templateFilePath, CancellationToken.None, progress);
        }

        protected Task<TMetadata> ProcessTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            return GetTemplateMetadataAsync(templateFilePath, cancellationToken, progress);
        }

        protected Task<TMetadata[]> ProcessTemplatesAsync(IEnumerable<string> templateFilePaths)
        {
            return ProcessTemplatesAsync(templateFilePaths, CancellationToken.None, null);
        }

        protected Task<TMetadata[]> ProcessTemplatesAsync(IEnumerable<string> templateFilePaths, CancellationToken cancellationToken)
        {
            return ProcessTemplatesAsync(templateFilePaths, cancellationToken, null);
        }

        protected Task<TMetadata[]> ProcessTemplatesAsync(IEnumerable<string> templateFilePaths, IProgress<TProgress> progress)
        {
            return ProcessTemplatesAsync(templateFilePaths, CancellationToken.None, progress);
        }

        protected Task<TMetadata[]> ProcessTemplatesAsync(IEnumerable<string> templateFilePaths, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            // Starts every template at once and awaits them all; results come back in input order,
            // and the combined task faults if any one of them fails.
            return Task.WhenAll(templateFilePaths.Select(tfp => ProcessTemplateAsync(tfp, cancellationToken, progress)));
        }

        /// <summary>
        /// translatedTemplates holds only the paths on the current chain from the root, and each
        /// child gets its own extended copy. For A→B→A, B's set is {A,B}, so the reference back to
        /// A is skipped. If A references B and C and both reference D, D is processed on both
        /// branches under {A,B,D} and {A,C,D}.
        /// </summary>
        private async Task<TMetadata[]> ProcessTemplateRecursiveAsync(string templateFilePath, ImmutableHashSet<string> translatedTemplates, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            var parentTemplateMetadata = await ProcessTemplateAsync(templateFilePath, cancellationToken, progress).ConfigureAwait(false);
            var childrenTasks =
                from fp in parentTemplateMetadata.ReferencedTemplateFilePaths
                where !translatedTemplates.Contains(fp)
                select ProcessTemplateRecursiveAsync(fp, translatedTemplates.Add(fp), cancellationToken, progress);
            var childrenTemplatesMetadata = await Task.WhenAll(childrenTasks).ConfigureAwait(false);


            // The parent comes first, then the children flattened in reference order; Distinct
            // keeps the first occurrence of repeated metadata using TMetadata's equality, so D
            // from the example appears once only when both branches yield equal metadata.
            return new[] { parentTemplateMetadata }.Concat(childrenTemplatesMetadata.SelectMany(md => md)).Distinct().ToArray();
        }

        protected Task<TMetadata[]> ProcessTemplateRecursiveAsync(string templateFilePath)
        {
            // Each entry point seeds the visited set with the root itself, compared ignoring case,
            // so a child reference back to the root is not followed.
            return ProcessTemplateRecursiveAsync(templateFilePath, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath), CancellationToken.None, null);
        }

        protected Task<TMetadata[]> ProcessTemplateRecursiveAsync(string templateFilePath, CancellationToken cancellationToken)
        {
            return ProcessTemplateRecursiveAsync(templateFilePath, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath), cancellationToken, null);
        }

        protected Task<TMetadata[]> ProcessTemplateRecursiveAsync(string templateFilePath, IProgress<TProgress> progress)
        {
            return ProcessTemplateRecursiveAsync(templateFilePath, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath), CancellationToken.None, progress);
        }

        protected Task<TMetadata[]> ProcessTemplateRecursiveAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            return ProcessTemplateRecursiveAsync(templateFilePath, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath), cancellationToken, progress);
        }

        protected Task<TMetadata[][]> ProcessTemplatesRecursiveAsync(IEnumerable<string> templateFilePaths)
        {
            return ProcessTemplatesRecursiveAsync(templateFilePaths, CancellationToken.None, null);
        }

        protected Task<TMetadata[][]> ProcessTemplatesRecursiveAsync(IEnumerable<string> templateFilePaths, CancellationToken cancellationToken)
        {
            return ProcessTemplatesRecursiveAsync(templateFilePaths, cancellationToken, null);
        }

        protected Task<TMetadata[][]> ProcessTemplatesRecursiveAsync(IEnumerable<string> templateFilePaths, IProgress<TProgress> progress)
        {
            return ProcessTemplatesRecursiveAsync(templateFilePaths, CancellationToken.None, progress);
        }

        protected Task<TMetadata[][]> ProcessTemplatesRecursiveAsync(IEnumerable<string> templateFilePaths, CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            // Each root gets its own visited set, so roots are traversed independently; the outer
            // array holds one flattened result per input path, in input order.
            return Task.WhenAll(templateFilePaths.Select(fp => ProcessTemplateRecursiveAsync(fp, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, fp), cancellationToken, progress)));
        }

        /// <summary>
        /// Loads the template context first, then picks the parse item by file type. Automator
        /// templates need a session and a graphical processor, JavaScript interview files need no
        /// processor, and every other type gets a text processor.
        /// </summary>
        protected async Task<CParseItem> CreateParseItem(string templateFilePath, IFormProcFactory formProcFactory, IHotFormsSession session = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<TProgress> progress = null)
        {
            CParseItem parseItem = null;
            var templateContext = await GetTemplateContextAsync(templateFilePath, cancellationToken, progress).ConfigureAwait(false);
            var fileType = Util.GetFileType(templateFilePath);
            if (fileType == FileType.AutomatorTemplate || fileType == FileType.AutomatorPdfTemplate)
            {
                // Only the graphical branch needs a session; the text branch passes it through to
                // GetFormProcessorAsync, where the text factory ignores it.
                if (session == null)
                    throw new ArgumentNullException(nameof(session), "A HotForms seesion is required to create a graphical template parse item.");

                var formProc = await GetFormProcessorAsync(templateFilePath, formProcFactory, session, cancellationToken, progress).ConfigureAwait(false);
                parseItem = new GraphicTmplParseItem(templateFilePath, templateContext, formProc, templateFilePath, session, null, 3u);
            }
            else if (fileType == FileType.JavaScriptInterviewFile)
                parseItem = new InterviewParseItem(templateFilePath, templateContext, 515u);
            else
            {
                var formProc = await GetFormProcessorAsync(templateFilePath, formProcFactory, session, cancellationToken, progress).ConfigureAwait(false);
                parseItem = new TextTmplParseItem(templateFilePath, templateContext, formProc, null, null, null, null, 3u);
            }

            // Initialize reports failure through its return value, which is turned into an
            // exception carrying GetLastError, so a returned item has always been initialized
            // successfully.
            if (!parseItem.Initialize())
                throw new Exception(parseItem.GetLastError());
            return parseItem;
        }
    }
}
