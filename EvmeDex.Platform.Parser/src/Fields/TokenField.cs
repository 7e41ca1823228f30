/*
 * A textual field that carries a Token value, which is copied during duplication. The setter's !=
 * test decides when MakeDirty runs, so what counts as a change depends on how Token defines that
 * operator.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class TokenField : TextualField
	{
		// Instance Members

		private Token _token;

		// Constructors

		public TokenField(string fieldID) : base(fieldID, FieldType.Token)
		{
		}

		// Methods

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			TokenField f = (TokenField)src;

			Token = f.Token;
		}
		
		// Properties

		public Token Token
		{
			get
			{
				return _token;
			}

			set
			{
				if (_token != value)
				{
					_token = value;

					MakeDirty();
				}
			}
		}
	}
}
