using System;

namespace EvmeDex.Platform.Parser.Fields {
    /// <summary>
    /// Base type for all template fields.
    /// </summary>
    public abstract class Field {
        
        private string _fieldText;
        private string _comment = "";
        private bool _preserveEmptyParagraph;
        
        /// <summary>
        /// Initializes a new instance of Field of the specified type with a specified fieldId. 
        /// </summary>
        /// <param name="fieldID">Field ID to associate with the field instance.</param>
        /// <param name="fieldType">Type of field to be created.</param>
        protected Field(string fieldID, FieldType fieldType) {
            // Null or empty IDs and FieldType.Unknown are rejected only by this constructor.
            if (String.IsNullOrEmpty(fieldID))
                throw new ArgumentNullException("fieldId");

            if (fieldType == FieldType.Unknown)
                throw new ArgumentException("Invalid field type.");

            // Initialize sets ID to empty, so ID must be assigned after it.
            Initialize(fieldType);
            ID = fieldID;
        }

        /// <summary>
        /// Initializes a new instance of Field of the specified type with an empty fieldId.
        /// </summary>
        /// <param name="fieldType">Type of field to be created.</param>
        protected Field(FieldType fieldType) {
            // No ID or FieldType check here. The ID stays empty until SetNewID is called.
            Initialize(fieldType);
        }

        /// <summary>
        /// Initializes the class by setting default class member values.
        /// </summary>
        /// <param name="fieldType">Type of field to be created.</param>
        private void Initialize(FieldType fieldType) {
            ID = "";
            FieldType = fieldType;
            Comment = "";
            LastError = "";
        }

        /// <summary>
        /// Dispatches to dst's override, so the settings of dst's most derived type are copied.
        /// </summary>
        public static void Duplicate(Field src, Field dst) {
            dst.Duplicate(src);
        }

        protected virtual void Duplicate(Field src) {
            // Both checks run before anything is copied, because each override here calls
            // base.Duplicate first.
            if (FieldType != src.FieldType)
                throw new ArgumentException("src");
            if (this == src)
                throw new ArgumentException("src");

            Comment = src.Comment;
            // FieldDisplayText is an auto-property, so copying it does not clear the cached text.
            // ID is never copied.
            FieldDisplayText = src.FieldDisplayText;
            PreserveEmptyParagraph = src.PreserveEmptyParagraph;
        }

        // Properties
        /// <summary>
        /// Gets the FieldType value of the class instance. 
        /// </summary>
        public FieldType FieldType { get; protected set; }

        /// <summary>
        /// The field ID value for the current class instance.
        /// </summary>
        public String ID { get; private set; }

        public void SetNewID(String id) {
            ID = id;
        }

        public string Comment {
            get => _comment;
            set {
                if (_comment != value) {
                    _comment = value;
                    MakeDirty();
                }
            }
        }

        public String LastError { get; private set; }

        public bool HasError => LastError != "";

        public void ClearLastError() {
            LastError = "";
        }

        public void SetLastError(string error) {
            LastError = error;
        }

        public Boolean PreserveEmptyParagraph {
            get => _preserveEmptyParagraph;
            set {
                if (_preserveEmptyParagraph != value) {
                    _preserveEmptyParagraph = value;
                    MakeDirty();
                }
            }
        }

        /// <summary>
        /// Seeds the cache, so ToString returns this text without calling FieldWriter until a
        /// setting changes.
        /// </summary>
        internal void SetInitialFieldText(string fieldText) {
            _fieldText = fieldText;
        }

        public virtual Boolean ValidateField(IFieldComponentCollection collection) => true;

        /// <summary>
        /// A cleared cache makes the next ToString regenerate the text.
        /// </summary>
        protected void MakeDirty() => _fieldText = null;

        public string FieldDisplayText { get; set; }

        public override string ToString() {
            // The text is generated once and then reused. Every tracked setter clears it through
            // MakeDirty.
            _fieldText = _fieldText ?? FieldWriter.Write(this, true);
            return _fieldText;
        }
    }

    /// <summary>
    /// Adapts an IComponentCollection to the lookup interface that fields validate against.
    /// </summary>
    public class FieldComponentCollection : IFieldComponentCollection {

        private readonly Components.IComponentCollection _collection;

        public FieldComponentCollection(Components.IComponentCollection collection) {
            _collection = collection;
        }

        public Components.Component FindComponent(String name, Components.CompMask componentTypes) {
            return _collection.FindComponent(name, componentTypes);
        }
    }
}
