using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Visible only when every bound value is true (the field editor is active and its tab is
	/// selected); any false or unset value collapses the element.
	/// </summary>
	public class BooleanMultiAndToVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			return values != null && values.Length > 0 && values.All(v => v is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
