/*
 * Exception carrying a LicenseError, which HttpCodes can map to a status; no message is set.
 */
using System;

namespace EvmeDex.Licensing.Contracts
{
    public class LicenseException : Exception
    {
        public LicenseError Error { get; set; }

        public LicenseException(LicenseError error)
        {
            Error = error;
        }
    }
}
