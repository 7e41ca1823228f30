/*
 * Two template hub types, numbered zero and one in declaration order.
 */
namespace EvmeDex.Platform.Utility
{
    public enum TemplateHubType
    {
        EvmeDexClassic,
        EvmeDexAdvance
    }
}
