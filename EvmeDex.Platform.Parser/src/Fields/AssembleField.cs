/*
 * Holds the settings of an AssembleTemplate field: a file name, whether to suppress the interview,
 * and whether to keep the repeat context. The repeat-context flag starts true, while the other two
 * start empty or false. Each setter clears the cached field text only when the value changes, so
 * copying or setting equal values leaves the cached text in place. Validate returns true in every
 * case, so ValidateField's result is whatever the base check gives.
 */
using System;

namespace EvmeDex.Platform.Parser.Fields {
    
    public class AssembleField : Field {
        private bool _suppressInterview;
        private string _fileName = "";
        private bool _keepRepeatContext = true;
        
        public AssembleField(string fieldID) : base(fieldID, FieldType.AssembleTemplate) { }
        
        protected override void Duplicate(Field src) {
            base.Duplicate(src);
            AssembleField s = (AssembleField)src;
            FileName = s.FileName;
            SuppressInterview = s.SuppressInterview;
            KeepRepeatContext = s.KeepRepeatContext;
        }
        
        public string FileName {
            get => _fileName;
            set {
                if (_fileName != value) {
                    _fileName = value;
                    MakeDirty();
                }
            }
        }
        
        public Boolean SuppressInterview {
            get => _suppressInterview;
            set {
                if (_suppressInterview != value) {
                    _suppressInterview = value;
                    MakeDirty();
                }
            }
        }

        public bool KeepRepeatContext {
            get => _keepRepeatContext;
            set {
                if (_keepRepeatContext != value) {
                    _keepRepeatContext = value;
                    MakeDirty();
                }
            }
        }

        public Boolean Validate() => true;
        public override bool ValidateField(IFieldComponentCollection collection) => 
            Validate() && base.ValidateField(collection);
    }
}
