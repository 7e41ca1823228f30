/*
 * Builds the property editor for one component from the BaseComponentViewModel set as DataContext.
 * Its CompType picks a fixed list of tabs for PropertiesTabControl, and script, referenceable and
 * field-editor components also get Sidebar tabs. Each tab holds a cached placeholder UserControl
 * whose Tag is the real view type, and UpdateTabPropertiesAsync creates that view and sets its
 * DataContext when the tab is selected. Bindings tie tab visibility to view-model flags, F6 and
 * Shift+F6 move focus between the panes, RequestSetFocus finds the tab whose ExpanderTag matches,
 * and an IsDisposed change tears the view down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.LocalResources;
using EvmeDex.Platform.Views.Common.Converters;
using ActiproSoftware.Windows.Controls.Docking;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for BaseComponentEditerView.xaml
    /// </summary>
    public partial class BaseComponentEditorView : UserControl, ISetFocusable
    {
        // Stops user from trying to make the script too small
        private const int MinimumScriptHeight = 300;

        // Magical constant that represents the max height of expander control.
        // Needed to convert height of script control from star-sizing to absolute.
        // Ugh. Don't like magical constants, but needed to support expander binding,
        // which causes a valueless star in height. Falls back to this very reasonable
        // default.
        private const int ExpanderCollapsedHeight = 32;

        /// <summary>
        /// Converts Boolean Property to Visibility Property
        /// </summary>
        public static readonly System.Windows.Controls.BooleanToVisibilityConverter BooleanToVisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>
        /// Caches our views to prevent recreation of single object during edit session
        /// </summary>
        private Dictionary<ComponentViews, UserControl> _viewCache = new Dictionary<ComponentViews, UserControl>();

        /// <summary>
        /// Class to keep track of tab header and ExpanderTags
        /// </summary>
        private class ComponentViewInfo
        {
            /// <summary>
            /// Becomes both the Tag and the Name of the tab item; the selection, visibility and
            /// focus code all identify tabs by comparing this Tag.
            /// </summary>
            public ExpanderTag ExpanderTag { get; set; }
            /// <summary>
            /// Created with Activator.CreateInstance the first time its tab is selected, so any
            /// type listed here needs a public parameterless constructor.
            /// </summary>
            public Type ViewType { get; set; }
        }

        /// <summary>
        /// Class to keep track of tab headers of different types and ExpanderTags
        /// </summary>
        /// <typeparam name="HeaderType"></typeparam>
        private class ComponentViewInfo<HeaderType> : ComponentViewInfo
        {
            /// <summary>
            /// SetupTab recognises only ComponentViewInfo&lt;string&gt;, whose header is assigned
            /// as is, and ComponentViewInfo&lt;Binding&gt;, whose header is applied with
            /// SetBinding; any other HeaderType leaves the tab without a header.
            /// </summary>
            public HeaderType Header { get; set; }
        }

        /// <summary>
        /// Enum of our view types
        /// </summary>
        private enum ComponentViews
        {
            /// <summary>
            /// Each value keys both _viewInfoDictionary and _viewCache, so values that share a view
            /// type, such as DialogContent and DialogLayout, still get separate cached controls and
            /// separate view instances.
            /// </summary>
            Display,
            Notes,
            Behavior,
            Script,
            DialogBehavior,
            DialogContent,
            DialogLayout,
            ComputationBehavior,
            MCOptions,
            MCFormatBehaivor,
            FormatBehavior,
            WindowOptions,
            ReferencedBy,
            /// <summary>
            /// DialogScriptModels and ComputationModels both show
            /// DraggableScriptItemListViewControl bound to ScriptItemListViewModel; they differ
            /// only in which script tab controls their visibility.
            /// </summary>
            DialogScriptModels,
            ComputationModels,
            Components,
            /// <summary>
            /// Both use FieldEditorView; UpdateTabPropertiesAsync uses the tab's ExpanderTag to
            /// choose between the view model's FieldEditor and ChildFieldEditor.
            /// </summary>
            FieldEditor,
            ChildFieldEditor,
            /// <summary>
            /// RecordDefinition, FixedTableColumns and TableVarColumns all map to
            /// RecordDefinitionView under different headers.
            /// </summary>
            RecordDefinition,
            FixedTableColumns,
            FixedTableValues,
            TableVarColumns,
            TableVarBehavior,
            ImageVarBehavior,
            SelectionVarOptions
        }

        /// <summary>
        /// Used to instantiate our views
        /// </summary>
        private static readonly Dictionary<ComponentViews, ComponentViewInfo> _viewInfoDictionary = new Dictionary<ComponentViews, ComponentViewInfo>()
        {
            {ComponentViews.Display, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.DisplayTabHeader, ExpanderTag = ExpanderTag.DisplayTab, ViewType = typeof(ComponentDisplayPropertiesView) } },
            {ComponentViews.Notes, new ComponentViewInfo<System.Windows.Data.Binding> { Header = new Binding("NotesTabHeader"), ExpanderTag = ExpanderTag.NotesTab, ViewType = typeof(NotesView) } },
            {ComponentViews.Script, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Script, ExpanderTag = ExpanderTag.ScriptTab, ViewType = typeof(ComponentScriptEditorView) } },
            {ComponentViews.Behavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(BehaviorPropertiesView) } },
            {ComponentViews.DialogBehavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(BehaviorPropertiesDIView) } },
            {ComponentViews.DialogContent, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Contents_Header, ExpanderTag = ExpanderTag.ContentsTab, ViewType = typeof(DialogContentsEditor) } },
            {ComponentViews.DialogLayout, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Layout, ExpanderTag = ExpanderTag.LayoutTab, ViewType = typeof(DialogContentsEditor) } },
            {ComponentViews.ComputationBehavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(BehaviorPropertiesCOView) } },
            {ComponentViews.MCOptions, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Options, ExpanderTag = ExpanderTag.OptionsTab, ViewType = typeof(OptionsTabView) } },
            {ComponentViews.FormatBehavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(BehaviorPropertiesFormatView) } },
            {ComponentViews.MCFormatBehaivor, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(MergeTextEditorView) } },
            {ComponentViews.WindowOptions, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.WindowOptions, ExpanderTag = ExpanderTag.WindowOptionsTab, ViewType = typeof(DialogElementWebLinkWindowOptionsView) } },
            {ComponentViews.Components, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Components, ExpanderTag = ExpanderTag.ComponentsTab, ViewType = typeof(ComponentsView) } },
            {ComponentViews.DialogScriptModels, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Models, ExpanderTag = ExpanderTag.ModelsTab, ViewType = typeof(Controls.DraggableScriptItemListViewControl) } },
            {ComponentViews.ComputationModels, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Models, ExpanderTag = ExpanderTag.ModelsTab, ViewType = typeof(Controls.DraggableScriptItemListViewControl) } },
            {ComponentViews.ReferencedBy, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.InfoHeader, ExpanderTag = ExpanderTag.ReferencedByTab, ViewType = typeof(ReferencedByView) } },
            {ComponentViews.FieldEditor, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.FieldEditor, ExpanderTag = ExpanderTag.FieldEditorTab, ViewType = typeof(FieldEditorView) } },
            {ComponentViews.ChildFieldEditor, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.FieldEditor, ExpanderTag = ExpanderTag.ChildFieldEditorTab, ViewType = typeof(FieldEditorView) } },
            {ComponentViews.RecordDefinition, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.RecordDefinition, ExpanderTag = ExpanderTag.RecordDefTab, ViewType = typeof(RecordDefinitionView) } },
            {ComponentViews.FixedTableColumns, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.FixedTableColumns, ExpanderTag = ExpanderTag.RecordDefTab, ViewType = typeof(RecordDefinitionView) } },
            {ComponentViews.FixedTableValues, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.FixedTableValues, ExpanderTag = ExpanderTag.FixedTableValuesTab, ViewType = typeof(FixedTableValuesView) } },
            {ComponentViews.SelectionVarOptions, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Options, ExpanderTag = ExpanderTag.SelVarOptionsTab, ViewType = typeof(SelectionVariableOptionsView) } },
            {ComponentViews.TableVarColumns, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.TableVarColumns, ExpanderTag = ExpanderTag.TableVarColumnsTab, ViewType = typeof(RecordDefinitionView) } },
            {ComponentViews.TableVarBehavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(TableVarBehaviorView) } },
            {ComponentViews.ImageVarBehavior, new ComponentViewInfo<string> { Header = ComponentManagerViewResources.Behavior, ExpanderTag = ExpanderTag.BehaviorTab, ViewType = typeof(ImageVarBehaviorView) } }
        };

        /// <summary>
        /// The set of Tabs to display for Computations
        /// </summary>
        private static readonly ComponentViews[] ComputationPropertyTabs = new ComponentViews[]
        {
            ComponentViews.Script,
            ComponentViews.ComputationBehavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// Position of ComponentViews.Script in ComputationPropertyTabs; it has to move with that
        /// entry, because the models tab binds its visibility to whatever tab sits at this index.
        /// </summary>
        private static readonly int ComputationScriptTabIndex = 0;

        /// <summary>
        /// The set of Tabs to display for Dialogs
        /// </summary>
        private static readonly ComponentViews[] DialogPropertyTabs = new ComponentViews[]
        {
            ComponentViews.DialogContent,
            ComponentViews.DialogLayout,
            ComponentViews.Script,
            ComponentViews.Display,
            ComponentViews.DialogBehavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// Position of DialogContent in DialogPropertyTabs. UpdateTabPropertiesAsync gives the
        /// shared DialogContentsEditor the content templates only at this index and the layout
        /// templates at every other index.
        /// </summary>
        private static readonly int DialogContentIndex = 0;
        /// <summary>
        /// Position of ComponentViews.Script in DialogPropertyTabs (DialogContent 0, DialogLayout
        /// 1, Script 2); reordering that array without changing this value attaches the models
        /// tab's visibility to the wrong tab.
        /// </summary>
        private static readonly int DialogScriptIndex = 2;

        /// <summary>
        /// The set of Tabs to display for Variables
        /// </summary>
        private static readonly ComponentViews[] VariablePropertyTabs = new ComponentViews[]
        {
            ComponentViews.Display,
            ComponentViews.Behavior,
            ComponentViews.Notes 
        };

        /// <summary>
        /// The set of Tabs to display for Select Variables
        /// </summary>
        private static readonly ComponentViews[] SelectionVariablePropertyTabs = new ComponentViews[]
        {
            ComponentViews.SelectionVarOptions,
            ComponentViews.Display,
            ComponentViews.Behavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for Format
        /// </summary>
        private static readonly ComponentViews[] FormatPropertyTabs = new ComponentViews[]
        {
            ComponentViews.FormatBehavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for MC Variables
        /// </summary>
        private static readonly ComponentViews[] MCVariablePropertyTabs = new ComponentViews[]
        {
            ComponentViews.MCOptions,
            ComponentViews.Display,
            ComponentViews.Behavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for MC Format
        /// </summary>
        private static readonly ComponentViews[] MCFormatPropertyTabs = new ComponentViews[]
        {
            ComponentViews.MCFormatBehaivor,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for Static Text
        /// </summary>
        private static readonly ComponentViews[] StaticTextPropertyTabs = new ComponentViews[]
        {
            ComponentViews.Display,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for Web Link
        /// </summary>
        private static readonly ComponentViews[] WebLinkPropertyTabs = new ComponentViews[]
        {
            ComponentViews.Display,
            ComponentViews.WindowOptions,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for TextValidation
        /// </summary>
        private static readonly ComponentViews[] TextValidationPropertyTabs = new ComponentViews[]
        {
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for Record
        /// </summary>
        private static readonly ComponentViews[] RecordDefPropertyTabs = new ComponentViews[]
        {
            ComponentViews.RecordDefinition,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for Fixed Table
        /// </summary>
        private static readonly ComponentViews[] FixedTablePropertyTabs = new ComponentViews[]
        {
            ComponentViews.FixedTableValues,
            ComponentViews.FixedTableColumns,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for TableVar
        /// </summary>
        private static readonly ComponentViews[] TableVarPropertyTabs = new ComponentViews[]
        {
            ComponentViews.TableVarColumns,
            ComponentViews.Display,
            ComponentViews.TableVarBehavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// The set of Tabs to display for ImageVar
        /// </summary>
        private static readonly ComponentViews[] ImageVarPropertyTabs = new ComponentViews[]
        {
            ComponentViews.Display,
            ComponentViews.ImageVarBehavior,
            ComponentViews.Notes
        };

        /// <summary>
        /// Shared by both field editor visibility handlers: set when a field editor tab is hidden
        /// while selected, so it can be selected again when it reappears; cleared whenever the user
        /// selects a Sidebar tab.
        /// </summary>
        private bool _wasFieldEditorTabLastSelected = false;

        /// <summary>
        /// Only event wiring happens here; the tabs are built later, each time DataContextChanged
        /// delivers a BaseComponentViewModel.
        /// </summary>
        public BaseComponentEditorView()
        {
            InitializeComponent();
            Loaded += BaseComponentEditorView_Loaded;
            DataContextChanged += BaseComponentEditorView_DataContextChanged;
            // Lets drags enter the view so OnPreviewDragOver can keep the script drag adorner
            // beside the pointer.
            AllowDrop = true;
            GotKeyboardFocus += BaseComponentEditorView_GotKeyboardFocus;
            KeyDown += BaseComponentEditorView_KeyDown;
        }

        /// <summary>
        /// Handles focus arriving from outside this view while F6 is held: plain F6 lands in
        /// PropertiesPane and Shift+F6 in Sidebar. Focus moving between elements inside the view is
        /// left alone, and KeyDown handles that case instead.
        /// </summary>
        private void BaseComponentEditorView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If not (Shift+)F6 then bail out
            if (!Sidebar.IsVisible || !Keyboard.IsKeyDown(Key.F6))
                return;

            // If we *came* from within ourselves (e.OldFocus) then bail out
            var oldSource = e.OldFocus as FrameworkElement;
            // A null OldFocus, or one that is not a FrameworkElement, counts as coming from
            // outside.
            if (oldSource != null)
            {
                FrameworkElement src = oldSource;
                // Walks up the visual tree until reaching this control or an ancestor that is not
                // a FrameworkElement; only reaching this control means the old focus was inside.
                while (src != null && src != this)
                {
                    src = VisualTreeHelper.GetParent(src) as FrameworkElement;
                }
                if (src == this)
                    return;
            }

            // Otherwise, move depending on pressed key (F6 or Shift+F6)
            switch (Keyboard.Modifiers)
            {
                // Deferred through the dispatcher so the focus change now in progress completes
                // before focus is moved again; other modifier combinations do nothing.
                case ModifierKeys.None:
                    Dispatcher.InvokeAsync(() => Keyboard.Focus(PropertiesPane));
                    break;

                case ModifierKeys.Shift:
                    Dispatcher.InvokeAsync(() => Keyboard.Focus(Sidebar));
                    break;
            }
        }

        /// <summary>
        /// Moves focus between the panes while already inside the view. F6 goes to Sidebar unless
        /// focus is already there, and Shift+F6 leaves Sidebar for PropertiesPane. With
        /// GotKeyboardFocus this gives a cycle: F6 from outside lands in PropertiesPane and a
        /// second F6 moves to Sidebar.
        /// </summary>
        private void BaseComponentEditorView_KeyDown(object sender, KeyEventArgs e)
        {
            // If not (Shift+)F6 then bail out
            if (!Sidebar.IsVisible || !Keyboard.IsKeyDown(Key.F6))
                return;

            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.None:
                    // When focus is already inside Sidebar, the key is not handled, so it keeps
                    // bubbling to outer handlers.
                    if (!Sidebar.IsKeyboardFocusWithin)
                    {
                        Keyboard.Focus(Sidebar);
                        // Marking the event handled stops the same F6 press from also being
                        // handled by an outer container.
                        e.Handled = true;
                    }
                    break;

                case ModifierKeys.Shift:
                    if (Sidebar.IsKeyboardFocusWithin)
                    {
                        Keyboard.Focus(PropertiesPane);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The tabs exist by the time Loaded fires, so the focus request raised here can find the
        /// tab that holds PropertyToFocus.
        /// </summary>
        private void BaseComponentEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as BaseComponentViewModel;
            if (vm?.PropertyToFocus != null)
                vm.SetComponentPropertyFocusRequest.Raise(vm.PropertyToFocus); 
        }

        /// <summary>
        /// Rebuilds both tab controls for the new view model. PropertiesTabControl receives the tab
        /// list for the component's CompType. Sidebar receives, in order, Components and a models
        /// tab for script components, then ReferencedBy and the two field editor tabs when they
        /// apply, and the first visible Sidebar tab is selected.
        /// </summary>
        private void BaseComponentEditorView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as BaseComponentViewModel;
            // A null or other DataContext is ignored, including the null assigned during disposal,
            // so teardown does not rebuild tabs.
            if (vm == null) return;

            // Make sure we clean out old tabs.
            // Note: it shouldn't have any because we are supposed to do that when we dispose of it,
            // but we'll do it here anyway
            PropertiesTabControl.Items.Clear();

            // The only matching unsubscribe is in the IsDisposed branch of Vm_PropertyChanged.
            vm.PropertyChanged += Vm_PropertyChanged;

            // A CompType without a case gets no property tabs at all, though Sidebar tabs may
            // still be added below.
            switch(vm.Component.CompType)
            {
                case CompType.compVarType:
                    AddTabs(PropertiesTabControl.Items, ComputationPropertyTabs);
                    break;
                case CompType.variableListType:
                    AddTabs(PropertiesTabControl.Items, DialogPropertyTabs);
                    break;
                case CompType.textVarType:
                case CompType.numberVarType:
                case CompType.dateVarType:
                case CompType.trueFalseVarType:
                    AddTabs(PropertiesTabControl.Items, VariablePropertyTabs);
                    break;
                case CompType.singleSelectVarType:
                case CompType.multiSelectVarType:
                    AddTabs(PropertiesTabControl.Items, SelectionVariablePropertyTabs);
                    break;
                case CompType.recordVarType:
                    AddTabs(PropertiesTabControl.Items, RecordDefPropertyTabs);
                    break;
                case CompType.tableVarType:
                    AddTabs(PropertiesTabControl.Items, TableVarPropertyTabs);
                    break;
                case CompType.imageVarType:
                    AddTabs(PropertiesTabControl.Items, ImageVarPropertyTabs);
                    break;
                case CompType.multChoiceVarType:
                    AddTabs(PropertiesTabControl.Items, MCVariablePropertyTabs);
                    break;
                case CompType.textFormatType:
                case CompType.trueFalseFormatType:
                case CompType.dateFormatType:
                case CompType.numberFormatType:
                case CompType.tableFormatType:
                case CompType.groupFormatType:
                    AddTabs(PropertiesTabControl.Items, FormatPropertyTabs);
                    break;
                case CompType.textValidationType:
                    AddTabs(PropertiesTabControl.Items, TextValidationPropertyTabs);
                    break;
                case CompType.multChoiceFormatType:
                    AddTabs(PropertiesTabControl.Items, MCFormatPropertyTabs);
                    break;
                case CompType.fixedTableType:
                    AddTabs(PropertiesTabControl.Items, FixedTablePropertyTabs);
                    // When the table has no fields yet, PropertiesTabControl.Items[1] is selected.
                    // Its position in FixedTablePropertyTabs (values, columns, notes) makes it the
                    // FixedTableColumns tab.
                    var ft = vm.Component as FixedTable;
                    if (ft != null)
                    {
                        if (!ft.HasFields)
                        {
                            // field definitions are in the Sidebar. When we open a fixed table with no definitions,
                            // the Sidebar does not have The Definitions tab, so it does not show its contents.
                            // This makes sure to show that tab, so that the user can edit the field definitions (values
                            // that do not have a valid name will not be listed in the Values tab
                            TabItem definitionsTabItem = PropertiesTabControl.Items[1] as TabItem;
                            if (definitionsTabItem != null)
                                definitionsTabItem.IsSelected = true;
                        }
                    }
                    break;
                case CompType.staticTextType:
                    // Is it a WebLink?
                    if (vm.Component is EvmeDex.Platform.Components.DialogElements.WebLinkDialogElement)
                        AddTabs(PropertiesTabControl.Items, WebLinkPropertyTabs);
                    else
                        AddTabs(PropertiesTabControl.Items, StaticTextPropertyTabs);
                    break;
            }

            // Initially we show no sidebar tabs
            Sidebar.Items.Clear();

            // If we are a script component, add the component tree Tab
            if (vm is ScriptComponentViewModel)
            {
                // ALWAYS put this one at the top - yes, before the FieldEditor
                InsertTab(0, Sidebar.Items, ComponentViews.Components);

                // Sidebar index 0 now holds the Components tab, so the models tab goes in at index
                // 1, before ReferencedBy and the field editor tabs are appended.
                if (vm.Component.CompType == CompType.variableListType)
                {
                    // The cast yields null if the item at DialogScriptIndex is not a TabItem; the
                    // binding source is then null.
                    var dialogTab = PropertiesTabControl.Items[DialogScriptIndex] as TabItem;
                    SetupScriptModelTab(1, dialogTab, vm as ScriptComponentViewModel, ComponentViews.DialogScriptModels);
                }
                else if(vm.Component.CompType == CompType.compVarType)
                {
                    // For a computation component (Script, Behavior, Notes), the models tab is
                    // visible only while the Script tab at index 0 is selected.
                    var computationTab = PropertiesTabControl.Items[ComputationScriptTabIndex] as TabItem;
                    SetupScriptModelTab(1, computationTab, vm as ScriptComponentViewModel, ComponentViews.ComputationModels);
                }
            }

            // Sidebar has a "ReferencedBy" tab that has different visibility depending on whether the component can be referenced...
            if (CanHaveReferences(vm.Component))
            {
                // Appended after any Components and models tabs, so ReferencedBy is the first
                // Sidebar tab for components that are not script components.
                var referencedByTab = SetupTab(ComponentViews.ReferencedBy);
                Sidebar.Items.Add(referencedByTab);
            }

            // The Sidebar only has a "FieldEditor" tab if that component requires it
            if (vm.NeedsFieldEditor)
            {
                // FieldEditor and ChildFieldEditor are always added as a pair; their own
                // visibility bindings in SetupTab decide whether either is shown.
                var fieldEditorTab = SetupTab(ComponentViews.FieldEditor);
                Sidebar.Items.Add(fieldEditorTab);
                var childFieldEditorTab = SetupTab(ComponentViews.ChildFieldEditor);
                Sidebar.Items.Add(childFieldEditorTab);
            }

            // Needed because Items.Clear left no selection. A models tab whose script tab is not
            // selected, or a field editor tab whose flag is off, may be collapsed and is skipped.
            SelectFirstVisibleSidebarTab();
        }

        /// <summary>
        /// Selects the first Sidebar tab whose Visibility property is Visible. It checks that
        /// property rather than IsVisible, and selects nothing when every tab is Hidden or
        /// Collapsed.
        /// </summary>
        private void SelectFirstVisibleSidebarTab()
        {
            foreach (TabItem tabItem in Sidebar.Items)
            {
                if (tabItem.Visibility == Visibility.Visible)
                {
                    tabItem.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts to three view-model properties: IsDisposed tears the view down,
        /// IsBehaviorTabVisible moves the selection off a behavior tab that was just hidden, and
        /// ComponentsViewModel refreshes the selected Sidebar tab's wiring.
        /// </summary>
        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDisposed":
                    // The view model is read from DataContext, not from sender, so only the
                    // current view model can trigger teardown.
                    if (this.DataContext != null && ((BaseComponentViewModel)this.DataContext).IsDisposed)
                    {
                        ((BaseComponentViewModel)this.DataContext).PropertyChanged -= this.Vm_PropertyChanged;
                        // Assigning null raises DataContextChanged, whose null check returns at
                        // once, so no tabs are rebuilt during teardown.
                        this.DataContext = null;

                        // first, have to remove the components view from its properties pane/tab item
                        foreach (var i in PropertiesTabControl.Items)
                        {
                            // Each tab is cleaned before the collections are cleared, while the
                            // tab items can still be reached through Items.
                            CleanUpTab(i);
                        }

                        foreach (var i in Sidebar.Items)
                        {
                            CleanUpTab(i);
                        }

                        PropertiesTabControl.Items.Clear();
                        Sidebar.Items.Clear();
                        this.DataContext = null;
                        // Dropping Content and the cache releases the placeholder controls and the
                        // views created inside them.
                        this.Content = null;
                        // With the cache gone, SetupTab cannot run again, so the control must not
                        // receive a new BaseComponentViewModel after this point.
                        _viewCache = null;
                        EvmeDex.Platform.Controls.ViewUtility.RemoveTriggersAndBehaviorsRecursively(this);
                    }
                    break;

                case "IsBehaviorTabVisible":
                    // If a hidden behavior tab was selected, the tab before it is chosen. In
                    // DialogPropertyTabs, a selection on DialogBehavior at index 4 moves to
                    // Display at index 3. When the behavior tab is first, as in
                    // FormatPropertyTabs, the index becomes -1 and nothing is selected.
                    int selectedTab = this.PropertiesTabControl.SelectedIndex;
                    if (this.DataContext != null && !((BaseComponentViewModel)this.DataContext).IsBehaviorTabVisible)
                    {
                        // The cast of Tag is valid for every AdvancedTabItem built by SetupTab,
                        // since each gets an ExpanderTag Tag.
                        if (this.PropertiesTabControl.Items[selectedTab] is AdvancedTabItem selectedTabItem && (ExpanderTag)selectedTabItem.Tag == ExpanderTag.BehaviorTab)
                        {
                            selectedTab--;
                        }
                    }

                    // Assigned even when unchanged, so a visible behavior tab keeps its selection.
                    this.PropertiesTabControl.SelectedIndex = selectedTab;
                    break;

                case "ComponentsViewModel":
                    // Reruns the selection wiring so an open ComponentsView gets the new
                    // ComponentsViewModel as its DataContext.
                    await UpdateTabPropertiesAsync(Sidebar);
                    break;
            }
        }

        /// <summary>
        /// Strips triggers and behaviors from a tab item and detaches both field editor visibility
        /// handlers, so a discarded tab no longer calls back into this view; removing a handler
        /// that was never attached has no effect.
        /// </summary>
        private void CleanUpTab(object i)
        {
            AdvancedTabItem tabItem = i as AdvancedTabItem;
            if (tabItem != null)
            {
                // The tab's Content is the cached placeholder UserControl, so this branch runs
                // only when the content is a FieldEditorView itself.
                FieldEditorView fev = tabItem.Content as FieldEditorView;
                if (fev != null)
                {
                    EvmeDex.Platform.Controls.ViewUtility.RemoveTriggersAndBehaviorsRecursively(fev);
                }
                EvmeDex.Platform.Controls.ViewUtility.RemoveTriggersAndBehaviorsRecursively(tabItem);
                tabItem.IsVisibleChanged -= this.Tab_IsFieldEditorVisibleChanged;
                tabItem.IsVisibleChanged -= this.Tab_IsChildFieldEditorVisibleChanged;
            }
        }

        /// <summary>
        /// Inserts the models tab into Sidebar at the given index and makes its visibility follow
        /// the selection of the given script tab.
        /// </summary>
        private void SetupScriptModelTab(int tablndex, TabItem scriptTab, ScriptComponentViewModel viewModel, ComponentViews view)
        {
            var modelsTab = InsertTab(tablndex, Sidebar.Items, view);


            // bind tab visibility to the selection of the script tab
            if (modelsTab != null)
                modelsTab.SetBinding(VisibilityProperty, GetScriptTabVisibilityBinding(scriptTab));
        }

        /// <summary>
        /// Builds a one-way source binding from the script tab's IsSelected, converted to Visible
        /// or Collapsed by the shared BooleanToVisibilityConverter.
        /// </summary>
        private Binding GetScriptTabVisibilityBinding(TabItem scriptTab)
        {
            return new Binding()
            {
                Source = scriptTab,
                Path = new PropertyPath("IsSelected"),
                Converter = BooleanToVisibilityConverter
            };

        }

        /// <summary>
        /// Tabs are appended in array order, and that order is what the index constants and the
        /// IsBehaviorTabVisible fallback rely on.
        /// </summary>
        private void AddTabs(ItemCollection items, ComponentViews[] componentViews)
        {
            foreach (ComponentViews viewType in componentViews)
            {
                AppendTab(items, viewType);
            }
        }

        private void AppendTab(ItemCollection items, ComponentViews componentView)
        {
            var tabItem = SetupTab(componentView);
            items.Add(tabItem);
        }

        /// <summary>
        /// Returns the inserted tab so the caller can add bindings to it.
        /// </summary>
        private TabItem InsertTab(int index, ItemCollection items, ComponentViews componentView)
        {
            var tabItem = SetupTab(componentView);
            items.Insert(index, tabItem);
            return tabItem;
        }

        /// <summary>
        /// Builds one AdvancedTabItem for a view key. Its content is the cached placeholder for
        /// that key, its Tag and Name come from the ExpanderTag, and its visibility and header are
        /// set according to the kind of tab. The real view is not created here.
        /// </summary>
        private TabItem SetupTab(ComponentViews componentView)
        {
            var viewInfo = _viewInfoDictionary[componentView];
            UserControl viewCtrl = null;

            // One placeholder per key survives across DataContext changes, so a view created
            // earlier is reused rather than created again.
            if (_viewCache.ContainsKey(componentView))
            {
                viewCtrl = _viewCache[componentView];
            }
            else
            {
                // The placeholder records only the type to create; UpdateTabPropertiesAsync fills
                // its Content on first selection.
                var newViewCtrl = new UserControl() { Tag = viewInfo.ViewType };
                if (newViewCtrl != null)
                {
                    _viewCache.Add(componentView, newViewCtrl);
                    viewCtrl = _viewCache[componentView];
                }
            }

            // Tag is what every later lookup compares against. Name is the ExpanderTag text, so
            // keys that share a tag, such as RecordDefinition and FixedTableColumns, give tabs the
            // same Name.
            var tabItem = new AdvancedTabItem
            {
                Name = viewInfo.ExpanderTag.ToString(),
                Tag = viewInfo.ExpanderTag,
                Content = viewCtrl
            };

            // different visibility depending on our type
            if (viewInfo.ExpanderTag == ExpanderTag.BehaviorTab)
            {
                // The source is the view model present when the tab is built; a later DataContext
                // change rebuilds the tabs rather than redirecting this binding.
                tabItem.SetBinding(
                    VisibilityProperty,
                    new Binding()
                    {
                        Source = this.DataContext,
                        Path = new PropertyPath("IsBehaviorTabVisible"),
                        Converter = BooleanToVisibilityConverter
                    }
                );
            }
            else if (viewInfo.ExpanderTag == ExpanderTag.ChildFieldEditorTab)
            {
                // Only a selection variable's view model provides the FixedTableVM whose
                // IsFieldEditorActive drives the child editor; for every other view model the
                // child tab stays collapsed.
                if (this.DataContext is SelectionVariableVM)
                {
                    // Meant for the editor control itself: the values given to the converter are
                    // IsFieldEditorActive and this tab's own IsSelected.
                    MultiBinding isVisibleBinding = new MultiBinding() { Converter = new BooleanMultiAndToVisibilityConverter() };
                    isVisibleBinding.Bindings.Add(new Binding()
                    {
                        Source = ((SelectionVariableVM)this.DataContext).FixedTableVM,
                        Path = new PropertyPath("IsFieldEditorActive")
                    });
                    isVisibleBinding.Bindings.Add(new Binding { Source = tabItem, Path = new PropertyPath("IsSelected") });
                    // Reselects or abandons the tab as it shows and hides; detached again in
                    // CleanUpTab.
                    tabItem.IsVisibleChanged += this.Tab_IsChildFieldEditorVisibleChanged;

                    // The tab header shows whenever the fixed table's field editor is active,
                    // whether or not the tab is selected.
                    tabItem.SetBinding(
                        VisibilityProperty,
                        new Binding()
                        {
                            Source = ((SelectionVariableVM)this.DataContext).FixedTableVM,
                            Path = new PropertyPath("IsFieldEditorActive"),
                            Converter = BooleanToVisibilityConverter
                        });

                    // Set only when the tab content is a FieldEditorView, which is not the case
                    // for the placeholder UserControl.
                    FieldEditorView fevChild = tabItem.Content as FieldEditorView;
                    if (fevChild != null)
                    {
                        // this way control is hidden even if tab is currently displayed
                        fevChild.SetBinding(UIElement.VisibilityProperty, isVisibleBinding);
                    }
                }
                else
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }
            }
            else if (viewInfo.ExpanderTag == ExpanderTag.FieldEditorTab)
            {
                // Same pattern as the child editor, with IsFieldEditorActive read from the current
                // view model itself.
                MultiBinding isVisibleBinding = new MultiBinding() { Converter = new BooleanMultiAndToVisibilityConverter() };
                isVisibleBinding.Bindings.Add(new Binding() { Source = this.DataContext, Path = new PropertyPath("IsFieldEditorActive") });
                isVisibleBinding.Bindings.Add(new Binding { Source = tabItem, Path = new PropertyPath("IsSelected") });
                // Detached again in CleanUpTab during disposal.
                tabItem.IsVisibleChanged += this.Tab_IsFieldEditorVisibleChanged;

                // can only be visible if the IsFieldEditorActive is true
                tabItem.SetBinding(
                    VisibilityProperty,
                    new Binding()
                    {
                        Source = this.DataContext,
                        Path = new PropertyPath("IsFieldEditorActive"),
                        Converter = BooleanToVisibilityConverter
                    }
                );

                FieldEditorView fev = tabItem.Content as FieldEditorView;
                if (fev != null)
                {
                    // this way control is hidden even if tab is currently displayed
                    fev.SetBinding(VisibilityProperty, isVisibleBinding);
                }
            }
            else
            {
                // Every other tab starts visible; the models tab gets its visibility binding
                // afterwards from SetupScriptModelTab.
                tabItem.Visibility = Visibility.Visible;
            }

            // Header has an overloaded BindingBase type with 2 implementations (Binding and String), which is null if not overloaded with the
            // appropriate type.
            var dynamicHeaderVM = viewInfo as ComponentViewInfo<System.Windows.Data.Binding>;
            // The Notes header binding has no Source, so it resolves NotesTabHeader against the
            // DataContext the tab inherits. Every other entry uses a fixed string.
            if (dynamicHeaderVM != null)
                tabItem.SetBinding(HeaderedContentControl.HeaderProperty, dynamicHeaderVM.Header);
            else
            {
                var staticHeaderVM = viewInfo as ComponentViewInfo<string>;
                if (staticHeaderVM != null)
                    tabItem.Header = staticHeaderVM.Header;
            }
            return tabItem;
        }

        /// <summary>
        /// When the child field editor tab hides, selection falls back to the first visible Sidebar
        /// tab. When it reappears after being hidden while selected, it is selected again.
        /// </summary>
        private void Tab_IsChildFieldEditorVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabItem = sender as TabItem;
            if (tabItem != null)
            {
                if (!tabItem.IsVisible)
                {
                    // Read before the reselection, which clears IsSelected.
                    bool wasSelected = tabItem.IsSelected;
                    SelectFirstVisibleSidebarTab();
                    // Written after SelectFirstVisibleSidebarTab so that any reset of the flag
                    // caused by that selection change is overwritten with the remembered state.
                    _wasFieldEditorTabLastSelected = wasSelected;
                }
                else if (tabItem.IsVisible && _wasFieldEditorTabLastSelected && !tabItem.IsSelected)
                {
                    // IsSelected property probably should be set first in order for the containing AdvancedTabControl to scroll the header into view, otherwise
                    // header is sometimes hidden
                    tabItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Same logic for the main field editor tab. Because both handlers share the flag, hiding
        /// one selected editor tab and then showing the other also selects the other.
        /// </summary>
        private void Tab_IsFieldEditorVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabItem = sender as TabItem;
            if (tabItem != null)
            {
                if (!tabItem.IsVisible)
                {
                    bool wasSelected = tabItem.IsSelected;
                    SelectFirstVisibleSidebarTab();
                    _wasFieldEditorTabLastSelected = wasSelected;
                }
                else if (tabItem.IsVisible && _wasFieldEditorTabLastSelected && !tabItem.IsSelected)
                {
                    // IsSelected property probably should be set first in order for the containing AdvancedTabControl to scroll the header into view, otherwise
                    // header is sometimes hidden
                    tabItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Decides whether the ReferencedBy tab is added. Format types other than multiple-choice
        /// format, and text validation, return false, as does any type not listed.
        /// </summary>
        private bool CanHaveReferences(EvmeDex.Platform.Components.Component cmp)
        {
            switch (cmp.CompType)
            {
                case CompType.numberVarType:
                case CompType.textVarType:
                case CompType.dateVarType:
                case CompType.trueFalseVarType:
                case CompType.multChoiceVarType:
                case CompType.singleSelectVarType:
                case CompType.multiSelectVarType:
                case CompType.staticTextType:
                case CompType.compVarType:
                case CompType.recordVarType:
                case CompType.tableVarType:
                case CompType.imageVarType:
                case CompType.multChoiceFormatType:
                case CompType.variableListType:
                case CompType.fixedTableType:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors as well. For a source that is not an
        /// AdvancedTabControl the cast gives null, and UpdateTabPropertiesAsync returns at once.
        /// </summary>
        private async void PropertiesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AdvancedTabControl tabControl = e.Source as AdvancedTabControl;
            await UpdateTabPropertiesAsync(tabControl);
        }

        /// <summary>
        /// Reports the selected tab's ExpanderTag to the view model and creates the placeholder's
        /// real view on first selection. It then gives each kind of view its DataContext or
        /// templates: field editors after the view model initialises them, ComponentsView, the
        /// models list, and the dialog contents or layout editor.
        /// </summary>
        private async Task UpdateTabPropertiesAsync(AdvancedTabControl tabControl)
        {
            // This can be null if we are in the progress of being disposed, so just blow through here if so
            if (tabControl == null)
            {
                return;
            }
            TabItem selectedItem = tabControl.SelectedItem as TabItem;
            if (selectedItem != null)
            {
                var vm = this.DataContext as BaseComponentViewModel;

                // The only ones we care about cause assembly variable and dialog elements aren't ScriptComponent objects
                if (vm != null)
                {
                    // Any Sidebar selection counts as a user choice, so a field editor tab hidden
                    // earlier is no longer reselected when it reappears.
                    if (tabControl.Name == "Sidebar") _wasFieldEditorTabLastSelected = false;

                    var tag = selectedItem.Tag;
                    if (tag is ExpanderTag)
                    {
                        ExpanderTag newTab = (ExpanderTag)tag;
                        vm?.SelectedPropertyTabChanged(newTab);
                    }

                    UserControl userControl = selectedItem.Content as UserControl;
                    if (userControl != null)
                    {
                        Type viewType = userControl.Tag as Type;          // the Type that the view was instantiated as
                        if (viewType != null)
                        {
                            // this just checks for null, since UserControl is a reference type
                            if (userControl.Content == null)
                            {
                                // Happens once per placeholder; later selections reuse the
                                // instance, which is why the DataContext assignments below run on
                                // every selection.
                                userControl.Content = Activator.CreateInstance(viewType);
                            }

                            if (viewType == typeof(FieldEditorView))
                            {
                                // The child editor's initialisation is awaited before its
                                // DataContext is set, and the early return keeps the main
                                // FieldEditor from replacing it.
                                tag = userControl.Content;
                                FieldEditorView fev = tag as FieldEditorView;
                                if (fev != null)
                                {
                                    tag = selectedItem.Tag;
                                    if (tag is ExpanderTag)
                                    {
                                        ExpanderTag tab = (ExpanderTag)tag;
                                        if (tab == ExpanderTag.ChildFieldEditorTab)
                                        {
                                            await vm.InitializeChildFieldEditorAsync();
                                            fev.DataContext = vm.ChildFieldEditor;
                                            return;
                                        }
                                    }
                                    // Awaited before binding, so the view receives the FieldEditor
                                    // after initialisation has completed.
                                    await vm.InitializeFieldEditorAsync();
                                    fev.DataContext = vm.FieldEditor;
                                }
                            }
                            else if (viewType == typeof(ComponentsView))
                            {
                                var scriptVM = this.DataContext as ScriptComponentViewModel;
                                if (scriptVM != null)
                                {
                                    ComponentsView componentsView = userControl.Content as ComponentsView;
                                    if (componentsView != null)
                                    {
                                        // Also reached from Vm_PropertyChanged when
                                        // ComponentsViewModel changes, which keeps an open
                                        // ComponentsView on the current model.
                                        componentsView.DataContext = scriptVM.ComponentsViewModel;
                                    }
                                }
                            }
                            else if (viewType == typeof(Controls.DraggableScriptItemListViewControl))
                            {
                                var scriptVM = this.DataContext as ScriptComponentViewModel;
                                if (scriptVM != null)
                                {
                                    FrameworkElement view = userControl.Content as FrameworkElement;
                                    if (view != null)
                                    {
                                        view.DataContext = scriptVM.ScriptItemListViewModel;
                                    }
                                }
                            }
                            else if (viewType == typeof(DialogContentsEditor))
                            {
                                DialogContentsEditor view = userControl.Content as DialogContentsEditor;
                                if (view != null)
                                {
                                    // Content and Layout share DialogContentsEditor, so the
                                    // templates are chosen by position: index 0 gets the Content
                                    // resources, and any other index, here the Layout tab at 1,
                                    // gets the Layout ones.
                                    bool isContents = tabControl.SelectedIndex == BaseComponentEditorView.DialogContentIndex;
                                    view.ItemsPanel = (ItemsPanelTemplate)Resources[isContents ? "ContentItemsPanel" : "LayoutItemsPanel"];
                                    view.ItemTemplate = (DataTemplate)Resources[isContents ? "ContentItemTemplate" : "LayoutItemTemplate"];
                                    view.ItemContainerStyle = (Style)Resources[isContents ? "ContentItemContainerStyle" : "LayoutItemContainerStyle"];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the drag adorner along with the mouse while a script item is dragged over the view.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Only drags carrying HDScriptClipboardData with an adorned element move anything;
            // other drag data passes through unchanged.
            base.OnPreviewDragOver(e);

            EvmeDex.Platform.Controls.HDScriptDragAdornerInfo scInfo = (e.Data.GetData(EvmeDex.Platform.Controls.HDScriptClipboardData.HDPasteFormat) as
                EvmeDex.Platform.Controls.HDScriptClipboardData)?.DragAdornerInfo;
            if (scInfo?.AdornedElement != null)
            {
                // Follow the mouse within the adorner
                var position = e.GetPosition(scInfo.AdornerSource);
                // Keeps the adorner beside the pointer, measured relative to AdornerSource. A
                // pointer at (100, 40) puts it at left 115, top 40.
                scInfo.AdornedElement.OffsetLeft = position.X + 15;
                scInfo.AdornedElement.OffsetTop = position.Y;
            }
        }

        #region ISetFocusable Members

        /// <summary>
        /// See ISetFocusable.RequestSetFocus
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            // A non-None ContainerTag means the property lives on a specific tab. That tab is
            // searched for first in PropertiesTabControl and then in Sidebar, and false is
            // returned when neither has a tab with that tag.
            if (args.FocusProperty.ContainerTag != ExpanderTag.None)
            {
                // switch to FieldEditor tab if the binding uses the XFEC
                if(args.FocusProperty.FieldNumber >= 0)
                {
                    // Stops at the first field editor tab found, even when that tab is hidden or
                    // already selected, so it is the only one ever selected here.
                    foreach(TabItem tab in Sidebar.Items)
                    {
                        if(tab.Tag is ExpanderTag)
                        {
                            if (((ExpanderTag)tab.Tag) == ExpanderTag.FieldEditorTab || ((ExpanderTag)tab.Tag) == ExpanderTag.ChildFieldEditorTab)
                            {
                                if (tab.IsVisible && !tab.IsSelected)
                                {
                                    tab.IsSelected = true;
                                }
                                break;
                            }
                        }
                    }

                }

                // Properties tabs come first, so a tag present in both tab controls is resolved in
                // PropertiesTabControl.
                if (FocusToTab(PropertiesTabControl, args))
                    return true;

                if (FocusToTab(Sidebar, args))
                    return true;
            }
            else
            {
                // Without a container tag, the whole view is searched for an ISetFocusable child
                // to take the request.
                if (FocusUtilities.FindSetFocusableChildAndRequestSetFocus(this, args.FocusProperty, 128))
                    return true;

                // The fallback runs whether or not it finds anything, so this branch always
                // reports success.
                FocusUtilities.SetFocusFromBinding(this, args.FocusProperty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the first tab whose ExpanderTag equals the requested container, forces a layout
        /// pass, and passes the request to a focusable child of the tab's content or falls back to
        /// the binding. It returns true once a matching tab exists, whatever happens to focus
        /// afterwards.
        /// </summary>
        private static bool FocusToTab(System.Windows.Controls.TabControl tabControl, RequestSetFocusArgs args)
        {
            foreach (object tab in tabControl.Items)
            {
                if (tab is TabItem)
                {
                    TabItem tabItem = tab as TabItem;
                    if (tabItem.Tag is ExpanderTag && ((ExpanderTag)tabItem.Tag == args.FocusProperty.ContainerTag))
                    {
                        // The selection change happens while the control is disabled, and it is
                        // re-enabled straight afterwards.
                        tabControl.IsEnabled = false;
                        tabItem.IsSelected = true;
                        tabControl.IsEnabled = true;
                        // Forces layout so the newly selected tab's content is present in the tree
                        // before it is searched for a focus target.
                        tabControl.UpdateLayout();

                        // Content is the placeholder UserControl, so the search runs through the
                        // view inside it.
                        if (FocusUtilities.FindSetFocusableChildAndRequestSetFocus(tabItem.Content as UserControl, args.FocusProperty, 128))
                            return true;

                        FocusUtilities.SetFocusFromBinding(tabItem, args.FocusProperty);
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Called when a mouse button occurs within the Mergefield Name or Label grids
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens up the edit dialog on double-click
            if (e.ClickCount >= 2)
            {
                // Only a dialog editor view model has the items command; for other components the
                // double-click is ignored.
                var vm = this.DataContext as DialogEditorViewModel;

                if (vm != null)
                {
                    // ClickCount of 2 or more means a double-click, or a triple-click, opens the
                    // editor.
                    vm.EditItemsCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Stops an toggle button from triggering its parents click event
        /// </summary>
        private void ToggleButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ignoring click to prevent click from bubbling up to outer control
            e.Handled = true;
        }    
    }
}
