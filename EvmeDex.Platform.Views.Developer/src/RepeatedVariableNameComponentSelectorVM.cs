/*
 * Presents a repeated variable's name as a fixed, read-only selection: the name cannot be edited,
 * no actions are offered and nothing is created. Component lookups use the M_TEXT_VAR mask held in
 * _mask, which the CompMask override exposes to the base. A name error is reported only when the
 * name is empty or a choice has been made, and CreateOrGetComponentAsync only retrieves an
 * existing component.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
  public class RepeatedVariableNameComponentSelectorVM : QueryComponentNameSelectorVM
  {
    private IVariableFieldRepositoryHelper _variableFieldRepositoryHelper;

    /// <summary>
    /// Fixed to M_TEXT_VAR in the constructor and used both for CompMask and for the descriptor
    /// lookup.
    /// </summary>
    private CompMask _mask { get; set; }

    public RepeatedVariableNameComponentSelectorVM(IFieldProperty<string> variableName, IVariableFieldRepositoryHelper repositoryHelper,
                                                    ISelectionMonitor selectionMonitor, IEventAggregator eventAggregator,
                                                    IUserNotification exceptionNotification, ISchedulerProvider schedulerProvider) :
      base(variableName, repositoryHelper, selectionMonitor, eventAggregator, exceptionNotification, schedulerProvider)
    {
      _variableFieldRepositoryHelper = repositoryHelper;
      // The mask is set before UpdateComponents, so the CompMask override already returns
      // M_TEXT_VAR when the component list is built.
      _mask = CompMask.M_TEXT_VAR;
      UpdateComponents();
    }

    /// <summary>
    /// Null when the underlying name property is not a RepeatedVariableItem.
    /// </summary>
    public RepeatedVariableItem RepeatedVariable => _componentName as RepeatedVariableItem;


          protected override CompMask CompMask 
    {
      get { return _mask; }
    }

    /// <summary>
    /// With a non-empty name and no choice, no name check runs and the result is empty; otherwise
    /// the second tuple item is returned when the first reports the name invalid.
    /// </summary>
    protected override string GetComponentError()
    {
      if (string.IsNullOrEmpty(ComponentName) || HasChoice)
      {
        Tuple<bool, string> isNameValidError = IsNameValidError(ComponentName);
        if (!isNameValidError.Item1)
        {
          return isNameValidError.Item2;
        }
      }

      return string.Empty;
    }

    public override bool IsComponentNameEditable => false;

    protected override string WhatWillBeCreated => String.Empty;
    /// <summary>
    /// Looks up an existing component of the masked type; a null name skips the lookup, and the
    /// result is always a completed task, holding null when no descriptor matches.
    /// </summary>
    public override Task<Component> CreateOrGetComponentAsync()
    {
      Component component = null;

      string componentName = ComponentName;
      if (!HasChoice)
      {
        _componentName.MakeSuggestionChoice();
      }

      if (componentName != null)
      {
        IComponentDescriptor descriptor = _repositoryHelper.GetComponentDescriptorByNameAndType(componentName, _mask);

        if (descriptor != null)
        {
          component = descriptor.GetComponent();
        }
      }
      return Task.FromResult(component);
    }
    protected override List<ComponentActionItem> GetComponentActions()
    {
      return new List<ComponentActionItem>();
    }
  }
}
