/*
 * Records a play field's macro name and copies it during duplication. Its own Validate always
 * returns true, so ValidateField depends only on the base validation, and the macro name is never
 * checked.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class PlayField : Field
	{
		private string _macroName = "";

		public PlayField(string fieldID) : base(fieldID, FieldType.Play)
		{
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			var f = (PlayField)src;

			MacroName = f.MacroName;
		}

		public string MacroName
		{
			get => _macroName;
			set
			{
				if (_macroName != value)
				{
					_macroName = value;
					MakeDirty();
				}
			}
		}

		public bool Validate()
		{
			return true;
		}

		public override bool ValidateField(IFieldComponentCollection collection) => Validate() && base.ValidateField(collection);
	}
}
