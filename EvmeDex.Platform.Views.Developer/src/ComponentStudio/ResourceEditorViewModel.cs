/*
 * Wraps one Resource so a view can edit it either as templated text or as a link, and can choose
 * where a link opens. The private constructor does the shared work: it subscribes to the
 * resource's changes and to the text document's changes and builds the text editor. The public
 * constructors chain to it and may also record the owning component and its type. Handlers on the
 * resource and on the document raise change notifications for the derived properties, mainly the
 * expander summary. Dispose removes both subscriptions.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.ServiceModel;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ResourceEditorViewModel : BindableBase, IDisposable
	{
		/// <summary>
		/// Of the public constructors, only this one passes a dialog service on to the text editor;
		/// the Variable and Resource ones chain through a null.
		/// </summary>
		public ResourceEditorViewModel(DataBase databaseVariable, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, 
			IEventAggregator eventAggregator, IDialogService dialogService) : this(databaseVariable.Resource, propertyTemplateModel, schedulerProvider, eventAggregator, dialogService)
		{
			// store the value of the component type
			componentType = databaseVariable.CompType;
			_component = databaseVariable;
			_dialogService = dialogService;			
		}

		/// <summary>
		/// Records the variable so IsReadOnly and IsComputation can use it; a resource on its own
		/// has no component.
		/// </summary>
		public ResourceEditorViewModel(Variable variable, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, 
			IEventAggregator eventAggregator) : this(variable.Resource, propertyTemplateModel, schedulerProvider, eventAggregator)
		{
			// store the value of the component type
			componentType = variable.CompType;
			_component = variable;			
		}

		public ResourceEditorViewModel(Resource resource, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, 
			IEventAggregator eventAggregator) : this(resource, propertyTemplateModel, schedulerProvider, eventAggregator, null)
		{
		}

		/// <summary>
		/// Subscribes to the resource before the text view model exists. ResourceText is created
		/// last and its document is hooked right after.
		/// </summary>
		private ResourceEditorViewModel(Resource resource, ComponentPropertyTemplateModel propertyTemplateModel, ISchedulerProvider schedulerProvider, 
			IEventAggregator eventAggregator, IDialogService dialogService)
		{
			_resource = resource;
			_dialogService = dialogService;
			_resource.PropertyChanged += _resource_PropertyChanged;

			// create the template text property
			ResourceText = new TemplatableTextPropertyViewModel(schedulerProvider, _dialogService, propertyTemplateModel, _resource, nameof(Resource.Text), eventAggregator, null);
			ResourceText.Document.TextChanged += Document_TextChanged;
		}

		#region Event Handling

		/// <summary>
		/// Editing in the document can change how the type is shown and the summary text, so both
		/// are raised even before the resource reports a change.
		/// </summary>
		private void Document_TextChanged(object sender, EventArgs e)
		{
			// if the text changed in the document, we need to update:
			// * the display of the text type in the editor
			// * the description shown on the resource's expander
			RaisePropertyChanged(nameof(ResourceType));
			RaisePropertyChanged(nameof(ResourceExpanderText));
		}

		/// <summary>
		/// Turns resource property changes into notifications for the view properties that read
		/// them; the Url and AnchorTag cases both update the combined ResourceUrl.
		/// </summary>
		private void _resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Resource.Text):
				{
					RaisePropertyChanged(nameof(ResourceText));
					RaisePropertyChanged(nameof(ResourceExpanderText));
					break;
				}
				case nameof(Resource.ResourceType):
				{
					RaisePropertyChanged(nameof(ResourceType));
					RaisePropertyChanged(nameof(ResourceExpanderText));
					break;
				}
				case nameof(Resource.ResourceLocation):
				{
					RaisePropertyChanged(nameof(ShowInResourcePane));
					break;
				}
				case nameof(Resource.Url):
				case nameof(Resource.AnchorTag):
				{
					RaisePropertyChanged(nameof(ResourceUrl));
					RaisePropertyChanged(nameof(ResourceExpanderText));
					break;
				}
			}
		}

		#endregion

		#region Public Properties

		public ResourceType ResourceType
		{
			get { return _resource.ResourceType; }
			set
			{
				// Writes only when the value differs, then raises both type flags, since they are
				// worked out from ResourceType.
				if (_resource.ResourceType != value)
				{
					_resource.ResourceType = value;
					RaisePropertyChanged(nameof(ResourceType));
					RaisePropertyChanged(nameof(ResourceExpanderText));
					RaisePropertyChanged(nameof(IsUrlResource));
					RaisePropertyChanged(nameof(IsTextResource));
				}
			}
		}

		public bool IsUrlResource
		{
			get { return (_resource.ResourceType == ResourceType.Url); }
		}

		public bool IsTextResource
		{
			get { return (_resource.ResourceType == ResourceType.Text); }
		}

		bool _isResourceEditorExpanded = false;

		public bool IsResourceEditorExpanded
		{
			get { return _isResourceEditorExpanded; }
			set
			{
				if (value != _isResourceEditorExpanded)
				{
					_isResourceEditorExpanded = value;
					RaisePropertyChanged(nameof(IsResourceEditorExpanded));
				}
			}
		}

		public bool ShowInResourcePane
		{
			get { return (_resource.ResourceLocation == ResourceLocation.ResourcePane); }
			// Applies only to link resources; for other types the setter leaves ResourceLocation
			// as it is. True maps to ResourcePane and false to Window.
			set
			{
				if (_resource.ResourceType == ResourceType.Url)
				{
					_resource.ResourceLocation = value ? ResourceLocation.ResourcePane : ResourceLocation.Window;
					RaisePropertyChanged(nameof(ShowInResourcePane));
				}
			}
		}

		public string ResourceExpanderText
		{
			get
			{
				// For a type other than link or text, this is empty. A link with no address yields
				// an empty string here.
				string expanderText = ResourceType == ResourceType.Url
					? (ResourceUrl ?? string.Empty)
					: (ResourceType == ResourceType.Text ? ResourceText.Text : string.Empty);

				// Leading carriage returns and line feeds are trimmed, so text starting with blank
				// lines still shows its first words in the expander.
				return expanderText.TrimStart(new char[] { '\r', '\n' });
			}
		}

		public TemplatableTextPropertyViewModel ResourceText { get; }

		/// <summary>
		/// Joins Url and AnchorTag with "#" when there is an anchor.
		/// </summary>
		public string ResourceUrl
		{
			get
			{
				string s = _resource.Url;
				if (!String.IsNullOrEmpty(_resource.AnchorTag))
					s += "#" + _resource.AnchorTag;
				return s;
			}
			set
			{
				if (String.IsNullOrEmpty(value))
				{
					_resource.Url = value;
					_resource.AnchorTag = null;
				}
				else
				{
					// Splits at the last "#" only when that sign is past the first character:
					// "a.htm#top" gives Url "a.htm" and anchor "top". "a.htm#" gives a null
					// anchor, and "#top" is stored whole as the Url.
					int indexPound = value.LastIndexOf("#");
					if (indexPound > 0)
					{
						_resource.Url = value.Substring(0, indexPound);
						_resource.AnchorTag = indexPound < value.Length - 1 ? value.Substring(indexPound + 1) : null;
					}
					else
					{
						_resource.Url = value;
						_resource.AnchorTag = null;
					}
				}
				RaisePropertyChanged(nameof(ResourceUrl));
				RaisePropertyChanged(nameof(ResourceExpanderText));
			}
		}

		public bool IsComputation
		{
			get { return componentType == CompType.compVarType; }
		}

		public bool IsReadOnly
		{
			// With no component, which is the case for the Resource-only constructor, the editor
			// counts as read-only.
			get { return (_component == null ? true : _component.IsReadOnly); }
		}

		#endregion

		public void SynchronizeToProperty()
		{
			ResourceText.SynchronizeToProperty();
		}

		#region IDisposable

		/// <summary>
		/// Unhooks both handlers only the first time it is called.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// dispose managed state (managed objects).
					if (_resource != null)
						_resource.PropertyChanged -= _resource_PropertyChanged;
					if (ResourceText != null)
						ResourceText.Document.TextChanged -= Document_TextChanged;
				}

				disposedValue = true;
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#region Class Fields

		static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
		protected CompType componentType;
		protected Component _component;
		bool disposedValue = false;
		Resource _resource;
		readonly IDialogService _dialogService;

		#endregion
	}
}
