/*
 * Numbers the filler switches, each 100 above the automator switch of the same name.
 */
namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Starts at 100 with the same member order as AutomatorSwitchEnum, so IsEmbedding is 113.
    /// </summary>
    public enum FillerSwitchEnum
    {
        IsPrint = 100,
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
        /// Last member, valued 123. Keeping the order identical to AutomatorSwitchEnum keeps each
        /// filler value equal to its automator counterpart plus 100, e.g. PrintCopies is 108
        /// against 8.
        /// </summary>
        DisableOtherPeopleDictionaryPrompt
    }
}
