/*
 * Reasons a license check can fail; HttpCodes turns each into a response status.
 */
namespace EvmeDex.Licensing.Contracts
{
    public enum LicenseError
    {
        Unknown,
        LicenseNotFound,
        LicenseExpired,
        WrongProduct,
        ServerNotAllowed,
        InvalidHmac,
        InvalidTimestamp
    }
}
