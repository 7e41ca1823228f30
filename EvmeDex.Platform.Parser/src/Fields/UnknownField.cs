/*
 * Keeps the raw content of a field created with the Unknown type. The content is copied during
 * duplication and flags the field dirty only when it actually changes.
 */
using static EvmeDex.Platform.Parser.Properties.Resources;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class UnknownField : Field
	{
		private string _fieldContent = "";
		
		public UnknownField(string fieldID) : base(fieldID, FieldType.Unknown)
		{
		}
		
		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);
			
			UnknownField uf = (UnknownField)src;
			FieldContent = uf.FieldContent;
		}
		
		public string FieldContent
		{
			get
			{
				return _fieldContent;
			}
			set
			{
				if (_fieldContent != value)
				{
					_fieldContent = value;
					MakeDirty();
				}
			}
		}
	}
}
