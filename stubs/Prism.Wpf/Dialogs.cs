// Stand-in for Prism.Wpf's Prism.Services.Dialogs: the dialog contracts (IDialogService, IDialogAware, IDialogParameters,
// IDialogResult, IDialogWindow), their plain classes, and a DialogService that shows the view registered under a name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EvmeDex.Platform.WordAddIn")]

namespace Prism.Services.Dialogs
{
	public enum ButtonResult
	{
		Abort = 3,
		Cancel = 2,
		Ignore = 5,
		No = 7,
		None = 0,
		OK = 1,
		Retry = 4,
		Yes = 6
	}

	public interface IDialogParameters
	{
		int Count { get; }

		IEnumerable<string> Keys { get; }

		void Add(string key, object value);

		bool ContainsKey(string key);

		T GetValue<T>(string key);

		IEnumerable<T> GetValues<T>(string key);

		bool TryGetValue<T>(string key, out T value);
	}

	public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
	{
		readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

		public int Count => _entries.Count;

		public IEnumerable<string> Keys => _entries.Select(e => e.Key).Distinct();

		public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

		public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

		public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default(T);

		public IEnumerable<T> GetValues<T>(string key) => _entries.Where(e => e.Key == key && e.Value is T).Select(e => (T)e.Value).ToList();

		/// <summary>
		/// In this stub, a value stored under the key that is null or not of type T is skipped,
		/// giving default and false when no later entry fits. Prism instead takes the first entry
		/// with the key and converts its value to T (Convert.ChangeType for convertible values),
		/// failing with an exception when it cannot.
		/// </summary>
		public bool TryGetValue<T>(string key, out T value)
		{
			foreach (var entry in _entries.Where(e => e.Key == key))
			{
				if (entry.Value is T typed)
				{
					value = typed;
					return true;
				}
			}
			value = default(T);
			return false;
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public interface IDialogResult
	{
		IDialogParameters Parameters { get; }

		ButtonResult Result { get; }
	}

	public class DialogResult : IDialogResult
	{
		public DialogResult()
		{
		}

		public DialogResult(ButtonResult result) => Result = result;

		public DialogResult(ButtonResult result, IDialogParameters parameters)
		{
			Result = result;
			Parameters = parameters;
		}

		public IDialogParameters Parameters { get; private set; } = new DialogParameters();

		public ButtonResult Result { get; private set; } = ButtonResult.None;
	}

	public interface IDialogAware
	{
		string Title { get; }

		event Action<IDialogResult> RequestClose;

		bool CanCloseDialog();

		void OnDialogClosed();

		void OnDialogOpened(IDialogParameters parameters);
	}

	public interface IDialogService
	{
		void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

		void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName);

		void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);

		void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName);
	}

	public interface IDialogWindow
	{
		object Content { get; set; }

		object DataContext { get; set; }

		Window Owner { get; set; }

		Style Style { get; set; }

		IDialogResult Result { get; set; }

		event RoutedEventHandler Loaded;

		event CancelEventHandler Closing;

		event EventHandler Closed;

		void Show();

		bool? ShowDialog();

		void Close();
	}

	public class DialogWindow : Window, IDialogWindow
	{
		public DialogWindow()
		{
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The window shows the view model's Title.
			SetBinding(TitleProperty, "Title");
		}

		public IDialogResult Result { get; set; }
	}

	/// <summary>Attached properties a dialog view sets for the window that hosts it. Internal (seen by the Word add-in, its only
	/// caller) so that it does not clash with the product's own Dialog component in files that import this namespace.</summary>
	internal static class Dialog
	{
		public static readonly DependencyProperty WindowStyleProperty =
			DependencyProperty.RegisterAttached("WindowStyle", typeof(Style), typeof(Dialog), new PropertyMetadata(null));

		public static Style GetWindowStyle(DependencyObject obj) => (Style)obj.GetValue(WindowStyleProperty);

		public static void SetWindowStyle(DependencyObject obj, Style value) => obj.SetValue(WindowStyleProperty, value);
	}

	/// <summary>Shows the view registered under a name (RegisterDialog) in a window, with its view model as DataContext.</summary>
	public class DialogService : IDialogService
	{
		readonly IContainerExtension _container;

		public DialogService(IContainerExtension containerExtension)
		{
			_container = containerExtension;
		}

		public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => ShowDialogInternal(name, parameters, callback, false, null);

		public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName) => ShowDialogInternal(name, parameters, callback, false, windowName);

		public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => ShowDialogInternal(name, parameters, callback, true, null);

		public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName) => ShowDialogInternal(name, parameters, callback, true, windowName);

		void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool isModal, string windowName)
		{
			parameters = parameters ?? new DialogParameters();
			var window = string.IsNullOrEmpty(windowName)
				? (IDialogWindow)_container.Resolve(typeof(IDialogWindow))
				: (IDialogWindow)_container.Resolve(typeof(IDialogWindow), windowName);

			var view = _container.Resolve(typeof(object), name) as FrameworkElement
				?? throw new NullReferenceException($"A dialog's content must be a FrameworkElement ({name})");
			if (view.DataContext == null)
			{
				var viewModelType = ViewModelLocationProvider.GetViewModelType(view.GetType());
				if (viewModelType != null)
					view.DataContext = _container.Resolve(viewModelType);
			}
			var viewModel = view.DataContext as IDialogAware
				?? throw new NullReferenceException("A dialog's ViewModel must implement the IDialogAware interface");

			Action<IDialogResult> requestClose = result =>
			{
				window.Result = result;
				window.Close();
			};
			// This stub listens for RequestClose from here on, before the window is shown. Prism
			// subscribes only when the window raises Loaded, so a request raised earlier, such as
			// from OnDialogOpened, closes the window here but goes unheard there.
			viewModel.RequestClose += requestClose;
			CancelEventHandler closing = (s, e) => e.Cancel = !viewModel.CanCloseDialog();
			window.Closing += closing;
			EventHandler closed = null;
			closed = (s, e) =>
			{
				window.Closed -= closed;
				window.Closing -= closing;
				viewModel.RequestClose -= requestClose;
				viewModel.OnDialogClosed();
				callback?.Invoke(window.Result ?? new DialogResult());
				window.DataContext = null;
				window.Content = null;
			};
			window.Closed += closed;

			var style = Dialog.GetWindowStyle(view);
			if (style != null)
				window.Style = style;
			window.Content = view;
			window.DataContext = viewModel;
			if (window.Owner == null && Application.Current != null)
				window.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);

			viewModel.OnDialogOpened(parameters);

			if (isModal)
				window.ShowDialog();
			else
				window.Show();
		}
	}
}

namespace Prism.Ioc
{
	using Prism.Mvvm;

	public static class IContainerRegistryExtensions
	{
		/// <summary>Registers the view under the name (default: the view's class name) and pairs it with its view model.</summary>
		public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
		{
			// This stub accepts any TViewModel. Prism constrains it to IDialogAware, so a wrong
			// type fails at compile time there, but here only when the dialog is shown, with the
			// NullReferenceException from ShowDialogInternal.
			ViewModelLocationProvider.Register<TView, TViewModel>();
			containerRegistry.Register(typeof(object), typeof(TView), string.IsNullOrEmpty(name) ? typeof(TView).Name : name);
		}
	}
}
