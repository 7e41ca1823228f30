namespace EvmeDex.IdentityServiceContracts.Enums
{
    /// <summary>
    /// The state a service reports in its ServiceStatus.
    /// </summary>
    public enum Status
    {
        Success
    }
}
