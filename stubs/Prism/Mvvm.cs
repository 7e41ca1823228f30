// Stand-in for Prism.Core's Prism.Mvvm (BindableBase, ViewModelLocationProvider):
// change notification for view models, and finding/creating the view model of a view.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Stores the value and raises PropertyChanged only when it differs from the stored one.</summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}
	}

	public static class ViewModelLocationProvider
	{
		static readonly Dictionary<Type, Type> _registered = new Dictionary<Type, Type>();
		static Func<Type, object> _factory = Activator.CreateInstance;

		public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _factory = factory;

		public static void Register<TView, TViewModel>() => _registered[typeof(TView)] = typeof(TViewModel);

		/// <summary>The registered view model type, else by name: "..Views.FooView" gives "..ViewModels.FooViewModel", or FooViewModel beside the view.</summary>
		public static Type GetViewModelType(Type viewType)
		{
			if (_registered.TryGetValue(viewType, out var registered))
				return registered;
			var suffix = viewType.Name.EndsWith("View") ? "Model" : "ViewModel";
			var candidates = new[] { viewType.FullName.Replace(".Views.", ".ViewModels.") + suffix, viewType.FullName + suffix };
			foreach (var name in candidates)
			{
				var type = viewType.Assembly.GetType(name);
				if (type != null)
					return type;
			}
			return null;
		}

		public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
		{
			var viewModelType = GetViewModelType(view.GetType());
			if (viewModelType != null)
				setDataContext(view, _factory(viewModelType));
		}
	}
}
