/*
 * Names a command's value kind, boolean or string, with zero meaning Unassigned.
 */
namespace EvmeDex.Platform.Utility
{
    public enum CommandType
    {
        Unassigned = 0,
        BooleanType = 1,
        StringType = 2
    }
}
