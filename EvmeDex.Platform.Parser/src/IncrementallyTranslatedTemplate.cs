using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents an incrementally translated template, containing all the results of a translation,
    /// even if there were errors.
    /// </summary>
    public class IncrementallyTranslatedTemplate
    {
        /// <summary>
        /// Creates a new instance from a partially-translated template and a translated assembly that
        /// originally had errors.
        /// </summary>
        /// <param name="pt">Partially-translated template</param>
        /// <param name="af">Translated assembly</param>
        public IncrementallyTranslatedTemplate(PartiallyTranslatedTemplate pt, TranslatedAdditionalFiles af)
        {
            // The constructor only accepts a template that failed, so this instance never carries
            // emitted script. The success path goes through the constructor that takes a
            // TranslationResult.
            if (pt == null)
                throw new ArgumentNullException("pt");
            if (pt.HasErrors == false)
                throw new ArgumentException("This constructor expects a partially-translated template with errors", "pt");
            if (af == null)
                throw new ArgumentNullException("af");

            this.PartiallyTranslatedTemplate = pt;
            this.TranslatedAdditionalFiles = af;

            this.TemplateContext = pt.TemplateContext;
            this.ComponentContext = pt.ComponentContext;
            this.TemplateFields = pt.TemplateFields;
            // af.HasErrors is checked as well, so that errors in the related files are still
            // reported here.
            this.HasErrors = (pt.HasErrors || af.HasErrors);
            // The template's errors come first, followed by the errors from the related files. The
            // two sequences are combined lazily and are not copied.
            this.Errors = (af.HasErrors
                ? pt.Errors.Concat(af.Errors)
                : pt.Errors
            );
            // No script is emitted for a failed template, so the script is empty and the variable
            // collection is a dummy rather than null.
            this.EmittedInterview = String.Empty;
            this.VarCollection = DummyVarCollection.Create();
            this.TemplateToComponentRefs = Enumerable.Empty<TargetComponentLibrary>();
            this.ComponentToComponentRefs = Enumerable.Empty<SourceComponentLibrary>();
            // Duplicates are removed only when the related files add something. Distinct uses the
            // default equality of FileDependency, so this depends on how that type compares.
            this.DependentFiles = (af.TemplateDependencies.Any()
                ? pt.TemplateDependencies.Concat(af.TemplateDependencies).Distinct()
                : pt.TemplateDependencies
            );
            this.AdditionalFiles = af.AdditionalFilesDependencies;
            this.DataSources = pt.DataSourceDependencies;
            // When the related files add no trigger entries, the template's collection is reused
            // as it is. Otherwise a new case-insensitive dictionary is built.
            if (af.TriggerFiles.Any())
            {
                // Keep the latest trigger time-stamp for paths that appear more than once.
                var triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, DateTime?> trigger in pt.TriggerFiles.Concat(af.TriggerFiles))
                {
                    DateTime? existingTimeStamp;
                    // Lifted comparison on DateTime? is false whenever either side is null. A null
                    // stamp therefore never replaces an existing entry, and a null entry that is
                    // already stored is never replaced by a real stamp. For example, "a.cfg" at
                    // 10:00 followed by "A.CFG" at 11:00 keeps 11:00 under the first key "a.cfg".
                    if (triggerFiles.TryGetValue(trigger.Key, out existingTimeStamp) &&
                        !(trigger.Value > existingTimeStamp))
                        continue;
                    triggerFiles[trigger.Key] = trigger.Value;
                }
                this.TriggerFiles = triggerFiles;
            }
            else
            {
                this.TriggerFiles = pt.TriggerFiles;
            }
            // Missing paths are compared case-insensitively, so "X.cmp" and "x.cmp" are counted
            // once.
            this.MissingFiles = (af.MissingFiles.Any()
                ? pt.MissingFiles.Concat(af.MissingFiles).Distinct(StringComparer.OrdinalIgnoreCase)
                : pt.MissingFiles
            );
            this.EmittedComponentsList = Enumerable.Empty<string>();
            this.HasRowRepeat = false;
            this.TemplateTimeStamp = pt.TemplateTimeStamp;
            // The config and cmp stamps come from the contexts when the object is built, not from
            // the files. Callers compare these stamps to tell whether the translation is out of
            // date.
            this.ConfigTimeStamp = this.TemplateContext.ConfigTimeStamp;
            this.CmpTimeStamp = this.ComponentContext.TimeStamp;
        }

        /// <summary>
        /// Creates a new instance from a partially-translated template, a javascript translation, and
        /// a translated assembly that didn't have errors.
        /// </summary>
        /// <param name="pt">Partially-translated template</param>
        /// <param name="result">Javascript translation of <paramref name="pt"/></param>
        /// <param name="af">Translated assembly</param>
        public IncrementallyTranslatedTemplate(PartiallyTranslatedTemplate pt, TranslationResult result, TranslatedAdditionalFiles af)
        {
            // This is the success path. The template must have no errors, and result must be the
            // composed output of that template.
            if (pt == null)
                throw new ArgumentNullException("pt");
            if (result == null)
                throw new ArgumentNullException("result");
            if (pt.HasErrors == true)
                throw new ArgumentException("This constructor expects a partially-translated template without errors", "pt");
            if (af == null)
                throw new ArgumentNullException("af");

            this.PartiallyTranslatedTemplate = pt;
            this.TranslatedAdditionalFiles = af;

            this.TemplateContext = pt.TemplateContext;
            this.ComponentContext = pt.ComponentContext;
            this.TemplateFields = pt.TemplateFields;

            // This appends to result's own error list, so the object passed in is changed too.
            // HasErrors is read only after the append, so errors from the related files can count
            // toward it.
            result.Errors.AddRange(af.Errors);
            this.HasErrors = result.HasErrors;
            this.Errors = result.Errors;
            this.EmittedInterview = result.EmittedInterview;
            this.VarCollection = result.VarCollection;
            this.TemplateToComponentRefs = result.TemplateToComponentRefs;
            this.ComponentToComponentRefs = result.ComponentToComponentRefs;
            // UnionWith changes result.DependentFiles in place and drops entries already present,
            // using that set's own comparer.
            result.DependentFiles.UnionWith(af.TemplateDependencies);
            this.DependentFiles = result.DependentFiles;
            this.AdditionalFiles = af.AdditionalFilesDependencies;
            this.DataSources = result.DataSources;
            ///<remarks>
            /// We may have two trigger entries with the same path in case of an IF INCLUDE condition, or 
            /// library path (due to conversion of relative path to absolute). We keep the latest trigger
            /// time-stamp in such case.
            ///</remarks>
            foreach (KeyValuePair<string, DateTime?> afTrigger in af.TriggerFiles)
            {
                DateTime? existingTimeStamp;
                // Same merge rule as the error constructor. A later stamp wins, and null never
                // replaces an entry or is replaced. Here the entries are written into result's own
                // dictionary, so any matching of keys follows that dictionary's comparer.
                if (result.TriggerFiles.TryGetValue(afTrigger.Key, out existingTimeStamp) &&
                    !(afTrigger.Value > existingTimeStamp))
                    continue;
                result.TriggerFiles[afTrigger.Key] = afTrigger.Value;
            }
            this.TriggerFiles = result.TriggerFiles;
            // MissingFiles is also merged into result's set in place and then exposed directly.
            result.MissingFiles.UnionWith(af.MissingFiles);
            this.MissingFiles = result.MissingFiles;
            this.EmittedComponentsList = result.EmittedComponentsList;
            this.HasRowRepeat = result.HasRowRepeat;
            this.TemplateTimeStamp = pt.TemplateTimeStamp;
            this.ConfigTimeStamp = this.TemplateContext.ConfigTimeStamp;
            this.CmpTimeStamp = this.ComponentContext.TimeStamp;
        }

        #region Public properties

        /// <summary>
        /// Gets the partially-translated template. This property will never return <c>null</c>.
        /// </summary>
        public PartiallyTranslatedTemplate PartiallyTranslatedTemplate
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the translated assembly. This property will never return <c>null</c>.
        /// </summary>
        public TranslatedAdditionalFiles TranslatedAdditionalFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the parsed template context for the template being translated. This property will
        /// never return <c>null</c>.
        /// </summary>
        public ITemplateContext TemplateContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the parsed component context for the template being translated. This property will
        /// never return <c>null</c>.
        /// </summary>
        public IComponentContext ComponentContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the template fields accessible from the template being translated. This property will
        /// never return <c>null</c>.
        /// </summary>
        public IImmutableList<TemplateField> TemplateFields
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a Boolean value indicating if there were any translation errors
        /// </summary>
        public bool HasErrors
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of any erros that might have occurred during translation. 
        /// </summary>
        public IEnumerable<ErrorInfo> Errors
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains the javascript code genrated by the translation.
        /// </summary>
        public string EmittedInterview
        {
            get;
            private set;
        }

        public IVarCollection VarCollection
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of components referenced by the template.
        /// </summary>
        public IEnumerable<TargetComponentLibrary> TemplateToComponentRefs
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of components referenced by the components in the template.
        /// </summary>
        public IEnumerable<SourceComponentLibrary> ComponentToComponentRefs
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of files the template is dependent on.
        /// </summary>
        public IEnumerable<FileDependency> DependentFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of additional files that were produced or consumed by the translation.
        /// </summary>
        public IEnumerable<FileDependency> AdditionalFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of data sources dependant on the translated template.
        /// </summary>
        public IEnumerable<DataSource> DataSources
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of trigger files that might affect the translation.
        /// </summary>
        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains a collection of referenced files that were not found during parsing and translation.
        /// </summary>
        public IEnumerable<string> MissingFiles
        {
            get;
            private set;
        }

        /// <summary>
        /// IDs of translated or cached components.
        /// </summary>
        public IEnumerable<string> EmittedComponentsList
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates if the template contains row repeat.
        /// </summary>
        public bool HasRowRepeat
        {
            get;
            private set;
        }

        /// <summary>
        /// Time stamp of the template, or <c>null</c> if the template doesn't exist.
        /// </summary>
        public DateTime? TemplateTimeStamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Time stamp of the config file, or <c>null</c> if the config file doesn't exist.
        /// </summary>
        public DateTime? ConfigTimeStamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Time stamp of the cmp file, or <c>null</c> if the cmp file doesn't exist.
        /// </summary>
        public DateTime? CmpTimeStamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the time stamp of the translation.
        /// </summary>
        public DateTime TimeStamp { get; } = DateTime.UtcNow;
        #endregion

        #region Create method (p, ptc)

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object for a template.
        /// </summary>
        /// <param name="templateFilePath">
        /// The path, including the file name, of the template to translate.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'/>
        /// <exception cref='ArgumentException'/>
        /// <exception cref='ApplicationException'/>
        public static IncrementallyTranslatedTemplate Create(string templateFilePath)
        {
            // The registry value "Pretty JavaScript" under "Internal" chooses the output format,
            // and it is false when the value is not set. It is read on every call and is not
            // cached.
            bool usePrettyFormatting = Util.GetHDRegBool("Internal", "Pretty JavaScript", false);
            return Create(templateFilePath, usePrettyFormatting);
        }

        /// <inherit cref="Create(string)"/>
        public static async Task<IncrementallyTranslatedTemplate> CreateAsync(
             string templateFilePath,
             CancellationToken cancellationToken = default)
        {
            // Reads the same registry default as the synchronous overload, so both paths format
            // the output the same way.
            bool usePrettyFormatting = Util.GetHDRegBool("Internal", "Pretty JavaScript", false);
            return await CreateAsync(templateFilePath, usePrettyFormatting, cancellationToken);
        }

        #endregion

        #region Create method (p, upf)

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object for a template.
        /// </summary>
        /// <param name="templateFilePath">
        /// The path, including the file name, of the template to translate.
        /// </param>
        /// <param name="usePrettyFormatting">
        /// <c>true</c> to emit the generated code in a far more human-readable format.
        /// <c>false</c> to emit the generated code as compactly as possible.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'/>
        /// <exception cref='ArgumentException'/>
        /// <exception cref='ApplicationException'/>
        public static IncrementallyTranslatedTemplate Create(string templateFilePath, bool usePrettyFormatting)
        {
            // Create a template context
            ITemplateContext templateContext = new TemplateContextFactory(Components.TemplateContext.CreateReadOnly)(templateFilePath, null, null);
            // Passing null for the cache means every component is translated again on this path.
            return Create(templateFilePath, usePrettyFormatting, templateContext, null);
        }

        /// <inherit cref="Create(string, bool)"/>
        public static async Task<IncrementallyTranslatedTemplate> CreateAsync(
            string templateFilePath,
            bool usePrettyFormatting,
            CancellationToken cancellationToken = default)
        {
            // Create a template context
            TemplateContextFactoryAsync createTemplateContextAsync = new TemplateContextFactoryAsync(Components.TemplateContext.CreateTemplateContextAsync);
            // The async template context is created read-only, which matches CreateReadOnly in the
            // synchronous overload.
            ComponentCollectionFactoryAsync createComponentCollectionAsync = new ComponentCollectionFactoryAsync(Components.ComponentContext.CreateComponentCollectionAsync);
            // The component collection factory is passed in so that components load asynchronously
            // as part of building the context.
            ITemplateContext templateContext = await createTemplateContextAsync(templateFilePath, AccessMode.ReadOnly, createComponentCollectionAsync, cancellationToken);
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, cancellationToken);
        }

        #endregion

        #region Create method (p, tc)

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object for a template.
        /// </summary>
        /// <param name="templateFilePath">
        /// The path, including the file name, of the template to translate.
        /// </param>
        /// <param name="templateContext">
        /// The <see cref="TemplateContext"/> associated with the template to translate.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'>
        /// <paramref name="templateFilePath"/> and/or <paramref name="templateContext"/>
        /// are <c>null</c>.
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <paramref name="templateFilePath"/> specifies an invalid (blank or empty) path.
        /// </exception>
        /// <exception cref='ApplicationException'>
        /// Some unexpected error occurred during the translation.
        /// </exception>
        public static IncrementallyTranslatedTemplate Create(string templateFilePath, ITemplateContext templateContext)
        {
            bool usePrettyFormatting = Util.GetHDRegBool("Internal", "Pretty JavaScript", false);
            // Passing null for the cache means every component is translated again.
            return Create(templateFilePath, usePrettyFormatting, templateContext, null);
        }

        /// <inherit cref="Create(string, ITemplateContext)"/>
        public static async Task<IncrementallyTranslatedTemplate> CreateAsync(
            string templateFilePath,
            ITemplateContext templateContext,
            CancellationToken cancellationToken = default)
        {
            bool usePrettyFormatting = Util.GetHDRegBool("Internal", "Pretty JavaScript", false);
            return await CreateAsync(templateFilePath, usePrettyFormatting, templateContext, cancellationToken);
        }

        #endregion

        #region Create method (p, upf, tc, tcc)

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object for a template.
        /// </summary>
        /// <param name="templateFilePath">
        /// The path, including the file name, of the template to translate.
        /// </param>
        /// <param name="usePrettyFormatting">
        /// <c>true</c> to emit the generated code in a far more human-readable format.
        /// <c>false</c> to emit the generated code as compactly as possible.
        /// </param>
        /// <param name="templateContext">
        /// The <see cref="TemplateContext"/> associated with the template to translate.
        /// </param>
        /// <param name="translatedComponentsCache">
        /// A cache of previously translated components. If this parameter is not <c>null</c>,
        /// the translator will reuse previously translated components if they have not changed
        /// since the last translation.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'>
        /// <paramref name="templateFilePath"/> and/or <paramref name="templateContext"/>
        /// are <c>null</c>.
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <paramref name="templateFilePath"/> specifies an invalid (blank or empty) path.
        /// </exception>
        /// <exception cref='ApplicationException'>
        /// Some unexpected error occurred during the translation.
        /// </exception>
        public static IncrementallyTranslatedTemplate Create(
            string templateFilePath,
            bool usePrettyFormatting,
            ITemplateContext templateContext,
            Dictionary<string, TranslatedComponents> translatedComponentsCache = null)
        {
            // The composer is created before any work starts, but it is used only when the
            // template translates without errors.
            InterviewComposer interviewComposer = new InterviewComposer(TranslateToJavascriptParser.ComposeInterview);

            // Spin off a task to translate the associated files.
            Task<TranslatedAdditionalFiles> afTask = Task.Run(() => TranslatedAdditionalFiles.Create(templateContext));

            // Translate the template to JavaScript
            PartiallyTranslatedTemplate pt = PartiallyTranslatedTemplate.Create(
                templateFilePath, 
                usePrettyFormatting, 
                templateContext, 
                translatedComponentsCache
            );
            // The related files are translated on a thread-pool thread at the same time as the
            // template, and the template is translated on the calling thread. Wait blocks until
            // that work finishes and rethrows its failure wrapped in an AggregateException.
            afTask.Wait();
            // Result does not block here, because the task has already completed.
            TranslatedAdditionalFiles af = afTask.Result;

            // The related files are always waited for, even when the template failed, so that
            // their errors, missing files and triggers are merged into the result.
            if (pt.HasErrors)
            {
                // Return an IncrementallyTranslatedTemplate with errors
                return new IncrementallyTranslatedTemplate(pt, af);
            }
            else
            {
                // Compose the template to HTML
                var js = interviewComposer(pt, null, null);
                // Return an IncrementallyTranslatedTemplate with success
                return new IncrementallyTranslatedTemplate(pt, js, af);
            }
        }

        /// <inherit cref="Create(string, bool, ITemplateContext, Dictionary{string, TranslatedComponents})"/>
        public static async Task<IncrementallyTranslatedTemplate> CreateAsync(
            string templateFilePath,
            bool usePrettyFormatting,
            ITemplateContext templateContext,
            CancellationToken cancellationToken = default)
        {
            // This overload takes no component cache, so components are always translated again.
            // The four-argument synchronous Create accepts a cache.
            InterviewComposer interviewComposer = new InterviewComposer(TranslateToJavascriptParser.ComposeInterview);

            // Spin off a task to translate the associated files.
            Task<TranslatedAdditionalFiles> afTask = Task.Run(() => TranslatedAdditionalFiles.Create(templateContext));

            // Translate the template to JavaScript
            PartiallyTranslatedTemplate pt = await PartiallyTranslatedTemplate.CreateAsync(
                templateFilePath,
                usePrettyFormatting,
                templateContext,
                cancellationToken
            );
            // The related-files task is given no token and runs to completion even after
            // cancellation. These checks only stop the result from being built.
            cancellationToken.ThrowIfCancellationRequested();
            // Awaiting the task rethrows the original exception directly, not wrapped in an
            // AggregateException.
            TranslatedAdditionalFiles af = await afTask;
            cancellationToken.ThrowIfCancellationRequested();

            // Errors from the template alone decide which constructor is used. Errors from the
            // related files never stop the interview from being composed.
            if (pt.HasErrors)
            {
                // Return an IncrementallyTranslatedTemplate with errors
                return new IncrementallyTranslatedTemplate(pt, af);
            }
            else
            {
                // Compose the template to HTML
                var js = interviewComposer(pt, null, null);
                // Return an IncrementallyTranslatedTemplate with success
                return new IncrementallyTranslatedTemplate(pt, js, af);
            }
        }

        #endregion

        #region Component test interview

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object that, when run, will
        /// test the named component in the attached .cmp file.
        /// </summary>
        /// <param name="translatedComponents">
        /// Specifies the components to test.
        /// </param>
        /// <param name="componentName">
        /// The name of the component to test.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'>
        /// <paramref name="translatedComponents"/> and/or <paramref name="componentName"/>
        /// are <c>null</c>.
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <paramref name="componentName"/> specifies a blank or empty path.
        /// </exception>
        /// <exception cref='ApplicationException'>
        /// Some unexpected error occurred during the creation of the interview.
        /// </exception>
        public static IncrementallyTranslatedTemplate CreateComponentTestInterview(TranslatedComponents translatedComponents, string componentName)
        {
            // An empty name is rejected in the same way as null, by throwing
            // ArgumentNullException.
            if (translatedComponents == null)
                throw new ArgumentNullException("translatedComponents");
            if (String.IsNullOrEmpty(componentName))
                throw new ArgumentNullException("componentName");

            // Find the component
            Component cmp = translatedComponents.ComponentContext.FindComponent(componentName);
            // The lookup result is passed on without checking it here, so a name that is not found
            // reaches the null check in the overload below.
            return CreateComponentTestInterview(translatedComponents, cmp);
        }

        /// <summary>
        /// Creates a new <see cref="IncrementallyTranslatedTemplate"/> object that, when run, will
        /// test the supplied component.
        /// </summary>
        /// <param name="translatedComponents">
        /// Specifies the components to test.
        /// </param>
        /// <param name="component">
        /// The <see cref="Component"/> to test.
        /// </param>
        /// <returns>
        /// An <see cref="IncrementallyTranslatedTemplate"/> object that contains the
        /// state and results of the translation. This method never returns <c>null</c>.
        /// </returns>
        /// <exception cref='ArgumentNullException'>
        /// <paramref name="translatedComponents"/> and/or <paramref name="component"/>
        /// are <c>null</c>.
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <paramref name="component"/> does not appear in <paramref name="translatedComponents"/>
        /// or is not read-only.
        /// </exception>
        /// <exception cref='ApplicationException'>
        /// Some unexpected error occurred during the creation of the interview.
        /// </exception>
        public static IncrementallyTranslatedTemplate CreateComponentTestInterview(TranslatedComponents translatedComponents, Component component)
        {
            if (translatedComponents == null)
                throw new ArgumentNullException("translatedComponents");
            if (component == null)
                throw new ArgumentNullException("component");
            // Only read-only components are accepted, because the test interview refers to this
            // instance directly.
            if (!component.IsReadOnly)
                throw new ArgumentException("Parameter 'component' must be read-only");
            // Matching by name is not enough. The instance must be the same object the context
            // returns, so a copy or a component from another context is rejected.
            if (!ReferenceEquals(component, translatedComponents.ComponentContext.FindComponent(component.Name)))
                throw new ArgumentException("Component '" + component.Name + "' not found in component context");
            // Only the types listed in this mask can be tested. Any other type is rejected before
            // any context is built.
            if (!Component.Match(component,
                CompMask.M_VARIABLE_LIST
                | CompMask.M_COMPUTED_VAR
                | CompMask.M_LIST_VAR
                | CompMask.M_TABLE_VAR))
                throw new ArgumentException("Component '" + component.Name + "' has a type that cannot be tested");
            bool usePrettyFormatting = translatedComponents.UsePrettyFormatting;

            // Create a template context that is based on the .cmp and its .cfg file.
            IComponentContext tc = translatedComponents.ComponentContext;
            // The test context is placed beside the .cmp file. Its paths are built by adding
            // extensions to the cmp path in turn: the template extension first, then the config
            // extension on top of that.
            string tplPath = tc.FilePath;
            FileType tplType = FileType.HtmlTemplate;
            string htmlPath = tplPath + Util.GetFileExt(tplType);
            string cfgPath = htmlPath + Util.GetFileExt(FileType.ConfigFile);
            var tcProps = new TemplateProperties()
            {
                TemplateTitle = String.Format("Testing '{0}'", component.Name),
                TemplateDescription = String.Format("Test interview for component '{0}'", component.Name)
            };
            tcProps.SetInitialTemplateProps(tplType);
            // The test template points at the cmp file by its file name without the extension, so
            // the component file is found through the template properties.
            tcProps.PointedToCmp = Path.GetFileNameWithoutExtension(tplPath);
            tcProps.GenerateDefaultInterview = tplType != FileType.JavaScriptInterviewFile;
            tcProps.UseInterviewComputation = tplType == FileType.JavaScriptInterviewFile;
            var tcPropsDesc = new TemplatePropertiesDescriptor(cfgPath, tcProps.Snapshot(), null);
            // These properties exist only in memory, built from the snapshot. Nothing is written
            // to cfgPath.
            var testTemplateContext = new TemplateContext(htmlPath, tcPropsDesc, tc);

            // Translate the "model" part of the template context
            var translatedTemplateProps = new TemplatePropertiesTranslator(TranslatePartToJavascriptParser.TranslateTemplateProperties)(testTemplateContext, usePrettyFormatting);

            // Construct the pseudo-assembly containing our "ASK DLGLOOP 1" and "INCLUDE tplPath" fields.
            string questionText = component.Name;
            // The field text depends on the component type. A dialog "D" becomes "ASK D", and a
            // list or table "L" becomes "LIST L". A computed "C" that takes two parameters becomes
            // "C(UNANSWERED, UNANSWERED)", and any other component keeps its bare name.
            if (component.CompType == CompType.variableListType)
                questionText = "ASK " + component.Name;
            else if (component.CompType == CompType.listVarType || component.CompType == CompType.tableVarType)
                questionText = "LIST " + component.Name;
            else if (component.CompType == CompType.compVarType && ((ComputedVariable)component).HasParameters())
                questionText += "(" + String.Join(", ", Enumerable.Repeat("UNANSWERED", ((ComputedVariable)component).GetParamsCount())) + ")";
            // There is exactly one template field, and its text must match questionText as used by
            // the translated field below.
            var fields = ImmutableList.Create(new TemplateField(questionText, INSERT_FILE_ALLOWED.ALL, null));

            //Using translated fields objects is not the right way to create the searched field, but it was done to decrease future rework.

            //Create CompRefInfo object
            CompRefInfo[] compRefs = new CompRefInfo[] { new CompRefInfo(null, component) };

            // Create the field kind
            FieldKind fieldKind =
                component.CompType == CompType.variableListType ? FieldKind.Ask
                : FieldKind.Merge;

            //Craete js code string

            var js = "$.Test(\"" + TranslationParser.EscapeControlCharacters(component.Name) + "\");";

            // The component name is escaped because it is placed inside a double-quoted JavaScript
            // string literal. With pretty formatting, a line break and two tabs are added to line
            // up the next statement.
            if (usePrettyFormatting)
            {
                js += "\r\n\t\t";
            }

            // Keep an empty var collection as we don't need others
            IEnumerable<Variable> vars = null;   

            //Create a translatedField            
            var translatedField = new TranslatedTemplateField(questionText, testTemplateContext, usePrettyFormatting, null,
                compRefs, Enumerable.Empty<FileDependency>(), Enumerable.Empty<DataSource>(), Enumerable.Empty<KeyValuePair<string, DateTime?>>(), Enumerable.Empty<string>(), fieldKind, js, vars);

            //Create a translatedFields
            var translatedFields = new TranslatedTemplateFields(testTemplateContext, usePrettyFormatting, new TranslatedTemplateField[] { translatedField });            

            // Create a "partially-translated template" that contains this one
            // component as its INCLUDE
            var pt = new PartiallyTranslatedTemplate(testTemplateContext, fields, null,
                translatedTemplateProps, translatedFields, translatedComponents);

            // Get the interview composer method
            InterviewComposer interviewComposer = new InterviewComposer(TranslateToJavascriptParser.ComposeInterview);

            // We don't need assembly for testing
            var af = TranslatedAdditionalFiles.Empty;
            // The test interview has no related files, so this uses the empty instance and no
            // background task is started. Whether errors occurred depends only on the
            // partially-translated template built above.
            if (pt.HasErrors)
            {
                // Return an IncrementallyTranslatedTemplate with errors
                return new IncrementallyTranslatedTemplate(pt, af);
            }
            else
            {
                // Compose the template to HTML
                TranslationResult emittedInterview = interviewComposer(pt, null, null);
                // Return an IncrementallyTranslatedTemplate with success
                return new IncrementallyTranslatedTemplate(pt, emittedInterview, af);
            }
        }

        #endregion
    }
}
