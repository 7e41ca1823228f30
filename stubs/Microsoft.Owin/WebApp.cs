// Stand-in for Microsoft.Owin.Hosting.WebApp (Katana's self-host): serves HTTP on the given address through
// HttpListener and runs each request through the middleware that the startup action added.
using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.BuilderProperties;
using Owin;

namespace Microsoft.Owin.Hosting
{
	public static class WebApp
	{
		/// <summary>
		/// Builds the app with <paramref name="startup"/>, then listens on <paramref name="url"/>. As in Katana, a
		/// listener that cannot start is reported as a TargetInvocationException around the HttpListenerException.
		/// </summary>
		public static IDisposable Start(string url, Action<IAppBuilder> startup)
		{
			var disposing = new CancellationTokenSource();
			var app = new AppBuilder();
			app.Properties[AppProperties.OnAppDisposingKey] = disposing.Token;
			startup(app);

			var listener = new HttpListener();
			listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
			try
			{
				listener.Start();
			}
			catch (HttpListenerException ex)
			{
				listener.Close();
				throw new TargetInvocationException(ex);
			}
			var host = new Host(listener, app, disposing);
			Task.Run(host.Listen);
			return host;
		}

		sealed class Host : IDisposable
		{
			readonly HttpListener _listener;
			readonly AppBuilder _app;
			readonly CancellationTokenSource _disposing;

			public Host(HttpListener listener, AppBuilder app, CancellationTokenSource disposing)
			{
				_listener = listener;
				_app = app;
				_disposing = disposing;
			}

			public async Task Listen()
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = await _listener.GetContextAsync().ConfigureAwait(false);
					}
					catch (Exception) when (!_listener.IsListening || _disposing.IsCancellationRequested)
					{
						return;
					}
					var ignored = Task.Run(() => Handle(context));
				}
			}

			async Task Handle(HttpListenerContext listenerContext)
			{
				var context = new OwinContext(listenerContext);
				try
				{
					await _app.Invoke(context).ConfigureAwait(false);
				}
				catch (Exception)
				{
					context = new OwinContext(listenerContext);
					context.Response.StatusCode = 500;
				}
				try
				{
					context.WriteTo(listenerContext.Response);
				}
				catch (Exception)
				{
					// The client went away.
				}
			}

			public void Dispose()
			{
				if (_disposing.IsCancellationRequested)
					return;
				_disposing.Cancel();
				_listener.Close();
			}
		}
	}
}
