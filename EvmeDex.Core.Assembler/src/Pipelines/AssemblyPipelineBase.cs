using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// A base class providing a framework for defining a series of synchronous or asynchronous steps into which assembly is organized.
    /// </summary>
    /// <typeparam name="TDocument">The type of document being assembled.  eg. DocxFile, TCharVFile, etc.</typeparam>
    public abstract class AssemblyPipelineBase<TDocument> : IAssemblyPipeline, IDisposable
    {
        /// <summary>
        /// Returns the collection of steps to define how a document should be assembled.
        /// </summary>
        public IEnumerable<IAssemblyStep<TDocument>> Steps { get; private set; }

        /// <summary>
        /// A cache of compiled templates that can be used during the assembly process.
        /// </summary>
        protected ServerTemplateCache TemplateCache { get; }

        /// <summary>
        /// A factory that provides instances of the appropriate template context for assembling a document.
        /// </summary>
        protected TemplateContextFactory TemplateContextFactory { get; }
        
        /// <summary>
        /// Creates and initializes a new document that can be used to assemble content into.
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="assembly">(optional) The asssembly context in use</param>
        /// <returns>A new document initialized and ready for assembly content to be inserted into it.</returns>
        public abstract TDocument OnPipelineStarting(string templateFilePath, AssemblyBase assembly);

        /// <summary>
        /// Optionally, if the assembly didn't fail, converts the assembled document into a Stream.
        /// </summary>
        /// <param name="assembledDocument">The assembled document</param>
        /// <returns>A stream representing the assembled document</returns>
        public abstract Stream OnPipelineEnding(TDocument assembledDocument);

        /// <summary>
        /// Creates an instance of an AssemblyPipeline.
        /// </summary>
        /// <param name="formProcFactory">A factory used to create form processors.</param>
        /// <param name="templateContextFactory">A factory used to create templates to assemble.</param>
        /// <param name="steps">A collection of steps defining the assembly process.</param>
        public AssemblyPipelineBase(IFormProcFactory formProcFactory, TemplateContextFactory templateContextFactory, IEnumerable<IAssemblyStep<TDocument>> steps)
        {
            // Each pipeline owns its own template cache, and Dispose flushes it.
            TemplateCache = new ServerTemplateCache(formProcFactory);
            TemplateContextFactory = templateContextFactory;
            Steps = steps;
        }
        
        /// <summary>
        /// Assembles the given template with the answer set provided
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="answerSet">The set of answers to assemble</param>
        /// <param name="assemblyOptions">Options to using during assembly</param>
        /// <param name="markedVariables">Useful state information</param>
        /// <param name="assemblePaths">State information about the paths that have been assembled</param>
        /// <param name="insertPaths">State information about the paths that have been inserted</param>
        /// <param name="repeatContext">What repeat grammars are associated with the current assembly</param>
        /// <param name="cancellationToken">An abort mechanism</param>
        /// <returns>A task that provides directions to assemble a template and insert it into the result document.</returns>
        public async Task<AssemblyPipelineResult> AssembleDocument(string templateFilePath, 
            IAnswerSet answerSet, 
            AssemblyOptions assemblyOptions,
            MarkedVariables markedVariables, 
            IList<HDContext> assemblePaths, 
            HDStringTable insertPaths,
            IList<RepeatContext> repeatContext,
            CancellationToken cancellationToken)
        {
            // Validate
            if (templateFilePath == null) throw new ArgumentNullException(nameof(templateFilePath));
            // The null check comes first so that a null path raises ArgumentNullException and not
            // this ArgumentException.
            if (string.IsNullOrWhiteSpace(templateFilePath)) throw new ArgumentException("A template path cannot be whitespace.", nameof(templateFilePath));
            if (!Util.IsValidFilePath(templateFilePath)) throw new ArgumentException($"The template file path '{templateFilePath}' is not a valid path.", nameof(templateFilePath));
            if (answerSet == null) throw new ArgumentNullException(nameof(answerSet));
            if (assemblyOptions == null) throw new ArgumentNullException(nameof(assemblyOptions));
            // repeatContext is the only state argument left unchecked, so null is passed on to the
            // steps as is.
            if (markedVariables == null) throw new ArgumentNullException(nameof(markedVariables));
            if (assemblePaths == null) throw new ArgumentNullException(nameof(assemblePaths));
            if (insertPaths == null) throw new ArgumentNullException(nameof(insertPaths));
            
            // Prepare state
            markedVariables.ClearMarkedVars();
            // A fresh assembly context is made per call, but the marked variables, paths and
            // insert table passed in are shared and changed by the steps.
            var assembly = new AssemblyBase(TemplateContextFactory);
            // Preferences start with no table-of-contents update, no PDF output and no title;
            // steps overwrite them only when their parse succeeds.
            PostAssemblyPreferences postAssemblyPreferences = new PostAssemblyPreferences
            {
                UpdateTableOfContents = false, OutputAsPDF = false, DocumentTitle = null
            };
            // OnPipelineStarting runs inside this initializer, so anything it throws leaves the
            // method before any step runs and is not turned into a failed result.
            var pipelineContext = new AssemblyPipelineContext<TDocument>
            {
                AnswerSet = answerSet,
                AssemblePaths = assemblePaths,
                Assembly = assembly,
                AssemblyOptions = assemblyOptions,
                InsertPaths = insertPaths,
                MarkedVariables = markedVariables,
                RepeatContext = repeatContext,
                TemplateFilePath = templateFilePath,
                PostProcessingPreferences = postAssemblyPreferences,
                AssembledDocument = OnPipelineStarting(templateFilePath, assembly),
                TemplateCache = TemplateCache
            };

            // Process the steps
            foreach (var step in Steps)
            {
                // Cancellation is checked only between steps; a step already running finishes
                // unless it watches the token itself.
                var stepResult = cancellationToken.IsCancellationRequested ? AssemblyStepResult.Cancelled : await step.Execute(pipelineContext, cancellationToken);
                // The first step that does not succeed stops the pipeline, and later steps never
                // run.
                if (stepResult.Status != AssemblyStepResult.StatusType.Succeeded)
                {
                    var errors = new ErrorInfo(stepResult.ErrorMessage, stepResult.ParseContext);
                    // A failed result still carries the preferences gathered so far, but never a
                    // document.
                    return new AssemblyPipelineResult { Succeeded = false, Errors = errors, Preferences = pipelineContext.PostProcessingPreferences, AssembledDocument = null };
                }
            }
            
            // OnPipelineEnding runs only after every step has succeeded.
            return new AssemblyPipelineResult
            {
                Succeeded = true,
                Errors = null,
                Preferences = pipelineContext.PostProcessingPreferences,
                AssembledDocument = OnPipelineEnding(pipelineContext.AssembledDocument)
            };
        }
        
        /// <summary>
        /// Releases any resources held until the assembly process had completed.
        /// </summary>
        public virtual void Dispose()
        {
            // Derived pipelines release their own resources before calling this.
            TemplateCache.Flush();
        }
    }
}
