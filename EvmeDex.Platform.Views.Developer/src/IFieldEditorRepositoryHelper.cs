/*
 * Contract for the field editor's access to a component repository. It adds linkable dialog and
 * script edit context support to lookups of component descriptors by name, type mask and value
 * type. It also covers name conflict checks, dialog creation and lookup, variable-to-dialog links,
 * selection variable option sources, format and multiple-select queries, undo grouping, and change
 * events.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// An interface for accessing the functionalities of FieldEditorRepositoryHelper in an abstract fashion.
    /// </summary>
    public interface IFieldEditorRepositoryHelper : ILinkableDialogsRepositoryHelper,
        IScriptEditContextFactory
    {
        #region Methods and Properties

        IComponentDescriptor GetComponentDescriptor(string name);

        Task RemoveLinkedVariables(List<string> varList);

        Dialog CreateOrUpdateDialog(string name);

        bool DoesComponentNameAlreadyExist(string name);

        /// <summary>
        /// Conflict checks return a flag paired with a CompType or ValType. compTypes is a params
        /// array, so callers can list several types inline.
        /// </summary>
        Tuple<bool, CompType> DoesNameConflictWithOtherComponentType(string name, params CompType[] compTypes);

        Tuple<bool, ValType> DoesNameConflictWithOtherComputationValueType(string name, ValType valueType);

        Dialog FindDialog(string name);

        IQueryResult<IComponentDescriptor> GetComponentDescriptorsByType(CompMask typeMask, string sortBy);

        IQueryResult<IComponentDescriptor> GetComponentDescriptorsByTypeAndValueType(CompMask typeMask, ValueMask valueMask, string sortBy);

        IComponentDescriptor GetComponentDescriptorByNameAndType(string name, CompMask typeMask);

        IComponentDescriptor GetComponentDescriptorByNameAndType(string name, CompType compType);

        Task<bool> SetVariableLinkedDialogAsync(string varName, string dlgName);

        IComponentDescriptor GetVariableLinkedDialog(string dialogItemName);

        string GetSelectionVariableOptionSource(string selectionVariableName);
        bool SetSelectionVariableOptionSource(string selectionVariableName, string optionSourceName);

        /// <summary>
        /// The undo group comes back as IDisposable, so a using block can scope it; msg is optional
        /// and defaults to null.
        /// </summary>
        IDisposable GetUndoGroup(string msg = null);

        string GetDefFormat(string name);

        bool IsMultipleSelect(string name);

        bool IsRepositoryWritable();

        Component FindComponent(string name, CompMask mask);

        event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged;
        event EventHandler Changed;

        #endregion
    }
}
