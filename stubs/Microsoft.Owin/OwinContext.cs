// Stand-in for Microsoft.Owin's IOwinContext, IOwinRequest, IOwinResponse, IHeaderDictionary and PathString,
// filled from an HttpListenerContext; the response is buffered and written out by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Microsoft.Owin
{
	public interface IHeaderDictionary : IDictionary<string, string[]>
	{
		new string this[string key] { get; set; }

		void SetValues(string key, params string[] values);
	}

	public interface IOwinRequest
	{
		string Method { get; }
		Uri Uri { get; }
		PathString Path { get; }
		IHeaderDictionary Headers { get; }
		Stream Body { get; }
	}

	public interface IOwinResponse
	{
		int StatusCode { get; set; }
		string ContentType { get; set; }
		IHeaderDictionary Headers { get; }
		Stream Body { get; }
	}

	public interface IOwinContext
	{
		IDictionary<string, object> Environment { get; }
		IOwinRequest Request { get; }
		IOwinResponse Response { get; }
	}

	public struct PathString
	{
		public PathString(string value)
		{
			if (!string.IsNullOrEmpty(value) && value[0] != '/')
				throw new ArgumentException("The path must start with '/'.", nameof(value));
			Value = value;
		}

		public string Value { get; }

		public bool HasValue => !string.IsNullOrEmpty(Value);

		/// <summary>True when this path starts with <paramref name="other"/> at a segment boundary; the rest is returned.</summary>
		public bool StartsWithSegments(PathString other, out PathString remaining)
		{
			var value = Value ?? string.Empty;
			var prefix = (other.Value ?? string.Empty).TrimEnd('/');
			if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (value.Length == prefix.Length || value[prefix.Length] == '/'))
			{
				remaining = new PathString(value.Substring(prefix.Length));
				return true;
			}
			remaining = default(PathString);
			return false;
		}

		public override string ToString() => Value ?? string.Empty;
	}

	internal sealed class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
	{
		public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

		public new string this[string key]
		{
			get { return TryGetValue(key, out var values) ? string.Join(",", values) : null; }
			set { base[key] = new[] { value }; }
		}

		public void SetValues(string key, params string[] values) => base[key] = values;
	}

	internal sealed class OwinRequest : IOwinRequest
	{
		public OwinRequest(HttpListenerRequest request)
		{
			Method = request.HttpMethod;
			Uri = request.Url;
			Path = new PathString(Uri.UnescapeDataString(request.Url.AbsolutePath));
			foreach (string name in request.Headers.AllKeys)
				Headers.SetValues(name, request.Headers.GetValues(name));
			Body = request.InputStream;
		}

		public string Method { get; }
		public Uri Uri { get; }
		public PathString Path { get; }
		public IHeaderDictionary Headers { get; } = new HeaderDictionary();
		public Stream Body { get; }
	}

	internal sealed class OwinResponse : IOwinResponse
	{
		public int StatusCode { get; set; } = 200;
		public string ContentType { get { return Headers["Content-Type"]; } set { Headers["Content-Type"] = value; } }
		public IHeaderDictionary Headers { get; } = new HeaderDictionary();
		/// <summary>
		/// The body is buffered in memory and reaches the client only when the host calls WriteTo,
		/// whereas Katana writes the response body to the host's stream as it goes.
		/// </summary>
		public Stream Body { get; } = new MemoryStream();
	}

	public sealed class OwinContext : IOwinContext
	{
		internal OwinContext(HttpListenerContext context)
		{
			Request = new OwinRequest(context.Request);
		}

		/// <summary>
		/// In Katana, Environment is the OWIN environment holding the request and response data
		/// under keys such as owin.RequestPath; here it starts empty and nothing in the stub reads
		/// or fills it.
		/// </summary>
		public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
		public IOwinRequest Request { get; }
		public IOwinResponse Response { get; } = new OwinResponse();

		/// <summary>Writes the buffered response to the listener's response and closes it.</summary>
		internal void WriteTo(HttpListenerResponse response)
		{
			response.StatusCode = Response.StatusCode;
			foreach (var header in Response.Headers)
			{
				if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					response.ContentType = string.Join(",", header.Value);
				else if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)
					&& !string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
					foreach (var value in header.Value)
						response.Headers.Add(header.Key, value);
			}
			var body = (MemoryStream)Response.Body;
			response.ContentLength64 = body.Length;
			body.Position = 0;
			body.CopyTo(response.OutputStream);
			response.Close();
		}
	}
}
