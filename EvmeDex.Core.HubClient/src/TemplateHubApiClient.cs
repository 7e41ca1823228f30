/*
 * Talks to the Template Hub over the HttpClient supplied by the caller, whose base address
 * resolves the relative request paths. Each request carries its own Bearer header built from the
 * token passed in, so one client can serve different tokens. Uploads use a session:
 * BeginUploadSessionAsync returns its id, the upload model carries that id, and RemoveUploadAsync
 * and PostUploadCompletedAsync address uploads by session and upload id. Reads map 401 and 403 to
 * NotAuthorizedException and 400 to BadRequestException, and the package-by-URI methods can skip
 * the token for stores listed in configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.HubClient.Exceptions;
using EvmeDex.Core.HubClient.Models;
using EvmeDex.Platform.Logging;
using EvmeDex.TemplateHubServiceContracts.DataStructures;
using TempFileUploadModel = EvmeDex.Core.HubClient.Models.TempFileUploadModel;
using Newtonsoft.Json.Linq;
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Linq;

namespace EvmeDex.Core.HubClient
{
    /// <summary>
    ///     Provides the ability to upload Packages to the Template Hub
    /// </summary>
    /// <seealso cref="IUploadClient" />
    public class TemplateHubApiClient : HubClientBase, IUploadClient, ITemplateVersionsClient
    {
        /// <summary>
        /// App settings key whose value is a semicolon-separated list of fragments; package URLs
        /// containing any of them are requested without an Authorization header.
        /// </summary>
        private const string TemplateStoresWithoutBearerToken = "templateStoresWithoutBearerToken";
        public TemplateHubApiClient(HttpClient client) : base(client)
        {
        }

        /// <summary>
        ///     Beginning an upload session prepares the API
        ///     to expect a number of new packages to be uploaded
        /// </summary>
        /// <returns>The upload session identifier</returns>
        /// <seealso cref="EvmeDex.Core.HubClient.IUploadClient.BeginUploadSessionAsync" />
        public async Task<Guid> BeginUploadSessionAsync(string accessToken, CancellationToken cancellationToken)
        {
            // The relative path resolves against the client's base address; any non-2xx status
            // throws HttpRequestException, and the body is deserialized as the new session Guid.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/uploads/sessions");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var responseMessage = await Client.SendAsync(request);
            responseMessage.EnsureSuccessStatusCode();
            return await responseMessage.Content.ReadAsAsync<Guid>();
        }

        public async Task<TempUploadFileContract> UploadPackageAsync(TempFileUploadModel package,
            string accessToken, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/uploads");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // The whole model is serialized to JSON, including the package bytes, which Json.NET
            // writes as a base64 string, so the body is roughly a third larger than the raw
            // package.
            request.Content = new ObjectContent(typeof(TempFileUploadModel), package, new JsonMediaTypeFormatter());

            var response = await Client.SendAsync(request, cancellationToken);

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<TempUploadFileContract>();
        }

        public async Task RemoveUploadAsync(Guid sessionId,
            Guid uploadId, string accessToken)
        {
            // The upload id goes in the path and the session id in the query string; Guids format
            // with hyphens and no braces, so neither needs escaping.
            var request =
                new HttpRequestMessage(HttpMethod.Delete, $"api/uploads/{uploadId}?sessionId={sessionId}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await Client.SendAsync(request);

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        ///     Used to indicate that all packages have been uploaded
        ///     and that the HOTHub should begin to process the packages
        /// </summary>
        /// <returns>The newly created Template version</returns>
        public async Task<TemplateVersionContract> PostUploadCompletedAsync(Guid sessionId,
            Guid uploadId, string accessToken)
        {
            var request =
                new HttpRequestMessage(HttpMethod.Post, $"api/uploads/completed?sessionId={sessionId}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // The session id travels in the query string and the upload id as a JSON string body;
            // the response describes the template version built from the session.
            request.Content = new ObjectContent(typeof(Guid), uploadId, new JsonMediaTypeFormatter());

            var response = await Client.SendAsync(request);

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<TemplateVersionContract>();
        }

        public async Task<Guid> UploadPackageToAdvanceAsync(TempFileUploadModel package,
            string accessToken, CancellationToken cancellationToken)
        {
            // Unlike UploadPackageAsync, this sends the binary framing from BuildStreamContent
            // under a vendor media type instead of a JSON model.
            var content = BuildStreamContent(package);
            content.Headers.ContentType =
                new MediaTypeHeaderValue("application/vnd.evmedex.templatepackage.v1");

            // The request path is only the main template id, so the client's base address decides
            // the endpoint: a base ending in /packages/ yields /packages/{id}.
            var uploadPackageUri = $"{Uri.EscapeDataString(package.MainTemplateId.ToString("D"))}";


            // The comment is added as an escaped query parameter only when it has non-whitespace
            // text; a comment of a b becomes a%20b.
            if (!string.IsNullOrWhiteSpace(package.Comment))
                uploadPackageUri += $"?Comment={Uri.EscapeDataString(package.Comment)}";


            var request = new HttpRequestMessage(HttpMethod.Post, uploadPackageUri);

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);

            request.Content = content;

            var response = await Client.SendAsync(request, cancellationToken);

            // Failures are logged with the request URI, status, response body and package size
            // before being mapped; 401 and 403 become NotAuthorizedException, and every other
            // status an HttpRequestException.
            if (!response.IsSuccessStatusCode)
            {
                Logger.Log.Error(SubSystem.TemplatePackaging,
                    "Uploading the package to {Uri} failed with {StatusCode} {Content}. Package size is {PackageSize} bytes",
                    response.RequestMessage.RequestUri, response.StatusCode, await response.Content.ReadAsStringAsync(),
                    package.PackageContent.Length);

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri,
                        "Unauthorized response received while uploading package.");
                }
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri,
                        "'Forbidden' response received while uploading package.");
                }

                throw new HttpRequestException(
                    "An error occurred while trying to upload the package. This may have happened due to an incompatibility between the version of EvmeDex Advance and this version of Author.");
            }

            var contents = await response.Content.ReadAsStringAsync();
            // The result is the caller's own MainTemplateId, not a value parsed from the response.
            return package.MainTemplateId;
        }

        /// <summary>
        /// Frames the body as a 4-byte manifest length, the UTF-8 manifest, a 4-byte package length
        /// and the package bytes, with lengths in machine byte order from BitConverter,
        /// little-endian on x86 and x64. For a manifest of ab and a 3-byte package the result is 4
        /// + 2 + 4 + 3 = 13 bytes, beginning 02 00 00 00.
        /// </summary>
        private ByteArrayContent BuildStreamContent(TempFileUploadModel package)
        {
            // 4 bytes to represent an int which tells the Variable Manifest size
            // 4 bytes to represent an int which tells the package content size 
            using (var stream = new MemoryStream())
            {
                // The prefix counts encoded bytes, not characters: a manifest of é gives a length
                // of 2. A null manifest or null package content throws here, before anything is
                // sent.
                var variableManifestBytes = Encoding.UTF8.GetBytes(package.VariableManifest);
                var packageLengthBytes = BitConverter.GetBytes(package.PackageContent.Length);
                stream.Write(BitConverter.GetBytes(variableManifestBytes.Length), 0, 4);
                stream.Write(variableManifestBytes, 0, variableManifestBytes.Length);
                stream.Write(packageLengthBytes, 0, 4);
                stream.Write(package.PackageContent, 0, package.PackageContent.Length);
                // ToArray copies the buffer before the using block disposes the stream.
                return new ByteArrayContent(stream.ToArray());
            }
        }

        public async Task<TemplateVersionContract> GetLiveVersionMetaDataAsync(string templateId, string accessToken)
        {
            // Only a null id is rejected; the id is inserted into the path as given.
            if (templateId == null) throw new ArgumentNullException(nameof(templateId));

            var request = new HttpRequestMessage(HttpMethod.Get, "api/Templates/" + templateId + "/Versions/live/metadata");
            request.Headers.Authorization =
                   new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await Client.SendAsync(request);
            // A 401 or 403 becomes NotAuthorizedException naming the template, 400 becomes
            // BadRequestException, and any other failure InvalidOperationException with the reason
            // phrase; success deserializes the body as TemplateVersionContract.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri, "Unauthorized response received while retrieving metadata for " + templateId + ".");
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri, "'Forbidden' response received while retrieving metadata for " + templateId + ".");
                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new BadRequestException(response.RequestMessage.RequestUri);
                throw new InvalidOperationException(@"Error while trying to retrieve package metadata from the Template Hub - " + response.ReasonPhrase + ". method = GetLiveVersionMetaData - TemplateId = " + templateId);
            }

            return await response.Content.ReadAsAsync<TemplateVersionContract>();

        }

        public async Task<TemplateVersionContract> GetTemplateVersionMetaDataAsync(string templateId, string versionId, string accessToken)
        {
            if (templateId == null) throw new ArgumentNullException(nameof(templateId));

            // The status mapping matches GetLiveVersionMetaDataAsync, with the version id also
            // placed as given in the path and named in the messages.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Templates/" + templateId + "/Versions/" + versionId + "/metadata");
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await Client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri, "Unauthorized response received while retrieving metadata for version " + versionId + " of " + templateId + ".");
                if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri, "'Forbidden' response received while retrieving metadata for version " + versionId + " of " + templateId + ".");
                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new BadRequestException(response.RequestMessage.RequestUri);
                throw new InvalidOperationException(@"Error while trying to retrieve package metadata from the Template Hub - "
                                                    + response.ReasonPhrase + ". method = GetTemplateVersionMetaData - TemplateId = " + templateId + " - VersionId = " + versionId);

            }

            return await response.Content.ReadAsAsync<TemplateVersionContract>();
        }

        public async Task<Stream> GetPackageByVersionIdAsync(string versionId, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/TemplateVersions/{versionId}");
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await Client.SendAsync(request);
            // No status is distinguished here: any failure, including 401 and 403, becomes
            // InvalidOperationException. On success the caller receives the response body as a
            // stream.
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(@"Error while trying to retrieve package metadata from the Template Hub - "
                                                    + response.ReasonPhrase + ". method = GetPackageByVersionId - VersionId = " + versionId);
            }
            return await response.Content.ReadAsStreamAsync();
        }

        public async Task<Stream> GetPackageFromUriAsync(Uri packageUri, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, packageUri);

            // The token is attached unless the package URL matches an exempt store from
            // configuration.
            if (IsBearerTokenRequired(packageUri.ToString()))
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
            }

            // GetResponse turns transport errors, cancellations and timeouts into
            // FailedRequestException with timing, so only HTTP status failures reach the checks
            // below.
            var response = await GetResponse(Client.SendAsync(request), $"GET {packageUri}");

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStreamAsync();
            }

            // On failure the body is read into the message and logged as a warning before the
            // status is mapped: 401 and 403 give NotAuthorizedException carrying that message, 400
            // BadRequestException, anything else FailedRequestException.
            var content = await response.Content.ReadAsStringAsync();
            var message =
                $"Error response {response.ReasonPhrase} received while retrieving package from uri '{packageUri}'. Error content: \n{content}";

            Logger.Log.Warning(SubSystem.TemplatePackaging, message);

            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new NotAuthorizedException(response.RequestMessage.RequestUri, message);
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new BadRequestException(response.RequestMessage.RequestUri);
            }

            throw new FailedRequestException(message);
        }

        /// <summary>
        /// Sends HEAD to check that a package exists without downloading it; the response is
        /// disposed here because no body is handed back.
        /// </summary>
        public async Task<bool> VerifyPackageFromUriAsync(Uri packageUri, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Head, packageUri);

            if (IsBearerTokenRequired(packageUri.ToString()))
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", accessToken);
            }

            using (var response = await GetResponse(Client.SendAsync(request), $"GET {packageUri}"))
            {
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                // A 405 means the server refuses HEAD, so existence can't be checked this way and
                // false is returned instead of an exception; other failures follow the same
                // mapping as GetPackageFromUriAsync.
                if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
                {
                    return false;
                }

                var content = await response.Content.ReadAsStringAsync();
                var message =
                    $"Error response {response.ReasonPhrase} received while verifying package from uri '{packageUri}'. Error content: \n{content}";

                Logger.Log.Warning(SubSystem.TemplatePackaging, message);

                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new NotAuthorizedException(response.RequestMessage.RequestUri, message);
                }
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new BadRequestException(response.RequestMessage.RequestUri);
                }

                throw new FailedRequestException(message);
            }
        }

        /// <summary>
        /// Receives the already-started send task, so the stopwatch measures from just after
        /// sending began until the fault. Any exception, including TaskCanceledException from a
        /// timeout, is logged with its type, the description and elapsed milliseconds, then
        /// rethrown as FailedRequestException with the original as inner exception.
        /// </summary>
        private static async Task<HttpResponseMessage> GetResponse(Task<HttpResponseMessage> request, string requestDescription)
        {
            var stopWatch = Stopwatch.StartNew();
            try
            {
                return await request;
            }
            catch (Exception ex)
            {
                stopWatch.Stop();
                Logger.Log.Warning(SubSystem.TemplatePackaging, ex,
                    "Caught exception {ExceptionType} for request {RequestDescription} - canceled after: {RequestElapsedTime} ms",
                    ex.GetType(), requestDescription, stopWatch.ElapsedMilliseconds);

                request.Dispose();

                throw new FailedRequestException(
                    $"Caught exception of {ex.GetType()} for request {requestDescription} canceled after: {stopWatch.ElapsedMilliseconds} ms", ex);
            }
        }

        private static bool IsBearerTokenRequired(string templateUrl)
        {
            // The setting is read from app settings on every call; when it is missing or empty,
            // every URL gets the token.
            var storesWithoutBearerToken = ConfigurationManager.AppSettings[TemplateStoresWithoutBearerToken];
            if (string.IsNullOrEmpty(storesWithoutBearerToken))
            {
                return true;
            }
            // Entries are split on semicolons with empty entries dropped and no trimming, then
            // matched as case-sensitive substrings anywhere in the URL: with storeA;storeB, a URL
            // containing storeB gets no header, while one containing StoreB still does.
            return !storesWithoutBearerToken.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(templateUrl.Contains);
        }
    }
}
