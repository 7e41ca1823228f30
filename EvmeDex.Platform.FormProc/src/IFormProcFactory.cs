/*
 * Creates form processors in several ways. Text ones come from a file or a string, and graphic
 * ones from a logical and physical file name with a session. Dot-command ones are created empty or
 * from a template file. Text or graphic ones can also be built from extracted or template fields.
 */
using EvmeDex.Platform.Utility;
using System.Collections.Generic;

namespace EvmeDex.Platform.FormProc
{
    public interface IFormProcFactory
    {
        ITextFormProc CreateTextFormProc(string filename, FormProcMode mode);

        /// <summary>
        /// Overloads with FileType take the file's format explicitly.
        /// </summary>
        ITextFormProc CreateTextFormProc(
            string filename,
            FormProcMode mode,
            FileType fileType);

        ITextFormProc CreateFormProcFromString(string text);

        ITextFormProc CreateFormProcFromString(string text, bool convertParaMarks);

        IGraphicFormProc CreateGraphicFormProc(
            string logicalFilename,
            string physicalFilename,
            IHotFormsSession ps,
            FormProcMode mode);

        IGraphicFormProc CreateGraphicFormProc(
            string logicalFilename,
            string physicalFilename,
            IHotFormsSession ps,
            FormProcMode mode,
            FileType fileType);

        /// <summary>
        /// Duplicate returns a new processor based on an existing one.
        /// </summary>
        IFormProc Duplicate(IFormProc formProc);

        /// <summary>
        /// FreeFormProc and FreeDotCmdFormProc take back processors this factory created.
        /// </summary>
        void FreeFormProc(IFormProc formProc);

        IDotCmdFormProc CreateEmptyDotCmdFormProc();

        IDotCmdFormProc CreateTplFormProc(string fileName);

        void FreeDotCmdFormProc(IDotCmdFormProc formProc);

        ITextFormProc CreateExtractedFieldFormProc(string filename);

        ITextFormProc CreateExtractedFieldFormProc(string filename, FileType fileType);

        ITextFormProc CreateExtractedFieldFormProcFromString(string text);

        ITextFormProc CreateTextTemplateFieldFormProc(FileType fileType, IEnumerable<TemplateField> fields);

        IGraphicFormProc CreateGraphicTemplateFieldFormProc(FileType fileType, IEnumerable<TemplateField> fields);
    }
}
