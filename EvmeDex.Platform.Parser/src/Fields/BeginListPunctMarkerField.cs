/*
 * Adds a format string, empty by default, to a marker field of type BeginListPunctuation;
 * Duplicate copies it after the MarkerField copy, and changing it clears the cached field text.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class BeginListPunctMarkerField : MarkerField {
        private string _format = "";
        public BeginListPunctMarkerField(string fieldID) : base(fieldID, FieldType.BeginListPunctuation) { }
        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            BeginListPunctMarkerField bmf = (BeginListPunctMarkerField)src;
            Format = bmf.Format;
        }
        public string Format {
            get => _format;
            set {
                if (_format != value) {
                    _format = value;
                    MakeDirty();
                }
            }
        }
    }
}
