/*
 * Four status values, from configured to dev not found.
 */
namespace Common
{
    public enum PluginStatus
    {
        Configured,
        NotConfigured,
        InvalidUrl,
        EvmeDexDevNotFound
    }
}
