
/*
 * Declares a Field subtype that adds no state or behaviour.
 */
namespace EvmeDex.Platform.Parser.Fields
{
	public class MarkerField : Field
	{
		/// <summary>
		/// Passes both arguments unchanged to the base constructor.
		/// </summary>
		public MarkerField(string fieldID, FieldType fieldType) : base(fieldID, fieldType)
		{
		}
	}
}
