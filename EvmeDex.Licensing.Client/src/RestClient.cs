using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using EvmeDex.Licensing.Auth;
using EvmeDex.Licensing.Contracts;
using System.IO;

namespace EvmeDex.Licensing.Client
{
    /// <summary>
    /// Class containing methods for making REST requests to the web API that supports activation of the HD Cloud product.
    /// </summary>
    public sealed class RestClient : IDisposable
    {
        const int OS_ANYSERVER = 29; // returns TRUE if we are running on a Server OS

        string _hostAddress;
        /// <summary>
        /// One WebClient is reused for every request. WebClient does not support concurrent
        /// operations, so calls on one RestClient must not overlap.
        /// </summary>
        WebClient _webClient;

        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint="#437")]
        static extern bool IsOS(int os);

        /// <summary>
        /// Initializes a new instance of the <see cref="RestClient" /> class using the default host address.
        /// </summary>
        internal const string DefaultHostAddress = @"https://licensing.vendor.example";

        public RestClient()
            : this(DefaultHostAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestClient" /> class using the specified host address.
        /// </summary>
        /// <param name="hostAddress">The domain name or IP address of the REST endpoint for the licensing server.</param>
        public RestClient(string hostAddress)
        {
            _hostAddress = hostAddress;
            _webClient = new WebClient();
            // Requests carry the current Windows user's credentials and go through the system
            // proxy settings.
            _webClient.UseDefaultCredentials = true;
            _webClient.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            _webClient.Proxy = WebRequest.GetSystemWebProxy();
        }

        /// <summary>
        /// Activates a license key on a machine, and returns a new authorization token
        /// </summary>
        /// <param name="prevAuthToken">The previous auth token for the machine and license key</param>
        /// <param name="machineKey">The machine key, made up of one or more RAIDs</param>
        /// <param name="productId">ID of the calling product -- if license key uses Site Licensing, activation fails if productId is not in list of covered products</param>
        /// <returns>A new authroizaiton token</returns>
        public String GetAuthToken(AuthToken prevAuthToken, MachineKey machineKey, int productId)
        {
            // The token format version comes from the previous token, and server status is
            // detected on this machine.
            return SendRequestAuth(prevAuthToken, machineKey, RequestTypeEnum.GetAuthToken, productId, GetIsServer(), prevAuthToken.AuthTokenVersion);
        }

        /// <summary>
        /// Activates a license key on a machine, and returns a new authorization token
        /// </summary>
        /// <param name="licenseKey">The license key for the installation</param>
        /// <param name="machineKey">The machine key, made up of one or more RAIDs</param>
        /// <param name="productId">ID of the calling product -- if license key uses Site Licensing, activation fails if productId is not in list of covered products</param>
        /// <param name="version">Major version of authorization token format to use</param>
        /// <returns>An authorization token</returns>
        public String GetAuthToken(LicenseKey licenseKey, MachineKey machineKey, int productId, int version = 1)
        {
            // Server status is detected locally. The overload below lets the caller override it.
            return SendRequestAuth(licenseKey, machineKey, RequestTypeEnum.GetAuthToken, productId, GetIsServer(), version);
        }

        /// <summary>
        /// Activates a license key on a machine, and returns a new authorization token
        /// </summary>
        /// <param name="licenseKey">The license key for the product on the machine</param>
        /// <param name="machineKey">The machine key, made up of one or more RAIDs</param>
        /// <param name="productId">ID of the calling product -- if license key uses Site Licensing, activation fails if productId is not in list of covered products</param>
        /// <param name="version">Major version of authorization token format to use</param>
        /// <param name="isServer">true if the license will be activated in a server environment</param>
        /// <returns>An authorization token</returns>
        public String GetAuthToken(LicenseKey licenseKey, MachineKey machineKey, int productId, int version, bool isServer)
        {
            return SendRequestAuth(licenseKey, machineKey, RequestTypeEnum.GetAuthToken, productId, isServer, version);
        }
        
        /// <summary>
        /// Gets a list of supported products
        /// </summary>
        /// <returns>A dictionary mapping product ID numbers to product names</returns>
        public Dictionary<int, String> GetProductList()
        {
            // This is the only GET request. It carries no key or machine data.
            string strResult = SendRequest(@"LicenseSvc.svc/product");
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var productList = serializer.Deserialize<Dictionary<int, String>>(strResult);
            return productList;
        }

        /// <summary>
        /// Deactivate the specified Auth Token.  This token can be used to reactivate later.
        /// </summary>
        /// <param name="prevAuthToken">The AuthToken to deactivate</param>
        /// <param name="machineKey">The machine key, made up of one or more RAIDs</param>
        public void Deactivate(AuthToken prevAuthToken, MachineKey machineKey)
        {
            // A deactivation sends no product ID, no server flag and token format version 1.
            SendRequestAuth(prevAuthToken, machineKey, RequestTypeEnum.Deactivate, 0, null, 1);
        }

        /// <summary>
        /// Deactivate the license key currently activated for the specified machine.  This token can be used to reactivate later.
        /// </summary>
        /// <param name="licenseKey">The key to deactivate</param>
        /// <param name="machineKey">The machine key currently activated for specified licenseKey, made up of one or more RAIDs</param>
        public void Deactivate(LicenseKey licenseKey, MachineKey machineKey)
        {
            // Same parameters as the auth-token overload above.
            SendRequestAuth(licenseKey, machineKey, RequestTypeEnum.Deactivate, 0, null, 1);
        }

        /// <summary>
        /// Sends the request auth.
        /// </summary>
        /// <param name="authOrLicenseKey">The auth or license key.</param>
        /// <param name="machineKey">The machine key.</param>
        /// <param name="requestType">Type of the request.</param>
        /// <param name="productId">The product id.</param>
        /// <param name="isServer">if set to <c>true</c> [is server].</param>
        /// <param name="version">The version.</param>
        /// <returns>The response of the licensing server.</returns>
        /// <exception cref="System.Exception">Raised when a GetAuthToken request for a non-trial license key has no product ID.</exception>
        private string SendRequestAuth(Key authOrLicenseKey, MachineKey machineKey, RequestTypeEnum requestType, int productId = 0, bool? isServer = null, int? version = 1)
        {
            // A productId of 0 means "not supplied". Only non-trial license keys must supply one.
            // Auth tokens and free-trial keys are exempt.
            if (requestType == RequestTypeEnum.GetAuthToken && productId == 0 && authOrLicenseKey != null && authOrLicenseKey is LicenseKey && !((LicenseKey)authOrLicenseKey).IsFreeTrial)
            {
                throw new Exception("A valid product ID is required for GetAuthToken requests.");
            }

            StringBuilder url = new StringBuilder(@"AuthSvc.svc/req?");
            if (authOrLicenseKey != null)
            {
                // A free-trial license key is never sent in the query. Auth tokens go as "auth",
                // all other keys as "license".
                if (!(authOrLicenseKey is LicenseKey) || !((LicenseKey)authOrLicenseKey).IsFreeTrial)
                {
                    url.AppendFormat("{0}={1}&", authOrLicenseKey is AuthToken ? "auth" : "license", authOrLicenseKey.ToString());
                }
            }

            // The request type is the lower-cased enum name. For example, GetAuthToken becomes
            // "requesttype=getauthtoken".
            url.AppendFormat("machine={0}&requesttype={1}", machineKey.ToString(), requestType.ToString().ToLower());
            
            // Zero or negative product IDs are left out of the query.
            if (productId > 0) url.AppendFormat("&productid={0}", productId);
            // A bool formats as "True" or "False".
            if (isServer.HasValue) url.AppendFormat("&isserver={0}", isServer.Value);
            if (version.HasValue) url.AppendFormat("&version={0}", version.Value);
            return SendRequest(url.ToString(), true);
        }  //sendrequestauth

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="urlSuffix">The URL suffix.</param>
        /// <param name="post">if set to <c>true</c> [post].</param>
        /// <returns>The response of the licensing server.</returns>
        /// <exception cref="CannotConnectException">Exception raised when the HTTP request fails twice without a protocol response</exception>
        private string SendRequest(string urlSuffix, bool post = false)
        {
            const string REST_FORMAT = "{0}/{1}";
            string hostAddress = _hostAddress.TrimEnd('/');
            string url = string.Format(REST_FORMAT, hostAddress, urlSuffix.TrimStart('/'));
            LastUrl = url;
            try
            {
                // POST requests send an empty body, so all parameters travel in the query string.
                return post
                           ? _webClient.UploadString(url, "")
                           : _webClient.DownloadString(url);
            }
            catch (WebException wEx)
            {
                // Only failures with no usable HTTP response, such as DNS or connection errors,
                // get one retry. Protocol errors skip the retry and go straight to the response
                // handling below. If the retry succeeds, its result is returned as if the first
                // call had worked.
                if (wEx.Status != WebExceptionStatus.ProtocolError &&
                    wEx.Status != WebExceptionStatus.ServerProtocolViolation)
                {
                    // try again
                    try
                    {
                        return post
                                   ? _webClient.UploadString(url, "")
                                   : _webClient.DownloadString(url);
                    }
                    catch (WebException wEx2)
                    {
                        if (wEx2.Status != WebExceptionStatus.ProtocolError && 
                            wEx2.Status != WebExceptionStatus.ServerProtocolViolation)
                        {
                            // A second failure without a protocol response is reported as
                            // CannotConnectException, so callers can tell "unreachable" apart from
                            // "server refused".
                            throw new CannotConnectException();
                        }
                    }
                }

                if (wEx.Response != null)
                {
                    // The server reports licensing failures as an integer in this header. The
                    // integer is cast to LicenseError and takes precedence over any response body.
                    // A missing or non-numeric header falls through to the body.
                    string headerString = wEx.Response.Headers["x-hd-license-error"];
                    int headerInt;
                    if (headerString != null && int.TryParse(headerString, out headerInt))
                    {
                        LicenseError licenseError = (LicenseError)headerInt;
                        throw new LicenseException(licenseError);
                    }

                    using (var rs = wEx.Response.GetResponseStream())
                    {
                        if (rs != null && rs != Stream.Null)
                        {
                            var exceptionString = new StreamReader(rs).ReadToEnd();
                            // An empty body adds nothing, so the original exception is rethrown
                            // with its stack intact.
                            if (exceptionString == "") throw;
                            // The response body becomes the message of a new exception of the same
                            // runtime type, with the original as its inner exception. That type
                            // must have a (string, Exception) constructor, as WebException does.
                            Exception ex = (Exception) Activator.CreateInstance(wEx.GetType(), exceptionString, wEx);
                            throw ex;
                        }
                    }
                }
                
                // Reached when there is no response or no readable stream.
                throw;
            }
        }

        /// <summary>The address of the last request sent, for the installation error log.</summary>
        public static string LastUrl { get; private set; }

        /// <summary>True when the licensing server answers the product list request, refusals included.</summary>
        public bool CheckLicenseServerConnection()
        {
            try
            {
                SendRequest(@"LicenseSvc.svc/product");
            }
            catch (CannotConnectException)
            {
                return false;
            }
            catch (WebException)
            {
            }
            catch (LicenseException)
            {
            }
            return true;
        }

        /// <summary>
        /// Calls the windows API IsOS to determine whether the server is running a server version of Windows.
        /// </summary>
        /// <returns>true if the server is running a server version of Windows, false otherwise</returns>
        private bool GetIsServer() { return IsOS(OS_ANYSERVER); }

        /// <summary>
        /// Dispose the <see cref="RestClient"/> object.
        /// </summary>
        public void Dispose()
        {
            // Guards Dispose on a client whose WebClient was never assigned.
            if (_webClient != null)
            {
                _webClient.Dispose();
            }
        }
    } //class restclient
} //namespace
