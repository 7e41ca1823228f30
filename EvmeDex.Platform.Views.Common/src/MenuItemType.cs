/*
 * Kinds of menu entries: standard edit commands, a Separator, an Other catch-all, and items that
 * create nodes, properties or variables.
 */
namespace EvmeDex.Platform.Views.Common
{
    public enum MenuItemType
    {
        Edit,
        Cut,
        Copy,
        Paste,
        Delete,
        Rename,
        Duplicate,
        Separator,
        Other,
        CreateNode,
        ApplicationProperty,
        CreateRegularComponentVariable,
        DateComponentVariable,
        TableComponentVariable,
        TextComponentVariable,
        AssistantVariable
    }
}
