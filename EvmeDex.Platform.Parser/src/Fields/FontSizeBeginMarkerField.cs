namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// This field represents the font size change '(.z: +/- %)' begin marker.
    /// </summary>
    public class FontSizeBeginMarkerField : MarkerField
    {
        #region Construction

        /// <summary>
        /// Constructs a FontSizeBeginMarkerField object.
        /// </summary>
        /// <param name="fieldID">The field's ID.</param>
        public FontSizeBeginMarkerField(string fieldID)
            : base(fieldID, FieldType.FontSizeBegin)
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

            FontSizeBeginMarkerField field = (FontSizeBeginMarkerField)src;
            // Both values are copied, since the writer needs both to build the ".z" text.
            this.FontSizeChangeDirection = field.FontSizeChangeDirection;
            this.FontSizePercentChange = field.FontSizePercentChange;
        }

        #endregion Methods

        #region Properties

        private FontSizeChangeDirection _fontSizeChangeDirection;
        /// <summary>
        /// Gets and sets the font size change direction.
        /// </summary>
        public FontSizeChangeDirection FontSizeChangeDirection
        {
            get { return _fontSizeChangeDirection; }
            set
            {
                // Unlike the percentage setter, this setter marks the field dirty even when the
                // value does not change.
                _fontSizeChangeDirection = value;
                this.MakeDirty();
            }
        }

        private int _fontSizePercentChange;
        /// <summary>
        /// Gets and sets the font size percent change.
        /// </summary>
        public int FontSizePercentChange
        {
            get { return _fontSizePercentChange; }
            set
            {
                // Only a changed percentage marks the field dirty.
                if (_fontSizePercentChange != value)
                {
                    _fontSizePercentChange = value;
                    this.MakeDirty();
                }
            }
        }

        #endregion Properties
    }
}
