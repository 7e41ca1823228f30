/*
 * Adds a merge column name, empty by default, to a textual variable field; Duplicate copies it
 * after the inherited settings, and a changed value clears the cached field text.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class SelectionField : TextualVariableField {

        private string _mergeColumnName = "";

        public SelectionField(string fieldId) : base(fieldId) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            SelectionField s = (SelectionField)src;
            MergeSelectionColumnName = s.MergeSelectionColumnName;
        }

        public string MergeSelectionColumnName {
            get => _mergeColumnName;
            set {
                if (_mergeColumnName != value) {
                    _mergeColumnName = value;
                    MakeDirty();
                }
            }
        }
    }
}
