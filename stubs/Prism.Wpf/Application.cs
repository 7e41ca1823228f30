// Stand-in for Prism.Wpf's ViewModelLocator (XAML: prism:ViewModelLocator.AutoWireViewModel) and PrismApplicationBase
// (the start-up sequence: container, required types, RegisterTypes, CreateShell, OnInitialized).
using System;
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]

namespace Prism.Mvvm
{
	public static class ViewModelLocator
	{
		public static readonly DependencyProperty AutoWireViewModelProperty =
			DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, AutoWireViewModelChanged));

		public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

		public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

		static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A view that is not a FrameworkElement fails the cast here, while Prism's own binding
			// skips such a view.
			if (e.NewValue is bool wire && wire)
				ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
		}
	}
}

namespace Prism
{
	public abstract class PrismApplicationBase : Application
	{
		public IContainerProvider Container { get; private set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			Initialize();
		}

		/// <summary>Sets up the container, lets the application register its types, creates the shell and shows it.</summary>
		protected virtual void Initialize()
		{
			ContainerLocator.SetContainerExtension(CreateContainerExtension);
			var container = ContainerLocator.Current;
			Container = container;
			ViewModelLocationProvider.SetDefaultViewModelFactory(type => container.Resolve(type));
			RegisterRequiredTypes(container);
			RegisterTypes(container);
			var shell = CreateShell();
			if (shell != null)
				MainWindow = shell;
			OnInitialized();
		}

		protected abstract IContainerExtension CreateContainerExtension();

		protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterInstance(typeof(IContainerExtension), containerRegistry);
			containerRegistry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
			containerRegistry.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
			containerRegistry.Register(typeof(IDialogWindow), typeof(DialogWindow));
		}

		protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

		protected abstract Window CreateShell();

		protected virtual void OnInitialized()
		{
			MainWindow?.Show();
		}
	}
}
