using EvmeDex.Core.Assembler.Pipelines;
using EvmeDex.Core.Assembler.Pipelines.Steps.Pdf;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Utility;
using System;
using System.IO;

namespace EvmeDex.Core.Assembler
{
    /// <summary>
    /// Maps a template kind to a pipeline; each call returns a fresh pipeline from the injected
    /// factory, so callers own and dispose it.
    /// </summary>
    public class CorePipelineFactory
    {
        /// <summary>
        /// Factories are stored instead of pipelines so that each assembly gets its own pipeline
        /// instance and no state is shared between assemblies.
        /// </summary>
        private readonly Func<AssemblyPipelineBase<DocxFile>> _docxPipelineFactory;
        private readonly Func<AssemblyPipelineBase<PdfAssemblyDocument>> _pdfPipelineFactory;
        private readonly Func<AssemblyPipelineBase<string>> _intakePipelineFactory;
        private readonly Func<AssemblyPipelineBase<TCharVFile>> _plainTextPipelineFactory;

        public CorePipelineFactory(
            Func<AssemblyPipelineBase<DocxFile>> docxPipelineFactory, 
            Func<AssemblyPipelineBase<PdfAssemblyDocument>> pdfPipelineFactory, 
            Func<AssemblyPipelineBase<string>> intakePipelineFactory, 
            Func<AssemblyPipelineBase<TCharVFile>> plainTextPipelineFactory)
        {
            _docxPipelineFactory = docxPipelineFactory;
            _pdfPipelineFactory = pdfPipelineFactory;
            _intakePipelineFactory = intakePipelineFactory;
            _plainTextPipelineFactory = plainTextPipelineFactory;
        }

        /// <summary>
        /// Gets an available assembly pipeline that matches the supplied template type.
        /// </summary>
        /// <param name="templateType">The type of the template to be assembled.</param>
        /// <returns>A suitable <see cref="IAssemblyPipeline"/> for the supplied <paramref name="templateType"/>.</returns>
        public IAssemblyPipeline GetPipeline(TemplateType templateType)
        {
            // Any template kind added later needs a case here as well as in ResolveTemplateType,
            // or assembly fails with an ArgumentException.
            switch (templateType)
            {
                case TemplateType.Docx:
                    return _docxPipelineFactory();

                case TemplateType.Intake:
                    return _intakePipelineFactory();

                case TemplateType.PlainText:
                    return _plainTextPipelineFactory();

                case TemplateType.Pdf:
                    return _pdfPipelineFactory();

                default: throw new ArgumentException($"{templateType} has no Assembly Pipline registered", nameof(templateType));
            }
        }

        /// <summary>
        /// Helper method to convert the file extension suffix of a template file to a corresponding
        /// <see cref="TemplateType"/> enumeration.
        /// </summary>
        /// <param name="templateFilePath">The file name of a template file.</param>
        /// <returns>The <see cref="TemplateType"/> associated with the template file name.</returns>
        public static TemplateType ResolveTemplateType(string templateFilePath)
        {
            var fileType = Util.GetTemplateType(templateFilePath);

            // FileType.UnknownFileType is rejected first so that an unrecognized extension gets a message
            // naming the file, not the generic message from the default case.
            if (fileType == FileType.UnknownFileType)
            {
                throw new ArgumentException($"{$"The template file name '{Path.GetFileName(templateFilePath)}' is not a file type recognized by EvmeDex."}");
            }

            switch (fileType)
            {
                case FileType.PlainTextTemplate:
                    return TemplateType.PlainText;

                case FileType.AutomatorPdfTemplate:
                    return TemplateType.Pdf;

                case FileType.IntakeTemplate:
                    return TemplateType.Intake;

                case FileType.MSWordTemplateX:
                    return TemplateType.Docx;

                // Recognized file types with no assembly route end here, for example a file type
                // the utility knows but that is not a template.
                default: throw new ArgumentOutOfRangeException(nameof(templateFilePath), $"A {Util.GetFileTypeName(fileType)} cannot be assembled.");
            }
        }
    }
}
