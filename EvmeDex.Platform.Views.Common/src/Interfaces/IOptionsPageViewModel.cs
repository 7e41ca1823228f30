/*
 * Options page contract: CanSaveChanges pairs with SaveChanges, and HasErrors with ErrorsChanged,
 * as in INotifyDataErrorInfo.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System.ComponentModel;

    public interface IOptionsPageViewModel
    {
        bool CanSaveChanges();
        void SaveChanges();
        bool HasErrors { get; }
        event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
