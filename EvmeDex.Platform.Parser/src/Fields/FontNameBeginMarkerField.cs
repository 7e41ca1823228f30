namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents the font name '(.f: "fontname")' begin marker.
    /// </summary>
    public class FontNameBeginMarkerField : MarkerField
    {
        #region Construction

        /// <summary>
        /// Constructs a FontNameBeginMarkerField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public FontNameBeginMarkerField(string fieldID)
            : base(fieldID, FieldType.FontNameBegin)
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
            // The base copies the shared field data before the subclass adds its own property.
            base.Duplicate(src);

            FontNameBeginMarkerField field = (FontNameBeginMarkerField)src;
            this.FontName = field.FontName;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Starts empty rather than null so readers and writers can trim it without a null check.
        /// </summary>
        private string _fontName = "";
        /// <summary>
        /// Gets and sets the font name.
        /// </summary>
        public string FontName
        {
            get { return _fontName; }
            set
            {
                // The field is marked dirty only on a real change, so setting the same name twice
                // does not dirty it.
                if (_fontName != value)
                {
                    _fontName = value;
                    this.MakeDirty();
                }
            }
        }

        #endregion Properties
    }
}
