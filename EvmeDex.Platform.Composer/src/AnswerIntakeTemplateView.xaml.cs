using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Themes;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Commands;
using System.Drawing;
using System.Windows.Interop;
using EvmeDex.Platform.Parser;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvmeDex.Platform.Composer
{
	public partial class AnswerIntakeTemplateView : RibbonWindow, ITopLevelWindow, IParserErrorTargetWindow, ISetFocusable
	{
		#region Instance Variables

		private const double TemplatePropertiesWindowMinHeight = 450;
		private const double TemplatePropertiesWindowMinWidth = 500;

		#endregion

		#region Construction and Initialization

		/// <summary>
		/// The handle is created in the constructor, before Show, so callers of GoToErrorLocation
		/// and EditComponent get a valid handle even before the window is loaded.
		/// </summary>
		internal AnswerIntakeTemplateView(ComposerTemplateViewModel viewModel, UserControl templateEditorView)
		{
			InitializeComponent();

			Logger.Log.CreatingComposerWindow();

			// For now, always use the EvmeDex Blue theme. When better theme management
			// is put in place, remove this call.
			ApplyEvmeDexBlueTheme(this);

			// On Windows 7 and below the theme is skipped (see ApplyEvmeDexBlueTheme), so the
			// icons are replaced here instead.
			if (Util.IsWindows7AndBelow())
			{
				// On windows 7, the default icon is jaggy when rendered in a vm.
				Icon = new BitmapImage(new Uri("pack://application:,,,/Composer;component/Images/HD6_256.ico"));
				// The default save icon is overridden directly in the designer's ribbon skin
				SaveButton.ImageSourceSmall = new BitmapImage(new Uri("pack://application:,,,/EvmeDex.Platform.Views;component/Images/Save16.png"));
			}


			WindowHandle = new WindowInteropHelper(this).EnsureHandle();
			DataContext = viewModel;
			TemplateEditor.Content = templateEditorView;
			ArrangeCommand = new DelegateCommand(Arrange);
			ArrangeRibbonCommand.Command = ArrangeCommand;

			// Restores the saved content and sidebar star widths before the first layout. The
			// sidebar's SizeChanged handler saves them back under the same key.
			RestoreColumnWidths();
			Loaded += AnswerIntakeTemplateView_Loaded;
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Calling this twice on the same element throws, because Resources.Add rejects duplicate
		/// keys. It is meant to run once per view.
		/// </summary>
		public static void ApplyEvmeDexBlueTheme(FrameworkElement view)
		{
			if (Util.IsWindows7AndBelow())
				return;

			var evmeDexBlueBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0x5e, 0xb2));
			view.SetValue(ThemeManager.ThemeProperty, "MetroLightBlue");
			view.Resources.Add(AssetResourceKeys.WindowTitleBarBackgroundActiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowTitleBarBackgroundInactiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowTitleBarInnerBorderActiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowTitleBarInnerBorderInactiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.RibbonBackgroundNormalBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowBorderActiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowGlassExtensionBackgroundActiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowNonGlassExtensionBackgroundActiveBrushKey, evmeDexBlueBrush);
			view.Resources.Add(AssetResourceKeys.WindowNonGlassExtensionBackgroundInactiveBrushKey, evmeDexBlueBrush);
		}

		#endregion

		#region Event Handling

		private void AnswerIntakeTemplateView_Loaded(object sender, RoutedEventArgs e)
		{
			var viewModel = DataContext as AnswerIntakeViewModel;
			
			if (viewModel != null)
			{
				// Opening the template also opens the Component Studio on the interview component,
				// which Arrange later positions.
				viewModel.ShowComponentStudio(viewModel.InterviewComponentName);

				var windowString = Util.GetHDRegString("Window", "AnswerIntake", null);
				// No saved "Window" registry value means the window has never been placed, so a
				// default layout is applied.
				if (string.IsNullOrEmpty(windowString))
				{
					// The first time the answer intake window is opened,
					// arrange for the user to focus.
					Arrange();
				}
			}
		}

		#endregion

		private void RestoreColumnWidths()
		{
			if (GridSizingUtilities.GetColumnStarWidths("Answer Intake Sidebar Width", out System.Windows.GridLength contentWidth, out System.Windows.GridLength sideBarWidth))
			{
				contentColumn.Width = contentWidth;
				sideBarColumn.Width = sideBarWidth;
			}

		}

		public DelegateCommand ArrangeCommand { get; }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			// Placement restored once from the app-level string, then cleared, so a second window
			// opened later does not reuse the same placement.
			var app = App.Current as App;
			this.RestorePlacement(app.AnswerIntakePlacementStr);
			app.AnswerIntakePlacementStr = null;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			// Have the viewModel refresh its TemplateFile to check for changes
			((ComposerTemplateViewModel)DataContext)?.Refresh();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Placement is saved only if the base handler or a subscriber did not cancel the
			// close.
			base.OnClosing(e);
			if (!e.Cancel)
				this.SavePlacement();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Logger.Log.ClosingComposerWindow();
		}

		public string FilePath { get { return ((ComposerTemplateViewModel)DataContext)?.TemplateFilePath; } }

		/// <summary>
		/// Falls back to this window's handle when the view model reports IntPtr.Zero, so callers
		/// always get a handle they can bring forward.
		/// </summary>
		public IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
		{
			IntPtr windowHandle = ((ComposerTemplateViewModel)DataContext).GoToErrorLocation(parserStackEntry);
			return (windowHandle == IntPtr.Zero ? this.WindowHandle : windowHandle);
		}

		public IntPtr EditComponent(string componentName)
		{
			IntPtr windowHandle = ((ComposerTemplateViewModel)DataContext).EditComponent(componentName);
			return (windowHandle == IntPtr.Zero ? this.WindowHandle : windowHandle);
		}

		#region Private properties

		private IntPtr WindowHandle { get; }

		#endregion

		#region Private methods

		/// <summary>
		/// Stacks the windows: this one at minimum height across the top of the working area, and
		/// Component Studio filling the rest below. On a 1920x1040 area with an actual height of
		/// 200, Component Studio gets 1920x840 at top 200.
		/// </summary>
		private void Arrange() 
		{
			var viewModel = DataContext as AnswerIntakeViewModel;
			if (viewModel != null)
			{
				ComponentStudioView cs = viewModel.GetComponentStudioView();
				Rectangle rect = ScreenInfo.GetScaledScreenWorkingArea(this);

				// Both windows are set to Normal first, because a maximized or minimized window
				// ignores Top, Left, Width and Height.
				this.WindowState = WindowState.Normal;
				cs.WindowState = WindowState.Normal;

				// Move and size window
				this.Top = rect.Top;
				this.Left = rect.Left;
				this.Width = rect.Width;
				this.Height = this.MinHeight;

				// Move and size CS
				cs.Top = this.Top + this.ActualHeight;
				cs.Left = this.Left;
				cs.Width = rect.Width;
				cs.Height = rect.Height - this.ActualHeight;
			}
		}

		#endregion
		#region ISetFocusable

		/// <summary>
		/// F6 order is template editor, then sidebar or ribbon, then back to the editor. Focus
		/// anywhere else, including the ribbon, lands on the editor.
		/// </summary>
		private void CycleFocusForwardCommand_Executed(object sender, object e)
		{
			// Focus goes to next region after the sidebar, and then cycles back to main window content
			if (TemplateEditor.IsKeyboardFocusWithin)
			{
				// If the focus is in the TemplateEditor content, move to next focus region in the main window,
				// which is either the content of the sidebar or the menubar.
				if (ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) is UIElement nextFocusElement)
				{
					nextFocusElement.Focus();
				}
			}

			// If the focus is in the sidebar, move to next focus region in the AnswerIntakeTemplateView,
			// which is the the menubar.
			else if (SideBar.IsKeyboardFocusWithin)
			{
				if (ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) is UIElement nextFocusElement)
				{
					nextFocusElement.Focus();
				}
			}

			// else if the menubar has focus, or the focus supports IFocusable for some reason,
			// then set the focus to the TemplateEditor content.
			else if (TemplateEditor.Content is IFocusable setFocusable)
			{
				setFocusable.SetFocus();
			}
		}

		/// <summary>
		/// Shift+F6 reverses the order from the ribbon to the editor. Focus inside the sidebar
		/// falls to the last branch and returns to the editor.
		/// </summary>
		private void CycleFocusBackwardCommand_Executed(object sender, object e)
		{
			if (ComposerMenuBar.IsKeyboardFocusWithin)
			{
				// If the menubar has focus, move the focus to TemplateEditor content.
				if (TemplateEditor.Content is IFocusable setFocusable)
				{
					setFocusable.SetFocus();
				}
			}

			// If the focus is in the TemplateEditor content, move to next focus region in the main window,
			// which is the menubar.
			else if (TemplateEditor.IsKeyboardFocusWithin)
			{
				if (ComposerMenuBar.PredictFocus(FocusNavigationDirection.Right) is UIElement nextFocusElement)
				{
					nextFocusElement.Focus();
				}
			}

			// Otherwise set the focus to the TemplateEditor content.
			else if (TemplateEditor.Content is IFocusable setFocusable)
			{
				setFocusable.SetFocus();
			}
		}

		// Answer Sidebar
		private void SideBar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Saves on every size change, including those caused by dragging the splitter or
			// resizing the window.
			GridSizingUtilities.SaveColumnStarWidths("Answer Intake Sidebar Width", contentColumn.Width, sideBarColumn.Width);
		}

		#endregion
		#region Window state properties

		bool ITopLevelWindow.IsActive => IsActive;
		bool ITopLevelWindow.Activate() => Activate();
		void ITopLevelWindow.Show() => Show();
		WindowState ITopLevelWindow.WindowState
		{
			get => WindowState;
			set => WindowState = value;
		}
		double ITopLevelWindow.Top
		{
			get => Top;
			set => Top = value;
		}
		double ITopLevelWindow.Left
		{
			get => Left;
			set => Left = value;
		}

		#endregion

		#region ISetFocusable

		/// <summary>
		/// Always reports the request as handled, whatever the binding resolves to.
		/// </summary>
		public bool RequestSetFocus(RequestSetFocusArgs args)
		{
			// Focus Logic: The default is to focus on the Template
			EvmeDex.Platform.Views.Developer.FocusUtilities.SetFocusFromBinding(this, args.FocusProperty);
			return true;
		}

		#endregion
	}
}
