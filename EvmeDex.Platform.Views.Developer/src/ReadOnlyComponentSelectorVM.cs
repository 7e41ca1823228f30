using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// This component is intended for use in read-only scenarios such as the Field Picker.
	/// </summary>
	public class ReadOnlyComponentSelectorVM : ComponentNameSelectorBaseVM, IFieldComponentNameSelector
	{
		public ReadOnlyComponentSelectorVM(ObservableCollection<IComponentDescriptor> components, IFieldProperty<string> componentName,
			IVariableFieldRepositoryHelper repositoryHelper, ISelectionMonitor selectionMonitor,
			Prism.Events.IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) :
			base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
		{
			if (components == null)
			{
				throw new ArgumentNullException(nameof(components));
			}
			Components = components;
		}

		/// <summary>
		/// Components is exposed as-is, so a change in the repository only needs a property-changed
		/// notification to refresh bindings.
		/// </summary>
		protected override void OnRepositoryComponentCollectionChanged(ComponentCollectionChangedEventArgs args)
		{
			base.OnRepositoryComponentCollectionChanged(args);
			RaisePropertyChanged(nameof(Components));
		}

		/// <summary>
		/// Resolves only existing components by exact name match. No match gives a completed task
		/// with null, never a newly created component.
		/// </summary>
		public override Task<Component> CreateOrGetComponentAsync()
		{
			// The Field Picker does not allow users to create new components, so when they click OK/Insert they should always be inserting
			// references to existing ones.
			Component component = null;
			// FirstOrDefault means that with duplicate names the first descriptor in the
			// collection wins.
			var descriptor = Components.Where(c => c.Name == ComponentName).FirstOrDefault();
			if (descriptor != null)
			{
				// Since we just need a lightweight version without the model or content, allow creation of a descriptor-only component.
				component = descriptor.GetComponent(attachToCollection: false);
			}
			return Task.FromResult(component);
		}

		protected override List<ComponentActionItem> GetComponentActions()
		{
			// Not applicable for Field Picker scenarios, since users will not be able to edit the selected component.
			return new List<ComponentActionItem>();
		}

		protected override string GetComponentError()
		{
			// An empty name is not reported as an error here.
			if (string.IsNullOrEmpty(ComponentName))
			{
				return string.Empty;
			}

			string message = string.Empty;

			// A name-format error takes priority over the does-not-exist message.
			var nameError = IsNameValidError(ComponentName);
			if (!nameError.Item1)
				return nameError.Item2;

			// Alert the user if this component does not exist and will need to be created.
			if (!DoesComponentExist)
			{
				message = GetComponentDoesNotExistError(ComponentName);
			}
			return message;
		}

		/// <summary>
		/// Virtual so subclasses can supply their own wording; the component name fills the
		/// resource's format placeholder.
		/// </summary>
		protected virtual string GetComponentDoesNotExistError(string componentName) => string.Format(s_resourceAccessor.GetLocalizedString("SortByNotValidComponent"), componentName);

		public override void UpdateComponents()
		{
			// Not applicable for Field Picker scenarios, since users will not be able to edit the selected component.
		}

		protected override string WhatWillBeCreated => string.Empty;
	}
}
