/*
 * Runs a template against the pipeline's DocxFile as one assembly step. A DocxFormProc wraps the
 * document, a TextTmplParseItem is built over it from the context's template cache and factories,
 * and a new ServerParser assembles it with the answers and shared state from the context. On
 * success, the template's table-of-contents setting and the parser's PDF and title results are
 * copied into the context's preferences and Success is returned. A parse failure returns Failed
 * with the parser's error. The processor is disposed when the step ends, whatever the outcome.
 */
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.Assembler.Exceptions;
using EvmeDex.Core.Assembler.Parsers;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.Docx
{
    /// <summary>
    /// Executes a template with a DocxFile as a context.
    /// </summary>
    public class ExecuteDocxTemplateStep : IAssemblyStep<DocxFile>
    {
        /// <summary>
        /// Id generator given to each DocxFormProc this step creates; the constructor stores it
        /// without a null check.
        /// </summary>
        private readonly IIdGenerator _idGenerator;
        /// <summary>
        /// This constant is not used; the mode is passed as a literal below.
        /// </summary>
        private const FormProcMode AssemblyMode = FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY;
        
        public ExecuteDocxTemplateStep(IIdGenerator idGenerator)
        {
            _idGenerator = idGenerator;
        }
        
        /// <summary>
        /// The cancellation token is never read here; all work runs synchronously and an already
        /// completed task is returned.
        /// </summary>
        public Task<AssemblyStepResult> Execute(AssemblyPipelineContext<DocxFile> context, CancellationToken cancellationToken)
        {
            using (var docxFormProcessor = new DocxFormProc(context.AssembledDocument, FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY, _idGenerator))
            {
                // Fields are normalized before the parse item reads the template, so the parser
                // sees them after normalization.
                docxFormProcessor.NormalizeFields();
                var docxTmplParseItem = new TextTmplParseItem(
                    context.TemplateFilePath, 
                    context.Assembly.CreateTemplateContext(context.TemplateFilePath), 
                    new DocxAsmFormProc(docxFormProcessor), 
                    context.TemplateCache, 
                    context.Assembly.TemplateContextFactory, null);
                
                // A failed initialize throws instead of returning Failed.
                if (!docxTmplParseItem.Initialize()) {
                    throw new FailedAssemblyException(docxTmplParseItem.GetLastError());
                }

                var serverParser = new ServerParser();
                var serverModifiedTextCache = new ServerModifiedTextCache();
                // MarkedVariables, InsertPaths and AssemblePaths are the shared objects passed
                // into AssembleDocument, so the parser's changes to them are seen by later steps
                // and by the caller.
                var parserResult = serverParser.Assemble(
                    docxTmplParseItem, 
                    context.AnswerSet, 
                    serverModifiedTextCache, 
                    context.MarkedVariables, 
                    context.InsertPaths,
                    context.AssemblePaths, 
                    context.AssemblyOptions.AssembleWithMarkup, 
                    context.AssemblyOptions.DefaultUtcOffset, 
                    context.RepeatContext);

                // Preferences change only on success.
                if (parserResult.Succeeded)
                {
                    context.PostProcessingPreferences.UpdateTableOfContents = docxTmplParseItem.TemplateProperties.UpdateTableOfContentsServer;
                    context.PostProcessingPreferences.OutputAsPDF = parserResult.OutputAsPDF;
                    context.PostProcessingPreferences.DocumentTitle = parserResult.DocumentTitle;
                    return Task.FromResult(AssemblyStepResult.Success);
                }

                // The preferences stay as they were, and AssembleDocument wraps this text and
                // context in an ErrorInfo.
                return Task.FromResult(AssemblyStepResult.Failed(serverParser.GetParseErrorText(), serverParser.GetParseErrorContext()));
            }

        }
    }
}
