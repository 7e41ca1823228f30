namespace EvmeDex.Platform.Views.Developer
{
    using EvmeDex.Platform.Parser.Fields;
    using EvmeDex.Platform.FormProc;
    using EvmeDex.Platform.Utility;
    
    /// <summary>
    /// Provides access to the fields in an <see cref="IFieldsTemplateModel"/> as text
    /// </summary>
    public class FieldsFormProc : TextFormProcBase
    {
        #region Constructor

        /// <summary>
        /// Creates a new FieldsFormProc for the given <see cref="IFieldsTemplateModel"/> and <see cref="FileType"/>
        /// </summary>
        /// <param name="template">The <see cref="IFieldsTemplateModel"/> exposed by this FormProc</param>
        /// <param name="fileType">The text format of the text in the template (fields)</param>
        public FieldsFormProc(IFieldsTemplateModel template, FileType fileType)
            : base(fileType)
        {
            this._template = template;
        }

        #endregion Constructor

        #region Overrides

        /// <see cref="EvmeDex.Platform.FormProc.FormProcBase.GetNextField()"/>
        public override bool GetNextField()
        {
            return this.GetNextField(true);
        }

        /// <see cref="EvmeDex.Platform.FormProc.FormProcBase.GetNextField(bool)"/>
        public override bool GetNextField(bool notPreparse)
        {
            // Increment the pointer.
            if (this._curField < this._template.GetFieldCount()) this._curField++;

            // Return false if we've run off the end of the template.
            if (this._curField == this._template.GetFieldCount()) return false;

            return true;
        }

        /// <see cref="EvmeDex.Platform.FormProc.FormProcBase.GetFieldText(out string)"/>
        public override bool GetFieldText(out string fldText)
        {
            return this.GetFieldText(out fldText, true);
        }

        /// <see cref="EvmeDex.Platform.FormProc.FormProcBase.GetFieldText(out string, bool)"/>
        public override bool GetFieldText(out string fldText, bool notPreparse)
        {
            fldText = "";

            // Make sure we have a valid field.
            if (this._curField < 0 || this._curField == this._template.GetFieldCount()) return false;

            Field fld = this._template.GetField(this._curField);
            fldText = fld.ToString();

            return true;
        }

        /// <see cref="EvmeDex.Platform.FormProc.FormProcBase.SetFieldText"/>
        public override bool SetFieldText(string text)
        {
            // Make sure we have a valid field.
            if (this._curField < 0 || this._curField == this._template.GetFieldCount()) return false;

            Field fld = this._template.GetField(this._curField);
            // The text replaces the field in the template; the cursor is not moved.
            this._template.ReplaceField(fld, text);
            return true;
        }

        #endregion Overrides

        #region Data Members

        /// <summary>
        /// The backing <see cref="IFieldsTemplateModel"/> for the FormProc
        /// </summary>
        private readonly IFieldsTemplateModel _template;

        /// <summary>
        /// Field pointer
        /// </summary>
        private int _curField = -1;

        #endregion Data Members
    }
}
