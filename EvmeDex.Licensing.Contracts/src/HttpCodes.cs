/*
 * Maps a LicenseError to an HTTP status: expired, wrong-product and disallowed-server errors give
 * 403, HMAC or timestamp failures 401, a missing license 404, Unknown 400.
 */
using System.Collections.Generic;
using System.Net;

namespace EvmeDex.Licensing.Contracts
{
    public static class HttpCodes
    {
        public static HttpStatusCode GetCode(LicenseError error)
        {
            // Values outside the table, such as an integer cast to the enum, fall back to 400
            // rather than throwing KeyNotFoundException.
            if (!_codes.ContainsKey(error))
            {
                return HttpStatusCode.BadRequest;
            }

            return _codes[error];
        }

        private static readonly Dictionary<LicenseError, HttpStatusCode> _codes =
            new Dictionary<LicenseError, HttpStatusCode>
                {
                    {LicenseError.Unknown, HttpStatusCode.BadRequest},
                    {LicenseError.LicenseNotFound, HttpStatusCode.NotFound},
                    {LicenseError.LicenseExpired, HttpStatusCode.Forbidden},
                    {LicenseError.WrongProduct, HttpStatusCode.Forbidden},
                    {LicenseError.ServerNotAllowed, HttpStatusCode.Forbidden},
                    {LicenseError.InvalidHmac, HttpStatusCode.Unauthorized},
                    {LicenseError.InvalidTimestamp, HttpStatusCode.Unauthorized}
                };
    }
}
