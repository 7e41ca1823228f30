/*
 * Contract for the view model behind a component list. It covers filters, sorting, a type mask,
 * the current selection, error text, a message box request, and Prism DelegateCommands for copy,
 * cut, paste, delete, edit, rename, duplicate and create. Parallel lists and Has flags describe
 * which new component, dialog element, format and variable types can be created, and Show flags
 * drive the create buttons and the script panel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Commands;
using EvmeDex.Platform.Views.Triggers;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IComponentsViewModel
    {
        ObservableCollection<ComponentFilter> AvailableComponentFilters { get; }
        Component Component { get; set; }
        List<MenuItem> ContextMenuItems { get; set; }
        DelegateCommand CopyComponentsCommand { get; }
        /// <summary>
        /// CreateComponentCommand takes an object argument, unlike the other edit commands, which
        /// take none.
        /// </summary>
        DelegateCommand<object> CreateComponentCommand { get; }
        string CreateComponentTooltip { get; }
        DelegateCommand CutComponentsCommand { get; }
        DelegateCommand DeleteComponentsCommand { get; }
        /// <summary>
        /// The double-click command receives a non-generic IList rather than typed descriptors.
        /// </summary>
        DelegateCommand<System.Collections.IList> DoubleClickComponentCommand { get; }
        DelegateCommand EditComponentsCommand { get; }
        string ErrorText { get; }
        bool HasErrorText { get; }
        bool HasNewComponentTypes { get; }
        bool HasNewDialogElementTypes { get; }
        bool HasNewFormatTypes { get; }
        bool HasNewVariableTypes { get; }
        bool IsReadOnly { get; }
        bool IsSelectionEmpty { get; }
        MessageBoxRequest MessageBoxRequest { get; }
        object NewComponentType { get; }
        List<CompType> NewComponentTypes { get; }
        List<DialogItemType> NewDialogElementTypes { get; }
        List<CompType> NewFormatTypes { get; }
        List<DialogItemType> NewVariableTypes { get; }
        DelegateCommand PasteComponentsCommand { get; }
        DelegateCommand RenameComponentsCommand { get; }
        DelegateCommand DuplicateComponentsCommand { get; }
        /// <summary>
        /// SelectedItem is settable and singular, while SelectedItems is read-only and typed as
        /// IEnumerable.
        /// </summary>
        IComponentDescriptorEx SelectedItem { get; set; }
        System.Collections.Generic.IEnumerable<IComponentDescriptorEx> SelectedItems { get; }
        bool ShowCreateComponentsButton { get; }
        bool ShowCreateComponentsPopupButton { get; }
        bool ShowingScriptPanel { get; set; }
        bool SortAscending { get; set; }
        string SortOptionToolTip { get; set; }
        string TypeMask { get; set; }
        string TypeMaskToolTip { get; }

        void Dispose();
    }
}
