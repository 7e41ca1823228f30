using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{


	/// <summary>
	/// Interface containing properties that describe an Comment, Extendible Comment, 
	/// Extendible Wrapper, Mutable Query or Comment with Attachments field.
	/// </summary>
	public interface IPunctuationMarkerFieldSpecification : IFieldSpecificationBase<FieldType>, IDecisionNode
	{
		//decider dropdown
		/// <summary>
		/// The type of punctuation marker you're using (comment,
		/// extendible comment, etc.) This affects whether or not we set the concise attribute
		/// (extendible is not concise) whether or not you can have two differnet categories in
		/// the tree (mutable query has new versions), whether you decide which version based on
		/// the selected component type (extendible wrapper=optional answer text, mutable query =
		/// select text, to text), and whether or not having something in the question makes it nested
		/// (extendible nonconcise comment).
		/// </summary>
		FieldProperty<FieldType> PunctuationMarkerFieldType { get; }
		/// <summary>
		/// Looks for a lead space on the field, and takes it off the field if it exists.  Sets
		/// lead space on the punctuation marker field spec if neccessary  (this way, the only place
		/// where we return the def with a lead space is here, so it's never a problem in our file format
		/// writer.
		/// </summary>
		/// <param name="field">The current field being edited</param>
		void ApplyUpperPropertiesToDecisionTree(Field field);
	}
}
