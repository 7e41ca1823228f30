/*
 * Groups the same three CS settings that TenancyContract also stores directly.
 */
namespace EvmeDex.TenancyResolver.Contracts
{
    public class CSInfoContract
    {
        public string CSKey { get; set; }
        public string CSSubscriberId { get; set; }
        public CSRegion CSRegion { get; set; }
    }
}
