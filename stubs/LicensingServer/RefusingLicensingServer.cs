// Stand-in for the licensing server that the licensing client (EvmeDex.Licensing.Client RestClient) asks for authorization tokens,
// deactivations and the product list. It grants nothing: every request is answered 403 with the header
// "x-hd-license-error: 1" (LicenseError.LicenseNotFound), which the client reads as a refusal.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EvmeDex.LicensingServer.StandIn
{
	public sealed class RefusingLicensingServer : IDisposable
	{
		const string LicenseNotFound = "1";
		readonly HttpListener _listener = new HttpListener();
		readonly List<string> _requests = new List<string>();

		/// <summary>Listens on http://127.0.0.1:port/ (a free port when port is 0).</summary>
		public RefusingLicensingServer(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Url { get; }

		/// <summary>Method and path with query of each request received, in order.</summary>
		public IList<string> Requests
		{
			get { lock (_requests) return _requests.ToArray(); }
		}

		void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				lock (_requests)
					_requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
				context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
				context.Response.AddHeader("x-hd-license-error", LicenseNotFound);
				context.Response.ContentLength64 = 0;
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			if (_listener.IsListening)
				_listener.Stop();
			_listener.Close();
		}
	}

	static class Program
	{
		/// <summary>Runs the stand-in on the given port (default 8099) until Enter is pressed.</summary>
		static void Main(string[] args)
		{
			using (RefusingLicensingServer server = new RefusingLicensingServer(args.Length > 0 ? int.Parse(args[0]) : 8099))
			{
				Console.WriteLine("Refusing licensing server on " + server.Url + " - press Enter to stop.");
				Console.ReadLine();
			}
		}
	}
}
