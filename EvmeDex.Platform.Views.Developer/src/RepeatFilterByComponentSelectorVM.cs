/*
 * Component name selector for a repeat field's filter, limited to existing true/false computed
 * variables that take no parameters. UpdateComponents fetches computed variables with a TrueFalse
 * value mask from the repository helper, drops those that have parameters, and hands the rest to
 * the base class. The constructor runs it once, so the list is filled from the start. The selector
 * never creates components: CreateOrGetComponentAsync only looks up the current name among the
 * listed descriptors, and no component actions or creation text are offered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Components;
using Prism.Events;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Content;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Views.Developer
{

   public class RepeatFilterByComponentSelectorVM : ComponentNameSelectorBaseVM, IFieldComponentNameSelector
   {


      public RepeatFilterByComponentSelectorVM(IFieldProperty<string> componentName, IVariableFieldRepositoryHelper repositoryHelper,
         ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator, IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) :
         base(componentName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
      {
         UpdateComponents();
      }

      public override Task<Component> CreateOrGetComponentAsync()
      {
         Component component = null;
         // The name match is exact and case-sensitive; no match returns a completed task holding
         // null.
         var compDescriptor = Components.Where(c => c.Name == ComponentName).FirstOrDefault();
         if(compDescriptor != null) {
            component = compDescriptor.GetComponent();
         }
         return Task.FromResult(component);
      }

      protected override List<ComponentActionItem> GetComponentActions()
      {
         return new List<ComponentActionItem>();
      }

      protected override string GetComponentError()
      {
         // An empty name is not an error, so leaving the filter blank produces no message.
         if (string.IsNullOrEmpty(ComponentName)) {
            return string.Empty;
         }
         string errorString = string.Empty;


         // Name-syntax errors take precedence over the existence check. For example, a well-formed
         // name that is not in the list gets the localized message formatted with that name.
         var isValidName = IsNameValidError(ComponentName);
         if (!isValidName.Item1) {
            return isValidName.Item2;
         }

         if (!DoesComponentExist) {
            errorString = string.Format(s_resourceAccessor.GetLocalizedString("TrueFalseComputationNameRequired"), ComponentName);
         }
         return errorString;
      }

      protected override bool ShouldUpdateComponents(ComponentCollectionChangedAction action, Component item) {
         // For Update actions, only changes to computed variables trigger a refresh; every other
         // action follows the base rule.
         if (action == ComponentCollectionChangedAction.Update) {
            return item is ComputedVariable;
         }
         return base.ShouldUpdateComponents(action, item);
      }

      public override void UpdateComponents() {
         var components = GetComponents();
         var filteredComponents = FilterComputationsWithNoParameters(components);
         UpdateComponents(filteredComponents);
      }

      /// <summary>
      /// Keeps descriptors whose component is a ComputedVariable with zero parameters; a descriptor
      /// whose component is anything else is dropped.
      /// </summary>
      private IEnumerable<IComponentDescriptor> FilterComputationsWithNoParameters(IEnumerable<IComponentDescriptor> descriptors) {
         List<IComponentDescriptor> filteredCompDescriptors = new List<IComponentDescriptor>();
         foreach (var d in descriptors) {
            var computation = d.GetComponent() as ComputedVariable;
            if (computation != null) {
               if (computation.Parameters.Count() < 1) {
                  filteredCompDescriptors.Add(d);
               }
            }
         }
         return filteredCompDescriptors;
      }
      /// <summary>
      /// Field initializers run before any constructor body, so the mask is already set when the
      /// constructor calls UpdateComponents.
      /// </summary>
      private readonly ValueMask _valueMask = ValueMask.TrueFalse;

      protected IEnumerable<IComponentDescriptor> GetComponents() {
         return _repositoryHelper.GetComponentDescriptorsByTypeAndValueType(CompMask.M_COMPUTED_VAR, _valueMask, "Name").Items;
      }



      protected override string WhatWillBeCreated => string.Empty;

   }
}
