/*
 * Exposes template fields of a graphic-class file type through IGraphicFormProc. The constructor
 * forwards the file type and fields to TemplateFieldFormProc and rejects any result not classed
 * FC_GRAPHIC. GetFieldLocation reports the location of the enumerator's current field, and every
 * IGraphicFormProc member throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    // the GraphicTemplateFieldFormProc class will contain the largest number of template fields that are not FC_TEXT form procs
    public class GraphicTemplateFieldFormProc : TemplateFieldFormProc, IGraphicFormProc
    {
        public GraphicTemplateFieldFormProc(FileType fileType, IEnumerable<TemplateField> fields)
            : base(fileType, fields)
        {
            // Class is read after the base constructor has run; a mismatch throws
            // ArgumentOutOfRangeException naming fileType.
            if (Class != FORMPROC_CLASS.FC_GRAPHIC)
            {
                throw new ArgumentOutOfRangeException("fileType");
            }
        }

        public void GetFieldLocation(out string location)
        {
            // Reading Current does not advance the enumerator, so the location belongs to
            // whichever field the enumeration currently sits on.
            location = Enumerator.Current.FieldLocation;
        }

        #region IGraphicFormProc Members

        public IHotFormsDocument GetDoc() { throw new NotImplementedException(); }

        #region Graphics form proc spell-checking
        public bool SpellCheckOn() { throw new NotImplementedException(); }
        #endregion

        public short GetFieldType() { throw new NotImplementedException(); }
        public bool IsAutoField() { throw new NotImplementedException(); }
        public bool SetFilteredRowCount(int rows) { throw new NotImplementedException(); }
        public bool SetUnfilteredRowCount(int rows) { throw new NotImplementedException(); }
        public bool SetCurrentRowIndex(int row) { throw new NotImplementedException(); }
        public bool SetCurrentManualIndex(int row) { throw new NotImplementedException(); }
        #endregion
    }
}
