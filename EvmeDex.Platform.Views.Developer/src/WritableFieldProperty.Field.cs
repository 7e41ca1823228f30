using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer
{
	public partial class WritableFieldProperty<FieldT, PropValueT>
	{
		/// <summary>
		/// Writes the value to the bound property of the field; a field of another type is left alone.
		/// </summary>
		protected void SaveValueToField(Field field, PropValueT value)
		{
			if (field is FieldT)
			{
				BoundFieldProperty.SetValue(field, value);
			}
		}

		/// <summary>
		/// Reads the bound property of the field as the choice, without making parent choices.
		/// </summary>
		public override void LoadFromField(Field field)
		{
			if (field is FieldT)
			{
				SetChoice((PropValueT)BoundFieldProperty.GetValue(field), false, true);
			}
		}
	}
}
