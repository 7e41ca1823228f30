/*
 * Edits a MultipleChoiceFormat component by adding its list of string choices to the Format view
 * model. UpdateComponentAsync attaches to the current component and builds or reuses a wrapped
 * collection in which each choice is edited through a MergeTextValueWrapper, then runs the
 * Format-level update. Removing a wrapper whose document is open in the shared template model
 * clears that model. Throttled data requests first push each wrapper's text back into the choices.
 * The name Choices maps to WrappedChoices for notifications, focus and lookups.
 */
#region Usings

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using Prism.Services.Dialogs;
using Component = EvmeDex.Platform.Components.Component;

#endregion

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	///     A ViewModel for a <see cref="MultipleChoiceFormat" /> component.
	/// </summary>
	public class MergeTextComponentViewModel : FormatComponentViewModel, IOptionCollectionOwner<string>

	{
		#region Fields

		/// <summary>
		/// The same component as the base class's Format reference, cast to the multiple-choice
		/// type; it is null until UpdateComponentAsync runs.
		/// </summary>
		private MultipleChoiceFormat _mcFormat;


    /// <summary>
    /// Created on the first update and reused afterwards; it calls back into this class through
    /// IOptionCollectionOwner.
    /// </summary>
    private OptionCollectionViewModel<string> _optionsPresenter;

		#endregion

		#region Ctors

		 public MergeTextComponentViewModel(Component component, IDialogService dialogService,
                                        IMergeTextService mergeTextService,
                                        IAdvancedMergeFieldService advancedMergeFieldService,
                                        IComponentManagementService componentManagementService,
                                        IEventAggregator eventAggregator, IComponentRepositoryContext context, 
                                        IComponentTranslationService componentTranslationService,
                                        ITestBrowserService testBrowserService,
                                        ISchedulerProvider schedulerProvider, bool isModal) :
      base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator,
           context, componentTranslationService, testBrowserService, schedulerProvider,  isModal)
    {
      if (!(component is MultipleChoiceFormat))
      {
        throw new System.ArgumentOutOfRangeException(nameof(component));
      }
    }

		#endregion

		protected override void Dispose(bool disposing)
		{
			// WrappedChoices is created in UpdateComponentAsync, so disposal expects that update
			// to have run.
			WrappedChoices.Dispose();
			base.Dispose(disposing);
		}

		#region Implementation of BaseComponentViewModel

		/// <summary>
		///     Establishes refrences to the component that is to be handled by this ViewModel instance.
		/// </summary>
		/// <returns></returns>
		public override async Task UpdateComponentAsync()
		{
			// The grid edits the format's choices through their wrappers, and its menu through the
			// options presenter.
			if (_mcFormat != null)
			{
				// Handlers come off the previous component and collection first, so repeated
				// updates do not subscribe twice.
				_mcFormat.PropertyChanged -= _mcFormat_PropertyChanged;
				WrappedChoices.WrappedCollection.CollectionChanged -= WrappedCollection_CollectionChanged;
			}
			_mcFormat = (MultipleChoiceFormat)Component;
			_mcFormat.PropertyChanged += _mcFormat_PropertyChanged;
			_optionsPresenter = _optionsPresenter ?? new OptionCollectionViewModel<string>(this);
			WrappedChoices = WrappedChoices ?? new ValueWrappedObservableCollectionWithAddBehavior<string, MergeTextValueWrapper>();
			// Binds the wrappers to the format's Choices and undo group; the factory gives each
			// new wrapper the shared template model and services.
			WrappedChoices.Initialize(_mcFormat.Choices, _mcFormat.UndoGroup,
				() => new MergeTextValueWrapper(PropertyTemplateModel, _dialogService, _schedulerProvider, _eventAggregator));
			// Subscribed only after Initialize, so collection changes raised while filling it do
			// not reach the handler.
			WrappedChoices.WrappedCollection.CollectionChanged += WrappedCollection_CollectionChanged;
			RaisePropertyChanged(nameof(WrappedChoices));
			// The base update caches the Format reference that FormatText uses.
			await base.UpdateComponentAsync();
		}

		private void WrappedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var oldItems = e.OldItems;
			// Finds the removed wrapper whose document is loaded in PropertyTemplateModel; an add
			// has no OldItems, so nothing is searched.
			var document = (oldItems == null) ? null : System.Linq.Enumerable.Cast<MergeTextValueWrapper>(oldItems).FirstOrDefault(mt => mt.RichText.Document == PropertyTemplateModel.Document);
			if (document != null)
			{
				// Detaches the removed choice's document so the template model no longer shows it.
				PropertyTemplateModel.Document = null;
			}
		}

		private void _mcFormat_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsReadOnly")
			{
				// The IsReadOnly setter reads the flag from the format, not from the assigned
				// value, and copies it to the options presenter.
				IsReadOnly = _mcFormat.IsReadOnly;
			}
		}

		/// <summary>
		///     Handles changes on the property of the component that is wrappped by this ViewModel
		/// </summary>
		protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Choices")
			{
				RaisePropertyChanged("WrappedChoices");
			}

			// Other names, including Text, are handled by the Format-level view model.
			base.component_PropertyChanged(sender, e);
		}

		public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
		{
			if (propertyName == "Choices")
			{
				// A request for Choices focuses the wrapped-choices grid on the contents tab.
				tag = ExpanderTag.ContentsTab;
				propertyName = "WrappedChoices";
			}

			return base.SetFocusedProperty(propertyName, focusData, tag);
		}

		protected override string GetVMPropertyFromComponentProperty(string propertyName)
		{
			if (propertyName == "Choices")
			{
				return "WrappedChoices";
			}
			return base.GetVMPropertyFromComponentProperty(propertyName);
		}


		#endregion

    #region IOptionsCollectionOwner Implementation

    public void RemoveOptionCallBack(int index)
    {
    }

    public string CreateNewOption()
    {
      // New options start as empty strings.
      return string.Empty;
    }

    public OptionCollectionViewModel<string> OptionsPresenter
    {
      get
      {
        return _optionsPresenter;
      }
    }

	  #endregion

		/// <summary>
		/// Gets the collection of wrapped Choices
		/// </summary>
	  public ValueWrappedObservableCollectionWithAddBehavior<string, MergeTextValueWrapper> WrappedChoices { get; set; }

		/// <summary>
		/// Gets or Sets the Collection of Choices for the component
		/// </summary>
	  public ObservableCollection<string> OptionCollection
	  {
	    get
	    {
	      return _mcFormat.Choices;
	    }
	    set
	    {
	      // The collection is edited in place through the getter; replacing it is not supported.
	      throw new System.Exception("Unexpected call to setter");
	    }
	  }

		/// <summary>
		/// Gets or sets whether the underlying field component is read-only.
		/// </summary>
	  public override bool IsReadOnly
	  {
	    get
	    {
	      return _mcFormat.IsReadOnly;
	    }
	    set
	    {
	      _optionsPresenter.IsReadOnly = _mcFormat.IsReadOnly;
	    }
	  }

	  protected override void OnThrottledComponentDataRequested()
	  {
		// Each wrapper writes its current text into the choices first, so the base handler sees
		// the latest edits.
		foreach (var wrapper in WrappedChoices.WrappedCollection)
		{
			wrapper.SynchronizeToProperty();
		}
		base.OnThrottledComponentDataRequested();
	  }
	}
}
