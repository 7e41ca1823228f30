using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.Assembler.Exceptions;
using EvmeDex.Core.Assembler.Parsers;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.PlainText
{
    /// <summary>
    /// Executes a plain text template in with a TCharVFile as a context.
    /// </summary>
    public class ExecutePlainTextTemplateStep : IAssemblyStep<TCharVFile>
    {
        /// <summary>
        /// Executes the step
        /// </summary>
        /// <param name="context">The context containing the templates to execute and content to assemble.</param>
        /// <param name="cancellationToken">Cancellation may be requested as a result of the user or some other event like a timeout.</param>
        /// <returns>The result of executing the step.</returns>
        public Task<AssemblyStepResult> Execute(AssemblyPipelineContext<TCharVFile> context, CancellationToken cancellationToken)
        {
            // The core processor wraps the pipeline's document and is disposed when the step ends,
            // whatever the outcome.
            using (var plainTextCoreFormProc = new PlainTextCoreFormProc(context.AssembledDocument, FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY))
            {
                var textTmplParseItem = new TextTmplParseItem(
                    context.TemplateFilePath, 
                    context.Assembly.CreateTemplateContext(context.TemplateFilePath),
                    new CTxtFormProc(plainTextCoreFormProc), 
                    context.TemplateCache, 
                    context.Assembly.TemplateContextFactory);

                // A failed initialize throws instead of returning Failed, so it escapes
                // AssembleDocument as an exception.
                if (!textTmplParseItem.Initialize()) {
                    throw new FailedAssemblyException(textTmplParseItem.GetLastError());
                }

                // A new parser and modified-text cache are made per run, so nothing carries over
                // between assemblies.
                var serverParser = new ServerParser();
                var serverModifiedTextCache = new ServerModifiedTextCache();
                var parserResult = serverParser.Assemble(
                    textTmplParseItem, 
                    context.AnswerSet, 
                    serverModifiedTextCache, 
                    context.MarkedVariables, 
                    context.InsertPaths,
                    context.AssemblePaths, 
                    context.AssemblyOptions.AssembleWithMarkup, 
                    context.AssemblyOptions.DefaultUtcOffset, 
                    context.RepeatContext);
                
                // Preferences are copied only on success; on failure they keep their defaults or
                // the values from earlier steps.
                if (parserResult.Succeeded) {
                    context.PostProcessingPreferences.UpdateTableOfContents = textTmplParseItem.TemplateProperties.UpdateTableOfContentsServer;
                    context.PostProcessingPreferences.OutputAsPDF = parserResult.OutputAsPDF;
                    context.PostProcessingPreferences.DocumentTitle = parserResult.DocumentTitle;
                    return Task.FromResult(AssemblyStepResult.Success);
                }

                // The error text and context come from the parser, not from the parse item.
                return Task.FromResult(AssemblyStepResult.Failed(serverParser.GetParseErrorText(), serverParser.GetParseErrorContext()));
            }
        }
    }
}
