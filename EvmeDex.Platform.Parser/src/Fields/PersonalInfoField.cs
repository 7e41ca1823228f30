/*
 * A textual field that names the personal information item it refers to. Name is copied after the
 * base state during duplication, and it flags the field dirty only when its value actually
 * changes.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser.Fields
{
	public class PersonalInfoField : TextualField
	{
		// Instance Variables
		private string _name = "";

		// Constructors

		public PersonalInfoField(string fieldID) : base(fieldID, FieldType.PersonalInfo)
		{
		}

		// Methods

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			PersonalInfoField pif = (PersonalInfoField)src;
			Name = pif.Name;
		}

		// Properties

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name != value)
				{
					_name = value;
					MakeDirty();
				}
			}
		}
	}
}
