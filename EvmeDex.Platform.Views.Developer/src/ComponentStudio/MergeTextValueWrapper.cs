/*
 * Holds one string for a templatable text property and exposes it two ways: as a plain Value, and
 * through a TemplatableTextPropertyViewModel that is given this wrapper and the name of Value. A
 * changed Value first calls the owner's ValueChangedAction and then raises PropertyChanged.
 * SynchronizeToProperty hands the work to the rich-text view model.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Views.Common.Interfaces;
using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class MergeTextValueWrapper : BindableBase, IValueWrapper<string>
    {
        private string _value;
        public MergeTextValueWrapper(ComponentPropertyTemplateModel propertyTemplateModel,
            IDialogService dialogService, ISchedulerProvider scheduleProvider, IEventAggregator eventAggregator)
        {
            // The rich-text view model is given this wrapper and the name "Value", so its edits
            // target this wrapper's Value. The last argument is passed as null.
            RichText = new TemplatableTextPropertyViewModel(
                scheduleProvider,
                dialogService,
                propertyTemplateModel,
                this,
                nameof(Value),
                eventAggregator,
                null);
        }

        public Action OwnerValidation { private get; set; }

        public string Value
        {
            get { return _value; }
            set
            {
                // Assigning an equal string is ignored, so neither the owner callback nor
                // PropertyChanged fires for a no-op set.
                if (_value != value)
                {
                    _value = value;
                    // The owner callback runs before PropertyChanged, so it sees the new value
                    // before bound views refresh.
                    ValueChangedAction?.Invoke(this);
                    RaisePropertyChanged(nameof(Value));
                }
                
            }
        }

        public TemplatableTextPropertyViewModel RichText { get; }

        public Action<IValueWrapper<string>> ValueChangedAction { private get; set; }
        public bool IsEqualTo(string value)
        {
            return Value == value;
        }

        public bool IsValid()
        {
            // Null and the empty string are invalid; whitespace-only text passes.
            return !String.IsNullOrEmpty(Value);
        }

        public void SynchronizeToProperty()
        {
            RichText.SynchronizeToProperty();
        }
    }
}
