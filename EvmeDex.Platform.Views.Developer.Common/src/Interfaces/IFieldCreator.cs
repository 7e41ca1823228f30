/*
 * Builds Field objects, full or empty, from a field ID and writes a decision tree into an existing
 * Field.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldCreator
	{
		void SaveDecisionTreeToField(Field field);
		Field CreateField(string fieldID);
		Field CreateEmptyField(string fieldID);
	}
}
