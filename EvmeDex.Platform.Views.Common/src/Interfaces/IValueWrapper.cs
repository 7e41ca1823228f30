namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Simple wrapper interface to allow for single validation errors and to
    /// convert a simple value into one that will raise change events for binding
    /// to the ViewModel.
    /// </summary>
    public interface IValueWrapper<T>:INotifyPropertyChanged
    {
        T Value { get; set; }

        /// <summary>
        /// IsValid reports the single validation state of the wrapped value.
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Compares the given value with the wrapped one, for example to skip redundant updates.
        /// </summary>
        bool IsEqualTo(T value);

        /// <summary>
        /// Allows for custom handling of specific value change scenarios non-UI scenarios 
        /// where the IDataErrorInfo validation is insufficient.
        /// </summary>
        Action<IValueWrapper<T>> ValueChangedAction { set; }

        /// <summary>
        /// Allows for accessing the containing instance's current validation state
        /// </summary>
        Action OwnerValidation { set; }
    }
}
