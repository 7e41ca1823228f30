/*
 * Exposes an assemble field's settings as writable field properties tied to a parent field
 * specification: a file name, a suppress-interview flag and a keep-repeat-context flag. It can
 * also copy those settings from an existing field. The constructor registers all three properties
 * as value properties and makes the file name the decision property.
 * ApplyUpperPropertiesToDecisionTree then pushes a concrete field's values into them.
 */
namespace EvmeDex.Platform.Views.Developer
{
    using global::Prism.Events;
    using EvmeDex.Platform.Views.Developer.FieldEditor;
    using EvmeDex.Platform.Parser.Fields;
    using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;


    /// <seealso cref="EvmeDex.Platform.Views.Developer.IAssembleFieldSpecification" />
    public class AssembleFieldSpecification : FieldSpecificationBase<string>, IAssembleFieldSpecification
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AssembleFieldSpecification" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public AssembleFieldSpecification(IFieldSpecification parent)
            : base(parent, null)
        {
            FieldSpec = parent;

            // Defaults before any field is applied are an empty file name, SuppressInterview false
            // and KeepRepeatContext true.
            FileName = new WritableFieldProperty<AssembleField, string>(string.Empty, parent, nameof(FileName), this);
            SuppressInterview = new WritableFieldProperty<AssembleField, bool>(false, parent, nameof(SuppressInterview), this);
            KeepRepeatContext = new WritableFieldProperty<AssembleField, bool>(true, parent, nameof(KeepRepeatContext), this);
            // The file name is the property the base class treats as the decision property; the
            // two flags are only value properties.
            DecisionProperty = FileName;
            AddValueProperty(FileName);
            AddValueProperty(SuppressInterview);
            AddValueProperty(KeepRepeatContext);
        }

        public IFieldSpecification FieldSpec { get; private set; }
        public WritableFieldProperty<AssembleField, string> FileName { get; private set; }
        public WritableFieldProperty<AssembleField, bool> SuppressInterview { get; private set; }
        public WritableFieldProperty<AssembleField, bool> KeepRepeatContext { get; private set; }

        /// <summary>
        /// Applies the values of the given assemble field to the properties of this spec.
        /// </summary>
        /// <param name="field">The field.</param>
        public void ApplyUpperPropertiesToDecisionTree(Field field)
        {
            AssembleField aField = field as AssembleField;
            // Fields that are not AssembleField instances leave all three properties unchanged.
            if (aField == null) return;
            // Each setting is copied with the same false second argument to SetChoice.
            FileName.SetChoice(aField.FileName, false);
            SuppressInterview.SetChoice(aField.SuppressInterview, false);
            KeepRepeatContext.SetChoice(aField.KeepRepeatContext, false);
        }
    }
}
