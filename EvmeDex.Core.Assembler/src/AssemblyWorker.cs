/*
 * Assembles one document from a template inside a package's content folder. The answer XML is
 * loaded into an answer set and given an extra true/false preview answer. The template path is
 * resolved and checked against the folder, and the file extension picks a pipeline from the
 * injected factory. The pipeline fills three shared collections (marked variables, inserted
 * templates and follow-on assemblies), and these are copied into the AssemblyResult along with the
 * updated answer XML. A failure either comes back as an error AssemblyResult or is thrown as
 * AssembleDocumentException.
 */
using EvmeDex.Core.Assembler.Pipelines;
using EvmeDex.Core.Assembler.Pipelines.Steps.Pdf;
using EvmeDex.Core.AssemblyTypes;
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.Types;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DocumentType = EvmeDex.Core.Types.DocumentType;

namespace EvmeDex.Core.Assembler
{
    public sealed class AssemblyWorker<TKey> : IAssemblyWorker<TKey>
        where TKey : IPackageIdentifier
    {
        #region Fields

        /// <summary>
        /// Name of the answer that tells the template whether this run is a preview; it is added to
        /// every answer set before assembly.
        /// </summary>
        private const string PREVIEW_ASSEMBLY_ANSWER = "HD_PREVIEWASSEMBLY";
        private IContentPathProvider<TKey> _contentPathProvider;
        /// <summary>
        /// Maps a template type to a fresh pipeline; each pipeline it returns is disposed after a
        /// single assembly.
        /// </summary>
        private readonly Func<TemplateType, IAssemblyPipeline> _pipelineFactory;

        #endregion Fields

        #region Public Constructors

        public AssemblyWorker(IContentPathProvider<TKey> contentPathProvider,
            int maxRepeatCountLimit,
            int maxRecursionDepthLimit,
            Func<TemplateType, IAssemblyPipeline> pipelineFactory)
        {
            // Zero passes these checks; only negative limits are rejected.
            if (maxRepeatCountLimit < 0) throw new ArgumentOutOfRangeException(nameof(maxRepeatCountLimit), $"{nameof(CParseItem.MaxRepeatCountLimit)} cannot be less than zero.");
            if (maxRecursionDepthLimit < 0) throw new ArgumentOutOfRangeException(nameof(maxRecursionDepthLimit), $"{nameof(CParseItem.MaxRecursionDepthLimit)} cannot be less than zero.");

            _contentPathProvider = contentPathProvider ?? throw new ArgumentNullException(nameof(contentPathProvider));
            _pipelineFactory = pipelineFactory ?? throw new ArgumentNullException(nameof(pipelineFactory));
            // These limits go to static properties, so every worker shares them and the most
            // recently constructed worker's values are the ones in effect.
            CParseItem.MaxRepeatCountLimit = maxRepeatCountLimit;
            CParseItem.MaxRecursionDepthLimit = maxRecursionDepthLimit;
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The folder where temporary files written to disk during assembly are stored.
        /// </summary>
        public string TemporaryFilesPath => _contentPathProvider.AssemblyWorkingPath;
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Assemble a document usings the specified package identifier to find the related template in
        /// the on-disk content folder.
        /// </summary>
        /// <param name="packageIdentifier">An opaque package identifier used to find the template on disk.</param>
        /// <param name="templateFileName">The entrant file name of the template.</param>
        /// <param name="answersXml">The user answers that are to be assembled against the template.</param>
        /// <param name="assemblyOptions">Assembly options specific to this assembly.</param>
        /// <param name="repeatContext">Repeat context</param>
        /// <returns>An <see cref="AssemblyResult"/></returns>
        public async Task<AssemblyResult> AssembleDocumentAsync(
            TKey packageIdentifier,
            string templateFileName,
            string answersXml,
            AssemblyOptions assemblyOptions,
            List<RepeatContext> repeatContext)
        {
            if (packageIdentifier == null) throw new ArgumentNullException(nameof(packageIdentifier));
            if (templateFileName == null) throw new ArgumentNullException(nameof(templateFileName));
            // The null check comes first so that null gets ArgumentNullException, while empty or
            // blank text gets ArgumentException.
            if (string.IsNullOrWhiteSpace(templateFileName)) throw new ArgumentException("Template file name cannot be only white space.", nameof(templateFileName));
            if (answersXml == null) throw new ArgumentNullException(nameof(answersXml));
            if (string.IsNullOrWhiteSpace(answersXml)) throw new ArgumentException("Answers cannot be only white space.", nameof(answersXml));
            if (assemblyOptions == null) throw new ArgumentNullException(nameof(assemblyOptions));

            var answerSet = AnswerSet.CreateMemAnswerSet(answersXml);

            // The caller's IsPreview option reaches the template as a true/false answer;
            // AddOrUpdateAnswer means it also replaces any same-named answer in the supplied XML.
            var previewAssemblyAnswer = new Answer(PREVIEW_ASSEMBLY_ANSWER, ValType.TrueFalse, new TrueFalseValue(assemblyOptions.IsPreview));
            previewAssemblyAnswer.SetDontSave();
            answerSet.AddOrUpdateAnswer(previewAssemblyAnswer);

            // The pipeline fills these three collections as it runs, and the result is built from
            // them afterwards.
            var markedVariables = new MarkedVariables();
            var insertedTemplates = new HDStringTable();
            var pendingAssemblies = new List<HDContext>();
            var contentFolder = await _contentPathProvider.GetContentFolderAsync(packageIdentifier).ConfigureAwait(false);
            var templatePath =  Path.Combine(contentFolder ,templateFileName);
            // These checks and the type lookup sit outside the try block, so their
            // ArgumentExceptions reach the caller as they are and are not wrapped in
            // AssembleDocumentException.
            if (!IsInsideFolder(contentFolder, templatePath)) throw new ArgumentException("Template file name must refer to a file inside the content folder.", nameof(templateFileName));
            var templateType = CorePipelineFactory.ResolveTemplateType(templatePath);
            var outputDocumentType = ResolveDocumentType(templateType);

            try
            {
                Logger.Log.Info(SubSystem.DocumentAssembly, "Assembling document {OutputDocumentType} from template file {TemplateFileName}.", outputDocumentType, templateFileName);

                using (var assemblyPipeline = _pipelineFactory(templateType))
                {
                    // These are time-of-day strings only, used in the debug log line after a
                    // successful run.
                    string assemblyStart = DateTime.Now.ToLongTimeString();

                    var pipelineResult = await assemblyPipeline.AssembleDocument(
                        templatePath,
                        answerSet,
                        assemblyOptions,
                        markedVariables,
                        pendingAssemblies,
                        insertedTemplates,
                        repeatContext,
                        CancellationToken.None);


                    string assemblyEnd = DateTime.Now.ToLongTimeString();

                    if (!pipelineResult.Succeeded)
                    {
                        var error = pipelineResult.Errors;
                        // The caller never receives a failed document, so it is disposed here; on
                        // success, ownership passes to the caller through AssemblyResult.
                        pipelineResult.AssembledDocument?.Dispose();
                        Logger.Log.Error(SubSystem.DocumentAssembly, "Failed to assemble template {TemplateFileName} with error {Message}.", templateFileName, error.Message);
                        return new AssemblyResult(error.Message, CParser.ToParserStackEntries(error.ParserStack));
                    }
                    Logger.Log.Debug(SubSystem.DocumentAssembly, "Assembly started at {StartTime} and completed at {EndTime} for template file {TemplateFileName}.", assemblyStart, assemblyEnd, templateFileName);


                    var answers = answerSet.GetXML();
                    // The Select is lazy: each pending assembly's path is parsed for its target
                    // file name and switches only when the result's sequence is enumerated. This
                    // happens after the pipeline is disposed, which works because only
                    // pendingAssemblies is read.
                    var assemblies = pendingAssemblies.Select(pa =>
                    {
                        var command = new CommandSwitchParser(CommandSwitchParserType.TemplateSwitchParser, pa.AssemblyPath);
                        return new AssemblyItem(Path.GetFileName(command.CommandTarget), !command.GetBooleanValue(TemplateSwitchEnum.SaveAnswersPrompt), pa.RepeatStack);
                    });


                    // Plain-text templates get a result with no document or preferences, only the
                    // answers, follow-on assemblies, marked variables and inserted template file
                    // names.
                    if (templateType == TemplateType.PlainText) return new AssemblyResult(answers, assemblies, markedVariables.AllMarkedVariables, insertedTemplates.Select(it => Path.GetFileName(it)));

                    var preferences = pipelineResult.Preferences;
                    return new AssemblyResult(
                        pipelineResult.AssembledDocument,
                        outputDocumentType,
                        preferences.UpdateTableOfContents,
                        preferences.OutputAsPDF,
                        preferences.DocumentTitle,
                        answers,
                        assemblies,
                        markedVariables.AllMarkedVariables,
                        insertedTemplates.Select(it => Path.GetFileName(it)));
                }
            }
            catch (NotImplementedException exception)
            {
                // A missing feature becomes an error result rather than an exception, and it names
                // the package identifier, not the template file.
                Logger.Log.Exception(exception);
                return new AssemblyResult($"An attempt was made to assemble the template '{packageIdentifier.ToString()}' with a feature that is unavailable.", null);
            }
            catch (FormProcException exception)
            {
                // This catch must stay above the general one so that form-processing errors keep
                // their own message instead of the generic text.
                Logger.Log.Exception(exception);
                throw new AssembleDocumentException(exception.Message, exception);
            }
            catch (Exception exception)
            {
                Logger.Log.Exception(exception);
                throw new AssembleDocumentException($"Failed to assemble the template '{packageIdentifier.ToString()}'. See the inner exception for details.", exception);
            }
        }

        /// <summary>
        /// Completes at once without checking anything.
        /// </summary>
        public Task VerifyIsAvailable()
        {
            return Task.CompletedTask;
        }
        #endregion Public Methods

        /// <summary>
        /// Trailing separator blocks sibling prefixes: folder "/data/pkg" gives root "/data/pkg/",
        /// so "/data/pkg2/a.docx" fails. "/data/pkg/../x.docx" normalizes to "/data/x.docx" and
        /// also fails. An empty folder means the current directory, and the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Throws for any template type outside the four mapped cases.
        /// </summary>
        private static DocumentType ResolveDocumentType(TemplateType templateType)
        {
            switch (templateType)
            {
                case TemplateType.Docx:
                    return DocumentType.Docx;

                case TemplateType.Intake:
                    return DocumentType.Intake;

                case TemplateType.PlainText:
                    return DocumentType.Intake;

                case TemplateType.Pdf:
                    return DocumentType.PDF;

                default: throw new ArgumentOutOfRangeException(nameof(templateType), $"A {templateType} has no matching document type.");
            }
        }
    }
}
