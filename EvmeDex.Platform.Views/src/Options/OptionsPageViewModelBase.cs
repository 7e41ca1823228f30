using System;
using System.Collections;
using System.ComponentModel;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Triggers;
using MvvmValidation;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Base of the view models of the options pages: validation of the page's properties (the page's
    /// errors come from <see cref="Validator"/>), the page's strings, and the folder dialog request
    /// that the pages' Browse commands raise.
    /// </summary>
    public abstract class OptionsPageViewModelBase : BindableBase, IOptionsPageViewModel, INotifyDataErrorInfo
    {
        protected static ResourceAccessor s_resourceAccessor = new ResourceAccessor("OptionsViewResources");

        private readonly NotifyDataErrorInfoAdapter _errorInfo;

        protected OptionsPageViewModelBase()
        {
            Validator = new ValidationHelper();
            _errorInfo = new NotifyDataErrorInfoAdapter(Validator);
            _errorInfo.ErrorsChanged += (s, e) =>
            {
                ErrorsChanged?.Invoke(this, e);
                RaisePropertyChanged(nameof(HasErrors));
            };
        }

        protected ValidationHelper Validator { get; }

        public OpenFileDialogRequest OpenFolderDialogRequest { get; } = new OpenFileDialogRequest();

        public abstract OptionsPage Type { get; }

        public abstract bool CanSaveChanges();

        public abstract void SaveChanges();

        public bool HasErrors => _errorInfo.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName) => _errorInfo.GetErrors(propertyName);

        /// <summary>The value of a page's folder property, by name, for the folder dialog.</summary>
        protected virtual string GetStringPropertyValue(string propertyName)
        {
            throw new ArgumentException("Unknown property: " + propertyName, nameof(propertyName));
        }

        /// <summary>Sets a page's folder property, by name, from the folder dialog.</summary>
        protected virtual void SetStringPropertyValue(string propertyName, string value)
        {
            throw new ArgumentException("Unknown property: " + propertyName, nameof(propertyName));
        }

        /// <summary>The check the folder dialog runs on a chosen folder of a property; null when none.</summary>
        protected virtual Func<string, string> GetFolderValidator(string propertyName)
        {
            return null;
        }
    }
}
