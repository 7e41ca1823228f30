/*
 * Extends a field component name selector with the view model for its repeated dialog items.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IRepeatedDialogComponentNameSelector : IFieldComponentNameSelector
	{
		#region properties
		IRepeatDialogVariablesAndChildrenVM DisplayedDialogItems { get; }
		#endregion properties
	}
}
