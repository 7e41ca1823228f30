/*
 * One row of the change list: a selection flag plus a name and content and property status
 * strings, each raising PropertyChanged only when its value actually changes.
 */
using Prism.Mvvm;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
    public class ChangeViewModel : BindableBase
    {
        private bool _isSelected;
        private string _name;
        private string _contentStatus;
        private string _propertyStatus;

        public ChangeViewModel() : base()
        {

        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // ChangeListViewModel listens for this notification by name; skipping equal values
                // means setting AllSelected raises nothing for items already at that value.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public string ContentStatus
        {
            get => _contentStatus;
            set
            {
                if (_contentStatus != value)
                {
                    _contentStatus = value;
                    RaisePropertyChanged(nameof(ContentStatus));
                }
            }
        }

        public string PropertyStatus
        {
            get => _propertyStatus;
            set
            {
                if (_propertyStatus != value)
                {
                    _propertyStatus = value;
                    RaisePropertyChanged(nameof(PropertyStatus));
                }
            }
        }
    }
}
