using System.Collections.Generic;
using System.IO;
using EvmeDex.Core.Assembler.Exceptions;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Core.Assembler.Pipelines.Steps.Pdf;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// A specialized implementation of the AssemblyPipeline for assembly Hotforms-based PDF templates.
    /// </summary>
    public class PdfAssemblyPipeline : AssemblyPipelineBase<PdfAssemblyDocument>
    {
        /// <summary>
        /// Both are held here so that Dispose can free them whether or not assembly succeeds.
        /// </summary>
        private IHotFormsSession _formSession;
        private IGraphicFormProc _formProcessor;

        /// <summary>
        /// Creates an instance of the PdfAssemblyPipeline
        /// </summary>
        /// <param name="formProcFactory">A factory used to create form processors.</param>
        /// <param name="templateContextFactory">A factory used to create templates to assemble.</param>
        /// <param name="steps">A collection of steps defining the pipeline process.</param>
        public PdfAssemblyPipeline(IFormProcFactory formProcFactory, TemplateContextFactory templateContextFactory, IEnumerable<IAssemblyStep<PdfAssemblyDocument>> steps)
            : base(formProcFactory, templateContextFactory, steps)
        {
        }

        /// <summary>
        /// Initializes a Hotforms session and creates a PdfAssemblyDocument that can be used as a context for the assembly process.
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="assembly">(optional) The asssembly context in use</param>
        /// <returns>A new PdfAssemblyDocument that can be used to assemble pdf content into.</returns>
        public override PdfAssemblyDocument OnPipelineStarting(string templateFilePath, AssemblyBase assembly)
        {
            // A null session means creation failed and err holds the reason.
            _formSession = HotForms.CreateSession(HF_STYPE.AUTOMATOR, out var err);
            if (_formSession == null)
            {
                throw new FailedAssemblyException("Creating the HotForms session failed: " + err);
            }
            // The session has to be linked to this assembly before the form processor is created
            // on it.
            _formSession.SetEvmeDexAsmCallbacks(assembly);
            _formProcessor =
                CFormProcFactory.CreateFormProcFactory().CreateGraphicFormProc(templateFilePath, templateFilePath,
                    _formSession, FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY);
            return new PdfAssemblyDocument(_formSession, _formProcessor);
        }

        /// <summary>
        /// Converts the assembled PdfAssemblyDocument and associated form processor context into a byte stream representing the assembled mutlipart/form-data xml that can be processed by
        /// EvmeDex clients.
        /// </summary>
        /// <param name="assembledDocument">The assembled document</param>
        /// <returns>A memory stream of part/form-data xml representing the results of the assembly</returns>
        public override Stream OnPipelineEnding(PdfAssemblyDocument assembledDocument)
        {
            var name = Path.GetTempFileName();
            assembledDocument.FormProcessor.SaveAs(name);
            // The temporary file is deleted when the returned stream is closed, so the caller owns
            // the cleanup; FileShare.None keeps anything else from opening it meanwhile.
            return new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose | FileOptions.SequentialScan | FileOptions.Asynchronous);
        }

        /// <summary>
        /// Releases the underlying form processor's resources.
        /// </summary>
        public override void Dispose()
        {
            // The processor is released before the session it was created on.
            if (_formProcessor != null)
            {
                _formProcessor.Dispose();
                _formProcessor = null;
            }

            if (_formSession != null)
            {
                HotForms.DestroySession(_formSession);
                _formSession = null;
            }
            
            base.Dispose();
        }
    }
}
