namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents a 'File IMAGE' (hdscript: INSERT "filename" IMAGE) field.
    /// </summary>
    public class InsertFileImageField : InsertTemplateFieldBase
    {
        #region Construction

        /// <summary>
        /// Constructs an InsertFileImageField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public InsertFileImageField(string fieldID)
            : base(fieldID, FieldType.InsertFileImage)
        {
        }

        #endregion Construction

        #region Methods

        /// <summary>
        /// Makes this object a duplicate of another another object.
        /// </summary>
        /// <param name="src">The object to be duplicated.</param>
        protected override void Duplicate(Field src)
        {
            // Only base data exists, so the base copy is all that is needed.
            base.Duplicate(src);
        }

        #endregion Methods
    }
}
