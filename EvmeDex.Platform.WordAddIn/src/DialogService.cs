/*
 * Implements Prism's dialog service over a name-keyed registry of views and view models, each
 * registered either as fixed instances or as factories. Showing a dialog creates a window, hooks
 * its lifecycle events, then sets its content, data context and owner, and finally shows it
 * modally or modelessly. Later events find the view model again through the window's DataContext,
 * so they depend on the content step having set it. On close the view model is notified, the
 * callback receives the result, and the window's content and context are cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

using Prism.Services.Dialogs;

using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.WordAddIn
{
	public class DialogService : IDialogService
	{
		/// <summary>
		/// Tuple items are 1 fixed view, 2 fixed view model, 3 view factory and 4 view model
		/// factory; a registration fills either the first pair or the second and leaves the other
		/// pair null.
		/// </summary>
		IDictionary<string, Tuple<FrameworkElement, IDialogAware, Func<FrameworkElement>, Func<IDialogAware>>> _dict =
			new Dictionary<string, Tuple<FrameworkElement, IDialogAware, Func<FrameworkElement>, Func<IDialogAware>>>();

		public void RegisterDialog(FrameworkElement view, IDialogAware viewModel, string name)
		{
			RegisterDialogInternal(view, viewModel, null, null, name);
		}

		public void RegisterDialog(Func<FrameworkElement> createView, Func<IDialogAware> createViewModel, string name)
		{
			RegisterDialogInternal(null, null, createView, createViewModel, name);
		}

		private void RegisterDialogInternal(
			FrameworkElement view,
			IDialogAware viewModel,
			Func<FrameworkElement> createView,
			Func<IDialogAware> createViewModel,
			string name)
		{
			// Dictionary.Add throws ArgumentException for a name already registered, so each name
			// can be registered only once.
			_dict.Add(name, Tuple.Create(view, viewModel, createView, createViewModel));
		}

		public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
		{
			ShowDialogInternal(name, parameters, callback, false);
		}

		public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName)
		{
			ShowDialogInternal(name, parameters, callback, false, windowName);
		}

		public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
		{
			ShowDialogInternal(name, parameters, callback, true);
		}

		public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName)
		{
			ShowDialogInternal(name, parameters, callback, true, windowName);
		}

		void ShowDialogInternal(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool isModal, string windowName = null)
		{
			// A null parameter set is replaced with an empty one, so later steps and
			// OnDialogOpened never receive null.
			if (parameters == null)
			{
				parameters = new DialogParameters();
			}

			var dialogWindow = CreateDialogWindow(windowName);

			// Events are wired before the content is set. The Loaded handler defers its view model
			// lookup until load, by which time ConfigureDialogWindowProperties has set the
			// DataContext.
			ConfigureDialogWindowEvents(dialogWindow, callback);
			ConfigureDialogWindowContent(name, dialogWindow, parameters);

			ShowDialogWindow(dialogWindow, isModal);
		}

		protected virtual void ShowDialogWindow(IDialogWindow dialogWindow, bool isModal)
		{
			if (isModal)
				dialogWindow.ShowDialog();
			else
				dialogWindow.Show();
		}

		/// <summary>
		/// Ignores the requested window name and returns a new DialogWindow; overrides can supply
		/// another window.
		/// </summary>
		protected virtual IDialogWindow CreateDialogWindow(string name)
		{
			return new DialogWindow();
		}

		protected virtual void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters)
		{
			// An unregistered name throws NullReferenceException with the name in its message.
			var viewRegistration = _dict.TryGetValue(dialogName, out var tuple)
				? tuple
				: throw new NullReferenceException($"Cannot find the dialog specified {dialogName}");

			// A factory takes priority over a fixed view. With a factory, each show gets a fresh
			// view; otherwise the same registered instance is shown every time. A null view from
			// either source throws.
			var dialogContent = (viewRegistration.Item3 != null ? viewRegistration.Item3() : viewRegistration.Item1)
				?? throw new NullReferenceException("A dialog's content must be a FrameworkElement");

			if (dialogContent is FrameworkElement dialog)
			{
				// An existing DataContext is kept. A fixed view shown again therefore keeps the
				// view model from its first show, because closing clears only the window's
				// context.
				if (dialog.DataContext is null)
					dialog.DataContext = viewRegistration.Item4 != null ? viewRegistration.Item4() : viewRegistration.Item2;
			}

			// The view model is read back from the view rather than from the registration, so a
			// view that sets its own IDialogAware DataContext is used as is.
			var viewModel = dialogContent.DataContext as IDialogAware ?? throw new NullReferenceException("A dialog's ViewModel must implement the IDialogAware interface");

			ConfigureDialogWindowProperties(window, dialogContent, viewModel, parameters);

			if (dialogContent is FrameworkElement element)
			{
				// OnDialogOpened runs after the window's content, style and owner are set, but
				// before the window is shown.
				if (element.DataContext is IDialogAware dialogAware)
					dialogAware.OnDialogOpened(parameters);
			}
		}

		protected virtual void ConfigureDialogWindowEvents(IDialogWindow dialogWindow, Action<IDialogResult> callback)
		{
			Action<IDialogResult> requestCloseHandler = null;
			// Result is set before Close so that the Closed handler can pass the view model's
			// result to the callback.
			requestCloseHandler = (o) =>
			{
				dialogWindow.Result = o;
				dialogWindow.Close();
			};

			RoutedEventHandler loadedHandler = null;
			loadedHandler = (o, e) =>
			{
				// The handler removes itself, so a repeated Loaded event cannot subscribe
				// RequestClose twice.
				dialogWindow.Loaded -= loadedHandler;

				dialogWindow.GetDialogViewModel().RequestClose += requestCloseHandler;
			};
			dialogWindow.Loaded += loadedHandler;

			CancelEventHandler closingHandler = null;
			closingHandler = (o, e) =>
			{
				// The view model can veto any close, including one it requested itself through
				// RequestClose.
				if (!dialogWindow.GetDialogViewModel().CanCloseDialog())
					e.Cancel = true;
			};
			dialogWindow.Closing += closingHandler;

			EventHandler closedHandler = null;
			closedHandler = (o, e) =>
			{
				dialogWindow.Closed -= closedHandler;
				dialogWindow.Closing -= closingHandler;

				dialogWindow.GetDialogViewModel().RequestClose -= requestCloseHandler;
				dialogWindow.GetDialogViewModel().OnDialogClosed();

				// A window closed without a RequestClose result, for example from its close
				// button, still gives the callback a default DialogResult.
				if (dialogWindow.Result == null)
					dialogWindow.Result = new DialogResult();

				callback?.Invoke(dialogWindow.Result);

				dialogWindow.DataContext = null;
				dialogWindow.Content = null;
			};

			dialogWindow.Closed += closedHandler;
		}

		protected virtual void ConfigureDialogWindowProperties(IDialogWindow dialog, FrameworkElement dialogContent, IDialogAware viewModel, IDialogParameters parameters)
		{
			var windowStyle = Dialog.GetWindowStyle(dialogContent);
			if (windowStyle != null)
				dialog.Style = windowStyle;

			dialog.Content = dialogContent;
			dialog.DataContext = viewModel;

			// Set owner
			if (dialog.Owner != null)
				return;

			// When a WPF application exists, the first active window becomes the owner; if no
			// window is active, the owner stays null.
			if (Application.Current is not null)
			{
				dialog.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
			}
			else if (dialog is Window window && window is not DialogWindow)
			{
				// Without a WPF application, only a window type other than the default
				// DialogWindow is parented to Word's active window. Setting Owner on
				// WindowInteropHelper sets the native owner, so the helper does not need to be
				// kept.
				nint activeHandle = Globals.ThisAddIn.GetActiveWindowHandle();
				new WindowInteropHelper(window) { Owner = activeHandle };
			}
			else if (dialog is DialogWindow progressDialog && parameters.TryGetValue("Context", out RequestContextBase context) && context.Owner != IntPtr.Zero)
			{
				// A DialogWindow gets an owner only when the parameters hold a RequestContextBase
				// under "Context" with a nonzero Owner handle.
				new WindowInteropHelper(progressDialog) { Owner = context.Owner };
			}
		}
	}
}
