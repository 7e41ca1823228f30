/*
 * Lists the author switches with fixed numbers 400 to 415 and implicit ones after. IsRegister and
 * IsUnregister here are 409 and 411, not the values the same names carry in the automator and
 * filler enums.
 */
namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Values start at 400, keeping author switches apart from automator switches (from 0) and
    /// filler switches (from 100).
    /// </summary>
    public enum AuthorSwitchEnum
    {
        ExitAfterAssembly             = 400,
        ExitBehavior                  = 401,
        NoExit                        = 402,
        InstallFile                   = 403,
        LibMode                       = 404,
        Workspace                     = 405,
        LockLibrary                   = 406,
        LibHideDontChange             = 407,
        LibNormalDontChange           = 408,
        IsRegister                    = 409,
        RegisterServer                = 410,
        IsUnregister                  = 411,
        SuppressInstallation          = 412,
        OutputPluginTokenId           = 413,
        ComponentFile                 = 414,
        RepoConfigFile                = 415,
        /// <summary>
        /// From here values are implicit and follow RepoConfigFile, so EnableExternalFileFormats is
        /// 416 and CompatibilityMode is 425; inserting a member above renumbers those below.
        /// </summary>
        EnableExternalFileFormats,
        ImportAnswerFile,
        LogFile,
        LockLibrariesOnSave,
        NeverWaitForModifiedLibrary,
        NoAutoExecRegisterExecution,
        SaveLibraryWithWait,
        SaveIndex,
        StatusOverride,
        CompatibilityMode
     };
}
