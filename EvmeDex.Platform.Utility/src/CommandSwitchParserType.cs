/*
 * Selects among five switch parser kinds numbered 0 to 4, so AuthorSwitchParser is the default
 * value.
 */
namespace EvmeDex.Platform.Utility
{
    public enum CommandSwitchParserType
    {
        AuthorSwitchParser = 0,
        AutomatorSwitchParser = 1,
        FillerSwitchParser = 2,
        TemplateSwitchParser = 3,
        OtherFileSwitchParser = 4
    }
}
