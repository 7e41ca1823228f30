/*
 * Defines the ASK field specification, whose single writable value, the component name, is
 * registered as a value property and also serves as the decision property.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor;

namespace EvmeDex.Platform.Views.Developer
{
    public class AskFieldSpecification : FieldSpecificationBase<string>, IAskFieldSpecification
    {
        public IFieldSpecification FieldSpec { get; private set; }

        public WritableFieldProperty<AskField, string> ComponentName
        {
            get;
            private set;
        }

        public AskFieldSpecification(IFieldSpecification parent) : base(parent, null)
        {
            FieldSpec = parent;
            // Starts empty and is bound to the parent specification under the "ComponentName"
            // name.
            ComponentName = new WritableFieldProperty<AskField, string>(string.Empty, parent, "ComponentName", this);

            DecisionProperty = ComponentName;

            AddValueProperty(ComponentName);
        }

        /// <summary>
        /// Has no body, so no upper properties are applied.
        /// </summary>
        public void ApplyUpperPropertiesToDecisionTree(Field field) {}
    }
}
