using System.ComponentModel;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Triggers
{
    /// <summary>
    /// Request context of the wait dialog: its title, and a message that the running work updates while the dialog is shown.
    /// </summary>
    public class WaitRequestContext : RequestContextBase, INotifyPropertyChanged
    {
        private readonly string _title;
        private string _message;

        public WaitRequestContext(string title, string message)
        {
            _title = title;
            _message = message;
        }

        public override string Title => _title;

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
