using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interface containing properties that describe an Insert Template field.
	/// </summary>
	public interface IInsertFieldSpecification : IFieldSpecificationBase<string>, IDecisionNode
	{
		/// <summary>
		/// Move any properties from tree editor UI array to tree (if needed) and update the insert field.
		/// </summary>
		/// <param name="field">See <see cref="Field"/></param>
		void ApplyUpperPropertiesToDecisionTree(Field field);

		/// <summary>
		/// Name of the file/template to insert
		/// </summary>
		WritableFieldProperty<InsertTemplateFieldBase, string> FileName { get; }
		
		/// <summary>
		/// Whether or not to keep the header of the inserted template.
		/// </summary>
		WritableFieldProperty<InsertTemplateField, bool> KeepHeader { get; }
		
		/// <summary>
		/// Whether or not to keep the footer of the inserted template.
		/// </summary>
		WritableFieldProperty<InsertTemplateField, bool> KeepFooter { get; }

	}
}
