using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvmeDex.Platform.Utility;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using EvmeDex.Platform.Views.Common.LocalResources;
using System.Resources;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Answers;
using lang = EvmeDex.Platform.Language.Lang;
using langcode = EvmeDex.Platform.Language.LanguageCode;

namespace EvmeDex.Platform.Views.Common.Converters
{
	public class IsNullToVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (value == null || (value is string && (string)value == string.Empty)) ? Visibility.Collapsed : Visibility.Visible;
		}
	}

	public sealed class LanguageIdToLanguageNameConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is string))
				throw new ArgumentException(string.Format("The argument must be of type {0}", "String"), "value");

			if (targetType != typeof(string))
				throw new ArgumentException(string.Format("The argument must be of type {0}", "String"), "targetType");

			string sLangID = (string)value;
			langcode lc = lang.GetLanguage(sLangID);
			if (lc == langcode.noLanguage)
				return string.Empty; // By convention, we return the empty string for languages we don't understand
			else
				return lang.GetLangName(lc);
		}
	}

	public class LocalizedDescriptionConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Enum enumVal = value as Enum;
			if (enumVal == null)
				throw new ArgumentException("value");

			if (targetType != typeof(string))
				throw new ArgumentException("targetType");

			return enumVal.GetLocalizedDescription();
		}
	}

	public class MergeAlignmentToStringConverter : SelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((value == null) || ((value is string) && ((string)value == string.Empty)))
				return null;

			MergeAlignment m;

			if (value is MergeAlignment)
			{
				m = (MergeAlignment)value;
			}
			else
			{
				throw new ArgumentException("The value parameter must be of type MergeAlignment.");
			}

			switch (m)
			{
				case MergeAlignment.Left: return ViewsResources.MergeAlignment_Left;
				case MergeAlignment.Right: return ViewsResources.MergeAlignment_Right;
			}
#if DEBUG
			System.Diagnostics.Debugger.Break();
#endif
			throw new ArgumentException("The value parameter must be of type String.");
		}

		public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string val = (string)value;
			if (val == ViewsResources.MergeAlignment_Left)
				return MergeAlignment.Left;
			else if (val == ViewsResources.MergeAlignment_Right)
				return MergeAlignment.Right;

#if DEBUG
			System.Diagnostics.Debugger.Break();
#endif
			throw new ArgumentException("The value parameter must be of type String.");
		}
	}


	public class MessageBoxImageToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is MessageBoxImage)
			{
				switch ((MessageBoxImage)value)
				{
					case MessageBoxImage.Hand:
						value = System.Drawing.SystemIcons.Hand;
						break;
					case MessageBoxImage.Exclamation:
						value = System.Drawing.SystemIcons.Exclamation;
						break;
					case MessageBoxImage.Question:
						value = System.Drawing.SystemIcons.Question;
						break;
					case MessageBoxImage.Asterisk:
						value = System.Drawing.SystemIcons.Information;
						break;
				}
			}

			System.Drawing.Icon icon = value as System.Drawing.Icon;
			if (icon == null)
				return null;

			return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		}
	}

	public class MultiSelectStyleToStringConverter : SelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((value == null) || ((value is string) && ((string)value == string.Empty)))
				return null;

			MultiSelectStyle mss;

			if (value is MultiSelectStyle)
			{
				mss = (MultiSelectStyle)value;
			}
			else
			{
				throw new ArgumentException("The value parameter must be of type MultiSelectStyle.");
			}

			switch (mss)
			{
				case MultiSelectStyle.Checkboxes:
					return ViewsResources.MultiSelectStyle_Checkboxes;
				case MultiSelectStyle.CheckboxGrid:
					return ViewsResources.MultiSelectStyle_CheckboxGrid;
				case MultiSelectStyle.MultipleSelList:
					return ViewsResources.MultiSelectStyle_MultipleSelList;
			}

			throw new ArgumentException("Unexpected value parameter.");
		}

		public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			string strValue = value as string;
			if (strValue == null)
				throw new ArgumentException("The value parameter must be of type String.");

			if (strValue == ViewsResources.MultiSelectStyle_Checkboxes)
				return MultiSelectStyle.Checkboxes;
			else if (strValue == ViewsResources.MultiSelectStyle_CheckboxGrid)
				return MultiSelectStyle.CheckboxGrid;
			else if (strValue == ViewsResources.MultiSelectStyle_MultipleSelList)
				return MultiSelectStyle.MultipleSelList;

			throw new ArgumentException("Unrecognized string value.");
		}
	}


	public class NumberWithPrecisionConverter : ValidationRule, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length != 2)
				throw new ArgumentOutOfRangeException("values");

			if ((values[0] == DependencyProperty.UnsetValue) || (values[1] == DependencyProperty.UnsetValue))
				return null;

			if (!(values[0] is double))
				throw new ArgumentException("values");

			if (!(values[1] is int))
				throw new ArgumentException("values");

			if (targetType != typeof(string))
				throw new ArgumentException("targetType");

			double d = (double)values[0];
			int precision = (int)values[1];
			NumberFormatInfo format = culture.NumberFormat.Clone() as NumberFormatInfo;
			format.NumberDecimalDigits = precision;
			return d.ToString("N", format);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			if (!(value is string))
				throw new ArgumentException("value");

			if (targetTypes.Length != 2)
				throw new ArgumentOutOfRangeException("targetTypes");

			if (targetTypes[0] != typeof(double))
				throw new ArgumentException("targetTypes");

			if (targetTypes[1] != typeof(int))
				throw new ArgumentException("targetTypes");

			double result;
			if (double.TryParse((string)value, NumberStyles.Number, culture, out result))
				return new object[] { result, 0 };
			else
				return new object[] { DependencyProperty.UnsetValue, 0 };
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var valueOut = ConvertBack(value, new[] { typeof(double), typeof(int) }, null, cultureInfo)[0];

			return new ValidationResult(valueOut != DependencyProperty.UnsetValue,
				"Invalid number entered");
		}
	}

	public class SingleSelectStyleToStringConverter : SelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((value == null) || ((value is string) && ((string)value == string.Empty)))
				return null;

			SingleSelectStyle sss;

			if (value is SingleSelectStyle)
			{
				sss = (SingleSelectStyle)value;
			}
			else
			{
				throw new ArgumentException("The value parameter must be of type SingleSelectStyle.");
			}

			switch (sss)
			{
				case SingleSelectStyle.RadioButtons:
					return ViewsResources.SingleSelectStyle_RadioButtons;
				case SingleSelectStyle.RadioButtonGrid:
					return ViewsResources.SingleSelectStyle_RadioButtonGrid;
				case SingleSelectStyle.SingleSelList:
					return ViewsResources.SingleSelectStyle_SingleSelList;
				case SingleSelectStyle.Combobox:
					return ViewsResources.SingleSelectStyle_Combobox;
			}

			throw new ArgumentException("Unexpected value parameter.");
		}

		public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			string strValue = value as string;
			if (strValue == null)
				throw new ArgumentException("The value parameter must be of type String.");

			if (strValue == ViewsResources.SingleSelectStyle_RadioButtons)
				return SingleSelectStyle.RadioButtons;
			else if (strValue == ViewsResources.SingleSelectStyle_RadioButtonGrid)
				return SingleSelectStyle.RadioButtonGrid;
			else if (strValue == ViewsResources.SingleSelectStyle_SingleSelList)
				return SingleSelectStyle.SingleSelList;
			else if (strValue == ViewsResources.SingleSelectStyle_Combobox)
				return SingleSelectStyle.Combobox;

			throw new ArgumentException("Unrecognized string value.");
		}
	}

	public class SortDirectionToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType");

			Uri uri = new Uri("/EvmeDex.Platform.Views;component/Images/" + ((value != null && (bool)value == true) ? "SortAscending16.png" : "SortDescending16.png"), UriKind.Relative);

			BitmapImage retVal;
			if (UriToImageConverter.bitmapImageCache.TryGetValue(uri.OriginalString, out retVal))
			{
				return retVal;
			}

			retVal = new BitmapImage();
			retVal.BeginInit();
			retVal.UriSource = uri;
			retVal.EndInit();

			UriToImageConverter.bitmapImageCache.Add(uri.OriginalString, retVal);

			return retVal;
		}
	}

	public class TemplateToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType", "Not type ImageSource");
			if (value != null && value.GetType() != typeof(FileType))
				throw new ArgumentException("value", "Not type FileType");
			if (value == null)
				return null;

			FileType type = (FileType)value;
			string imageFileName;
			switch (type)
			{
				case FileType.MSWordTemplate:
					imageFileName = "doc_word.png";
					break;
				case FileType.RichTextTemplate:
					imageFileName = "doc_text.png";
					break;
				case FileType.AutomatorPdfTemplate:
					imageFileName = "doc_pdf.png";
					break;
				case FileType.PlainTextTemplate:
					imageFileName = "doc_blank.png";
					break;
				case FileType.IntakeTemplate:
					imageFileName = "intake.png";
					break;
				default:
					throw new Exception(string.Format("No image defined for a template type of '{0}'.", type));
			}

			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.UriSource = new Uri("pack://application:,,,/EvmeDex.Platform.Views;component/Images/" + imageFileName, UriKind.RelativeOrAbsolute);
			bitmapImage.EndInit();
			return bitmapImage;
		}
	}


	public class ToggleVisibilityConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(Visibility))
				throw new ArgumentException("targetType");

			if (value != null && value.GetType() != typeof(Visibility))
				throw new ArgumentException("value", "Not a Visibility enum value");

			return ((value != null && (Visibility)value == Visibility.Visible)
				? Visibility.Collapsed
				: Visibility.Visible);
		}
	}

	public class UriToImageConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			Uri uri = value as Uri;
			if (uri == null)
				throw new ArgumentException("value");

			BitmapImage bitmapImage;
			if (!bitmapImageCache.TryGetValue(uri.OriginalString, out bitmapImage))
			{
				bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.DecodePixelWidth = 16;
				bitmapImage.UriSource = uri;
				bitmapImage.EndInit();
				bitmapImageCache.Add(uri.OriginalString, bitmapImage);
			}

			Image retVal;
			if (imageCache.TryGetValue(bitmapImage, out retVal) && retVal.Parent == null && VisualTreeHelper.GetParent(retVal) == null)
				return retVal;

			retVal = new Image
			{
				Width = 16.0,
				Source = bitmapImage,
				Stretch = System.Windows.Media.Stretch.None
			};
			imageCache[bitmapImage] = retVal;
			return retVal;
		}

		public static Dictionary<string, BitmapImage> bitmapImageCache = new Dictionary<string, BitmapImage>();
		private static readonly Dictionary<BitmapImage, Image> imageCache = new Dictionary<BitmapImage, Image>();
	}


	public class UrlToDomainConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			string urlString = value as string;
			if (urlString == null)
				throw new ArgumentException("value");

			if (targetType != typeof(string))
				throw new ArgumentException("Expecting to convert to a string type.", "targetType");

			try
			{
				var uri = new Uri(urlString);
				if (!string.IsNullOrEmpty(uri.Host))
					return uri.Host;
			}
			catch (Exception) {}

			return urlString;
		}
	}

	public class ValueTypeToImageSourceConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(ImageSource))
				throw new ArgumentException("targetType");

			ValType type;

			if (value is ValType)
			{
				type = (ValType)value;
			}
			else
			{
				return null;
			}

			CompType componentType = CompType.textVarType;
			switch (type)
			{
				case ValType.Text:
				case ValType.TextList:
					componentType = CompType.textVarType;
					break;
				case ValType.Number:
				case ValType.NumberList:
					componentType = CompType.numberVarType;
					break;
				case ValType.Date:
				case ValType.DateList:
					componentType = CompType.dateVarType;
					break;
				case ValType.TrueFalse:
				case ValType.TrueFalseList:
					componentType = CompType.trueFalseVarType;
					break;
				case ValType.MultipleChoice:
					componentType = CompType.multChoiceVarType;
					break;
				case ValType.Undefined:
					// No component type: lastType has no entry in the display map, so the image is Indeterminate.
					componentType = CompType.lastType;
					break;
			}

			Uri imageUri;
			if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(componentType))
			{
				imageUri = ComponentDisplayInfo.CompTypeDataMap[componentType].ImagePath;
			}
			else
			{
				imageUri = new Uri("/EvmeDex.Platform.Views;component/Images/Components/Indeterminate.png", UriKind.Relative);
			}

			BitmapImage retVal;
			if (UriToImageConverter.bitmapImageCache.TryGetValue(imageUri.OriginalString, out retVal))
			{
				return retVal;
			}

			retVal = new BitmapImage();
			retVal.BeginInit();
			retVal.UriSource = imageUri;
			retVal.EndInit();

			UriToImageConverter.bitmapImageCache.Add(imageUri.OriginalString, retVal);

			return retVal;
		}
	}

	public class ValueTypeToToolTipConverter : OneWaySelfMarkupExtensionConverterBase
	{
		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(object))
				throw new ArgumentException("targetType");

			ValType type;

			if (value is ValType)
			{
				type = (ValType)value;
			}
			else
			{
				return null;
			}

			var componentTypeDescription = string.Empty;
			switch (type)
			{
				case ValType.Undefined:
					break;
				case ValType.Text:
					componentTypeDescription = ViewsResources.TextValType;
					break;
				case ValType.Number:
					componentTypeDescription = ViewsResources.NumberValType;
					break;
				case ValType.Date:
					componentTypeDescription = ViewsResources.DateValType;
					break;
				case ValType.TrueFalse:
					componentTypeDescription = ViewsResources.TrueFalseValType;
					break;
				default:
					throw new ArgumentOutOfRangeException("value");
			}

			return string.Format(ViewsResources.ParameterToolTip, componentTypeDescription);
		}
	}
}
