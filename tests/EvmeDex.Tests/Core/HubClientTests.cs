/*
 * Exercises the hub client against a throwaway HttpListener on a free loopback port, whose answer
 * delegate picks a status and JSON body for each request path. Each test builds the server and
 * points an HttpClient at it through HubClientBase.MakeBaseUrl. It then calls the client and
 * checks both the results and the request lines the server recorded. The token is fetched first
 * and passed to every later call, so the recorded order shows it flowing from the token endpoint
 * into the hub calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Core.HubClient;
using EvmeDex.Core.HubClient.Exceptions;
using EvmeDex.Core.HubClient.Models;
using Xunit;

namespace EvmeDex.Tests.Core
{
	/// <summary>The hub client against a small HTTP server on 127.0.0.1 made in the test.</summary>
	public class HubClientTests
	{
		/// <summary>
		/// Each request is recorded before its response is written. Once an awaited client call
		/// returns, its record is already in Requests, so tests can read the list without waiting
		/// further.
		/// </summary>
		private sealed class TestHub : IDisposable
		{
			private readonly HttpListener _listener = new HttpListener();
			private readonly Func<string, string, string, (int status, string json)> _answer;
			public readonly List<string> Requests = new List<string>();

			public TestHub(Func<string, string, string, (int, string)> answer)
			{
				_answer = answer;
				// Binding a TcpListener to port 0 lets the OS choose a free port. Stopping it
				// releases that port so HttpListener, which needs a concrete port in its prefix,
				// can take it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = $"http://127.0.0.1:{port}/";
				_listener.Prefixes.Add(Url);
				_listener.Start();
				// Serve runs unawaited. Its loop ends when GetContextAsync throws after Dispose
				// closes the listener.
				Task.Run(Serve);
			}

			public string Url { get; }

			private async Task Serve()
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await _listener.GetContextAsync(); } catch { return; }
					string body;
					// The body is read in full first, so the recorded line and the answer delegate
					// see the same text.
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
					// A missing Authorization header formats as empty text, leaving the line as
					// method, path with query, a blank, then the body.
					var line = $"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {context.Request.Headers["Authorization"]}";
					lock (Requests) Requests.Add(line + " " + body);
					// The delegate gets AbsolutePath without the query, while the record keeps
					// PathAndQuery.
					var (status, json) = _answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
					// A null body from the delegate becomes an empty response.
					var bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
					context.Response.StatusCode = status;
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					// Closing the response is what sends it. The client's call completes only
					// after this.
					context.Response.Close();
				}
			}

			public void Dispose() => _listener.Close();
		}

		/// <summary>
		/// The identity server URL is the same test server, so /connect/token is answered by the
		/// same delegate as the hub paths.
		/// </summary>
		private static SecurityData Security(string url) =>
			new SecurityData { UserServiceUrl = url, ClientId = "author", ApplicationSecret = "secret", Scope = "TemplateHubAPI" };

		[Fact]
		public async Task TokenThenUpload_SendsTheTokenFromTheIdentityServerToTheHub()
		{
			var sessionId = Guid.NewGuid();
			var uploadId = Guid.NewGuid();
			using (var hub = new TestHub((method, path, body) =>
			{
				if (path == "/connect/token") return (200, "{\"access_token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
				// The session endpoint answers with a bare JSON string holding the Guid. The
				// upload endpoint answers with an object whose Id the test compares.
				if (path == "/api/uploads/sessions") return (200, $"\"{sessionId}\"");
				if (path == "/api/uploads") return (200, $"{{\"Id\":\"{uploadId}\",\"UploadSessionId\":\"{sessionId}\",\"Name\":\"Letter\"}}");
				return (404, "");
			}))
			using (var http = new HttpClient { BaseAddress = HubClientBase.MakeBaseUrl(hub.Url) })
			{
				// The token is fetched through the static method from the SecurityData URL, not
				// through the HttpClient built above.
				var token = await HubClientBase.GetAccessToken(Security(hub.Url), CancellationToken.None);
				var client = new TemplateHubApiClient(http);
				var session = await client.BeginUploadSessionAsync(token, CancellationToken.None);
				var upload = await client.UploadPackageAsync(new TempFileUploadModel { UploadSessionId = session, Title = "Letter", PackageContent = new byte[] { 1, 2 } }, token, CancellationToken.None);

				Assert.Equal("tok-1", token);
				Assert.Equal(sessionId, session);
				Assert.Equal(uploadId, upload.Id);
				// There are three records. The first is the token request, sent with Basic
				// credentials and a client-credentials form body. The other two are hub calls
				// carrying the returned token as Bearer.
				Assert.Equal(3, hub.Requests.Count);
				Assert.StartsWith("POST /connect/token Basic ", hub.Requests[0]);
				Assert.Contains("grant_type=client_credentials", hub.Requests[0]);
				Assert.Contains("scope=TemplateHubAPI", hub.Requests[0]);
				Assert.StartsWith("POST /api/uploads/sessions Bearer tok-1", hub.Requests[1]);
				Assert.StartsWith("POST /api/uploads Bearer tok-1", hub.Requests[2]);
			}
		}

		[Fact]
		public async Task BadRequestAnswers_TakeTheClientsErrorPaths()
		{
			// Every path answers 400; only the body differs between the token endpoint and the
			// hub.
			using (var hub = new TestHub((method, path, body) =>
				path == "/connect/token" ? (400, "{\"error\":\"invalid_client\"}") : (400, "{\"message\":\"bad package\"}")))
			using (var http = new HttpClient { BaseAddress = HubClientBase.MakeBaseUrl(hub.Url) })
			{
				// A refused client is told apart from other token errors.
				await Assert.ThrowsAsync<NotAuthorizedException>(() => HubClientBase.GetAccessToken(Security(hub.Url), CancellationToken.None));

				var client = new TemplateHubApiClient(http);
				var package = new TempFileUploadModel { MainTemplateId = Guid.NewGuid(), VariableManifest = "{}", PackageContent = new byte[] { 7 } };
				// The same 400 status surfaces as HttpRequestException from the advance upload but
				// as BadRequestException from the package download below.
				await Assert.ThrowsAsync<HttpRequestException>(() => client.UploadPackageToAdvanceAsync(package, "tok", CancellationToken.None));
				// The package URI is absolute, built from hub.Url rather than relative to the
				// HttpClient's BaseAddress.
				await Assert.ThrowsAsync<BadRequestException>(() => client.GetPackageFromUriAsync(new Uri(hub.Url + "packages/1"), "tok"));
			}
		}
	}
}
