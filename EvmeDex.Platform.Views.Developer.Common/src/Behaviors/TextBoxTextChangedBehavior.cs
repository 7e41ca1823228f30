using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.Common.Behaviors
{
	/// <summary>
	/// Attached behaviour for a TextBox: with FocusToEndWhenTextChanged set, each change of the text
	/// puts the caret at its end and scrolls there, so a growing log shows its last line.
	/// </summary>
	public static class TextBoxTextChangedBehavior
	{
		public static readonly DependencyProperty FocusToEndWhenTextChangedProperty =
			DependencyProperty.RegisterAttached("FocusToEndWhenTextChanged", typeof(bool), typeof(TextBoxTextChangedBehavior),
				new PropertyMetadata(false, OnFocusToEndWhenTextChangedChanged));

		public static bool GetFocusToEndWhenTextChanged(DependencyObject obj) => (bool)obj.GetValue(FocusToEndWhenTextChangedProperty);

		public static void SetFocusToEndWhenTextChanged(DependencyObject obj, bool value) => obj.SetValue(FocusToEndWhenTextChangedProperty, value);

		private static void OnFocusToEndWhenTextChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is TextBox textBox))
				return;
			textBox.TextChanged -= TextBox_TextChanged;
			if ((bool)e.NewValue)
				textBox.TextChanged += TextBox_TextChanged;
		}

		private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.CaretIndex = textBox.Text.Length;
			textBox.ScrollToEnd();
		}
	}
}
