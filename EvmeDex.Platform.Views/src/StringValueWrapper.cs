/*
 * Bindable string holder that passes itself to ValueChangedAction whenever Value changes to a
 * different string; it never raises PropertyChanged itself. IsValid rejects null and empty
 * strings, and IsEqualTo uses ordinal string equality. ValueChangedAction can be set from outside
 * but read only inside the class, and OwnerValidation can be read only by the class and its
 * subclasses.
 */
using System;
using System.ComponentModel;
using Prism.Mvvm;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views
{
    public class StringValueWrapper : BindableBase, IValueWrapper<string>, INotifyPropertyChanged
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                // Assigning an equal string, or null over null, does not call the action.
                if (_value != value)
                {
                    _value = value;
                    this.ValueChangedAction?.Invoke(this);
                }
            }
        }

        private Action<IValueWrapper<string>> _valueChangedAction;

        public Action<IValueWrapper<string>> ValueChangedAction
        {
            private get
            {
                return _valueChangedAction;
            }
            set
            {
                _valueChangedAction = value;
            }
        }

        public Action OwnerValidation { protected get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(this.Value);
        }

        public bool IsEqualTo(string value)
        {
            return (Value == value);
        }
    }
}
