// Stand-in for Autofac.Integration.Owin (Autofac.Owin) and Autofac.Integration.WebApi.Owin (Autofac.WebApi2.Owin):
// UseAutofacMiddleware opens a request lifetime scope per OWIN request; UseAutofacWebApi makes Web API use it.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;
using Autofac;
using Autofac.Core.Lifetime;
using Autofac.Integration.Owin;
using Autofac.Integration.WebApi;
using Microsoft.Owin;

namespace Autofac.Integration.Owin
{
	public static class OwinContextExtensions
	{
		internal const string LifetimeScopeKey = "autofac:OwinLifetimeScope";

		public static ILifetimeScope GetAutofacLifetimeScope(this IOwinContext context)
			=> context.Environment.TryGetValue(LifetimeScopeKey, out var scope) ? scope as ILifetimeScope : null;
	}
}

namespace Owin
{
	public static class AutofacAppBuilderExtensions
	{
		const string MiddlewareRegisteredKey = "AutofacMiddelwareRegistered";

		public static IAppBuilder UseAutofacMiddleware(this IAppBuilder app, ILifetimeScope container)
		{
			// As in Autofac.Owin, the scope middleware is added once however often this is called.
			if (app.Properties.ContainsKey(MiddlewareRegisteredKey))
				return app;
			app.Properties[MiddlewareRegisteredKey] = true;
			Func<IOwinContext, Func<Task>, Task> middleware = async (context, next) =>
			{
				using (var scope = container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag))
				{
					context.Environment[OwinContextExtensions.LifetimeScopeKey] = scope;
					await next().ConfigureAwait(false);
				}
			};
			return app.Use(middleware);
		}

		public static IAppBuilder UseAutofacWebApi(this IAppBuilder app, HttpConfiguration configuration)
		{
			if (!configuration.MessageHandlers.OfType<DependencyScopeHandler>().Any())
				configuration.MessageHandlers.Insert(0, new DependencyScopeHandler());
			return app;
		}

		/// <summary>Hands the OWIN request's lifetime scope to Web API as the request's dependency scope.</summary>
		sealed class DependencyScopeHandler : DelegatingHandler
		{
			protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
			{
				if (request.Properties.TryGetValue(WebApiAppBuilderExtensions.OwinContextKey, out var value) && value is IOwinContext context)
				{
					var scope = context.GetAutofacLifetimeScope();
					if (scope != null)
						request.Properties[HttpPropertyKeys.DependencyScope] = new AutofacWebApiDependencyScope(scope);
				}
				return base.SendAsync(request, cancellationToken);
			}
		}
	}
}
