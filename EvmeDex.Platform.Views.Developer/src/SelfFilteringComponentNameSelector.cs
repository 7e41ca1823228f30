/*
 * Read-only component selector that maintains a second collection, FilteredComponents, holding
 * every component except the currently chosen one. The filtered collection is recomputed whenever
 * the chosen name changes or the underlying component collection changes. It is updated in place
 * rather than replaced, so bindings keep the same instance.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using System.Collections.Generic;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
   public class SelfFilteringComponentNameSelector : ReadOnlyComponentSelectorVM
   {

      private ObservableCollection<IComponentDescriptor> _filteredComponents;

      public SelfFilteringComponentNameSelector(ObservableCollection<IComponentDescriptor> components,
         IFieldProperty<string> componentName, IVariableFieldRepositoryHelper repositoryHelper,
         ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator,
         IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) :
         base(components, componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
      {
         componentName.AddResolvedChoiceChangedHandler(ComponentNameChoiceChanged);
         this.Components.CollectionChanged += Components_CollectionChanged;
         // The filtered copy starts as the full list, and SetFilteredComponents then removes the
         // chosen name, if there is one.
         _filteredComponents = new ObservableCollection<IComponentDescriptor>(Components);
         SetFilteredComponents();
      }

      private void ComponentNameChoiceChanged(object sender, System.EventArgs args)
      {
         SetFilteredComponents();
      }

      private void Components_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         SetFilteredComponents();
      }

      private void SetFilteredComponents()
      {
         // With no choice, the filtered list holds every component.
         IEnumerable<IComponentDescriptor> filteredComponents;
         // Every component that shares the chosen name is excluded, so with [X,Y,Z] and choice Y
         // the result is [X,Z].
         filteredComponents = HasChoice ? Components.Where(x => x.Name != ComponentName) : Components;
         SetFilteredComponents(filteredComponents);
      }

      private void SetFilteredComponents(IEnumerable<IComponentDescriptor> components)
      {
         var comparer = new ComparerOfIComponentDescriptor();
         
         // Removal runs first and new items are appended. Moving the choice from Y to X on [X,Z]
         // removes X and adds Y, giving [Z,Y].
         var itemsToBeRemoved = FilteredComponents.Except(components, comparer).ToList();
         foreach (var item in itemsToBeRemoved)
         {
            FilteredComponents.Remove(item);
         }
         var itemsToBeAdded = components.Except(FilteredComponents, comparer).ToList();
         FilteredComponents.AddRange(itemsToBeAdded);
      }

      public ObservableCollection<IComponentDescriptor> FilteredComponents { get { return _filteredComponents; } }
   }
}
