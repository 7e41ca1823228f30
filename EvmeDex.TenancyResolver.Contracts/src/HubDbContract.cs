/*
 * Plain data holder pairing a hub database identifier with its connection string.
 */
using System;

namespace EvmeDex.TenancyResolver.Contracts
{
    public class HubDbContract
    {
        public Guid Id { get; set; }
        public string ConnectionString { get; set; }
    }
}
