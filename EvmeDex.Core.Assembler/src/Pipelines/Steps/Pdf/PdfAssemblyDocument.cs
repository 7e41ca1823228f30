using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.Pdf
{
    /// <summary>
    /// An in-memory document representing pdf content.
    /// </summary>
    public class PdfAssemblyDocument
    {
        /// <summary>
        /// Holds references only; the pipeline owns the session and processor and frees them in
        /// Dispose.
        /// </summary>
        public PdfAssemblyDocument(IHotFormsSession session, IGraphicFormProc formProcessor)
        {
            Session = session;
            FormProcessor = formProcessor;
        }

        /// <summary>
        /// An assembly session
        /// </summary>
        public IHotFormsSession Session { get; private set; }
        
        /// <summary>
        /// A Hotforms form proccessor.
        /// </summary>
        public IGraphicFormProc FormProcessor { get; private set; }
    }
}
