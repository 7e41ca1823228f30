/*
 * Lists resource kinds, from plain text and help formats to custom programs and URLs.
 */
namespace EvmeDex.Platform.Components
{
	public enum ResourceType
	{
		Text = 0,
		HtmlHelp = 1,
		WindowsHelp = 2,
		FolioInfobase = 3,
		CustomProgram = 4,
		Url = 5
	}
}
