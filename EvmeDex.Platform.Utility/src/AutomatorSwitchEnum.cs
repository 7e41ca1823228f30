/*
 * Numbers the automator switches in declaration order, starting with IsPrint at 0.
 */
namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Implicit values run from 0 to 13, so inserting a member renumbers every later one.
    /// </summary>
    public enum AutomatorSwitchEnum
    {
        IsPrint = 0,
        IsRegister,
        IsUnregister,
        IsSuppressSplashScreen,
        IsPrintBoth,
        IsPrintFormOnly,
        IsPrintAnswersOnly,
        IsPrintWithoutDialogs,
        PrintCopies,
        IsPrintDuplex,
        PageSize,
        PaperTray,
        IsAutomation,
        IsEmbedding,
        DisableProgressIndicators,
        DBCS,
        DisablePercentageBasedProgress,
        DisableOverwritePrompt,
        DisableAllPrompting,
        ContinuousMode,
        DisableShowManyToOnePrompting,
        StartPrompt,
        TerminalPrompt,
        /// <summary>
        /// Last member, valued 23 because the 24 members count up from 0. FillerSwitchEnum repeats
        /// this order, so a member added here and not there breaks the match.
        /// </summary>
        DisableOtherPeopleDictionaryPrompt
    }
}
