/*
 * Obtains OAuth2 access tokens for Hub calls and holds the HttpClient that derived clients send
 * requests through. GetAccessToken runs a client-credentials grant through RequestTokenAsync with
 * the endpoint, id, secret and scope from SecurityData. GetAccessTokenFromAuthCode exchanges an
 * authorization code on its own short-lived HttpClient. Rejected client credentials surface as
 * NotAuthorizedException, other token failures as InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.HubClient.Exceptions;
using EvmeDex.Core.HubClient.Models;
using Newtonsoft.Json.Linq;
using Thinktecture.IdentityModel.Client;

namespace EvmeDex.Core.HubClient
{
    public class HubClientBase
    {
        protected HubClientBase(HttpClient client)
        {
            Client = client;
        }

        protected HttpClient Client { get; }

        /// <summary>
        /// The trailing slash matters because relative URIs resolve against the base: with a base
        /// path ending in /hub the relative path connect/token replaces hub, while with /hub/ it is
        /// appended. A base already ending in a backslash is left as is.
        /// </summary>
        public static Uri MakeBaseUrl(string baseUri)
        {
            if (!baseUri.EndsWith("/") && !baseUri.EndsWith("\\"))
            {
                baseUri += "/";
            }

            return new Uri(baseUri);
        }

        public static async Task<string> GetAccessToken(SecurityData security,
            CancellationToken cancellationToken)
        {
            // A null SecurityData yields a null token without any network call; errors from
            // RequestTokenAsync propagate unchanged.
            if (security != null)
            {
                var tokenResponse = await RequestTokenAsync(security.UserServiceUrl,
                    security.ClientId, security.ApplicationSecret, security.Scope, cancellationToken);

                return tokenResponse.AccessToken;
            }

            return null;
        }

        public static async Task<string> GetAccessTokenFromAuthCode(string tokenEndPoint, string code, string redirectUri, string clientId, string clientSecret, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var tokenRequest = new HttpRequestMessage(HttpMethod.Post, tokenEndPoint)
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "client_id", clientId },
                    { "client_secret", clientSecret },
                    { "code", code },
                    { "grant_type", "authorization_code" },
                    { "redirect_uri", redirectUri }
                })
                };

                // A non-2xx status throws HttpRequestException from EnsureSuccessStatusCode before
                // the body is parsed; on success the token is the access_token property of the
                // JSON reply.
                var response = await client.SendAsync(tokenRequest, cancellationToken);
                response.EnsureSuccessStatusCode();

                var responseString = await response.Content.ReadAsStringAsync();

                var json = JObject.Parse(responseString);
                return json.Value<string>("access_token");
            }
        }

        private static async Task<TokenResponse> RequestTokenAsync(string userServiceUri, string clientId,
            string secret, string scope, CancellationToken cancellationToken)
        {
            // The endpoint is connect/token relative to the user service URL, so the
            // trailing-slash rule described at MakeBaseUrl decides whether its last path segment
            // is kept.
            var tokenUri = new Uri(new Uri(userServiceUri), "connect/token");
            var credentialClient = new OAuth2Client(tokenUri, clientId, secret);

            TokenResponse tokenResponse = null;
            try
            {
                tokenResponse =
                    await credentialClient.RequestClientCredentialsAsync(scope, cancellationToken: cancellationToken);
            }
            catch (HttpRequestException httpException)
            {
                // The message stacks the HttpRequestException, WebException and
                // AuthenticationException messages on separate lines when that nesting is present,
                // and the original stays as inner exception.
                var sb = new StringBuilder();
                sb.Append(httpException.Message);
                if (httpException.InnerException is System.Net.WebException webException)
                {
                    sb.AppendLine();
                    sb.Append(webException.Message);

                    if (webException.InnerException is System.Security.Authentication.AuthenticationException authException)
                    {
                        sb.AppendLine();
                        sb.Append(authException.Message);
                    }
                }

                throw new InvalidOperationException(sb.ToString(), httpException);
            }

            if (tokenResponse == null)
            {
                throw new InvalidOperationException($"Error retrieving token from server {tokenUri}");
            }

            if (!tokenResponse.IsError)
            {
                return tokenResponse;
            }

            // These two OAuth2 error codes mean the client itself was rejected, so they become
            // NotAuthorizedException with the code as message.
            if ((tokenResponse.Error == "unauthorized_client") || (tokenResponse.Error == "invalid_client"))
                throw new NotAuthorizedException(tokenUri, tokenResponse.Error);
            throw new InvalidOperationException($"Error retrieving token from server {tokenUri}': {tokenResponse.Error}");
        }

    }
}
