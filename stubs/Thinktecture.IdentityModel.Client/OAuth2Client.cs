// Stand-in for Thinktecture.IdentityModel.Client's OAuth2Client and TokenResponse: posts an OAuth2 token request
// (client credentials, the client authenticated with HTTP Basic) and parses the JSON answer.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Thinktecture.IdentityModel.Client
{
	public class OAuth2Client
	{
		readonly HttpClient _client = new HttpClient();
		readonly Uri _address;

		public OAuth2Client(Uri address, string clientId, string clientSecret)
		{
			_address = address;
			var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret));
			_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
		}

		public Task<TokenResponse> RequestClientCredentialsAsync(string scope = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			var fields = new Dictionary<string, string> { { "grant_type", "client_credentials" } };
			if (!string.IsNullOrWhiteSpace(scope))
				fields.Add("scope", scope);
			return RequestAsync(fields, cancellationToken);
		}

		/// <summary>200 and 400 answers carry the token or the OAuth2 error as JSON; any other status is an HTTP error.</summary>
		public async Task<TokenResponse> RequestAsync(IDictionary<string, string> form, CancellationToken cancellationToken = default(CancellationToken))
		{
			using (var response = await _client.PostAsync(_address, new FormUrlEncodedContent(form), cancellationToken).ConfigureAwait(false))
			{
				if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.BadRequest)
					return new TokenResponse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
				return new TokenResponse(response.StatusCode, response.ReasonPhrase);
			}
		}
	}

	public class TokenResponse
	{
		public TokenResponse(string raw)
		{
			Raw = raw;
			Json = JObject.Parse(raw);
		}

		public TokenResponse(HttpStatusCode statusCode, string reason)
		{
			IsHttpError = true;
			HttpErrorStatusCode = statusCode;
			HttpErrorReason = reason;
		}

		public string Raw { get; }
		public JObject Json { get; }
		public bool IsHttpError { get; }
		public HttpStatusCode HttpErrorStatusCode { get; }
		public string HttpErrorReason { get; }

		public bool IsError => IsHttpError || !string.IsNullOrWhiteSpace(Error);

		public string Error => IsHttpError ? HttpErrorReason : Value("error");
		public string AccessToken => Value("access_token");
		public string TokenType => Value("token_type");
		public long ExpiresIn => Json?["expires_in"]?.Value<long>() ?? 0;

		string Value(string name) => Json?[name]?.ToString();
	}
}
