#region

using EvmeDex.Platform.Parser.Fields;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Minimal field access for the field editor. GetField expects an index from zero up to
	/// GetFieldCount minus one.
	/// </summary>
	public interface IFieldsTemplateModel
	{
		#region Field management

		/// <summary>
		/// Get the number of fields in the current template.
		/// </summary>
		int GetFieldCount();

		/// <summary>
		/// Return a specified field.
		/// </summary>
		/// <param name="index">Index of the field in the fields list.</param>
		Field GetField(int index);

		/// <summary>
		/// Replace an existing Field with a new field.
		/// </summary>
		void ReplaceField(Field field, string newText);

		#endregion
	}
}
