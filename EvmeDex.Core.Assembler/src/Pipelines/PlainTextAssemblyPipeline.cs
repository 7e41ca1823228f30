using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// An AssemblyPipeline that processes plain text files.
    /// </summary>
    public class PlainTextAssemblyPipeline : AssemblyPipelineBase<TCharVFile>
    {
        /// <summary>
        /// Recorded on load and reused when saving, so the output keeps the template's encoding.
        /// </summary>
        private Encoding _encoding;
        
        /// <summary>
        /// Creates an instance of a PlainTextAssemblyPipeline
        /// </summary>
        /// <param name="formProcFactory">A factory used to create form processors.</param>
        /// <param name="templateContextFactory">A factory used to create templates to assemble.</param>
        /// <param name="steps">A collection of assembly steps to assemble a plain text file.</param>
        public PlainTextAssemblyPipeline(IFormProcFactory formProcFactory, TemplateContextFactory templateContextFactory, IEnumerable<IAssemblyStep<TCharVFile>> steps) : base(formProcFactory, templateContextFactory, steps)
        {
        }

        /// <summary>
        /// Initializes the assembly document from the file specified by the template file path.
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="assembly">(optional) The asssembly context in use</param>
        /// <returns>An assembly document ready to have content inserted into.</returns>
        public override TCharVFile OnPipelineStarting(string templateFilePath, AssemblyBase assembly)
        {
            // Load the file first
            var assembledDocument = new TCharVFile();
            // Errors are reported through LastResult and not by an exception, so it must be
            // checked right after loading.
            assembledDocument.LoadText(templateFilePath, out _encoding, FileShare.ReadWrite);
            if (assembledDocument.LastResult != (uint) ResultCode.SUCCESS)
            {
                TextDef.GetTextResMsg(out var errorMessage, assembledDocument.LastResult);
                throw new Exception("Failed to open " + templateFilePath + ". " + errorMessage);
            }
            // Called after the load has been verified as successful, before the document is
            // returned to the pipeline.
            assembledDocument.Reset();
            return assembledDocument;
        }

        /// <summary>
        /// Converts the assembled text file into a stream
        /// </summary>
        /// <param name="assembledDocument">The assebmled document</param>
        /// <returns>A stream representing the assembled plain text file.</returns>
        public override Stream OnPipelineEnding(TCharVFile assembledDocument) => assembledDocument.Save(_encoding);
    }
}
