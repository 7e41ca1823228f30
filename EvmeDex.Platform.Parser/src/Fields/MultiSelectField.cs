/*
 * Extends a selection field with a merge list format string, empty by default, whose setter clears
 * the cached field text only when the value changes.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class MultiSelectField : SelectionField {
        string _mergeSelectionListFormat = "";
        public MultiSelectField(string fieldID) : base(fieldID) { }

        public string MergeSelectionListFormat {
            get => _mergeSelectionListFormat;
            set {
                if (value != _mergeSelectionListFormat) {
                    _mergeSelectionListFormat = value;
                    MakeDirty();
                }
            }
        }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            SelectionField s = (SelectionField)src;
            MergeSelectionColumnName = s.MergeSelectionColumnName;
            // The list format is copied only when src is itself a MultiSelectField; otherwise the
            // current format is kept.
            if (s is MultiSelectField m)
                MergeSelectionListFormat = m.MergeSelectionListFormat;
        }

    }
}
