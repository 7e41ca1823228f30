/*
 * Describes the closing marker of a paired marker field as a field specification whose decision
 * property holds that marker's FieldType, and ApplyUpperPropertiesToDecisionTree loads that type
 * from an existing marker field.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
    public class EndMarkerFieldSpecification : FieldSpecificationBase<FieldType>, IEndMarkerFieldSpecification
    {
        #region constructors

        public EndMarkerFieldSpecification(IFieldSpecification parent)
            : base(parent, null)
        {
            // Initialize data members.
            EndMarkerFieldType = new FieldProperty<FieldType>(default(FieldType), this, parent,
                nameof(EndMarkerFieldType));

            // The same FieldProperty instance is both EndMarkerFieldType and the base class's
            // decision property.
            DecisionProperty = EndMarkerFieldType;
        }

        #endregion

        #region properties

        public FieldProperty<FieldType> EndMarkerFieldType { get; }

        #endregion

        #region methods

        public void ApplyUpperPropertiesToDecisionTree(Field field)
        {
            // Fields that are not a MarkerField leave the property as it was.
            if (!(field is MarkerField))
            {
                return;
            }

            EndMarkerFieldType.SetChoice(field.FieldType, true);
        }

        #endregion
    }
}
