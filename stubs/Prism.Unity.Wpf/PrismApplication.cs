// Stand-in for Prism.Unity.Wpf (PrismApplication and its container extension): the application base class over a small
// container that builds registered or concrete types through their widest public constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.Unity
{
	public abstract class PrismApplication : PrismApplicationBase
	{
		protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
	}

	public class UnityContainerExtension : IContainerExtension
	{
		readonly Dictionary<Tuple<Type, string>, Func<object>> _registrations = new Dictionary<Tuple<Type, string>, Func<object>>();

		static Tuple<Type, string> Key(Type type, string name) => Tuple.Create(type, name ?? string.Empty);

		/// <summary>A later registration of the same type and name replaces the earlier one.</summary>
		public IContainerRegistry Register(Type from, Type to, string name)
		{
			_registrations[Key(from, name)] = () => Create(to);
			return this;
		}

		public IContainerRegistry Register(Type from, Type to) => Register(from, to, null);

		public IContainerRegistry RegisterInstance(Type type, object instance)
		{
			_registrations[Key(type, null)] = () => instance;
			return this;
		}

		public IContainerRegistry RegisterSingleton(Type from, Type to)
		{
			var instance = new Lazy<object>(() => Create(to));
			_registrations[Key(from, null)] = () => instance.Value;
			return this;
		}

		public bool IsRegistered(Type type) => _registrations.ContainsKey(Key(type, null));

		public object Resolve(Type type) => Resolve(type, null);

		public object Resolve(Type type, string name)
		{
			if (_registrations.TryGetValue(Key(type, name), out var factory))
				return factory();
			if (name != null || type.IsAbstract || type.IsInterface)
				throw new InvalidOperationException($"Nothing is registered for {type} named '{name}'.");
			return Create(type);
		}

		object Create(Type type)
		{
			var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
				?? throw new InvalidOperationException($"{type} has no public constructor.");
			var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
			return constructor.Invoke(arguments);
		}
	}
}
