namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents an 'INSERT' clause ('(INSERT IF clauseName)') field.
    /// </summary>
    public class InsertClauseField : InsertTemplateFieldBase
    {
        #region Private fields

        private bool _insertIf;
        /// <summary>
        /// Starts empty so the writer's Trim call does not fail on a field that was never named.
        /// </summary>
        private string _clauseName = "";

        #endregion Private fields

        #region Construction

        /// <summary>
        /// Constructs an InsertClauseField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public InsertClauseField(string fieldID)
            : base(fieldID, FieldType.InsertClause)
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
            // The base copies the file name and the keep flags; this override adds the
            // clause-specific values.
            base.Duplicate(src);

            InsertClauseField insertClauseField = (InsertClauseField)src;
            this.ClauseName = insertClauseField.ClauseName;
            this.InsertIf = insertClauseField.InsertIf;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets and sets the clause name.
        /// </summary>
        public string ClauseName
        {
            get { return _clauseName; }
            set
            {
                if (_clauseName != value)
                {
                    _clauseName = value;
                    this.MakeDirty();
                }
            }
        }

        /// <summary>
        /// Gets and sets whether or not the clause is inserted with the IF keyword.
        /// </summary>
        public bool InsertIf
        {
            get { return _insertIf; }
            set
            {
                // The field is marked dirty only on a change, so repeating an assignment leaves it
                // clean.
                if (_insertIf != value)
                {
                    _insertIf = value;
                    this.MakeDirty();
                }
            }
        }

        #endregion Properties
    }
}
