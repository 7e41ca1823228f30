/*
 * Closes the generic EnumValues base over the AnswerSuggestionStyle enum, adding nothing.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AnswerSuggestionStyleValues : EnumValues<Components.AnswerSuggestionStyle>
	{
	}
}
