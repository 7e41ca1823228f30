// Stand-in for Autofac.Integration.WebApi (Autofac.WebApi2): registers Web API controllers and resolves them,
// with their dependencies, from the Autofac container through a per-request lifetime scope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using Autofac.Builder;
using Autofac.Core.Lifetime;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
	public static class RegistrationExtensions
	{
		/// <summary>Registers every non-abstract IHttpController type named *Controller in the assemblies, one per request.</summary>
		public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(
			this ContainerBuilder builder, params Assembly[] controllerAssemblies)
		{
			return builder.RegisterAssemblyTypes(controllerAssemblies)
				.Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("Controller", StringComparison.Ordinal))
				.InstancePerRequest();
		}
	}

	public class AutofacWebApiDependencyScope : IDependencyScope
	{
		public AutofacWebApiDependencyScope(ILifetimeScope lifetimeScope)
		{
			LifetimeScope = lifetimeScope;
		}

		public ILifetimeScope LifetimeScope { get; }

		public object GetService(Type serviceType) => LifetimeScope.ResolveOptional(serviceType);

		public IEnumerable<object> GetServices(Type serviceType)
		{
			if (!LifetimeScope.IsRegistered(serviceType))
				return Enumerable.Empty<object>();
			return (IEnumerable<object>)LifetimeScope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
		}

		public virtual void Dispose() => LifetimeScope.Dispose();
	}

	public class AutofacWebApiDependencyResolver : IDependencyResolver
	{
		readonly AutofacWebApiDependencyScope _root;

		public AutofacWebApiDependencyResolver(ILifetimeScope container)
		{
			Container = container ?? throw new ArgumentNullException(nameof(container));
			_root = new AutofacWebApiDependencyScope(container);
		}

		public ILifetimeScope Container { get; }

		public object GetService(Type serviceType) => _root.GetService(serviceType);

		public IEnumerable<object> GetServices(Type serviceType) => _root.GetServices(serviceType);

		/// <summary>A scope per request; Web API disposes it when the request ends.</summary>
		public IDependencyScope BeginScope()
			=> new AutofacWebApiDependencyScope(Container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag));

		public void Dispose()
		{
			// The container belongs to the caller.
		}
	}
}
