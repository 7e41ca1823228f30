/*
 * Adds a merge column name and a merge list format, both empty by default, to a textual variable
 * field. Each setter clears the cached field text only when the value changes. Duplicate copies
 * both after the inherited settings and throws InvalidCastException if src is not a
 * TableVariableField.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class TableVariableField : TextualVariableField {

        private string _mergeColumnName = "";
        private string _mergeListFormat = "";

        public TableVariableField(string fieldID) : base(fieldID) { }

        public string MergeColumnName {
            get => _mergeColumnName;
            set {
                if (_mergeColumnName != value) {
                    _mergeColumnName = value;
                    MakeDirty();
                }
            }
        }

        public string MergeListFormat {
            get => _mergeListFormat;
            set {
                if (value != _mergeListFormat) {
                    _mergeListFormat = value;
                    MakeDirty();
                }
            }
        }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            TableVariableField s = (TableVariableField)src;
            MergeColumnName = s.MergeColumnName;
            MergeListFormat = s.MergeListFormat;
        }
    }
}
