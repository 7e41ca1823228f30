// Stand-in for Owin.dll (Owin.IAppBuilder): the app builder collects middleware; the host runs it per request.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
	public interface IAppBuilder
	{
		IDictionary<string, object> Properties { get; }

		/// <summary>Adds a middleware of the form Func&lt;IOwinContext, Func&lt;Task&gt;, Task&gt;.</summary>
		IAppBuilder Use(object middleware, params object[] args);
	}

	internal sealed class AppBuilder : IAppBuilder
	{
		readonly List<Func<IOwinContext, Func<Task>, Task>> _middleware = new List<Func<IOwinContext, Func<Task>, Task>>();

		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

		public IAppBuilder Use(object middleware, params object[] args)
		{
			var step = middleware as Func<IOwinContext, Func<Task>, Task>;
			if (step == null)
				throw new NotSupportedException("This OWIN stand-in takes middleware as Func<IOwinContext, Func<Task>, Task> only.");
			_middleware.Add(step);
			return this;
		}

		/// <summary>Runs the middleware in the order added; the end of the chain answers 404.</summary>
		internal Task Invoke(IOwinContext context) => Invoke(context, 0);

		Task Invoke(IOwinContext context, int index)
		{
			if (index >= _middleware.Count)
			{
				context.Response.StatusCode = 404;
				return Task.FromResult(0);
			}
			return _middleware[index](context, () => Invoke(context, index + 1));
		}
	}
}
