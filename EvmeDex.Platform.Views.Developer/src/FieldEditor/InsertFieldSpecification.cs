/*
 * Decision-tree specification for an insert-template field, holding a file name and two flags for
 * keeping the header and footer. The file name string is the decision property, so children would
 * be keyed by file name.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
	public class InsertFieldSpecification : FieldSpecificationBase<string>, IInsertFieldSpecification
	{
		#region Construction

		public InsertFieldSpecification(IDecisionNode parent, IFieldPropertyGovernor governor)
			: base(parent, null)
		{
			// Defaults are an empty file name and both keep flags false.
			FileName = new WritableFieldProperty<InsertTemplateFieldBase, string>("", governor, "FileName", this);
			KeepHeader = new WritableFieldProperty<InsertTemplateField, bool>(false, governor, "KeepHeader", this);
			KeepFooter = new WritableFieldProperty<InsertTemplateField, bool>(false, governor, "KeepFooter", this);

			DecisionProperty = FileName;
			AddValueProperty(FileName);
			AddValueProperty(KeepHeader);
			AddValueProperty(KeepFooter);
		}
		#endregion

		#region IInsertFieldSpecification Members

		public WritableFieldProperty<InsertTemplateFieldBase, string> FileName { get; private set; }
		public WritableFieldProperty<InsertTemplateField, bool> KeepHeader { get; private set; }
		public WritableFieldProperty<InsertTemplateField, bool> KeepFooter { get; private set; }

		#endregion

		public void ApplyUpperPropertiesToDecisionTree(Field field)
		{
			//Not needed for this field type
		}
	}
}
