// Stand-in for Xceed.Wpf.Toolkit's AutoSelectTextBox, WatermarkTextBox, WatermarkComboBox and IntegerUpDown, built on TextBox and
// ComboBox: the watermark is drawn over an empty control by an adorner; the up-down keeps an int Value in step with its text.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
	public enum AutoSelectBehavior
	{
		Never,
		OnFocus
	}

	public class AutoSelectTextBox : TextBox
	{
		public static readonly DependencyProperty AutoSelectBehaviorProperty =
			DependencyProperty.Register(nameof(AutoSelectBehavior), typeof(AutoSelectBehavior), typeof(AutoSelectTextBox), new PropertyMetadata(AutoSelectBehavior.Never));

		public AutoSelectBehavior AutoSelectBehavior
		{
			get => (AutoSelectBehavior)GetValue(AutoSelectBehaviorProperty);
			set => SetValue(AutoSelectBehaviorProperty, value);
		}

		/// <summary>
		/// Xceed's AutoSelectTextBox also handles the mouse press that gives focus, so a click
		/// keeps the selection, and has AutoMoveFocus; this stub selects all only here.
		/// </summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (AutoSelectBehavior == AutoSelectBehavior.OnFocus)
				SelectAll();
		}
	}

	public class WatermarkTextBox : AutoSelectTextBox
	{
		public static readonly DependencyProperty WatermarkProperty = Watermarks.Register(typeof(WatermarkTextBox));

		public WatermarkTextBox()
		{
			Watermarks.Track(this, WatermarkProperty, () => string.IsNullOrEmpty(Text), h => TextChanged += (s, e) => h());
		}

		public object Watermark
		{
			get => GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}
	}

	public class WatermarkComboBox : ComboBox
	{
		public static readonly DependencyProperty WatermarkProperty = Watermarks.Register(typeof(WatermarkComboBox));

		public WatermarkComboBox()
		{
			Watermarks.Track(this, WatermarkProperty, () => SelectedItem == null && string.IsNullOrEmpty(Text), h => SelectionChanged += (s, e) => h());
		}

		public object Watermark
		{
			get => GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}
	}

	/// <summary>Shows a control's Watermark over it while it is empty.</summary>
	static class Watermarks
	{
		public static DependencyProperty Register(Type owner) =>
			DependencyProperty.Register("Watermark", typeof(object), owner, new PropertyMetadata(null, (d, e) => ((UIElement)d).InvalidateVisual()));

		public static void Track(Control control, DependencyProperty watermarkProperty, Func<bool> isEmpty, Action<Action> onChange)
		{
			WatermarkAdorner adorner = null;
			Action update = () =>
			{
				var layer = AdornerLayer.GetAdornerLayer(control);
				if (layer == null)
					return;
				adorner = adorner ?? new WatermarkAdorner(control, watermarkProperty);
				// Xceed's WatermarkTextBox hides the watermark once it has focus unless
				// KeepWatermarkOnGotFocus is set; here focus plays no part, only emptiness and a
				// non-null Watermark.
				bool show = isEmpty() && control.GetValue(watermarkProperty) != null;
				if (show && adorner.Parent == null)
					layer.Add(adorner);
				else if (!show && adorner.Parent != null)
					layer.Remove(adorner);
				adorner.InvalidateVisual();
			};
			control.Loaded += (s, e) => update();
			onChange(update);
		}
	}

	sealed class WatermarkAdorner : Adorner
	{
		readonly Control _control;
		readonly DependencyProperty _watermarkProperty;

		public WatermarkAdorner(Control control, DependencyProperty watermarkProperty) : base(control)
		{
			_control = control;
			_watermarkProperty = watermarkProperty;
			IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var watermark = _control.GetValue(_watermarkProperty);
			if (watermark == null)
				return;
			var text = new FormattedText(watermark.ToString(), CultureInfo.CurrentUICulture, _control.FlowDirection,
				new Typeface(_control.FontFamily, _control.FontStyle, _control.FontWeight, _control.FontStretch), _control.FontSize, Brushes.Gray,
				VisualTreeHelper.GetDpi(_control).PixelsPerDip);
			drawingContext.DrawText(text, new Point(_control.Padding.Left + 4, (_control.ActualHeight - text.Height) / 2));
		}
	}

	/// <summary>
	/// Xceed's IntegerUpDown draws spinner buttons and also steps on the mouse wheel; this stub is
	/// a plain TextBox stepped only by the Up and Down keys.
	/// </summary>
	public class IntegerUpDown : TextBox
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int?), typeof(IntegerUpDown),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerUpDown)d).ShowValue()));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue));

		public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(1));

		public int? Value
		{
			get => (int?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public int Minimum
		{
			get => (int)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public int Maximum
		{
			get => (int)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}

		public int Increment
		{
			get => (int)GetValue(IncrementProperty);
			set => SetValue(IncrementProperty, value);
		}

		void ShowValue()
		{
			var text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
			if (Text != text)
				Text = text;
		}

		/// <summary>Typed digits set Value as typed (the text is not rewritten while typing; the bound source checks the range);
		/// other text leaves Value as it was. The up and down keys keep Value within Minimum..Maximum.</summary>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			if (string.IsNullOrEmpty(Text))
				Value = null;
			else if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value))
				Value = value;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Up || e.Key == Key.Down)
			{
				long next = (long)(Value ?? 0) + (e.Key == Key.Up ? Increment : -Increment);
				Value = (int)Math.Max(Minimum, Math.Min(Maximum, next));
				e.Handled = true;
			}
		}
	}
}
