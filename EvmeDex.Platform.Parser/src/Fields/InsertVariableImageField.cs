namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents an 'INSERT variable IMAGE' field.
    /// </summary>
    public class InsertVariableImageField : Field
    {
        #region Construction

        /// <summary>
        /// Constructs an InsertVariableImageField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public InsertVariableImageField(string fieldID)
            : base(fieldID, FieldType.InsertVariableImage)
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
            base.Duplicate(src);

            // The source must be the same type, otherwise the cast throws.
            InsertVariableImageField insertTemplateField = (InsertVariableImageField)src;
            this.VariableName = insertTemplateField.VariableName;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Starts empty so the writer's Trim call does not fail on a field that was never named.
        /// </summary>
        private string _variableName = "";
        /// <summary>
        /// Gets and sets the variable name.
        /// </summary>
        public string VariableName
        {
            get { return _variableName; }
            set
            {
                // The field is marked dirty only on a change, so repeating an assignment leaves it
                // clean.
                if (_variableName != value)
                {
                    _variableName = value;
                    this.MakeDirty();
                }
            }
        }
        #endregion Properties
    }
}
