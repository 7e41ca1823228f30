/*
 * Exposes what a dialog item offers: its name and its dialog item type.
 */
namespace EvmeDex.Platform.Components
{
	public interface IDialogItem
	{
		string Name { get; }
		DialogItemType Type { get; }
	}
}
