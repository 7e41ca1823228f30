using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.Assembler.Exceptions;
using EvmeDex.Core.Assembler.Parsers;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.Pdf
{
    /// <summary>
    /// An assembly step that can be used in the pipeline to assemble the server parser executed with in a Pdf Assembly Context.
    /// </summary>
    public class ExecutePdfTemplateStep : IAssemblyStep<PdfAssemblyDocument>
    {
        /// <summary>
        /// Executes the step
        /// </summary>
        /// <param name="context">The context containing the templates to execute and content to assemble.</param>
        /// <param name="cancellationToken">Cancellation may be requested as a result of the user or some other event like a timeout.</param>
        /// <returns>A task containing the result of executing the step.</returns>
        public Task<AssemblyStepResult> Execute(AssemblyPipelineContext<PdfAssemblyDocument> context, CancellationToken cancellationToken)
        {
            // The template path is passed twice, as the template path and as the physical file
            // path.
            var graphicTmplParseItem = new GraphicTmplParseItem(
                context.TemplateFilePath,
                context.Assembly.CreateTemplateContext(context.TemplateFilePath),
                context.AssembledDocument.FormProcessor, 
                context.TemplateFilePath, 
                context.AssembledDocument.Session);

            // A failed initialize throws instead of returning Failed.
            if (!graphicTmplParseItem.Initialize()) {
                throw new FailedAssemblyException(graphicTmplParseItem.GetLastError());
            }

            var serverParser = new ServerParser();
            var serverModifiedTextCache = new ServerModifiedTextCache();
            var parserResult = serverParser.Assemble(
                graphicTmplParseItem,
                context.AnswerSet,
                serverModifiedTextCache,
                context.MarkedVariables,
                context.InsertPaths,
                context.AssemblePaths,
                context.AssemblyOptions.AssembleWithMarkup,
                context.AssemblyOptions.DefaultUtcOffset,
                context.RepeatContext);
                        
            // Preferences are updated only on success, in the same way as the text and docx steps.
            if (parserResult.Succeeded) {
                context.PostProcessingPreferences.UpdateTableOfContents = graphicTmplParseItem.TemplateProperties.UpdateTableOfContentsServer;
                context.PostProcessingPreferences.OutputAsPDF = parserResult.OutputAsPDF;
                context.PostProcessingPreferences.DocumentTitle = parserResult.DocumentTitle;
                return Task.FromResult(AssemblyStepResult.Success);
            }

            return Task.FromResult(AssemblyStepResult.Failed(serverParser.GetParseErrorText(), serverParser.GetParseErrorContext()));
        }
    }
}
