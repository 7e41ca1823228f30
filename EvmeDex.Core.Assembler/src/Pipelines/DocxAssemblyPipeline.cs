using System.Collections.Generic;
using System.IO;
using EvmeDex.Core.Exceptions;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// An AssemblyPipeline that process docx files
    /// </summary>
    public class DocxAssemblyPipeline : AssemblyPipelineBase<DocxFile>
    {
        /// <summary>
        /// Kept as a field so Dispose can release the document even when assembly fails part way
        /// through.
        /// </summary>
        private DocxFile _assembledDocument;

        /// <summary>
        /// Creates an instance of an AssemblyPipeline that process docx files
        /// </summary>
        /// <param name="formProcFactory">A factory used to create form processors.</param>
        /// <param name="templateContextFactory">A factory used to create templates to assemble.</param>
        /// <param name="steps">A collection of steps defining the assembly process.</param>
        public DocxAssemblyPipeline(IFormProcFactory formProcFactory, TemplateContextFactory templateContextFactory, IEnumerable<IAssemblyStep<DocxFile>> steps)
            : base(formProcFactory, templateContextFactory, steps)
        {
        }
        
        /// <summary>
        /// Initializes the assembly document for assembly
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="assembly">(optional) The asssembly context in use</param>
        /// <returns>A docx document initialized and ready for assembly content to be inserted into it.</returns>
        public override DocxFile OnPipelineStarting(string templateFilePath, AssemblyBase assembly)
        {
            _assembledDocument = new DocxFile();
            // The template itself is opened as the working document, so assembly writes into it
            // and not into a fresh file.
            if (!_assembledDocument.Open(templateFilePath, true))
            {
                // This exception is thrown from OnPipelineStarting and escapes AssembleDocument
                // instead of becoming a failed result.
                throw new AssembleDocumentException(_assembledDocument.Error);
            }
            return _assembledDocument;
        }

        /// <summary>
        /// Passes through the DocxFile as a stream if the template file was successfully opened.
        /// </summary>
        /// <param name="assembledDocument">The assembled document</param>
        /// <returns>A stream representing the assembled document</returns>
        public override Stream OnPipelineEnding(DocxFile assembledDocument) => _assembledDocument?.DetachStream();

        /// <summary>
        /// Releases any resources held until the assembly process had completed.
        /// </summary>
        public override void Dispose()
        {
            // Disposed after OnPipelineEnding has detached the stream, so the detached stream is
            // handed over to the caller.
            _assembledDocument?.Dispose();
            base.Dispose();
        }
    }
}
