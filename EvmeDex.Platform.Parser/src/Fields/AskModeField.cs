/*
 * Stores one ask mode for an AskMode field, starting as Unanswered; the setter clears the cached
 * field text only on a real change, and Duplicate copies the mode after the base settings.
 */
namespace EvmeDex.Platform.Parser.Fields {
    public class AskModeField : Field {
        private FieldAskMode _askMode = FieldAskMode.Unanswered;
        public AskModeField(string fieldId) : base(fieldId, FieldType.AskMode) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            AskModeField s = (AskModeField)src;
            AskMode = s.AskMode;
        }

        public FieldAskMode AskMode {
            get => _askMode;
            set {
                if (_askMode != value) {
                    _askMode = value;
                    MakeDirty();
                }
            }
        }

    }
}
