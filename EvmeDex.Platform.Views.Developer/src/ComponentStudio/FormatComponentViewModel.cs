/*
 * Binds the developer view to a Format component's Text, which it exposes as FormatText.
 * Notifications, focus requests and property lookups that use the component's name Text are
 * translated to FormatText, and other names go to the base class. The constructor and
 * UpdateComponentAsync both reject any component that is not a Format. UpdateComponentAsync caches
 * the cast component, and FormatText reads that cache, so the update must run before the property
 * is used.
 */
#region Usings

using System;
using System.ComponentModel;
using System.Threading.Tasks;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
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
	/// ViewModel for a <see cref="Format"/> component
	/// </summary>
	public class FormatComponentViewModel : BaseComponentViewModel
	{
		/// <summary>
		/// Typed reference to the wrapped component; it stays null until UpdateComponentAsync has
		/// run.
		/// </summary>
		private Format _format;

    public FormatComponentViewModel(Component component, IDialogService dialogService, IMergeTextService mergeTextService,
                                 IAdvancedMergeFieldService advancedMergeFieldService,
                                 IComponentManagementService componentManagementService, IEventAggregator eventAggregator,
                                 IComponentRepositoryContext context, IComponentTranslationService componentTranslationService,
                                 ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider,
                                 bool isModal) : 
      base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, 
           componentTranslationService, testBrowserService, schedulerProvider, isModal )
    {
      if (! (component is Format))
      {
        throw new ArgumentOutOfRangeException(nameof(component));
      }
    }

	  /// <summary>
	  /// Prepares the component for viewing/updating;
	  /// </summary>
	  /// <returns></returns>
	  public override async Task UpdateComponentAsync()
		{
			if (!(Component is Format))
			{
				throw new ArgumentOutOfRangeException();
			}

			// Cached before the base update runs, so _format is already set during that update.
			_format = (Format) Component;

			await base.UpdateComponentAsync();
		}

	  /// <summary>
	  /// Gets or sets the text for the component
	  /// </summary>
	  public string FormatText
		{
			get
			{
				return _format.Text;
			}
		  set
		  {
		    // Assigning the same text raises no notification.
		    if (_format.Text != value)
		    {
		      _format.Text = value;
		      RaisePropertyChanged("FormatText");
		    }
		  }
		}

		/// <summary>
		/// Handles changes on the property of the component that is wrappped by this ViewModel
		/// </summary>
		protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Text")
			{
				// The component reports the name Text while the view binds to FormatText, so the
				// event is raised again under the view's name before the base class handles it.
				RaisePropertyChanged("FormatText");
			}

			base.component_PropertyChanged(sender, e);
		}

    public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
    {

      if (propertyName == "Text")
      {
        // A focus request for Text goes to the FormatText editor on the contents tab; other names
        // pass through unchanged.
        tag = ExpanderTag.ContentsTab;
        propertyName = "FormatText";
      }

      return base.SetFocusedProperty(propertyName, focusData, tag);
    }

    protected override string GetVMPropertyFromComponentProperty(string propertyName)
    {
      // Same Text-to-FormatText mapping as the change handler, for callers that look up the
      // view-model name.
      if (propertyName == "Text")
      {
        return "FormatText";
      }

      return base.GetVMPropertyFromComponentProperty(propertyName);
    }
  }
}
