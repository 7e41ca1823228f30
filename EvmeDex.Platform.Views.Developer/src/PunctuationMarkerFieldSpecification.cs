/*
 * Defines the decision-tree specification for punctuation marker fields, whose single decision
 * property is the field type, starting as FieldType.None. ApplyUpperPropertiesToDecisionTree
 * copies a MarkerField's type into that property and ignores any other field.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor;

namespace EvmeDex.Platform.Views.Developer
{
	public class PunctuationMarkerFieldSpecification : FieldSpecificationBase<FieldType>, IPunctuationMarkerFieldSpecification
	{
		public PunctuationMarkerFieldSpecification(IFieldSpecification parent)
			: base(parent, null)
		{
			PunctuationMarkerFieldType = new FieldProperty<FieldType>(FieldType.None, this, parent, "PunctuationMarkerFieldType");
			DecisionProperty = PunctuationMarkerFieldType;
		}

		public FieldProperty<FieldType> PunctuationMarkerFieldType { get; }

		public void ApplyUpperPropertiesToDecisionTree(Field field)
		{
			if (!(field is MarkerField))
				return;
			PunctuationMarkerFieldType.SetChoice(field.FieldType, true);
		}
	}
}
