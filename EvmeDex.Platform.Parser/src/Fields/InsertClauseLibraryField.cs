namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents an 'INSERT CLAUSELIBRARY' ('(INSERT "filename")') field.
    /// </summary>
    public class InsertClauseLibraryField : InsertTemplateFieldBase
    {
        #region Construction

        /// <summary>
        /// Constructs an InsertClauseLibraryField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public InsertClauseLibraryField(string fieldID)
            : base(fieldID, FieldType.InsertClauseLibrary)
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
