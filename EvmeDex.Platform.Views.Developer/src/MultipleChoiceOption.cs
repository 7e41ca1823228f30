/*
 * Bindable view model for one multiple-choice option: a name, prompt, merge text, fallback merge
 * text and an attached resource. Every setter raises a change for its own property and, where
 * relevant, for EffectiveMergeText. Two rich text view models are each tied to this object by a
 * property name. SynchronizeToProperty forwards to both.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace EvmeDex.Platform.Views.Developer
{
    public class MultipleChoiceOption : BindableBase, IMultipleChoiceOption
    {
        private string _name;
        private string _prompt;
        private string _mergeText;
        private string _fallbackMergeText;
        private Resource _resource;
        /// <summary>
        /// Creates an option with every value left null; the shorter constructors pass null for
        /// each value they omit.
        /// </summary>
        public MultipleChoiceOption(ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, IEventAggregator eventAggregator, IDialogService dialogService) :
            this(null, null, null, null, null, propertyTemplateModel, schedulerProvider, eventAggregator, dialogService)
        {

        }
        public MultipleChoiceOption(string name, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, IEventAggregator eventAggregator, IDialogService dialogService) :
            this(name, null, null, null, null, propertyTemplateModel, schedulerProvider, eventAggregator, dialogService)
        {

        }
        public MultipleChoiceOption(string name, string prompt, string mergeText, string fallbackMergeText, Resource resource, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            this._name = name;
            this._prompt = prompt;
            this._mergeText = mergeText;
            this._fallbackMergeText = fallbackMergeText;
            this._resource = resource;

            // Each rich text view model receives this object and the name of the property it is
            // tied to, Prompt or MergeText.
            this.RichPromptText = new TemplatableTextPropertyViewModel(schedulerProvider, dialogService, propertyTemplateModel, this, nameof(this.Prompt), eventAggregator);
            this.RichMergeText = new TemplatableTextPropertyViewModel(schedulerProvider, dialogService, propertyTemplateModel, this, nameof(this.MergeText), eventAggregator);
        }

        /// <summary>
        /// Fallback text is allowed by default; Reset leaves this flag unchanged.
        /// </summary>
        private bool _fallbackMergeTextActive = true;

        public string Name
        {
            // Name and Prompt read as empty when unset, while MergeText and FallbackMergeText can
            // return null.
            get { return this._name ?? String.Empty; }
            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    this.RaisePropertyChanged(nameof(this.Name));
                    // Name is the last choice inside EffectiveMergeText, so any change to it is
                    // also announced for EffectiveMergeText.
                    this.RaisePropertyChanged(nameof(this.EffectiveMergeText));
                }
            }
        }

        public string Prompt
        {
            get { return this._prompt ?? String.Empty; }
            set
            {
                if (this._prompt != value)
                {
                    this._prompt = value;
                    this.RaisePropertyChanged(nameof(this.Prompt));
                }
            }
        }

        public TemplatableTextPropertyViewModel RichPromptText { get; }

        public Resource Resource
        {
            get
            {
                // Created lazily, so the getter never returns null; setting null just makes the
                // next read create a fresh Resource.
                if (this._resource == null)
                {
                    this._resource = new Resource();
                }
                return this._resource;
            }
            set
            {
                this._resource = value;
                this.RaisePropertyChanged(nameof(this.Resource));
            }
        }

        public string MergeText
        {
            get { return this._mergeText; }
            set
            {
                if (this._mergeText != value)
                {
                    this._mergeText = value;
                    this.RaisePropertyChanged(nameof(this.MergeText));
                    this.RaisePropertyChanged(nameof(this.EffectiveMergeText));
                }
            }
        }

        public TemplatableTextPropertyViewModel RichMergeText { get; }
        public string FallbackMergeText
        {
            get { return this._fallbackMergeText; }
            set
            {
                if (this._fallbackMergeText != value)
                {
                    this._fallbackMergeText = value;
                    this.RaisePropertyChanged(nameof(this.FallbackMergeText));
                    this.RaisePropertyChanged(nameof(this.EffectiveMergeText));
                }
            }
        }

        public bool FallbackMergeTextActive
        {
            get { return this._fallbackMergeTextActive; }
            set
            {
                if (this._fallbackMergeTextActive != value)
                {
                    this._fallbackMergeTextActive = value;
                    this.RaisePropertyChanged(nameof(this.FallbackMergeTextActive));
                    this.RaisePropertyChanged(nameof(this.EffectiveMergeText));
                }
            }
        }

        /// <summary>
        /// Returns MergeText if it is non-empty, else FallbackMergeText if the flag is on and it is
        /// non-empty, else Name. Example: MergeText "" with fallback "n/a" and the flag on gives
        /// "n/a"; with the flag off it gives Name.
        /// </summary>
        public string EffectiveMergeText
        {
            get
            {
                if (String.IsNullOrEmpty(this.MergeText))
                {
                    if (this.FallbackMergeTextActive && !String.IsNullOrEmpty(this.FallbackMergeText))
                    {
                        return this.FallbackMergeText;
                    }
                    return this.Name;
                }
                return this.MergeText;
            }
        }

        /// <summary>
        /// Each setter raises its own notifications, so bound views see every field cleared;
        /// afterwards Name reads as empty.
        /// </summary>
        public void Reset()
        {
            this.Name = null;
            this.Prompt = null;
            this.MergeText = null;
            this.Resource = null;
            this.FallbackMergeText = null;
        }

        /// <summary>
        /// Synchronizes the prompt before the merge text.
        /// </summary>
        public void SynchronizeToProperty()
        {
            this.RichPromptText.SynchronizeToProperty();
            this.RichMergeText.SynchronizeToProperty();
        }
    }
}
