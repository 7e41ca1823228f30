/*
 * Abstraction for delivering one built track event to the analytics endpoint.
 */
using System.Threading.Tasks;

namespace EvmeDex.Platform.Metrics.Pendo
{
    public interface IPendoService
    {
        Task SendTrackEventAsync(PendoTrackEventData trackEventData);
    }
}
