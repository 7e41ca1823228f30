/*
 * Presents the components of a repository as a filterable, sortable, checkable list, with commands
 * to create, edit, rename, duplicate, cut, copy, paste and delete them. The constructor turns the
 * shared mask table built by the static constructor into this instance's filter list and label
 * lookup. It then starts BuildListAsync, which wraps ItemList in a ListCollectionView whose sort
 * comes from the item comparer and whose filter is ListFilter. Repository changes arrive through
 * the event aggregator and flow through RefreshComponentList into RefreshListAsync, which brings
 * ItemList into line with a repository query. While that runs, _isComponentListUpdateEnabled is
 * cleared so that UpdateList does nothing. When Component is a dialog, the filter also hides the
 * dialog itself, its variables and its relatives, and the nested ComponentDescriptorEx wrappers
 * report check changes back so the selection count and command states stay current.
 */
using EvmeDex.Platform.Utility.Collections;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using EvmeDex.Platform.Collections;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.Views.Common.Converters;
using System.Globalization;
using System.Runtime.CompilerServices;
using EvmeDex.Platform.Answers;
using Component = EvmeDex.Platform.Components.Component;
using Dialog = EvmeDex.Platform.Components.Dialog;
using ComponentsViewResources = EvmeDex.Platform.Views.Common.LocalResources.ComponentsViewResources;

namespace EvmeDex.Platform.Views.Developer;

public class ComponentsViewModel : MultiSelectableList<IComponentDescriptorEx>, IComponentsViewModel
{
    /// <summary>
    /// Looks up filter labels and tooltips by key; a tooltip key is always the label key with
    /// toolTipPostfix appended, e.g. "AllVariables" and "AllVariables_ToolTip".
    /// </summary>
    private static readonly ResourceAccessor s_resourceAccessor = new("EvmeDex.Platform.Views.Common", "ComponentsViewResources");
    private static readonly string toolTipPostfix = "_ToolTip";
    /// <summary>
    /// The component being edited, or null for a plain repository list; when it is a Dialog,
    /// filtering, the filter choices and the script-panel behaviour all change.
    /// </summary>
    private Component _component = null;
    private IComponentDescriptorEx _selectedItem = null;
    /// <summary>
    /// Cached count of checked items, recomputed by UpdateSelectedCountList and read by the
    /// CanExecute checks for edit and copy.
    /// </summary>
    private int _totalSelectedCount = 0;
    public bool IsDragDropEnabled { get; set; } = true;
    private bool _isLoading = false;
    /// <summary>
    /// Gate for UpdateList: while false, view refreshes and property notifications are skipped, so
    /// a bulk sync of ItemList does not refilter after every single add or remove.
    /// </summary>
    private bool _isComponentListUpdateEnabled = false;
    private string _errorText = null;
    /// <summary>
    /// Shared mask-to-filter table filled once by the static constructor; its insertion order is
    /// the order in which the filters are offered, and each instance copies it into _compMasks.
    /// </summary>
    private static readonly OrderedDictionary<CompMask, ComponentFilter> s_compMasks = new OrderedDictionary<CompMask, ComponentFilter>();
    /// <summary>
    /// Holds the current filter as a string (a localized label or a raw key), which
    /// DictCompMaskToString turns back into a mask; this one is used outside script mode.
    /// </summary>
    private string _componentTypeMask;
    /// <summary>
    /// Filter string used instead of _componentTypeMask while the script panel is shown for a
    /// Dialog; it starts as, and resets to, the "Variables in dialog" label.
    /// </summary>
    private string _componentTypeMask_Script;
    /// <summary>
    /// Name recorded by ComponentCreated and consumed once by CreateComponent to select the new
    /// item after the list refresh.
    /// </summary>
    private string _lastCreatedComponentName;
    /// <summary>
    /// Kept in a field so UpdateSelectedCountList can collapse the Duplicate entry when the
    /// selection cannot be duplicated.
    /// </summary>
    private MenuItem _duplicateMenuItem;
    private readonly IComponentManagementService _componentManagementService;
    private IClipboardManager _clipboardManager;
    /// <summary>
    /// Per-instance copy of s_compMasks, so that a Multiple Choice filter can be added for this
    /// repository alone without touching the shared table.
    /// </summary>
    private readonly OrderedDictionary<CompMask, ComponentFilter> _compMasks;
    /// <summary>
    /// Pseudo-filter with no mask behind it and no entry in DictCompMaskToString; code recognizes
    /// it only by comparing TypeMask with its Mask string, and only dialog lists offer it.
    /// </summary>
    private static readonly ComponentFilter s_availableComponentsFilter = new(s_resourceAccessor.GetLocalizedString("AvailableComponents_Text"), s_resourceAccessor.GetLocalizedString("AvailableComponents_Text" + toolTipPostfix), 0);
    /// <summary>
    /// Pseudo-filter that, like the one above, has no mask; it is offered only while the script
    /// panel is shown for a Dialog and keeps just the variables already in that dialog.
    /// </summary>
    private static readonly ComponentFilter s_variablesInDialogFilter = new(s_resourceAccessor.GetLocalizedString("VariablesInDialog_Text"), s_resourceAccessor.GetLocalizedString("VariablesInDialog_Text" + toolTipPostfix), 2);

    /// <summary>
    /// Starts as all common components without static text; the static constructor then ORs in
    /// record, fixed-table, date, computed and true/false bits.
    /// </summary>
    private static readonly CompMask s_simpleAllCommonComponents =
        CompMask.M_ALL_COMMON_COMPONENTS & ~CompMask.M_STATIC_TEXT_VAR;

    /// <summary>
    /// Starts as the basic variable kinds; the static constructor adds record, date, computed and
    /// true/false bits.
    /// </summary>
    private static readonly CompMask s_simpleAllVariables =
        CompMask.M_TEXT_VAR | CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_NUMBER_VAR |
        CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR;

    /// <summary>
    /// These bits are subtracted from every repository query and from every mask tested in
    /// ListFilter, so components of these kinds never reach ItemList.
    /// </summary>
    private static readonly CompMask s_allSupplementalComponents = CompMask.M_STATIC_TEXT_VAR | CompMask.M_MULT_CHOICE_FORMAT;

    /// <summary>
    /// Each ID serves twice: as a resource key for its label and, unlocalized, as a second key in
    /// DictCompMaskToString.
    /// </summary>
    private static readonly string s_simpleAllCommonComponentsID = "AllCommonComponents";
    private static readonly string s_simpleAllVariablesID = "AllVariables";
    private static readonly string s_allSupplementalComponentsID = "SupplementalComponents";

    /// <summary>
    /// Builds the shared filter table in display order. The two settings read here only decide
    /// whether the Multiple Choice, Record and Multiple Choice Format entries are offered; the mask
    /// bits added to the combined masks do not depend on them.
    /// </summary>
    static ComponentsViewModel()
    {
        // Read once per process here, whereas NewVariableTypes and NewFormatTypes read the same
        // settings again on every access.
        bool useMultiChoice = Util.GetHDRegBool("Internal", "Use MC variables", false);
        bool useRecordVariables = Util.GetHDRegBool("Internal", "Use record variables", false);

        // Added whatever the record setting says; only the separate Record filter entry below
        // depends on it.
        s_simpleAllCommonComponents |= CompMask.M_RECORD_VAR;
        s_simpleAllVariables |= CompMask.M_RECORD_VAR;
        s_simpleAllCommonComponents |= CompMask.M_FIXEDTABLE;
        s_simpleAllCommonComponents |= CompMask.M_DATE_VAR;
        s_simpleAllCommonComponents |= CompMask.M_COMPUTED_VAR;
        s_simpleAllCommonComponents |= CompMask.M_TRUE_FALSE_VAR;

        s_simpleAllVariables |= CompMask.M_DATE_VAR;
        s_simpleAllVariables |= CompMask.M_COMPUTED_VAR;
        s_simpleAllVariables |= CompMask.M_TRUE_FALSE_VAR;

        // The two combined filters come first, then one entry per variable kind; the order of
        // these Add calls is the order seen by the user.
        s_compMasks.Add(s_simpleAllCommonComponents, new ComponentFilter(s_resourceAccessor.GetLocalizedString(s_simpleAllCommonComponentsID), s_resourceAccessor.GetLocalizedString(s_simpleAllCommonComponentsID + toolTipPostfix), 0));
        s_compMasks.Add(s_simpleAllVariables, new ComponentFilter(s_resourceAccessor.GetLocalizedString(s_simpleAllVariablesID), s_resourceAccessor.GetLocalizedString(s_simpleAllVariablesID + toolTipPostfix), 1));
        s_compMasks.Add(CompMask.M_TEXT_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_TEXT_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_TEXT_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_SINGLE_SELECT_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_SINGLE_SELECT_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_SINGLE_SELECT_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_MULTI_SELECT_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_MULTI_SELECT_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_MULTI_SELECT_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_NUMBER_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_NUMBER_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_NUMBER_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_TABLE_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_TABLE_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_TABLE_VAR.ToString() + toolTipPostfix), 2));
        
        // Multiple Choice is offered here only when the setting is on; the instance constructor
        // can still add it per repository when such variables exist.
        if (useMultiChoice)
        {
            s_compMasks.Add(CompMask.M_MULT_CHOICE_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_VAR.ToString() + toolTipPostfix), 2));
        }

        if (useRecordVariables)
        {
            s_compMasks.Add(CompMask.M_RECORD_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_RECORD_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_RECORD_VAR.ToString() + toolTipPostfix), 2));
        }

        s_compMasks.Add(CompMask.M_DATE_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_DATE_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_DATE_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_COMPUTED_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_COMPUTED_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_COMPUTED_VAR.ToString() + toolTipPostfix), 2));
        s_compMasks.Add(CompMask.M_TRUE_FALSE_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_TRUE_FALSE_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_TRUE_FALSE_VAR.ToString() + toolTipPostfix), 2));

        // The label key for this mask is a fixed literal instead of the mask's ToString(); the
        // instance constructor uses the same literal, and the two must stay in step.
        const string M_VARIABLE_LIST = "M_VARIABLE_LIST";
        s_compMasks.Add(CompMask.M_VARIABLE_LIST, new ComponentFilter(s_resourceAccessor.GetLocalizedString(M_VARIABLE_LIST), s_resourceAccessor.GetLocalizedString(M_VARIABLE_LIST + toolTipPostfix), 1));

        s_compMasks.Add(CompMask.M_EXPRESSION, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_EXPRESSION.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_EXPRESSION.ToString() + toolTipPostfix), 1));
        // Another fixed literal key; DictCompMaskToString still uses mask.ToString() for this
        // mask, so both strings have to lead to the same resource.
        s_compMasks.Add(CompMask.M_FIXEDTABLE, new ComponentFilter(s_resourceAccessor.GetLocalizedString("M_FIXEDTABLE"), s_resourceAccessor.GetLocalizedString("M_FIXEDTABLE" + toolTipPostfix), 1));
        // The supplemental group is added to the table, but the instance constructor exposes it
        // only when no Component is being edited.
        s_compMasks.Add(s_allSupplementalComponents, new ComponentFilter(s_resourceAccessor.GetLocalizedString(s_allSupplementalComponentsID), s_resourceAccessor.GetLocalizedString(s_allSupplementalComponentsID + toolTipPostfix), 0));
        s_compMasks.Add(CompMask.M_STATIC_TEXT_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_STATIC_TEXT_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_STATIC_TEXT_VAR.ToString() + toolTipPostfix), 1));
        if (useMultiChoice)
        {
            s_compMasks.Add(CompMask.M_MULT_CHOICE_FORMAT, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_FORMAT.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_FORMAT.ToString() + toolTipPostfix), 1));
        }
    }

    /// <summary>
    /// Index of i.e. "Available Components"
    /// </summary>
    private int _availableComponentsIndex = 1;

    /// <summary>
    /// Components related to the edited dialog, rebuilt on each RefreshListAsync for a Dialog;
    /// ListFilter hides them, and RefreshListAsync(string) also refreshes when one of them changes.
    /// </summary>
    private List<IComponentDescriptor> Relatives { get; } = new List<IComponentDescriptor>();

    /// <summary>
    /// Only the repository context is checked for null. Commands are created before the Component
    /// setter and the filter loop run, and BuildListAsync comes last because it needs
    /// DictCompMaskToString, the comparer and the filter to be ready.
    /// </summary>
    public ComponentsViewModel(IComponentRepositoryContext componentRepositoryContext, IComponentTranslationService componentTranslationService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, ISchedulerProvider schedulerProvider, IClipboardManager clipboardManager, Component component = null) : base(eventAggregator, schedulerProvider)
    {
        if (componentRepositoryContext == null)
        {
            throw new ArgumentNullException(nameof(componentRepositoryContext));
        }

        _componentManagementService = componentManagementService;

        _clipboardManager = clipboardManager;

        // Each command pairs an action with a CanExecute method; commands that take no parameter
        // are re-queried through UpdateSelectedCountList and the Reset branch of the
        // collection-changed handler.
        DoubleClickComponentCommand = new DelegateCommand<IList>(DoubleClickComponent, CanDoubleClickComponent);
        CreateComponentCommand = new DelegateCommand<object>(CreateComponent, CanCreateComponent);
        EditComponentsCommand = new DelegateCommand(EditComponents, CanEditComponents);
        RenameComponentsCommand = new DelegateCommand(RenameComponents, CanRenameComponents);
        DuplicateComponentsCommand = new DelegateCommand(DuplicateComponents, CanDuplicateComponents);
        CutComponentsCommand = new DelegateCommand(CutComponents, CanCutComponents);
        CopyComponentsCommand = new DelegateCommand(CopyComponents, CanCopyComponents);
        PasteComponentsCommand = new DelegateCommand(PasteComponents, CanPasteComponents);
        DeleteComponentsCommand = new DelegateCommand(DeleteComponentsAsync, CanDeleteComponents);
        MessageBoxRequest = new MessageBoxRequest();

        ComponentRepositoryContext = componentRepositoryContext;
        ComponentTranslationService = componentTranslationService;

        // Subscribes before the list is built, so creations, collection changes and sort changes
        // published during loading are still received.
        SubscribeToEvents();

        // The comparer must exist before BuildListAsync assigns it as the view's CustomSort.
        _itemComparer = new ComponentDescriptorExComparer();

        SortAscending = true;
        SortOption = SortOption.Name;

        _showingScriptPanel = false;

        // Initial filter for non-dialog lists; a dialog list switches to Available Components
        // further down.
        _componentTypeMask = s_resourceAccessor.GetLocalizedString(CompMask.M_ALL_COMMON_COMPONENTS.ToString());
        _componentTypeMaskToolTip = s_resourceAccessor.GetLocalizedString(CompMask.M_ALL_COMMON_COMPONENTS.ToString() + toolTipPostfix);

        // Visibility here is only the starting value; UpdateSelectedCountList sets it on every
        // selection change.
        _duplicateMenuItem = new MenuItem(MenuItemType.Duplicate, DuplicateComponentsCommand, new Uri("/EvmeDex.Platform.Views.Developer;component/ComponentStudio/Images/DuplicateComponent16.png", UriKind.Relative)) { Visibility = Visibility.Visible };

        // The order of entries here is the order in which the context menu shows them.
        ContextMenuItems = new List<MenuItem>
        {
            new(MenuItemType.Edit, EditComponentsCommand, new Uri("/EvmeDex.Platform.Views.Developer;component/ComponentStudio/Images/EditComponent16.png", UriKind.Relative)),
            new(MenuItemType.Rename, RenameComponentsCommand, new Uri("/EvmeDex.Platform.Views.Developer;component/ComponentStudio/Images/rename.png", UriKind.Relative)),
            _duplicateMenuItem,
            new(MenuItemType.Cut, CutComponentsCommand, new Uri("/EvmeDex.Platform.Views;component/Images/Cut16.png", UriKind.Relative)),
            new(MenuItemType.Copy, CopyComponentsCommand, new Uri("/EvmeDex.Platform.Views;component/Images/Copy16.png", UriKind.Relative)),
            new(MenuItemType.Paste, PasteComponentsCommand, new Uri("/EvmeDex.Platform.Views;component/Images/Paste16.png", UriKind.Relative)),
            new(MenuItemType.Delete, DeleteComponentsCommand, new Uri("/EvmeDex.Platform.Views.Developer;component/ComponentStudio/Images/remove.png", UriKind.Relative))
        };

        // Assigned through the setter so that a variable-list component subscribes to
        // DialogContentsChangedEvent; this must happen before the loop below, which tests
        // Component.
        Component = component;

        _compMasks = new OrderedDictionary<CompMask, ComponentFilter>();

        // One query decides whether this repository already holds Multiple Choice variables; if it
        // does and the shared table lacks that filter, the filter is placed right after Table,
        // e.g. Text, Single, Multi, Number, Table, Multiple Choice, Date...
        bool hasMultiChoiceComponents = ComponentRepositoryContext.QueryComponents(CompMask.M_MULT_CHOICE_VAR).Items.Any();
        bool contains_s_compMasks_HasMultiChoice = s_compMasks.ContainsKey(CompMask.M_MULT_CHOICE_VAR);

        foreach (var kvp in s_compMasks)
        {
            _compMasks.Add(kvp.Key, kvp.Value);
            if (kvp.Key == CompMask.M_TABLE_VAR && hasMultiChoiceComponents)
            {
                if (!contains_s_compMasks_HasMultiChoice)
                {
                    _compMasks.Add(CompMask.M_MULT_CHOICE_VAR, new ComponentFilter(s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_VAR.ToString()), s_resourceAccessor.GetLocalizedString(CompMask.M_MULT_CHOICE_VAR.ToString() + toolTipPostfix), 2));
                }
            }
        }

        // Maps both the localized label and the raw key of each offered mask, so TypeMask can hold
        // either form; masks not added here are not offered as filters at all.
        DictCompMaskToString = new Dictionary<string, CompMask>();
        var availableComponentFilters = new List<ComponentFilter>();
        foreach (var mask in _compMasks.Keys)
        {
            // The combined masks are matched first, so they are always offered and use their ID
            // strings rather than mask.ToString().
            if (mask == s_simpleAllCommonComponents)
            {
                DictCompMaskToString.Add(s_resourceAccessor.GetLocalizedString(s_simpleAllCommonComponentsID), mask);
                DictCompMaskToString.Add(s_simpleAllCommonComponentsID, mask);
                availableComponentFilters.Add(_compMasks[mask]);
            }
            else if (mask == s_simpleAllVariables)
            {
                DictCompMaskToString.Add(s_resourceAccessor.GetLocalizedString(s_simpleAllVariablesID), mask);
                DictCompMaskToString.Add(s_simpleAllVariablesID, mask);
                availableComponentFilters.Add(_compMasks[mask]);
            }
            else if (Component == null && mask == s_allSupplementalComponents)
            {
                DictCompMaskToString.Add(s_resourceAccessor.GetLocalizedString(s_allSupplementalComponentsID), mask);
                DictCompMaskToString.Add(s_allSupplementalComponentsID, mask);
                availableComponentFilters.Add(_compMasks[mask]);
            }
            else if (Component == null || ((mask & CompMask.M_ALL_FORMATS) == 0 && (mask & CompMask.M_MULT_CHOICE_FORMAT) == 0))
            {
                // Keeps the same literal key as the static constructor; for other masks the enum
                // name is both the raw key and the resource key.
                var maskString = mask == CompMask.M_VARIABLE_LIST ? "M_VARIABLE_LIST" : mask.ToString();

                DictCompMaskToString.Add(s_resourceAccessor.GetLocalizedString(maskString), mask);
                DictCompMaskToString.Add(maskString, mask);

                availableComponentFilters.Add(_compMasks[mask]);
            }
        }

        // Dialog lists get Available Components as the second entry, after the first combined
        // filter, and start with it selected.
        if (Component != null && Component is EvmeDex.Platform.Components.Dialog)
        {
            availableComponentFilters.Insert(_availableComponentsIndex, s_availableComponentsFilter);
            _componentTypeMask = s_availableComponentsFilter.Mask;
            _componentTypeMaskToolTip = s_availableComponentsFilter.ToolTip;
        }
        // The script-mode filter always starts at "Variables in dialog", whether or not the
        // component is a Dialog.
        _componentTypeMask_Script = s_variablesInDialogFilter.Mask;

        FormatTypesSeparatorLabel = ComponentsViewResources.OtherComponents;

        AvailableComponentFilters = new ObservableCollection<ComponentFilter>(availableComponentFilters);

        // The list starts in single-selection mode, which also makes DoubleClickComponentCommand
        // executable.
        AllowMultipleSelection = false;

        // Invoke asynchrounous method to get the component descriptors in the background
        BuildListAsync();
    }

    /// <summary>
    /// The owner of this view model performs the actual creation; CreateComponent raises this
    /// synchronously before it refreshes the list.
    /// </summary>
    public event CreateComponentHandler CreateComponentHandler;
    private void OnCreateComponent(EvmeDex.Platform.Views.Common.EventArgs.AddComponentEventArg e)
    {
        if (CreateComponentHandler != null)
        {
            CreateComponentHandler(this, e);
        }
    }

    /// <summary>
    /// Logs the exception and shows an error box. The exception text goes into the {0} placeholder
    /// of errorMessageFormat; WCF faults contribute the server-side type and message instead of the
    /// client-side wrapper text.
    /// </summary>
    private void DisplayOperationErrorMessage(string errorMessageFormat, Exception ex)
    {
        string exceptionMessage;

        if (ex is FaultException<ExceptionDetail> faultException) // If the exception is a fault exception, use more specific error information including class type and full exception details from the server
        {
            Logger.Log.FaultException(faultException.Detail.Type, faultException.Detail.Message, faultException.Detail.StackTrace);
            exceptionMessage = "Exception type: " + faultException.Detail.Type + "\nError message: " + faultException.Detail.Message;
        }
        else // Otherwise, use the generic message from the exception
        {
            Logger.Log.Exception(ex);
            exceptionMessage = ex.Message;
        }

        // The error is shown through MessageBoxRequest, so whatever handles that request decides
        // how it is displayed.
        MessageBoxRequest.Raise(new MessageBoxRequestContext(
            text: string.Format(errorMessageFormat, exceptionMessage),
            caption: ComponentManagerViewResources.ApplicationName)
        {
            Button = MessageBoxButton.OK,
            Image = MessageBoxImage.Error
        });
    }

    #region Edit Components

    /// <summary>
    /// Unlike the other commands, this one ignores IsReadOnly, so components can be opened from a
    /// read-only repository; it does require a context that is not disposed.
    /// </summary>
    private bool CanEditComponents()
    {
        return ComponentRepositoryContext != null &&
               !ComponentRepositoryContext.IsDisposed &&
               TotalSelectedCount > 0;
    }

    private void EditComponents()
    {
        // Publishes every checked item, not only SelectedItem.
        EventAggregator.PublishEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(SelectedItems);
    }
     
    #endregion

    #region Rename Components

    /// <summary>
    /// Every checked item must be writable; new-item descriptors without a repository descriptor
    /// count as ReadWrite.
    /// </summary>
    private bool CanRenameComponents()
    {
        return IsReadOnly == false &&
               SelectedItems.Any() &&
               SelectedItems.All(cd => cd.AccessMode == AccessMode.ReadWrite);
    }

    private void RenameComponents()
    {
        EventAggregator.PublishEvent<RenameComponentsEvent, RenameComponentsEventParam>(new RenameComponentsEventParam(SelectedItems));
    } 
    #endregion

    #region Duplicate Components

    /// <summary>
    /// One image variable anywhere in the selection disables duplication for the whole selection;
    /// the same check hides the Duplicate menu entry.
    /// </summary>
    private bool CanDuplicateComponents()
    {
        return IsReadOnly == false &&
                SelectedItems.Any() &&
                !SelectedItems.Any(cd => cd.DialogItemType == DialogItemType.ImageVariable);
    }

    private void DuplicateComponents()
    {
        EventAggregator.PublishEvent<DuplicateComponentsEvent, IEnumerable<IComponentDescriptor>>(SelectedItems);
    }

    #endregion

    #region Cut Components

    private bool CanCutComponents()
    {
        // Even if no components are writable, display the Cut option.
        // We don't want users to think Cut is not possible to begin with.
        // After they use it, they'll understand they don't have permissions
        // for the selected components.
        return CanDeleteComponents();
    }

    /// <summary>
    /// Copies all selected components to the clipboard and then deletes the selected components.
    /// </summary> 
    private void CutComponents()
    {
        // Checks the delete rules again, because a cut that could not delete would leave only a
        // copy behind.
        if (!CanCutComponents())
        {
            return;
        }

        // CopyComponents takes its snapshots before its first await, but the rest of the copy may
        // finish after DeleteComponentsAsync has already started.
        CopyComponents();
        DeleteComponentsAsync();
    }
    #endregion

    #region Copy components

    /// <summary>
    /// Needs a writable repository and at least one checked item; the items themselves may be
    /// read-only.
    /// </summary>
    private bool CanCopyComponents()
    {
        return IsReadOnly == false && TotalSelectedCount > 0;
    }

    /// <summary>
    /// Adds comp and, recursively, every component its translation refers to. The set both removes
    /// duplicates and ends cycles, and the dialog linked to comp is skipped. For example, copying
    /// variable A that refers to B and to its owning dialog D yields {A, B, B's own references},
    /// without D.
    /// </summary>
    void AddCompRefs(HashSet<Component> compSet, TranslatedComponents tcs, Component comp)
    {
        if (!compSet.Contains(comp))
        {
            compSet.Add(comp);
            // With no translation results, or none for this name, only comp itself is added and
            // nothing beyond it is followed.
            if (tcs != null && tcs.Components.TryGetValue(comp.Name, out var tc))
            {
                if (tc != null)
                {
                    var dlg = tcs.ComponentContext.FindLinkedDialog(comp);
                    foreach (var cr in tc.ComponentRefs)
                    {
                        var compRef = cr.Target;
                        if (!ReferenceEquals(compRef, dlg))
                        {
                            AddCompRefs(compSet, tcs, compRef);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// async void, so every failure must be caught here; errors are logged and shown rather than
    /// thrown to the command.
    /// </summary>
    private async void CopyComponents()
    {
        if (!CanCopyComponents())
        {
            return;
        }

        try
        {
            // Each checked descriptor is loaded, attached to its collection, and snapshotted
            // before anything is awaited, so later list changes do not alter what gets copied.
            var components = SelectedItems.Select(cd => cd.GetComponent(true)).Select(c => c.Snapshot()).ToList();
            if (components.Count == 0)
            {
                return;
            }

            var componentSet = new HashSet<Component>();
            TranslatedComponents tcs = null;
            // Without a translation service or a tracker, tcs stays null and only the selected
            // components themselves are copied.
            var tracker = ComponentTranslationService?.GetComponentTracker(ComponentRepositoryContext);
            if (tracker != null)
            {
                // Waits for the tracker's background translation so the reference walk sees
                // current references.
                tcs = await tracker.BackgroundWork;
            }
            foreach (var component in components)
            {
                AddCompRefs(componentSet, tcs, component);
            }

            ComponentClipboard.CopyToClipboard(componentSet, _clipboardManager);

            // Paste depends on the clipboard contents, so it is re-evaluated now that components
            // are on it.
            PasteComponentsCommand.RaiseCanExecuteChanged();
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);

            DisplayOperationErrorMessage(LocalResources.ComponentManagerViewResources.CopyComponentsError, e);
        }
    }
    #endregion

    #region Paste components

    /// <summary>
    /// Requires a writable repository and clipboard data that ComponentClipboard recognizes as
    /// components.
    /// </summary>
    private bool CanPasteComponents()
    {
        return IsReadOnly == false &&
               ComponentClipboard.ContainsComponents(_clipboardManager);
    }

    /// <summary>
    /// Pastes all components on the clipboard into this component repository, overwriting existing components as we go.
    /// </summary> 
    private void PasteComponents()
    {
        if (!CanPasteComponents())
        {
            return;
        }

        var components = ComponentClipboard.CopyFromClipboard(_clipboardManager);

        PasteComponents(components);
    }


    /// <summary>
    /// Sorts each clipboard component by name into one of four cases: new names are added; names
    /// that exist with identical XML are skipped; names that exist in this context's own file with
    /// different XML need confirmation; names whose existing copy lives in another file are added
    /// without asking.
    /// </summary>
    private void PasteComponents(IEnumerable<Component> components)
    {
        try
        {
            var componentsToAdd = new List<Component>();
            var readOnlyExistingToReplace = new List<Component>();
            var existingToReplace = new List<Component>();
            Component existingCmp;
            bool cancelled = false;

            // Get list of components to add and existing ones to replace
            foreach (Component component in components)
            {
                // See if component to add already exists
                existingCmp = ComponentRepositoryContext.FindComponent(component.Name);
                // Existence is decided by name alone; the type is not compared here.
                if (existingCmp != null)
                {
                    // Compare components. If not equal, prompt 
                    if (ComponentXmlSerializer.ToXml(component) != ComponentXmlSerializer.ToXml(existingCmp))
                    {
                        // The existing component's file path is compared with the context's own
                        // path through Util.EqualFilePath rather than plain string equality.
                        if (Util.EqualFilePath(this.ComponentRepositoryContext.FilePath, ComponentRepositoryContext.GetFilePath(existingCmp)))
                        {
                            readOnlyExistingToReplace.Add(component);
                        }
                        else
                        {
                            componentsToAdd.Add(component);
                        }
                    }
                }
                else
                {
                    // No exisiting component, add to list
                    componentsToAdd.Add(component);
                }
            }

            // Confirm replacement of readonly existing components
            for (int i = 0; i < readOnlyExistingToReplace.Count && !cancelled; i++)
            {
                existingCmp = readOnlyExistingToReplace[i];
                // Yes queues the replacement and No skips it; Cancel ends the prompts and, through
                // the check below, drops every pending add as well. Any other result is treated
                // like No.
                switch (AskYesNoCancel(string.Format(LocalResources.ComponentManagerViewResources.ReplaceComponentPrompt, existingCmp.Name)))
                {
                    case System.Windows.MessageBoxResult.Yes:
                        existingToReplace.Add(existingCmp);
                        break;
                    case System.Windows.MessageBoxResult.No:
                        break;
                    case System.Windows.MessageBoxResult.Cancel:
                        cancelled = true;
                        break;
                }
            }

            // Cancel at a prompt stops the whole paste.
            if (cancelled)
            {
                return;
            }

            // Do we have anything to do?
            var componentCount = componentsToAdd.Count + existingToReplace.Count;
            // All adds and replacements form one undo step; only when more than one component is
            // involved does it get a label, e.g. 3 changes format the label with 3, while 0 or 1
            // passes null.
            using (ComponentRepositoryContext.Repository.UndoGroup(componentCount > 1
                ? string.Format(s_resourceAccessor.GetLocalizedString("MultipleComponentsWereModified"), componentCount)
                : null))
            {
                foreach (Component component in componentsToAdd)
                {
                    // Add
                    ComponentRepositoryContext.Repository.Add(component);
                }
                // The existing entry is removed by name before the clipboard version is added in
                // its place.
                foreach (Component component in existingToReplace)
                {
                    // Replace
                    ComponentRepositoryContext.Repository.Remove(component.Name);
                    ComponentRepositoryContext.Repository.Add(component);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);

            DisplayOperationErrorMessage(LocalResources.ComponentManagerViewResources.PasteComponentsError, e);
        }
    }

    /// <summary>
    /// Raises the request and then reads context.Result, so it depends on the MessageBoxRequest
    /// handler setting Result before Raise returns; being virtual, a subclass can supply the answer
    /// without showing a box.
    /// </summary>
    protected virtual MessageBoxResult AskYesNoCancel(string msg)
    {
        MessageBoxRequestContext context = new MessageBoxRequestContext(
                            text: msg,
                            caption: ComponentManagerViewResources.ApplicationName)
        {
            Button = MessageBoxButton.YesNoCancel,
            Image = MessageBoxImage.Exclamation
        };
        MessageBoxRequest.Raise(context);
        return context.Result;
    }
    #endregion

    #region Delete Components

    /// <summary>
    /// Every checked item must be ReadWrite; Cut reuses this rule unchanged.
    /// </summary>
    private bool CanDeleteComponents()
    {
        return IsReadOnly == false &&
               SelectedItems.Any() &&
               SelectedItems.All(cd => cd.AccessMode == AccessMode.ReadWrite);
    }
    /// <summary>
    /// async void wrapper: errors from gathering references or opening the prompt are logged and
    /// shown here.
    /// </summary>
    private async void DeleteComponentsAsync()
    {
        try
        {
            await RaiseDeleteComponentsRequestAsync(ComponentRepositoryContext.Repository, this);
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);

            DisplayOperationErrorMessage(LocalResources.ComponentManagerViewResources.DeleteComponentsError, e);
        }
    }

    /// <summary>
    /// Gathers references to the selected components, shows a confirmation dialog, and removes the
    /// confirmed components inside one undo group. It returns quietly when there is no translation
    /// service.
    /// </summary>
    public static async Task RaiseDeleteComponentsRequestAsync(IComponentRepository repository, ComponentsViewModel vm)
    {
        // SelectedItems is a lazy query over ItemList, so each enumeration below reflects the
        // check states at that moment.
        var descriptors = vm.SelectedItems;
        var componentTranslationService = vm.ComponentTranslationService;

        if (componentTranslationService == null)
        {
            return;
        }

        // One reference request per selected component, run together and awaited as a batch
        // through Task.WhenAll.
        var getReferencesTasks = descriptors.Select(cmp => componentTranslationService.GetUpToDateComponentReferencesAsync(cmp.FilePath, cmp.Name));

        // Flatten list of lists
        var references = (await Task.WhenAll(getReferencesTasks))
            .SelectMany(ob => ob)
            .TrimAndSort()
            .Where(rf => rf is not ComponentToComponentReference || !descriptors.Any(cmp => cmp.Name == (rf as ComponentToComponentReference).ComponentName && cmp.Type == (rf as ComponentToComponentReference).ComponentType))
            .Distinct()
            .ToList();

        // Show more information in delete prompt when deleting a single component
        var deleteInteractionContext = new DeleteComponentsInteractionRequest(ComponentManagerViewResources.DeleteComponents, descriptors, references);

        // Use Prism's DialogService if available, otherwise use custom impl.
        IDialogService dialogService = ContainerLocator.Current is null ? WordAddInDialogServiceSingleton.Instance : ContainerLocator.Current.Resolve<IDialogService>();

        // The removal happens in the callback and only if the interaction context reports
        // Confirmed; the descriptors removed are those held by the context.
        dialogService.ShowNotification("DeleteComponentsView", deleteInteractionContext, result =>
        {
            if (deleteInteractionContext.Confirmed)
            {
                var deleteCount = deleteInteractionContext.ComponentDescriptors.Count();
                // Same labeling rule as paste: a label only when more than one component is
                // deleted.
                using (repository.UndoGroup(deleteCount > 1
                    ? string.Format(s_resourceAccessor.GetLocalizedString("MultipleComponentsWereModified"), deleteCount)
                    : null))
                {
                    // ToList is required here because we are potentially removing multiple items from the Source collection, which causes
                    // a "Collection was modified" error when shown in the ViewModel via ListCollectionView.
                    foreach (var descriptor in deleteInteractionContext.ComponentDescriptors.ToList())
                    {
                        // Compared by reference with the wrapper currently in SelectedItem.
                        if (vm.SelectedItem == descriptor)
                            vm.SelectedItem = null; // This must be done because removing the descriptor below does not trigger a SelectedItemChanged event causing an app crash

                        // Removal goes to the repository by name; ItemList itself is not edited
                        // here.
                        repository.Remove(descriptor.Name);
                    }
                }
            }
        });
    }
    #endregion

    #region Common

    /// <summary>
    /// True without a context. A disposed context yields false here, which is why CanEditComponents
    /// checks IsDisposed separately.
    /// </summary>
    public bool IsReadOnly => ComponentRepositoryContext == null || (!ComponentRepositoryContext.IsDisposed && ComponentRepositoryContext.IsReadOnly);

    public bool IsSelectionEmpty => TotalSelectedCount == 0;

    /// <summary>
    /// Keeps only the name of the latest created component, or null when the event carries no
    /// component.
    /// </summary>
    private void ComponentCreated(EvmeDex.Platform.Views.Common.EventArgs.ComponentCreatedEventArg obj)
    {
        _lastCreatedComponentName = obj.Component?.Name;
    }

    public MessageBoxRequest MessageBoxRequest { get; private set; }
    #endregion

    #region Events

    public DelegateCommand<IList> DoubleClickComponentCommand { get; private set; }
    public DelegateCommand EditComponentsCommand { get; private set; }
    public DelegateCommand RenameComponentsCommand { get; private set; }
    public DelegateCommand DuplicateComponentsCommand { get; private set; }
    public DelegateCommand CutComponentsCommand { get; private set; }
    public DelegateCommand CopyComponentsCommand { get; private set; }
    public DelegateCommand PasteComponentsCommand { get; private set; }
    public DelegateCommand DeleteComponentsCommand { get; private set; }

    public DelegateCommand<object> CreateComponentCommand { get; private set; }
    /// <summary>
    /// Subscribes to DialogContentsChangedEvent only while the component is a variable list, and
    /// unsubscribes the old component's handler first. Switching from a variable list to a dialog
    /// therefore leaves no subscription.
    /// </summary>
    public Component Component
    {
        get => _component;
        set
        {
            if (_component != value)
            {
                if (_component != null && _component.CompType == CompType.variableListType)
                {
                    EventAggregator.UnSubscribeFromEvent<DialogContentsChangedEvent, string>(RefreshListAsync);
                }

                _component = value;

                if (_component != null && _component.CompType == CompType.variableListType)
                {
                    EventAggregator.SubscribeToEvent<DialogContentsChangedEvent, string>(RefreshListAsync);
                }

                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Separate from the checked state that defines SelectedItems; the SelectedItems notification
    /// is raised too so bindings to it re-read the list.
    /// </summary>
    public IComponentDescriptorEx SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (value != _selectedItem)
            {
                _selectedItem = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SelectedItems));
            }
        }
    }

    /// <summary>
    /// Script mode applies only when both the script panel is shown and Component is a Dialog; in
    /// every other case the normal filter string is returned.
    /// </summary>
    public string TypeMask
    {
        get
        {
            return ShowingScriptPanel && Component is EvmeDex.Platform.Components.Dialog ?
              _componentTypeMask_Script : _componentTypeMask;
        }
        // After either branch, the setter always raises a change notification and calls
        // UpdateList, even when the value did not change.
        set
        {
            // If showingScriptPanel and editComponent is a dialog (_componentTypeMask_Script)
            if (ShowingScriptPanel && Component is EvmeDex.Platform.Components.Dialog)
            {
                if (value != _componentTypeMask_Script)
                {
                    // In script mode, null resets to "Variables in dialog" and its tooltip; a
                    // value unknown to DictCompMaskToString is stored but keeps the old tooltip.
                    if (value == null)
                    {
                        _componentTypeMask_Script = s_variablesInDialogFilter.Mask;
                        TypeMaskToolTip = s_variablesInDialogFilter.ToolTip;
                    }
                    else
                    {
                        _componentTypeMask_Script = value;
                        if (DictCompMaskToString.ContainsKey(_componentTypeMask_Script))
                        {
                            TypeMaskToolTip = _compMasks[DictCompMaskToString[_componentTypeMask_Script]].ToolTip;
                        }
                    }
                }
            }
            else
            {
                // Outside script mode null is ignored, and strings with no mask behind them, such
                // as the Available Components label, keep the previous tooltip.
                if (value != _componentTypeMask && value != null)
                {
                    _componentTypeMask = value;
                    if (DictCompMaskToString.ContainsKey(_componentTypeMask))
                    {
                        TypeMaskToolTip = _compMasks[DictCompMaskToString[_componentTypeMask]].ToolTip;
                        // Compared with the localized SupplementalComponents label only, not with
                        // its raw key.
                        if (_componentTypeMask ==
                            ComponentsViewResources.SupplementalComponents)
                        {
                            FormatTypesSeparatorLabel = ComponentsViewResources.OtherComponents;
                        }
                    }
                }
            }

            RaisePropertyChanged();
            UpdateList();
        }
    }

    private string _componentTypeMaskToolTip;
    /// <summary>
    /// Raises a change notification even when the value is unchanged.
    /// </summary>
    public string TypeMaskToolTip
    {
        get => _componentTypeMaskToolTip;
        private set
        {
            if (value != _componentTypeMaskToolTip)
            {
                _componentTypeMaskToolTip = value;
            }

            RaisePropertyChanged();
        }
    }

    private string _createFormatTypesSeparatorLabel;
    public string FormatTypesSeparatorLabel
    {
        get => _createFormatTypesSeparatorLabel;
        set => SetProperty(ref _createFormatTypesSeparatorLabel, value);
    }
    public ObservableCollection<ComponentFilter> AvailableComponentFilters { get; }

    /// <summary>
    /// Exactly one creatable type shows a plain create button; more than one shows the popup
    /// instead. Counts of 1+0+0+0 give the button, and 4+1+0+0 give the popup.
    /// </summary>
    public bool ShowCreateComponentsButton => NewVariableTypes.Count + NewComponentTypes.Count + NewDialogElementTypes.Count + NewFormatTypes.Count == 1;

    public virtual bool ShowCreateComponentsPopupButton => NewVariableTypes.Count + NewComponentTypes.Count + NewDialogElementTypes.Count + NewFormatTypes.Count > 1;

    /// <summary>
    /// Used when exactly one type can be created. Variable types win over component types, then
    /// dialog elements, then formats.
    /// </summary>
    public object NewComponentType
    {
        get
        {
            #pragma warning disable CS8603
            if (NewVariableTypes.Count > 0)
                return NewVariableTypes.FirstOrDefault<DialogItemType>();
            if (NewComponentTypes.Count > 0)
                return NewComponentTypes.FirstOrDefault<CompType>();
            if (NewDialogElementTypes.Count > 0)
                return NewDialogElementTypes.FirstOrDefault<DialogItemType>();

            return NewFormatTypes.FirstOrDefault<CompType>();
            #pragma warning restore
        }
    }

    /// <summary>
    /// With exactly one creatable type, the tooltip names that type; with several, it names
    /// variables or dialog elements when only that group has entries; otherwise it is the generic
    /// create text.
    /// </summary>
    public string CreateComponentTooltip
    {
        get 
        {
            string tooltipForSpecificComponent = null;

            if (NewVariableTypes.Count+NewComponentTypes.Count+NewDialogElementTypes.Count+NewFormatTypes.Count == 1)
            {
                if (NewComponentType is DialogItemType itemType)
                {
                    // Dialog item types get their tooltip from the same converter that the view
                    // uses.
                    return (string)new DialogItemTypeToCreateTooltipConverter().Convert(itemType, typeof(string), true, CultureInfo.CurrentCulture);
                }

                if (NewComponentType is CompType compType)
                {
                    if(ComponentDisplayInfo.CompTypeDataMap.ContainsKey(compType))
                    {
                        tooltipForSpecificComponent = ComponentDisplayInfo.CompTypeDataMap[compType].ItemName;
                    }
                }
            }
            else
            {
                if(NewVariableTypes.Count > 0 && NewComponentTypes.Count+NewDialogElementTypes.Count+NewFormatTypes.Count == 0)
                {
                    return ComponentsViewResources.CreateNewVariable;
                }
                if (NewDialogElementTypes.Count > 0 && NewComponentTypes.Count + NewVariableTypes.Count+ NewFormatTypes.Count == 0)
                {
                    return ComponentsViewResources.CreateNewDialogElement;
                }
            }

            if (!string.IsNullOrWhiteSpace(tooltipForSpecificComponent))
            {
                return string.Format(ComponentsViewResources.CreateNewSpecificComponent, tooltipForSpecificComponent);
            }

            return ComponentsViewResources.CreateNewComponent;
        }
    }

    /// <summary>
    /// Toggling the panel changes which filter string TypeMask returns, adds or removes the
    /// "Variables in dialog" filter for a Dialog, refreshes the view, and then recomputes every
    /// item's linked status.
    /// </summary>
    private bool _showingScriptPanel;
    public bool ShowingScriptPanel
    {
        get { return _showingScriptPanel; }
        set
        {
            if (value != _showingScriptPanel)
            {
                _showingScriptPanel = value;

                if (Component != null && Component is EvmeDex.Platform.Components.Dialog)
                {
                    if (_showingScriptPanel)
                    {
                        // Inserted at the fourth position, after the two combined filters and
                        // Available Components.
                        AvailableComponentFilters.Insert(3, s_variablesInDialogFilter);
                    }
                    else
                    {
                        AvailableComponentFilters.Remove(s_variablesInDialogFilter);
                    }

                    RaisePropertyChanged(nameof(AvailableComponentFilters));
                }

                RaisePropertyChanged(nameof(TypeMask));

                UpdateList();
                RaisePropertyChanged(nameof(ShowingScriptPanel));
                ShowingScriptPanelUpdateListOnChange();
            }
        }
    }

    /// <summary>
    /// Recomputes IsLinkedToAnotherDialog for all items at once. UpdateList is disabled while this
    /// runs so that each item's property change does not refresh the view.
    /// </summary>
    private async void ShowingScriptPanelUpdateListOnChange()
    {
        try
        {
            _isComponentListUpdateEnabled = false;

            await Task.WhenAll(ItemList.Select(async d => await d.InitializeLinkedStatusAsync(ShowingScriptPanel)));

            _isComponentListUpdateEnabled = true;
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);
        }
    }

    /// <summary>
    /// Publishes the comparer's settings so other lists subscribed to ComponentSortChangedEvent can
    /// follow; this instance is subscribed as well and receives its own event.
    /// </summary>
    protected override void RaiseItemSortChangedEvent()
    {
        EventAggregator.PublishEvent<ComponentSortChangedEvent, EvmeDex.Platform.Views.Developer.Common.EventArgs.SortChangedEventArgs>(
            new EvmeDex.Platform.Views.Developer.Common.EventArgs.SortChangedEventArgs(_itemComparer.SortOrder, _itemComparer.SortOption));
    }

    private string _sortOptionToolTip;
    public string SortOptionToolTip
    {
        get { return _sortOptionToolTip; }
        set { SetProperty(ref _sortOptionToolTip, value); }
    }

    private bool _allowMultipleSelection;
    /// <summary>
    /// Turning multi-selection off unchecks items hidden by the filter; double-click is allowed
    /// only in single-selection mode, so its command is re-queried.
    /// </summary>
    public override bool AllowMultipleSelection
    {
        get { return _allowMultipleSelection; }
        set
        {
            if (value != _allowMultipleSelection)
            {
                _allowMultipleSelection = value;
                if (!_allowMultipleSelection)
                {
                    UncheckAllNotVisible();
                }

                RaisePropertyChanged();
                DoubleClickComponentCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Only the comparer is updated; the view is not re-sorted here.
    /// </summary>
    private void ComponentSortChanged(Common.EventArgs.SortChangedEventArgs args)
    {
        if (args != null)
        {
            _itemComparer.SortOrder = args.SortOrder;
            _itemComparer.SortOption = args.SortOption;
        }
    }
    #endregion

    #region Properties

    public int TotalSelectedCount
    {
        get => _totalSelectedCount;
        set
        {
            if (value != _totalSelectedCount)
            {
                _totalSelectedCount = value;
                RaisePropertyChanged();
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                RaisePropertyChanged();
            }
        }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Creates ItemList and its view before the first await, so both exist by the time the
    /// constructor returns; the first fill then continues asynchronously.
    /// </summary>
    private async void BuildListAsync()
    {
        IsLoading = true;
        _isComponentListUpdateEnabled = true;
        // The key of each item is the item itself, compared by
        // ComponentDescriptorEqualityComparer. This lets RefreshListAsync look up a plain
        // repository descriptor against its ComponentDescriptorEx wrapper by type and name.
        ItemList = new ObservableKeyedCollection<IComponentDescriptor, IComponentDescriptorEx>(
            (v) => v,
            new ComponentDescriptorEqualityComparer());
        // ItemList is still empty here, so the count is always 0.
        _totalSelectedCount = ItemList.Count(t => t.IsChecked == true);

        var listCollectionView = new ListCollectionView(ItemList)
        {
            CustomSort = _itemComparer,
            Filter = ListFilter
        };

        ItemListView = listCollectionView;

        await RefreshListAsync();

        // After the first fill the first visible item becomes current.
        ItemListView.MoveCurrentToFirst();

        IsLoading = false;
    }

    /// <summary>
    /// Carries the current item across a refresh, including a rename, which arrives as Remove then
    /// Add. For example, when checked "Foo" is renamed to "Bar", the Remove records "Foo"; the Add
    /// finds the rename entry whose old name is "Foo" and reads NewName "Bar"; after the refresh
    /// "Bar" is checked and made current.
    /// </summary>
    internal async Task RefreshComponentList(ComponentCollectionChangedEventArgs e)
    {
        IsLoading = true;

        var currentDescriptor = CurrentItem;
        string newName = null!;

        switch (e.Action)
        {
            case ComponentCollectionChangedAction.Add:
                // Only rename entries for components that were checked when removed are
                // considered, and the first match wins.
                newName = _componentManagementService.RenameDataList.Where((rd) => _removedCheckedItems.Contains(rd.Component.Name, StringComparer.InvariantCulture))
                    .FirstOrDefault()?.NewName!;
                break;
            case ComponentCollectionChangedAction.Remove:
                // Only a checked item is remembered; unchecked removals leave no trace.
                var removedItem = ItemList.Where(d => d.Name == e.Item.Name).FirstOrDefault();
                var isChecked = removedItem?.IsChecked;
                if (isChecked == true)
                {
                    _removedCheckedItems.Add(e.Item.Name);
                }
                break;
            case ComponentCollectionChangedAction.Update:
                var item = ItemList.Where(d => d.Name == e.Item.Name).FirstOrDefault();
                // The value type of select and computed variables is re-read from the repository,
                // because the wrapper only stores the value type it was created with.
                if (e.Item is SingleSelectVariable || e.Item is MultiSelectVariable || e.Item is ComputedVariable)
                {
                    var cvm = item as ComponentDescriptorEx;
                    if (cvm is not null)
                    {
                        // The value type is queried again from the repository. When the
                        // select and computed query finds nothing, ValType.None is set.
                        var descriptor = ComponentRepositoryContext.QueryComponents(e.Item.Name, CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_COMPUTED_VAR).Items.FirstOrDefault(d => d.Name == e.Item.Name);
                        cvm.ValueType = descriptor is not null ? descriptor.ValueType : ValType.None;
                    }
                }
                else if (e.Item is FixedTable)
                {
                    // A fixed-table update re-reads the value type of every single- and
                    // multi-select item in the list.
                    foreach (var tableItem in ItemList.Where(d => d.Type == CompType.multiSelectVarType || d.Type == CompType.singleSelectVarType))
                    {
                        var tv = tableItem as ComponentDescriptorEx;

                        if (tv is not null)
                        {
                            var descriptor = ComponentRepositoryContext.QueryComponents(tableItem.Name, CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_COMPUTED_VAR).Items.FirstOrDefault(d => d.Name == tableItem.Name);
                            tv.ValueType = descriptor is not null ? descriptor.ValueType : ValType.None;
                        }
                    }
                }
                break;
        }

        // Refresh the list and re-select the selected item or an existing descriptor
        await RefreshListAsync();

        if (!string.IsNullOrEmpty(newName))
        {
            currentDescriptor = ItemListView.SourceCollection.Cast<IComponentDescriptorEx>().FirstOrDefault(d => d.Name.Equals(newName, StringComparison.InvariantCulture));
        }

        // The restored item is checked again and made current; with nothing to restore, the first
        // visible item becomes current.
        if (currentDescriptor is not null)
        {
            currentDescriptor.IsChecked = true;
            ItemListView.MoveCurrentTo(currentDescriptor);
        }
        else
        {
            ItemListView.MoveCurrentToFirst();
        }

        // Remembered names are cleared after every Add, whether or not a rename matched.
        if (e.Action == ComponentCollectionChangedAction.Add)
        {
            _removedCheckedItems.Clear();
        }

        IsLoading = false;
    }

    private List<string> _removedCheckedItems = new();

    #endregion

    /// <summary>
    /// Set between OnSelectedItemsUpdating and OnSelectedItemsUpdated, so a bulk change of checks
    /// by the view causes one recount at the end rather than one per item.
    /// </summary>
    private bool _isSelectedItemsUpdating = false;

    public void OnSelectedItemsUpdating()
    {
        _isSelectedItemsUpdating = true;
    }

    public void OnSelectedItemsUpdated()
    {
        _isSelectedItemsUpdating = false;
        UpdateSelectedCountList();
    }

    /// <summary>
    /// Called by every descriptor whose IsChecked changes; it updates the count, the Duplicate
    /// entry's visibility and the enabled state of the selection commands.
    /// </summary>
    internal void UpdateSelectedCountList()
    {
        if (!_isSelectedItemsUpdating)
        {
            TotalSelectedCount = SelectedItems.Count();
            _duplicateMenuItem.Visibility = CanDuplicateComponents() ? Visibility.Visible : Visibility.Collapsed;
            // The context menu's entries ask their commands again for the new selection.
            EditComponentsCommand.RaiseCanExecuteChanged();
            RenameComponentsCommand.RaiseCanExecuteChanged();
            DuplicateComponentsCommand.RaiseCanExecuteChanged();
            CutComponentsCommand.RaiseCanExecuteChanged();
            CopyComponentsCommand.RaiseCanExecuteChanged();
            DeleteComponentsCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Publishes the selection for the main list and keeps CurrentItem on an ItemList entry with
    /// the same name.
    /// </summary>
    protected override void OnItemSelected(IComponentDescriptorEx newlySelectedDescriptor)
    {
        if (newlySelectedDescriptor is not null)
        {
            // Prevent stack overflow by raising event only when the selection changes on the component list
            if (IsMainComponentsList)
            {
                // Compared with the base class's _previousSelectedItem by name, which is cleared
                // before publishing.
                if (newlySelectedDescriptor.Name != _previousSelectedItem?.Name)
                {
                    _previousSelectedItem = null;
                    EventAggregator.PublishEvent<ComponentSelectedEvent, IComponentDescriptor>(newlySelectedDescriptor);
                }
            }

            // Matching is by name only; when no item has that name, CurrentItem stays as it was.
            if (CurrentItem == null || newlySelectedDescriptor.Name != CurrentItem.Name)
            {
                // Search ItemList for the descriptor
                var foundOk = ItemList.FirstOrDefault(tvm => tvm.Name == newlySelectedDescriptor.Name);

                if (foundOk != null)
                {
                    CurrentItem = foundOk;
                }
            }
        }
    }

    #region Filter

    /// <summary>
    /// An item passes when its type is in the current filter's mask, its name contains the search
    /// text, and, for a Dialog, the dialog rules below allow it. A string that DictCompMaskToString
    /// does not know falls back to all components; supplemental bits are always removed.
    /// </summary>
    protected override bool ListFilter(object item)
    {
        if (item is not IComponentDescriptorEx descriptor)
        {
            return false;
        }

        var compFlag = DictCompMaskToString.ContainsKey(TypeMask) ? DictCompMaskToString[TypeMask] & ~s_allSupplementalComponents : CompMask.M_ALL_COMPONENTS & ~s_allSupplementalComponents;

        // The type test is skipped under Available Components, which performs its own test below.
        if (!Component.IsComponentFlagSet(compFlag, descriptor.Type) && TypeMask != s_availableComponentsFilter.Mask)
        {
            return false;
        }

        // Case-insensitive substring match: the search "date" keeps "DueDate".
        if (!String.IsNullOrEmpty(IncrementalSearchText) && descriptor.Name.IndexOf(IncrementalSearchText, StringComparison.OrdinalIgnoreCase) < 0)
        {
            return false;
        }

        // Each dialog branch returns its own verdict. A filter string with no branch here, such as
        // an unknown one, lets the item through.
        if (Component is EvmeDex.Platform.Components.Dialog editedDialog)
        {
            if (DictCompMaskToString.ContainsKey(TypeMask))
            {
                // When showing script panel
                if (ShowingScriptPanel)
                {
                    // In script mode, every item that passed the type and search tests is shown.
                    return true;
                }
                else // Show dialog variables
                {
                    // Otherwise a mask filter hides the dialog itself, its own variables and its
                    // relatives; static text stays visible.
                    return
                        descriptor.Name != editedDialog.Name &&
                        (descriptor.Type == CompType.staticTextType ||
                         (!editedDialog.HasVariable(descriptor.Name) && !Relatives.Contains(descriptor)));
                }
            }
            else if (TypeMask == s_availableComponentsFilter.Mask)  // Available Components
            {
                bool isNotEditedDialog = descriptor.Name != editedDialog.Name;
                bool matchesCompFlag = Component.IsComponentFlagSet(compFlag, descriptor.Type);
                bool isDialogElement = descriptor.Type == CompType.staticTextType;
                bool variableNotInDlg = !editedDialog.HasVariable(descriptor.Name);
                bool notInRelatives = !Relatives.Contains(descriptor);
                bool isNotExcludedInnerComponent = isDialogElement || (variableNotInDlg && notInRelatives);
                // Same exclusions as the mask branch, with the type test against the fallback mask
                // applied here.
                return isNotEditedDialog && matchesCompFlag && isNotExcludedInnerComponent;
            }
            else if (TypeMask == s_variablesInDialogFilter.Mask)  // Variables in dialog
            {
                // Only the variables that the edited dialog already holds are shown.
                return editedDialog.HasVariable(descriptor.Name);
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Skipped while a sync or relink is running. Otherwise it refilters and resorts the view,
    /// unchecks hidden items in single-selection mode, and notifies every property derived from the
    /// filter.
    /// </summary>
    public override void UpdateList()
    {
        // Don't need to hold up the UI if the update is already in progress from list refresh.
        if (_isComponentListUpdateEnabled)
        {
            ItemListView.Refresh();

            if (!AllowMultipleSelection)
            {
                UncheckAllNotVisible();
            }

            RaisePropertyChanged(nameof(NewVariableTypes));
            RaisePropertyChanged(nameof(NewComponentTypes));
            RaisePropertyChanged(nameof(NewDialogElementTypes));
            RaisePropertyChanged(nameof(NewFormatTypes));
            RaisePropertyChanged(nameof(HasNewComponentTypes));
            RaisePropertyChanged(nameof(HasNewVariableTypes));
            RaisePropertyChanged(nameof(HasNewDialogElementTypes));
            RaisePropertyChanged(nameof(HasNewFormatTypes));
            RaisePropertyChanged(nameof(ShowCreateComponentsButton));
            RaisePropertyChanged(nameof(ShowCreateComponentsPopupButton));
            RaisePropertyChanged(nameof(NewComponentType));
            RaisePropertyChanged(nameof(CreateComponentTooltip));
        }
    }

    #region Public Properties
    /// <summary>
    /// The context menu items to display for list items.
    /// </summary>
    public List<MenuItem> ContextMenuItems { get; set; }
    #endregion

    #region Private Properties
    internal IComponentRepositoryContext ComponentRepositoryContext { get; }
    private IComponentTranslationService ComponentTranslationService { get; }
    /// <summary>
    /// Keyed by filter string (label or raw key); built once in the constructor and never changed
    /// afterwards.
    /// </summary>
    private Dictionary<string, CompMask> DictCompMaskToString { get; }
    #endregion

    #region Private Methods

    /// <summary>
    /// Handler for DialogContentsChangedEvent: it refreshes only when the named dialog is Component
    /// or one of its relatives. An empty name or a missing Component is thrown and then logged.
    /// </summary>
    private async void RefreshListAsync(string dialogName)
    {
        try
        {
            if (string.IsNullOrEmpty(dialogName))
            {
                throw new ArgumentNullException(nameof(dialogName));
            }
            if (Component == null)
            {
                throw new ArgumentNullException(nameof(Component));
            }

            if (Component.Name == dialogName || Relatives.Any(d => d.Name == dialogName))
            {
                await RefreshListAsync();
            }
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);
        }
    }

    /// <summary>
    /// Brings ItemList in line with the repository: items no longer present are removed, new ones
    /// are wrapped and added, and items still present keep their wrapper objects, so their checks
    /// survive. Afterwards the relatives of a Dialog are rebuilt and the view is refreshed once.
    /// </summary>
    private async Task RefreshListAsync()
    {
        if (ItemList == null)
        {
            return;
        }

        if (ComponentRepositoryContext == null)
        {
            return;
        }

        try
        {
            _isComponentListUpdateEnabled = false;

            // The query excludes supplemental kinds, and the HashSet compares by type and name, so
            // a wrapper and a plain descriptor with the same type and name count as equal.
            var descriptors = new HashSet<IComponentDescriptor>(
                ComponentRepositoryContext.QueryComponents(CompMask.M_ALL_COMPONENTS & ~s_allSupplementalComponents).Items,
                new ComponentDescriptorEqualityComparer());

            // ToList takes a copy first, because removing items while enumerating ItemList itself
            // would fail.
            foreach (var d in ItemList.Where(d => !descriptors.Contains(d)).ToList())
            {
                ItemList.Remove(d);
            }

            var itemList = ItemList as ObservableKeyedCollection<IComponentDescriptor, IComponentDescriptorEx>;
            // Wrappers are created together through Task.WhenAll; if any creation throws, none of
            // them is added in this pass and the error is logged below.
            foreach (var d in await Task.WhenAll(descriptors.Where(v => !itemList.Contains(v)).Select(CreateDescriptorAsync)))
            {
                ItemList.Add(d);
            }

            if (Component is EvmeDex.Platform.Components.Dialog)
            {
                // Use helper method to generate the list of relative components
                Relatives.Clear();
                // Relatives are computed from ItemList after the sync, so they only ever contain
                // listed items.
                var relativeComponents = new ComponentRelativesService(ComponentRepositoryContext).GetDialogRelativeComponents((Dialog)Component, ItemList);
                Relatives.AddRange(relativeComponents);
            }

            // Must be set before UpdateList, which does nothing while the flag is false; the
            // finally block restores the flag when the sync fails.
            _isComponentListUpdateEnabled = true;
            UpdateList();
        }
        catch (Exception e)
        {
            Logger.Log.Exception(e);
        }
        finally
        {
            _isComponentListUpdateEnabled = true;
        }
    }

    private async Task<ComponentDescriptorEx> CreateDescriptorAsync(IComponentDescriptor v)
    {
        return await ComponentDescriptorEx.CreateAsync(this, v);
    }

    /// <summary>
    /// Lower-cases both parts before placing them in the template, e.g. "ascending" and "name".
    /// </summary>
    protected override void UpdateSortButtonToolTip()
    {
        var sort = SortOption == SortOption.Name ?
            ComponentsViewResources.ByName : ComponentsViewResources.ByType;
        var order = SortAscending ?
            ComponentsViewResources.Ascending : ComponentsViewResources.Descending;

        SortOptionToolTip =
            string.Format(ComponentsViewResources.SortOptionsToolTipTemplate,
                order.ToLower(),
                sort.ToLower());
    }
    #endregion

    #region Event handling
    /// <summary>
    /// Exits when this handler is no longer subscribed, so an event still in delivery after
    /// unsubscribing is ignored.
    /// </summary>
    private async void ComponentsViewModel_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
    {
        if (!EventAggregator.GetEvent<ComponentCollectionChangedEvent>().Contains(ComponentsViewModel_ComponentCollectionChanged))
            return;

        try
        {
            // Refreshes for every action except Update and Property. An Update refreshes only for
            // another dialog while a Dialog is being edited, or for a single-select, multi-select
            // or fixed-table item; Property never refreshes.
            if (((e.Action != ComponentCollectionChangedAction.Update && e.Action != ComponentCollectionChangedAction.Property) ||
                (e.Action == ComponentCollectionChangedAction.Update && ((Component is EvmeDex.Platform.Components.Dialog && e.Item is EvmeDex.Platform.Components.Dialog && Component != e.Item) || (e.Item.CompType == CompType.singleSelectVarType || e.Item.CompType == CompType.multiSelectVarType || e.Item.CompType == CompType.fixedTableType))))
                )
            {
                await RefreshComponentList(e);
            }

            // Update the enabled status of commands
            switch (e.Action)
            {
                // A Reset can change whether the repository is writable, so every command and
                // IsReadOnly are re-evaluated.
                case ComponentCollectionChangedAction.Reset:
                    CreateComponentCommand.RaiseCanExecuteChanged();
                    EditComponentsCommand.RaiseCanExecuteChanged();
                    RenameComponentsCommand.RaiseCanExecuteChanged();
                    DuplicateComponentsCommand.RaiseCanExecuteChanged();
                    CutComponentsCommand.RaiseCanExecuteChanged();
                    CopyComponentsCommand.RaiseCanExecuteChanged();
                    PasteComponentsCommand.RaiseCanExecuteChanged();
                    DeleteComponentsCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(nameof(IsReadOnly));
                    break;
            }
        }
        catch (Exception exception)
        {
            Logger.Log.Exception(exception);
        }
    }
    #endregion

    /// <summary>
    /// Lazy query of the checked wrappers; empty when ItemList is null, for example after Dispose.
    /// </summary>
    public IEnumerable<IComponentDescriptorEx> SelectedItems => ItemList?
                .Where(t => t.IsChecked == true) ?? Enumerable.Empty<IComponentDescriptorEx>();


    #region Double-Click Component

    /// <summary>
    /// The list argument is not used; only the selection mode matters.
    /// </summary>
    private bool CanDoubleClickComponent(IList arg)
    {
        return !AllowMultipleSelection;
    }

    /// <summary>
    /// Publishes the double-clicked items as they are, cast to descriptors.
    /// </summary>
    private void DoubleClickComponent(IList items)
    {
        if (items != null)
        {
            EventAggregator.PublishEvent<OpenComponentsEvent, IEnumerable<IComponentDescriptor>>(items.Cast<IComponentDescriptor>());
        }
    }

    /// <summary>
    /// Set by the owner; it enables selection publishing in OnItemSelected and requests opening a
    /// component after it is created.
    /// </summary>
    public bool IsMainComponentsList { get; set; }
    #endregion

    #region Create Component
    private bool CanCreateComponent(object obj)
    {
        return IsReadOnly == false;
    }
    /// <summary>
    /// A null argument means the single creatable type, when there is exactly one; any object other
    /// than a CompType or DialogItemType is thrown and then logged. After the handler runs, the
    /// list is refreshed and the item named by the latest ComponentCreatedEvent is selected.
    /// </summary>
    private async void CreateComponent(object obj)
    {
        try
        {
            if (obj == null && NewVariableTypes.Count + NewComponentTypes.Count + NewDialogElementTypes.Count + NewFormatTypes.Count == 1)
            {
                obj = NewComponentType;
            }

            if (obj == null)
                return;

            if (!(obj is CompType) && !(obj is DialogItemType))
                throw new ArgumentException("Not expected type of object", nameof(obj));

            OnCreateComponent(new EvmeDex.Platform.Views.Common.EventArgs.AddComponentEventArg { Type = obj, AutoOpen = IsMainComponentsList });

            // When the current filter string has no mask and is not Available Components, the
            // filter is switched to the label that maps to M_ALL_COMMON_COMPONENTS; if no label
            // does, the key is null, which the setter ignores outside script mode.
            if (TypeMask != s_availableComponentsFilter.Mask && !DictCompMaskToString.ContainsKey(TypeMask))
            {
                TypeMask = DictCompMaskToString.FirstOrDefault(kvp => kvp.Value == CompMask.M_ALL_COMMON_COMPONENTS).Key;
            }

            // ConfigureAwait(true) resumes on the UI thread, which the selection change below
            // needs.
            await RefreshListAsync().ConfigureAwait(true);

            if (!string.IsNullOrWhiteSpace(_lastCreatedComponentName))
            {
                // Becomes null when no item has that name, for example when the new item is hidden
                // by the query.
                SelectedItem = ItemList.Where(d => d.Name == _lastCreatedComponentName).FirstOrDefault();
                _lastCreatedComponentName = null;
            }

        }
        catch (Exception exception)
        {
            Logger.Log.Exception(exception);
        }
    }
    #endregion

    #region Available New Types
    public bool HasNewVariableTypes => NewVariableTypes.Count > 0;
    public bool HasNewComponentTypes => NewComponentTypes.Count > 0;
    public bool HasNewDialogElementTypes => NewDialogElementTypes.Count > 0;
    public bool HasNewFormatTypes => NewFormatTypes.Count > 0;
    #endregion

    #region Available New Types
    /// <summary>
    /// Derived from the current filter's mask on every read, or from M_ALL_COMPONENTS when the
    /// filter string has no mask, as with Available Components. Each test requires all bits of the
    /// variable kind's constant to be set.
    /// </summary>
    public List<DialogItemType> NewVariableTypes
    {
        get
        {
            var list = new List<DialogItemType>();
            var mask = DictCompMaskToString.ContainsKey(TypeMask) ? DictCompMaskToString[TypeMask] : CompMask.M_ALL_COMPONENTS;

            if ((mask & CompMask.M_TEXT_VAR) == CompMask.M_TEXT_VAR)
                list.Add(DialogItemType.TextVariable);

            if ((mask & CompMask.M_SINGLE_SELECT_VAR) == CompMask.M_SINGLE_SELECT_VAR)
                list.Add(DialogItemType.SingleSelectVariable);

            if ((mask & CompMask.M_MULTI_SELECT_VAR) == CompMask.M_MULTI_SELECT_VAR)
                list.Add(DialogItemType.MultiSelectVariable);

            if ((mask & CompMask.M_NUMBER_VAR) == CompMask.M_NUMBER_VAR)
                list.Add(DialogItemType.NumberVariable);

            // The settings are read again on each access, so these two kinds follow the current
            // setting rather than the value the static constructor read.
            if (Util.GetHDRegBool("Internal", "Use MC variables", false) && (mask & CompMask.M_MULT_CHOICE_VAR) == CompMask.M_MULT_CHOICE_VAR)
                list.Add(DialogItemType.MultipleChoiceVariable);

            if (Util.GetHDRegBool("Internal", "Use record variables", false) && (mask & CompMask.M_RECORD_VAR) == CompMask.M_RECORD_VAR)
                list.Add(DialogItemType.RecordVariable);

            if ((mask & CompMask.M_DATE_VAR) == CompMask.M_DATE_VAR)
                list.Add(DialogItemType.DateVariable);

            if ((mask & CompMask.M_COMPUTED_VAR) == CompMask.M_COMPUTED_VAR)
                list.Add(DialogItemType.ComputedVariable);

            if ((mask & CompMask.M_TABLE_VAR) == CompMask.M_TABLE_VAR)
                list.Add(DialogItemType.TableVariable);

            if ((mask & CompMask.M_TRUE_FALSE_VAR) == CompMask.M_TRUE_FALSE_VAR)
                list.Add(DialogItemType.TrueFalseVariable);

            return list;
        }
    }

    /// <summary>
    /// Under Available Components only variable lists can be created; expressions and fixed tables
    /// are offered only for other filters.
    /// </summary>
    public List<CompType> NewComponentTypes
    {
        get
        {
            var list = new List<CompType>();
            var mask = DictCompMaskToString.ContainsKey(TypeMask) ? DictCompMaskToString[TypeMask] : CompMask.M_ALL_COMPONENTS;

            if ((mask & CompMask.M_VARIABLE_LIST) == CompMask.M_VARIABLE_LIST)
                list.Add(CompType.variableListType);

            if (TypeMask != s_availableComponentsFilter.Mask)
            {
                if ((mask & CompMask.M_EXPRESSION) == CompMask.M_EXPRESSION)
                    list.Add(CompType.compVarType);

                if (mask.HasFlag(CompMask.M_FIXEDTABLE))
                    list.Add(CompType.fixedTableType);

            }
            return list;
        }
    }

    /// <summary>
    /// A single static-text bit unlocks all seven dialog element kinds together.
    /// </summary>
    public List<DialogItemType> NewDialogElementTypes
    {
        get
        {
            var list = new List<DialogItemType>();
            var mask = DictCompMaskToString.ContainsKey(TypeMask) ? DictCompMaskToString[TypeMask] : CompMask.M_ALL_COMPONENTS;

            if ((mask & CompMask.M_STATIC_TEXT_VAR) == CompMask.M_STATIC_TEXT_VAR)
            {
                list.Add(DialogItemType.TextDialogElement);
                list.Add(DialogItemType.HorizontalDividerDialogElement);
                list.Add(DialogItemType.VerticalSpacingDialogElement);
                list.Add(DialogItemType.ScriptLinkDialogElement);
                list.Add(DialogItemType.InterviewEventDialogElement);
                list.Add(DialogItemType.WebLinkDialogElement);
                list.Add(DialogItemType.ImageDialogElement);
            }

            return list;
        }
    }

    /// <summary>
    /// Formats are offered only outside Available Components and only while the Multiple Choice
    /// setting is on.
    /// </summary>
    public List<CompType> NewFormatTypes
    {
        get
        {
            var list = new List<CompType>();

            if (TypeMask != s_availableComponentsFilter.Mask && Util.GetHDRegBool("Internal", "Use MC variables", false))
            {
                var mask = DictCompMaskToString.ContainsKey(TypeMask) ? DictCompMaskToString[TypeMask] : CompMask.M_ALL_COMPONENTS;

                if ((mask & CompMask.M_MULT_CHOICE_FORMAT) == CompMask.M_MULT_CHOICE_FORMAT)
                    list.Add(CompType.multChoiceFormatType);
            }
            return list;
        }
    }
    #endregion

    #region Error Text

    /// <summary>
    /// Each non-empty value starts its own four-second DispatcherTimer, which clears the text when
    /// it fires.
    /// </summary>
    public string ErrorText
    {
        get => _errorText;
        private set
        {
            _errorText = value;
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(HasErrorText));

            if (HasErrorText)
            {
                DispatcherTimer timer = new();
                timer.Interval = TimeSpan.FromSeconds(4);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }
    }

    /// <summary>
    /// Stops and detaches the timer that fired; setting null does not start a new timer because
    /// HasErrorText is then false.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
        DispatcherTimer timer = (DispatcherTimer)sender;
        timer.Stop();
        timer.Tick -= Timer_Tick;
        ErrorText = null;
    }


    public bool HasErrorText => !string.IsNullOrEmpty(ErrorText);
    #endregion

    #region Subscribe and Unsubscribe Methods
    /// <summary>
    /// The base class's _refCount is passed by reference to each subscribe and unsubscribe call.
    /// </summary>
    public override void SubscribeToEvents()
    {
        EventAggregator.SubscribeToEvent<ComponentCreatedEvent, EvmeDex.Platform.Views.Common.EventArgs.ComponentCreatedEventArg>(ComponentCreated, ref _refCount);
        EventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(ComponentsViewModel_ComponentCollectionChanged, ref _refCount);
        EventAggregator.SubscribeToEvent<ComponentSortChangedEvent, EvmeDex.Platform.Views.Developer.Common.EventArgs.SortChangedEventArgs>(ComponentSortChanged, ref _refCount);
    }

    public override void UnSubscribeFromEvents()
    {
        EventAggregator.UnSubscribeFromEvent<ComponentCreatedEvent, EvmeDex.Platform.Views.Common.EventArgs.ComponentCreatedEventArg>(ComponentCreated, ref _refCount);
        EventAggregator.UnSubscribeFromEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(ComponentsViewModel_ComponentCollectionChanged, ref _refCount);
        EventAggregator.UnSubscribeFromEvent<ComponentSortChangedEvent, EvmeDex.Platform.Views.Developer.Common.EventArgs.SortChangedEventArgs>(ComponentSortChanged, ref _refCount);
    }
    #endregion

    #region IDisposable Implementation
    private bool _disposed = false;

    /// <summary>
    /// Releases the list and the selection only when disposing is true, and runs just once because
    /// of _disposed; base disposal always follows.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Do not use 'UnSubscribeFromEvents' here.
                // This method disposes the UI controls atached 
                // to ComponentsViewModel instance as well.                
                ItemList = null;
                SelectedItem = null;
            }

            _disposed = true;
            base.Dispose(disposing);
        }
    }
    #endregion

    /// <summary>
    /// Equal when both descriptors have the same type and name, whatever their concrete classes;
    /// this is what lets wrappers and repository descriptors match each other.
    /// </summary>
    private class ComponentDescriptorEqualityComparer : EqualityComparer<IComponentDescriptor>
    {
        public override bool Equals(IComponentDescriptor x, IComponentDescriptor y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Type == y.Type && x.Name == y.Name;
        }

        public override int GetHashCode(IComponentDescriptor obj)
        {
            if (obj is null)
            {
                return 0;
            }

            // Type and name hashes are combined with XOR; a null name hashes to 0, which still
            // agrees with Equals, since equal descriptors have equal names.
            return obj.Name is null ? 0 : obj.Type.GetHashCode() ^ obj.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Wraps a repository descriptor, or, when _cmpDes is null, stands for a type of item to be
    /// created. The properties read from _cmpDes when present and otherwise use local values.
    /// </summary>
    [DebuggerDisplay("Name: {Name}, Type: {Type}, File: {FilePath}")]
    public class ComponentDescriptorEx : BindableBase, IComponentDescriptorEx
    {
        private Component _cmp;
        private IComponentRepositoryContext _context;
        private IComponentDescriptor _cmpDes;
        private string _name;
        private CompType _type;
        private ValType _valueType;
        private DialogItemType _dialogItemType;
        private Uri _image;
        private bool? _isChecked;
        private ComponentsViewModel _cvm;
        private bool _isLinkedToAnotherDialog;

        /// Initialize or re-initialize the linked status on the instance.
        /// This method cannot / should not be called from within the constructor.
        public async Task InitializeLinkedStatusAsync(bool scriptPanel)
        {
            bool isLinkedToAnotherDialog = false;

            if (!scriptPanel && _cmp is Dialog editedDialog && Type != CompType.staticTextType && editedDialog.LinkVariables && _cmp.Name != Name && _cmpDes is not null)
            {
                // Look up the dialog that owns this variable (because we really don't want to open
                // the component repo for every dialog just to find this)
                var dialogOwner = await _context.GetVariableLinkedDialogAsync(Name);

                isLinkedToAnotherDialog = dialogOwner is not null && !dialogOwner.Name.Equals(editedDialog.Name, StringComparison.OrdinalIgnoreCase);
            }

            IsLinkedToAnotherDialog = isLinkedToAnotherDialog;
        }

        /// <summary>
        /// Creates a descriptor for a new item of the given dialog item type.
        /// </summary>
        /// <param name="dialogItemType"></param>
        private ComponentDescriptorEx(ComponentsViewModel cvm, DialogItemType dialogItemType, string componentName = null)
            : this(cvm, Dialog.DialogItemTypeToCompType(dialogItemType), ValType.None, componentName)
        {
            _dialogItemType = dialogItemType;

            if (ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(_dialogItemType))
            {
                Image = ComponentDisplayInfo.DialogItemTypeDataMap[_dialogItemType].ImagePath;
            }
        }

        private ComponentDescriptorEx(ComponentsViewModel cvm, IComponentDescriptor cmpDes)
            : this(cvm, cmpDes.Type, cmpDes.ValueType)
        {
            _cvm = cvm;
            _cmpDes = cmpDes;
        }

        /// <summary>
        /// Wraps the descriptor, sets its linked status, then derives DialogItemType. Static text
        /// is loaded in order to tell element classes apart, and an unknown class throws
        /// NotSupportedException; the listed variable kinds are mapped by type, and all others keep
        /// the default.
        /// </summary>
        public static async Task<ComponentDescriptorEx> CreateAsync(ComponentsViewModel cvm, IComponentDescriptor cmpDes)
        {
            var descriptorEx = new ComponentDescriptorEx(cvm, cmpDes);

            await descriptorEx.InitializeLinkedStatusAsync(cvm.ShowingScriptPanel);

            if (cmpDes.Type == CompType.staticTextType)
            {
                Component component = cmpDes.GetComponent(true);

                if (component is TextDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.TextDialogElement;
                else if (component is HorizontalDividerDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.HorizontalDividerDialogElement;
                else if (component is ScriptLinkDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.ScriptLinkDialogElement;
                else if (component is InterviewEventDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.InterviewEventDialogElement;
                else if (component is WebLinkDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.WebLinkDialogElement;
                else if (component is ImageDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.ImageDialogElement;
                else if (component is VerticalSpacingDialogElement)
                    descriptorEx.DialogItemType = DialogItemType.VerticalSpacingDialogElement;
                else
                    throw new NotSupportedException();

                if (ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(descriptorEx.DialogItemType))
                {
                    descriptorEx.Image = ComponentDisplayInfo.DialogItemTypeDataMap[descriptorEx.DialogItemType].ImagePath;
                }
            }
            else if (cmpDes.Type == CompType.textVarType || cmpDes.Type == CompType.numberVarType || cmpDes.Type == CompType.dateVarType || cmpDes.Type == CompType.singleSelectVarType || cmpDes.Type == CompType.multChoiceVarType || cmpDes.Type == CompType.compVarType || cmpDes.Type == CompType.variableListType || cmpDes.Type == CompType.listVarType)
            {
                descriptorEx.DialogItemType = EvmeDex.Platform.Components.Dialog.CompTypeToDialogItemType(cmpDes.Type);
            }

            return descriptorEx;
        }

        /// <summary>
        /// Used to support multiple new item types on the NewOptions component
        /// </summary>
        private ComponentDescriptorEx(ComponentsViewModel cvm, CompType componentType, ValType valueType, string componentName = null)
        {
            _cvm = cvm;
            _context = cvm.ComponentRepositoryContext;
            _cmp = cvm.Component;
            Type = componentType;
            _name = componentName;
            _valueType = valueType;

            PropertyChanged += (s, e) => { if (e.PropertyName != nameof(IsChecked)) { cvm.UpdateList(); } else { cvm.UpdateSelectedCountList(); }; };
            // Assigned to the field directly, so construction raises no IsChecked notification.
            _isChecked = false;
        }

        public bool IsLinkedToAnotherDialog
        {
            get => _isLinkedToAnotherDialog;
            private set
            {
                if (value != _isLinkedToAnotherDialog)
                {
                    _isLinkedToAnotherDialog = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True when the wrapped descriptor's file differs from the context's file; new-item
        /// entries are never shared.
        /// </summary>
        public bool IsShared => _cmpDes != null && _cmpDes.FilePath != _context.FilePath;

        public string Name
        {
            // For a wrapped descriptor the name always comes from it, so the setter only affects
            // new-item entries.
            get { return _cmpDes != null ? _cmpDes.Name : _name; }
            set { _name = value; }
        }

        public CompType Type
        {
            get => _type;
            private set => _type = value;
        }

        public ValType ValueType
        {
            get => _valueType;
            set => _valueType = value;
        }

        /// <summary>
        /// New-item entries count as ReadWrite, so they never block rename or delete checks.
        /// </summary>
        public AccessMode AccessMode => _cmpDes != null ? _cmpDes.AccessMode : AccessMode.ReadWrite;

        public ComponentCollectionMode ComponentCollectionMode => _cmpDes != null ? _cmpDes.ComponentCollectionMode : ComponentCollectionMode.Primary;

        public bool IsOverride
        {
            get => _cmpDes is not null && _cmpDes.IsOverride;
            set
            {
                if (_cmpDes is not null)
                {
                    _cmpDes.IsOverride = value;
                }
            }
        }

        public string FilePath => _cmpDes?.FilePath;

        public DialogItemType DialogItemType
        {
            get => _dialogItemType;
            set
            {
                if (_dialogItemType != value)
                {
                    _dialogItemType = value;
                }
            }
        }

        /// <summary>
        /// Looked up lazily from CompTypeDataMap; when no entry exists, the image stays null and is
        /// looked up again on the next read.
        /// </summary>
        public Uri Image
        {
            get
            {
                if (_image == null)
                {
                    var type = _cmpDes == null ? Type : _cmpDes.Type;

                    if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(type))
                    {
                        _image = ComponentDisplayInfo.CompTypeDataMap[type].ImagePath;
                    }
                }

                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                }
            }
        }

        /// <summary>
        /// A change here raises PropertyChanged, which the handler set up in the constructor turns
        /// into a selection recount.
        /// </summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (value != _isChecked)
                {
                    _isChecked = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns null for new-item entries, since they wrap no descriptor.
        /// </summary>
        public Component GetComponent(bool attachToCollection = true)
        {
            return _cmpDes?.GetComponent(attachToCollection);
        }

        public async Task<Component> GetComponentAsync(bool attachToCollection = true)
        {
            if (_cmpDes is not null)
            {
                return await _cmpDes.GetComponentAsync(attachToCollection);
            }

            return null;
        }
    }
}
