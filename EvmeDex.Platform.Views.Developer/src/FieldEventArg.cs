using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// The field that the insertion point entered or left.
	/// </summary>
	public class FieldEventArg : System.EventArgs
	{
		public FieldEventArg(Field field)
		{
			Field = field;
		}

		public Field Field { get; }
	}
}
