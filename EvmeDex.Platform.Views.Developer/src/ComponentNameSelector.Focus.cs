namespace EvmeDex.Platform.Views.Developer
{
	public partial class ComponentNameSelector
	{
		/// <summary>
		/// Gives keyboard focus to the name box (its editable text), as the option source panes ask of their selector.
		/// </summary>
		public void SetFocus()
		{
			VarComboBox.SetKeyboardFocus();
		}
	}
}
