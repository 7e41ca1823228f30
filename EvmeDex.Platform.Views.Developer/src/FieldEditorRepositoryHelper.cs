/*
 * Gives the field editor access to the editor's component context: component lookups and queries,
 * dialog lookup and creation, name-conflict checks, selection-variable option sources, undo groups
 * and script edit contexts. It relays the context's Changed and ComponentCollectionChanged events,
 * raising them again with itself as sender. Most members delegate straight to ComponentContext.
 * The rest check component types and turn missing or mismatched components into null, false,
 * tuples or exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using EvmeDex.Platform;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Res = EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources.FieldEditorLocResources;
using CompType = EvmeDex.Platform.Components.CompType;

namespace EvmeDex.Platform.Views.Developer
{
	public class FieldEditorRepositoryHelper : LinkableDialogsRepositoryHelper, IFieldEditorRepositoryHelper
	{
		public FieldEditorRepositoryHelper(IEditorComponentContext context, IEventAggregator eventAggregator)
			: base(context)
		{
			EventAggregator = eventAggregator;
			// The handlers re-raise the events with this helper as sender, so subscribers never
			// see the context directly.
			ComponentContext.Changed += (s, e) => RaiseChanged(e);
			_context.ComponentCollectionChanged += (s, e) => RaiseComponentCollectionChanged(e);
		}

		private IEventAggregator EventAggregator { get; }

		public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
		private void RaiseComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
		{
			ComponentCollectionChanged?.Invoke(this, e);
		}


		public event EventHandler Changed;
		private void RaiseChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}


		#region IFieldEditorRepositoryHelper members
		public IComponentDescriptor GetComponentDescriptor(string name)
		{
			return FieldEditorUtil.GetComponentDescriptor(name, ComponentContext);
		}

		public IQueryResult<IComponentDescriptor> GetComponentDescriptorsByType(CompMask typeMask, string sortBy)
		{
			return ComponentContext.QueryComponents(typeMask, new QueryConstraints<IComponentDescriptor>().SortBy(sortBy));
		}

		public IQueryResult<IComponentDescriptor> GetComponentDescriptorsByTypeAndValueType(CompMask typeMask, ValueMask valueMask, string sortBy)
		{
			return ComponentContext.QueryComponents(typeMask, valueMask, new QueryConstraints<IComponentDescriptor>().SortBy(sortBy));
		}

		/// <summary>
		/// The CompType is converted to its mask and the lookup goes through the mask overload.
		/// </summary>
		public IComponentDescriptor GetComponentDescriptorByNameAndType(string name, CompType compType)
		{
			var typeMask = Component.CompTypeToMask(compType);
			return GetComponentDescriptorByNameAndType(name, typeMask);
		}

		public IComponentDescriptor GetComponentDescriptorByNameAndType(string name, CompMask typeMask)
		{
			// A null or empty name returns null without querying the context.
			var component = !string.IsNullOrEmpty(name) ? ComponentContext.FindComponent(name, typeMask) : null;
			if (component == null)
			{
				// component not found
				return null;
			}
			return ComponentContext.GetDescriptor(component);
		}

		#endregion IFieldEditorRepositoryHelper members

		#region ILinkableDialogsRepositoryHelper members

		/// <summary>
		/// Removes, in place in the caller's list, every name that has a linked dialog, awaiting
		/// one lookup at a time. The index only advances when a name is kept, because RemoveAt
		/// shifts later items down. For ["a","b","c"] with a and b linked: index 0 removes a, index
		/// 0 removes b, index 0 keeps c, and the loop ends at index 1.
		/// </summary>
		public async Task RemoveLinkedVariables(List<string> varList)
		{
			// remove linked variables
			for (int varCount = 0; varCount < varList.Count;)
			{
				var varName = varList[varCount];
				var dlg = await ComponentContext.GetVariableLinkedDialogAsync(varName);
				if (dlg != null)
				{
					// the variable is linked, so remove it
					varList.RemoveAt(varCount);
				}
				else
				{
					// the variable is not linked => keep it
					++varCount;
				}
			}
		}

		/// <summary>
		/// Returns the existing dialog of this name or creates one. A name already used by another
		/// component type throws ComponentTypeException from the lookup.
		/// </summary>
		public Dialog CreateOrUpdateDialog(string name)
		{
			var linkDlg = FindComponentAndVerifyIsDialog(name);
			if (linkDlg == null)
			{
				string errorMsg;
				// The name is only validated when a new dialog has to be created.
				if (!Component.IsValidName(name, out errorMsg))
				{
					throw new Exception("Invalid name for the variable.\n\n" + errorMsg);
				}

				// create the dialog
				linkDlg = (Dialog)ComponentCollection.MakeComponent(name, CompType.variableListType);
				// A new dialog becomes visible to later lookups only once it is added to the
				// repository.
				ComponentContext.Repository.Add(linkDlg);
			}

			if (linkDlg == null)
			{
				throw new Exception("Problem to accessing dialog.");
			}

			return linkDlg;
		}

		public Dialog FindComponentAndVerifyIsDialog(string name)
		{
			var lookedUpComponent = ComponentContext.FindComponent(name);
			if (lookedUpComponent != null)
			{
				// A name taken by another component type is an error; the message names both the
				// found type and the required dialog type.
				if (lookedUpComponent.CompType != CompType.variableListType)
				{
					var errorMsg = s_resourceAccessor.GetLocalizedString("WrongComponentType");
					string compTypeText = ComponentDisplayInfo.CompTypeDataMap[lookedUpComponent.CompType].ItemName;
					string neededCompTypeText = ComponentDisplayInfo.CompTypeDataMap[CompType.variableListType].ItemName;
					throw new ComponentTypeException(string.Format(errorMsg, compTypeText, neededCompTypeText));
				}
				// Even with the right CompType, the as cast yields null if the component is not a
				// Dialog.
				return lookedUpComponent as Dialog;
			}
			return null;
		}

		/// <summary>
		/// Dialogs map to the dialog word and the seven listed variable types to the variable word;
		/// any other type gives an empty string.
		/// </summary>
		internal static string ComponentTypeTextFromCompType(CompType compType)
		{
			var retVal = string.Empty;
			switch (compType)
			{
				case CompType.variableListType:
					retVal = Res.DialogName;
					break;
				case CompType.textVarType:
				case CompType.multChoiceVarType:
				case CompType.singleSelectVarType:
				case CompType.listVarType:
				case CompType.trueFalseVarType:
				case CompType.multiSelectVarType:
				case CompType.numberVarType:
					retVal = Res.VariableName;
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Returns true with the existing type when a component of this name exists and its type is
		/// not in compTypes; otherwise false with lastType as a placeholder. For a name held by a
		/// text variable and compTypes {numberVarType}, the result is (true, textVarType). With no
		/// compTypes given, any existing component conflicts.
		/// </summary>
		public Tuple<bool, CompType> DoesNameConflictWithOtherComponentType(string name, params CompType[] compTypes)
		{
			    var conflictingComponent = ComponentContext.FindComponent(name);
				if ((conflictingComponent != null) && !compTypes.Any(type => conflictingComponent.CompType == type))
					return new Tuple<bool, CompType>(true, conflictingComponent.CompType);
				return new Tuple<bool, CompType>(false, CompType.lastType);
		}

		public bool DoesComponentNameAlreadyExist(string name)
		{
			return ComponentContext.FindComponent(name) != null;
		}

		public string GetDefFormat(string name)
		{
			// A missing component or one that is not a Variable gives an empty string.
			var result = ComponentContext.FindComponent(name) as Variable;
			if (result != null)
				return result.DefFormat;
			else
				return string.Empty;
		}

		public bool IsMultipleSelect(string name)
		{
			var result = ComponentContext.FindComponent(name) as MultipleChoiceVariable;
			// False when the name is missing, is not a MultipleChoiceVariable, or allows a single
			// selection only.
			return result != null && result.MultipleSelect;
		}

		public Dialog FindDialog(string name)
		{
			// Searches only dialog (variable-list) components.
			return ComponentContext.FindComponent(name, CompMask.M_VARIABLE_LIST) as Dialog;
		}

		public Task<bool> SetVariableLinkedDialogAsync(string varName, string dlgName)
		{
			return ComponentContext.SetVariableLinkedDialogAsync(varName, dlgName);
		}

		public IComponentDescriptor GetVariableLinkedDialog(string dialogItemName)
		{
			return ComponentContext.GetVariableLinkedDialog(dialogItemName);
		}

		#endregion ILinkableDialogsRepositoryHelper members

		public IComponentRepositoryContext Repository => ComponentContext;

		/// <summary>
		/// The repository is writable when the context is not read-only.
		/// </summary>
		public bool IsRepositoryWritable()
		{
			return !ComponentContext.IsReadOnly;
		}

		public IScriptEditContext CreateScriptEditContext(ValType resultValueType)
		{
			return new ScriptEditContext(ComponentContext.GetEditorContext(), resultValueType, EventAggregator);
		}

		public IDisposable GetUndoGroup(string msg = null)
		{
			// The returned object is IDisposable; callers dispose it to end the group.
			return ComponentContext.Repository.UndoGroup(msg);
		}

		public Tuple<bool, ValType> DoesNameConflictWithOtherComputationValueType(string name, ValType valueType)
		{
			// XOR clears the bit for valueType, so the query matches variables of every other
			// choice or computation value type; this assumes that bit is part of
			// allChoiceAndComputation (the value types ComponentDisplayInfo names).
			var allChoiceAndComputation = ValueMask.Text | ValueMask.Number | ValueMask.Date | ValueMask.TrueFalse | ValueMask.MultipleChoice | ValueMask.Record | ValueMask.Image |
				ValueMask.TextList | ValueMask.NumberList | ValueMask.DateList | ValueMask.TrueFalseList | ValueMask.RecordList;
			// For example, with Number as valueType the mask covers every listed type except
			// Number, so any text, date or list variable matches.
			var allComputationValuesExceptedValueTypeMask = allChoiceAndComputation ^ Value.ValueTypeToMask(valueType);
			var conflictingComponent = ComponentContext.QueryComponents(CompMask.M_ALL_VARIABLES, allComputationValuesExceptedValueTypeMask, null);
			if (conflictingComponent.Items.Any())
			{
				// Only the value type of the first matching variable is reported.
				return new Tuple<bool, ValType>(true, conflictingComponent.Items.First().ValueType);
			}
			else
			{
				return new Tuple<bool, ValType>(false, ValType.Undefined);
			}
		}

		public string GetSelectionVariableOptionSource(string selectionVariableName)
		{
			// Looks the name up among multiple-choice and single-select variables only.
			var comps = ComponentContext.QueryComponents(selectionVariableName, CompMask.M_MULT_CHOICE_VAR | CompMask.M_SINGLE_SELECT_VAR, null);
			// No match, whether shown by a reported TotalCount of zero or less or by an empty item
			// list, returns null.
			if ((comps.TotalCount.HasValue && comps.TotalCount <= 0) || comps.Items.Count() == 0)
			{
				return null;
			}
			var selVarComp = comps.Items.FirstOrDefault();
			if (selVarComp != null)
			{
				// The first match is resolved to its component; anything that is not a
				// SelectionVariable gives null.
				var selVar = selVarComp.GetComponent(true) as SelectionVariable;
				if (selVar != null)
				{
					return selVar.OptionSource;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same lookup as GetSelectionVariableOptionSource. It sets the option source on
		/// the first match and returns true, or returns false when no selection variable is found.
		/// </summary>
		public bool SetSelectionVariableOptionSource(string selectionVariableName, string optionSourceName)
		{

			var comps = ComponentContext.QueryComponents(selectionVariableName, CompMask.M_MULT_CHOICE_VAR | CompMask.M_SINGLE_SELECT_VAR, null);

			if ((comps.TotalCount.HasValue && comps.TotalCount <= 0) || comps.Items.Count() == 0)
			{
				return false;
			}
			var selVarComp = comps.Items.FirstOrDefault();
			if (selVarComp != null)
			{
				var selVar = selVarComp.GetComponent(true) as SelectionVariable;
				if (selVar != null)
				{
					selVar.OptionSource = optionSourceName;
					return true;
				}
			}
			return false;
		}

		public Component FindComponent(string name, CompMask mask)
		{
			return ComponentContext.FindComponent(name, mask);
		}

		/// <summary>
		/// Shared by all instances; supplies the localized WrongComponentType message.
		/// </summary>
		protected static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");
	}
}
