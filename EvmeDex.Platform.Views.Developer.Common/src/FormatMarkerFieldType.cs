/*
 * Lists the kinds of formatting marker field, with None as the zero default.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public enum FormatMarkerFieldType
	{
		None,
		Bold,
		Italic,
		Underline,
		Strikethrough,
		Hidden,
		FontSize,
		CapitalizeNextCharacter,
		AllCaps,
		LeadingCaps,
		SmallCaps,
		WebLink
	}
}
