using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Selects the option source (table, dialog or fixed table) of a selection variable's field.
	/// </summary>
	public interface IOptionSourceComponentNameSelector : IFieldComponentNameSelector
	{
		void GetCurrentOptionSource();
	}
}
