namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field is the base class representing inserting a template
    /// into the assembly. It is the base class for Project, File,
    /// and Variable template insertion fields. 
    /// </summary>
    public class InsertTemplateFieldBase : Field
    {
        #region Construction

        /// <summary>
        /// Constructs an InsertTemplateFieldBase object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        /// <param name="fieldType">The field's type.</param>
        public InsertTemplateFieldBase(string fieldID, FieldType fieldType)
            : base(fieldID, fieldType)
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

            // The source must be an InsertTemplateFieldBase or a subclass, otherwise the cast
            // throws.
            InsertTemplateFieldBase f = (InsertTemplateFieldBase)src;
            this.FileName = f.FileName;
            this.KeepHeader = f.KeepHeader;
            // Both flags are copied on their own because the writer combines them into one KEEP
            // phrase.
            this.KeepFooter = f.KeepFooter;
        }

        #endregion Methods

        #region Properties

        private bool _keepHeader;
        /// <summary>
        /// Gets and sets whether or not the header should be kept.
        /// </summary>
        public bool KeepHeader
        {
            get { return _keepHeader; }
            set
            {
                if (_keepHeader != value)
                {
                    _keepHeader = value;
                    this.MakeDirty();
                }
            }
        }

        private bool _keepFooter;
        /// <summary>
        /// Gets and sets whether or not the footer should be kept.
        /// </summary>
        public bool KeepFooter
        {
            get { return _keepFooter; }
            set
            {
                if (_keepFooter != value)
                {
                    _keepFooter = value;
                    this.MakeDirty();
                }
            }
        }

        /// <summary>
        /// Starts empty so the writer's Trim call does not fail on a field that was never set.
        /// </summary>
        private string _fileName = "";
        /// <summary>
        /// Gets and sets the filename.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // The field is marked dirty only on a change, so repeating an assignment leaves it
                // clean.
                if (_fileName != value)
                {
                    _fileName = value;
                    this.MakeDirty();
                }
            }
        }

        #endregion Properties
    }
}
