// Stand-in for Xceed.Wpf.Toolkit's DropDownButton, BusyIndicator and MessageBox, built on ContentControl and the WPF message box:
// the drop-down button opens its DropDownContent in a popup and raises Opened/Closed; the busy indicator shows BusyContent
// over its disabled content while IsBusy.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
	/// <summary>
	/// Xceed's DropDownButton also opens and closes on F4 or Alt+Up/Down and closes on Escape; this
	/// stub handles no keys, so IsOpen changes through the toggle button, a click outside the popup
	/// or the property itself.
	/// </summary>
	public class DropDownButton : ContentControl
	{
		public static readonly DependencyProperty DropDownContentProperty =
			DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DropDownButton),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

		public static readonly RoutedEvent OpenedEvent =
			EventManager.RegisterRoutedEvent(nameof(Opened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

		public static readonly RoutedEvent ClosedEvent =
			EventManager.RegisterRoutedEvent(nameof(Closed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

		static DropDownButton()
		{
			// A toggle button showing Content, and a popup below it showing DropDownContent, both tied to IsOpen.
			var root = new FrameworkElementFactory(typeof(Grid));
			var toggle = new FrameworkElementFactory(typeof(ToggleButton));
			toggle.SetBinding(ContentProperty, new Binding(nameof(Content)) { RelativeSource = RelativeSource.TemplatedParent });
			toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
			var popup = new FrameworkElementFactory(typeof(Popup));
			popup.SetValue(Popup.StaysOpenProperty, false);
			popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
			popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
			var border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BackgroundProperty, SystemColors.ControlBrush);
			border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
			border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
			var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
			presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DropDownContent)) { RelativeSource = RelativeSource.TemplatedParent });
			border.AppendChild(presenter);
			popup.AppendChild(border);
			root.AppendChild(toggle);
			root.AppendChild(popup);
			// The default template: a style may still set another.
			TemplateProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(new ControlTemplate(typeof(DropDownButton)) { VisualTree = root }));
		}

		public object DropDownContent
		{
			get => GetValue(DropDownContentProperty);
			set => SetValue(DropDownContentProperty, value);
		}

		public bool IsOpen
		{
			get => (bool)GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		public event RoutedEventHandler Opened
		{
			add => AddHandler(OpenedEvent, value);
			remove => RemoveHandler(OpenedEvent, value);
		}

		public event RoutedEventHandler Closed
		{
			add => AddHandler(ClosedEvent, value);
			remove => RemoveHandler(ClosedEvent, value);
		}

		static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = (DropDownButton)d;
			button.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? OpenedEvent : ClosedEvent, button));
		}
	}

	public class BusyIndicator : ContentControl
	{
		public static readonly DependencyProperty IsBusyProperty =
			DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

		public static readonly DependencyProperty BusyContentProperty =
			DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

		/// <summary>
		/// Xceed's BusyIndicator waits DisplayAfter before showing and draws a dimming overlay and
		/// a progress bar; this template shows BusyContent at once with no overlay, only disabling
		/// the content beneath.
		/// </summary>
		static BusyIndicator()
		{
			var root = new FrameworkElementFactory(typeof(Grid));
			var content = new FrameworkElementFactory(typeof(ContentPresenter));
			content.SetBinding(IsEnabledProperty, new Binding(nameof(IsBusy)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new InvertConverter() });
			var busy = new FrameworkElementFactory(typeof(ContentPresenter));
			busy.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
			busy.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			busy.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BusyContent)) { RelativeSource = RelativeSource.TemplatedParent });
			busy.SetBinding(VisibilityProperty, new Binding(nameof(IsBusy)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
			root.AppendChild(content);
			root.AppendChild(busy);
			TemplateProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root }));
		}

		public bool IsBusy
		{
			get => (bool)GetValue(IsBusyProperty);
			set => SetValue(IsBusyProperty, value);
		}

		public object BusyContent
		{
			get => GetValue(BusyContentProperty);
			set => SetValue(BusyContentProperty, value);
		}

		sealed class InvertConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(bool)value;

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(bool)value;
		}
	}

	public class MessageBox : Control
	{
		/// <summary>Shows the text in a message box with an OK button.</summary>
		public static MessageBoxResult Show(string messageText) => System.Windows.MessageBox.Show(messageText);
	}
}
