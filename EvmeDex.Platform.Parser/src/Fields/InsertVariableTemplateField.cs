namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents an 'INSERT VARIABLE' ('(INSERT variableName)') field.
    /// </summary>
    public class InsertVariableTemplateField : InsertTemplateFieldBase
    {
        #region Construction

        /// <summary>
        /// Constructs an InsertVariableTemplateField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public InsertVariableTemplateField(string fieldID)
            : base(fieldID, FieldType.InsertVariableTemplate)
        {
            // The backing field already starts empty, so this assignment changes nothing and does
            // not mark the field dirty.
            VariableName = "";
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

            // The base copy runs first; the variable name is then copied from a source of the same
            // type.
            InsertVariableTemplateField insertTemplateField = (InsertVariableTemplateField)src;
            this.VariableName = insertTemplateField.VariableName;
        }

        #endregion Methods

        #region Properties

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
