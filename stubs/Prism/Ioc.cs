// Stand-in for Prism.Core's Prism.Ioc (IContainerProvider, IContainerRegistry, IContainerExtension, ContainerLocator and the
// generic Register/Resolve helpers): the container contract that the application's RegisterTypes fills and callers resolve from.
using System;

namespace Prism.Ioc
{
	public interface IContainerProvider
	{
		object Resolve(Type type);

		object Resolve(Type type, string name);
	}

	public interface IContainerRegistry
	{
		IContainerRegistry RegisterInstance(Type type, object instance);

		IContainerRegistry RegisterSingleton(Type from, Type to);

		IContainerRegistry Register(Type from, Type to);

		IContainerRegistry Register(Type from, Type to, string name);

		bool IsRegistered(Type type);
	}

	public interface IContainerExtension : IContainerProvider, IContainerRegistry
	{
	}

	public static class ContainerLocator
	{
		static Func<IContainerExtension> _factory;
		static IContainerExtension _current;

		/// <summary>The application's container; null until the application sets it.</summary>
		public static IContainerExtension Current => _current ?? (_current = _factory?.Invoke());

		public static void SetContainerExtension(Func<IContainerExtension> factory)
		{
			_factory = factory;
			_current = null;
		}
	}

	public static class IoCExtensions
	{
		public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

		public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
			registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

		public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
			registry.Register(typeof(TFrom), typeof(TTo));
	}
}
