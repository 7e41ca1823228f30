using System.ComponentModel;
using System.Windows.Media;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// Simple Equivalent of a Splashscreen ViewModel, containing just the display content, and implementing the INotifyPropertyChanged interface
    /// </summary>
    public class SplashScreenViewModel : BindableBase
    {
        private string _status = "Starting...";

        private string _source = "";

        /// <summary>
        /// Contains the current status of the app
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Indicates the source of the splash screen image as packaged in this solution
        /// </summary>
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    // The source is treated as a path inside the application's resources; a new
                    // value rebuilds the image, and an unchanged value does nothing.
                    ImageSource = new ImageSourceConverter().ConvertFromString("pack://application:,,,/" + _source) as ImageSource;
                    // Only ImageSource is announced, since the view binds to it rather than to
                    // Source.
                    this.RaisePropertyChanged("ImageSource");
                }
            }
        }

        /// <summary>
        /// ImageSource for Splashscreen image
        /// </summary>
        public ImageSource ImageSource { get; private set; }
    }
}
