/*
 * Adds five image settings to the watermark combo box. Each is a WPF dependency property
 * registered once in the static constructor and read or written through a CLR wrapper that only
 * calls GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// Xceed.Wpf.Toolkit.WatermarkComboBox with an image.
    /// </summary>
    public class ImageComboBox : WatermarkComboBox
    {
        /// <summary>
        /// Dependency properties let the image settings be bound and styled from the control
        /// template.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty;
        /// <summary>
        /// Height and width default to double.NaN, the value WPF size properties read as automatic
        /// sizing.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty;
        public static readonly DependencyProperty ImageWidthProperty;
        public static readonly DependencyProperty ImageMarginProperty;
        public static readonly DependencyProperty ImageOpacityProperty;

        /// <summary>
        /// Registration runs once for the type before first use. Registering the same name twice
        /// for one owner type throws, so it cannot sit in an instance constructor.
        /// </summary>
        static ImageComboBox()
        {
            ImageSourceProperty = DependencyProperty.Register(
                "ImageSource", typeof(ImageSource), typeof(ImageComboBox),
                new UIPropertyMetadata(null));

            ImageHeightProperty = DependencyProperty.Register(
                "ImageHeight", typeof(double), typeof(ImageComboBox),
                new UIPropertyMetadata(double.NaN));

            ImageWidthProperty = DependencyProperty.Register(
                "ImageWidth", typeof(double), typeof(ImageComboBox),
                new UIPropertyMetadata(double.NaN));

            // The default margin is a zero Thickness on every side.
            ImageMarginProperty = DependencyProperty.Register(
                "ImageMargin", typeof(Thickness), typeof(ImageComboBox),
                new UIPropertyMetadata(new Thickness()));

            // Opacity defaults to 1.0, which is fully opaque.
            ImageOpacityProperty = DependencyProperty.Register(
                "ImageOpacity", typeof(double), typeof(ImageComboBox),
                new UIPropertyMetadata(1.0));

            // Points the default style key at this type, so the theme supplies its own template
            // with the image instead of the base combo box look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageComboBox), new FrameworkPropertyMetadata(typeof(ImageComboBox)));
        }

        public ImageSource ImageSource {
            // The wrappers add no logic because XAML bindings and styles set the dependency
            // property directly and bypass these accessors.
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageHeight {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public double ImageWidth {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public Thickness ImageMargin {
            // GetValue returns object, so the Thickness struct is unboxed here. The type
            // registered above makes the cast succeed.
            get { return (Thickness)GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }

        public double ImageOpacity {
            get { return (double)GetValue(ImageOpacityProperty); }
            set { SetValue(ImageOpacityProperty, value); }
        }
    }
}
