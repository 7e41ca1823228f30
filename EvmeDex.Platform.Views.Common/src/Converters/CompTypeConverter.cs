/*
 * Maps a component type or dialog item type either to an icon or to its display name, with the
 * behaviour fixed by a mode chosen at construction. Because the constructor is private, the three
 * static instances built by the static constructor are the only ones, and bindings pick one of
 * them by property. Both image modes look the value up in the ComponentDisplayInfo maps and load
 * the bitmap through the cache owned by UriToImageConverter. The name mode reads ItemName from the
 * same maps.
 */
namespace EvmeDex.Platform.Views.Common.Converters {
	using System;
	using System.Globalization;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using HC = EvmeDex.Platform.Components;

	public class CompTypeConverter : OneWaySelfMarkupExtensionConverterBase {
		private enum CompTypeConverterMode {
			ImageSource,
			ImageSourceIndeterminate,
			TypeDescriptor
		}

		/// <summary>
		/// Runs once, before any of the three shared instances is first used, so the properties are
		/// never null when a binding reads them.
		/// </summary>
		static CompTypeConverter() {
			ToImageSource = new CompTypeConverter(CompTypeConverterMode.ImageSource);
			ToImageSourceIndeterminate = new CompTypeConverter(CompTypeConverterMode.ImageSourceIndeterminate);
			ToTypeDescription = new CompTypeConverter(CompTypeConverterMode.TypeDescriptor);
		}

		/// <summary>
		/// Values that are neither CompType nor DialogItemType, or that have no map entry, leave
		/// imageUri null and receive the fallback picture.
		/// </summary>
		private static object ConvertToImage(object value, Uri unknownImageUri) {
			Uri imageUri = null;

			if (value is HC.CompType) {
				HC.CompType ct = (HC.CompType)value;

				if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(ct))
					imageUri = ComponentDisplayInfo.CompTypeDataMap[ct].ImagePath;
			}
			else if (value is HC.DialogItemType) {
				HC.DialogItemType dit = (HC.DialogItemType)value;

				if (ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(dit))
					imageUri = ComponentDisplayInfo.DialogItemTypeDataMap[dit].ImagePath;
			}

			if (imageUri == null)
				imageUri = unknownImageUri;

			BitmapImage image;

			// The cache is keyed by the URI's original string. For example, two unmapped types in
			// ImageSource mode both resolve to the same Unknown.png text, so they get the same
			// BitmapImage object.
			if (UriToImageConverter.bitmapImageCache.TryGetValue(imageUri.OriginalString, out image)) {
				return image;
			}
			else {
				image = new BitmapImage();
				image.BeginInit();
				image.UriSource = imageUri;
				image.EndInit();
				// The entry is added only after a cache miss, so later calls for the same path
				// return this bitmap instead of loading it again.
				UriToImageConverter.bitmapImageCache.Add(imageUri.OriginalString, image);

				return image;
			}
		}

		public static CompTypeConverter ToImageSource { get; private set; }
		public static CompTypeConverter ToImageSourceIndeterminate { get; private set; }
		public static CompTypeConverter ToTypeDescription { get; private set; }

		private readonly CompTypeConverterMode _mode;

		private CompTypeConverter(CompTypeConverterMode mode) {
			_mode = mode;
		}

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			switch (_mode) {
				case CompTypeConverterMode.ImageSource:
				case CompTypeConverterMode.ImageSourceIndeterminate:
					if (targetType != typeof(ImageSource))
						throw new ArgumentException("targetType");

					// The two image modes differ only in the picture used when no mapped image
					// exists.
					string unknownImageName = (_mode == CompTypeConverterMode.ImageSource) ? "Unknown.png" : "Indeterminate.png";
					Uri imageUri = new Uri("/EvmeDex.Platform.Views;component/Images/Components/" + unknownImageName, UriKind.Relative);

					return ConvertToImage(value, imageUri);
				case CompTypeConverterMode.TypeDescriptor:
					if (value is HC.CompType) {
						var ct = (HC.CompType)value;

						if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(ct))
							return ComponentDisplayInfo.CompTypeDataMap[ct].ItemName;
					}
					else if (value is HC.DialogItemType) {
						var dit = (HC.DialogItemType)value;

						if (ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(dit))
							return ComponentDisplayInfo.DialogItemTypeDataMap[dit].ItemName;
					}

					// In name mode, unmapped values and values of any other type produce null
					// rather than an exception.
					return null;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
