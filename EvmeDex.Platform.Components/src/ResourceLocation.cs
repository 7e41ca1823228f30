/*
 * Lists where a resource appears: a resource pane, a window or a popup window.
 */
namespace EvmeDex.Platform.Components
{
	public enum ResourceLocation
	{
		ResourcePane = 0,
		Window = 1,
		PopupWindow = 2
	}
}
