/*
 * Builds form processors for templates through the factory handed to the constructor, and inserts
 * template files into them or hands them back to that factory. Every public method first clears
 * the last error, then reports failure by setting an error message and returning null or false
 * instead of throwing. The pipelines create one instance per pipeline, pass it to steps through
 * the pipeline context, and call Flush from Dispose.
 */
using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{
    public class ServerTemplateCache : TemplateCache
    {
        public ServerTemplateCache(IFormProcFactory formProcFactory) : base(formProcFactory)
        {
        }

        public override IFormProc GetFormProc(TmplParseItem tmplParseItem, FormProcMode formProcMode)
        {
            // Clearing first means the error read after this call describes only this call.
            ClearLastError();

            try
            {
                if (_formProcFactory == null)
                {
                    SetError("Failed to initialize the template cache.");
                    return null;
                }

                if (tmplParseItem == null)
                {
                    SetError("[82] Invalid parameter");
                    return null;
                }

                // Parse item types other than text and graphic fall through to the final null
                // return, and no error is set for them.
                switch (tmplParseItem.ParseItemType)
                {
                    case ParseItemType.TextTmplItem:
                        return _formProcFactory.CreateTextFormProc(tmplParseItem.PhysicalTmplFilePath, formProcMode, tmplParseItem.GetTmplFileType());
                    case ParseItemType.GraphicTmplItem:
                        // Graphic items are cast to GraphicTmplParseItem to pass their HotForms
                        // session; text items need only the physical path and file type.
                        return _formProcFactory.CreateGraphicFormProc(tmplParseItem.TmplFilePath, tmplParseItem.PhysicalTmplFilePath, ((GraphicTmplParseItem)tmplParseItem).GetSession(), formProcMode, tmplParseItem.GetTmplFileType());
                }
            }
            catch (Exception ex)
            {
                // Any exception from the factory or the cast becomes the error message, and the
                // caller gets null.
                SetError(ex.Message);
                return null;
            }

            return null;
        }

        public override IFormProc GetFormProc(FileType tmplFileType, FormProcMode formProcMode)
        {
            ClearLastError();

            if (_formProcFactory == null)
            {
                SetError("Failed to initialize the template cache.");
                return null;
            }

            try
            {
                // The empty path asks the factory for a text form processor that is not tied to a
                // template file.
                return _formProcFactory.CreateTextFormProc(string.Empty, formProcMode, tmplFileType);
            }
            catch (Exception ex)
            {
                SetError(ex.Message);
                return null;
            }
        }

        public override bool InsertIntoFormProc(IFormProc formProc, TmplParseItem tmplParseItem, FormProcMode formProcMode, IFormMarker pMkr, string szInsertTrailer, INSERT_FILE_OPTIONS options = INSERT_FILE_OPTIONS.KEEP_NONE)
        {
            ClearLastError();

            if (_formProcFactory == null)
            {
                SetError("Failed to initialize the template cache.");
                return false;
            }

            if (formProc.InsertFile(tmplParseItem.TmplFilePath, tmplParseItem.PhysicalTmplFilePath, pMkr, options))
            {
                // If it's a text file, set the insert trailer.
                if (formProc.GetClass() == FORMPROC_CLASS.FC_TEXT)
                {
                    ((ITextFormProc)formProc).SetInsertTrailerField(szInsertTrailer);
                }
                return true;
            }
            
            // When the insert fails, the processor's own error text is copied into this cache's
            // error.
            SetError(formProc.GetErrorText());
            return false;
        }

        public override void ReleaseFormProc(IFormProc formProc)
        {
            ClearLastError();

            if (_formProcFactory == null)
            {
                SetError("Failed to initialize the template cache.");
                return;
            }

            // A null processor is ignored without setting an error.
            if (formProc != null)
            {
                _formProcFactory.FreeFormProc(formProc);
            }
        }

        public override void Flush()
        {
            // Only the last error is reset; no processors are released here.
            ClearLastError();
        }
    }
}
