/*
 * Identifies the pages of an options dialog; Unassigned is first, so it is the default value.
 */
namespace EvmeDex.Platform.Views.Common
{
    public enum OptionsPage
    {
        Unassigned,
        General,
        Workspace,
        Interview,
        TestInterview,
        Theme,
        Form,
        Development,
        WordProcessors,
        FileLocations,
        Plugins,
        ScriptEditor,
        MyFormats
    }
}
