// Stand-in for System.Web.Http.Owin (Microsoft.AspNet.WebApi.Owin): UseWebApi hands each request to Web API's
// HttpServer for the configuration and writes its answer back; a request that no route matched goes on to the
// next middleware, as Katana's HttpMessageHandlerAdapter does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;
using Microsoft.Owin;

namespace Owin
{
	public static class WebApiAppBuilderExtensions
	{
		/// <summary>The key under which the request's OWIN context is kept in HttpRequestMessage.Properties.</summary>
		public const string OwinContextKey = "MS_OwinContext";

		public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
		{
			var invoker = new HttpMessageInvoker(new HttpServer(configuration), true);
			Func<IOwinContext, Func<Task>, Task> middleware = async (context, next) =>
			{
				using (var request = ToRequestMessage(context))
				using (var response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
				{
					if (response.StatusCode == HttpStatusCode.NotFound
						&& request.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out var noRoute) && noRoute is bool b && b)
					{
						await next().ConfigureAwait(false);
						return;
					}
					context.Response.StatusCode = (int)response.StatusCode;
					foreach (var header in response.Headers)
						context.Response.Headers.SetValues(header.Key, header.Value.ToArray());
					if (response.Content != null)
					{
						// Reading the content first lets it compute its Content-Length header.
						var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						foreach (var header in response.Content.Headers)
							context.Response.Headers.SetValues(header.Key, header.Value.ToArray());
						await context.Response.Body.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
					}
				}
			};
			return app.Use(middleware);
		}

		static HttpRequestMessage ToRequestMessage(IOwinContext context)
		{
			var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri);
			var body = new MemoryStream();
			context.Request.Body.CopyTo(body);
			body.Position = 0;
			request.Content = new StreamContent(body);
			foreach (var header in context.Request.Headers)
				if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			request.Properties[OwinContextKey] = context;
			return request;
		}
	}
}
