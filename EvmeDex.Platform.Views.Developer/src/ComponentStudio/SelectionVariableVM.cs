/*
 * Backs the editor for a selection variable, keeping its answer type, field width, style flags and
 * display-column choices in step with the component. It owns two child view models: an option
 * source editor made in the constructor, and a FixedTableVM for the built-in table made in
 * InitializeAsync. Columns come from the component named by OptionSource, resolved through
 * Context.FindComponent, with the built-in table name used when OptionSource is empty. They are
 * rebuilt on initialization, on display column edits and on component collection events, where the
 * _lastOptionSource and _lastDisplayColumn snapshots reveal what changed. The event subscription
 * taken in InitializeAsync is released in UnSubscribeFromEvents, and Dispose releases both child
 * view models.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Immutable;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.Client;
using EvmeDex.Platform.Controls;
using System.Runtime.CompilerServices;
using EvmeDex.Platform.Logging;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public abstract class SelectionVariableVM : VariableComponentViewModel
    {
        /// <summary>
        /// A direct cast, so it throws if Component is not a SelectionVariable; VariableAnswerType
        /// uses a type test instead.
        /// </summary>
        protected EvmeDex.Platform.Components.SelectionVariable SelectionVariable
        {
            get { return (EvmeDex.Platform.Components.SelectionVariable)Component; }
        }


        public SelectionVariableVM(SelectionVariable component,
            IDialogService dialogService,
            IMergeTextService mergeTextService,
            IAdvancedMergeFieldService advancedMergeFieldService,
            IComponentManagementService componentManagementService,
            IEventAggregator eventAggregator,
            IComponentRepositoryContext context,
            IComponentTranslationService componentTranslationService,
            ITestBrowserService testBrowserService,
            ISchedulerProvider schedulerProvider,
            bool isNewComponent, 
            bool isModal
            )
            : base(component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
        {
            // The option source editor exists from construction on, while FixedTableVM stays null
            // until InitializeAsync has finished.
            OptionSource = new SelectionVariableOptionSourceVM(component, dialogService, eventAggregator, context, isNewComponent);            
        }

        /// <summary>
        /// A new list filled from SimpleValTypeValues.Values, offered as the answer type choices.
        /// </summary>
        public List<ValType> VariableAnswerTypes { get; } = new List<ValType>(SimpleValTypeValues.Values);
        /// <summary>
        /// Choices for the display column. UpdateColumns refills it and, when any column exists,
        /// puts an empty entry first.
        /// </summary>
        public ObservableCollection<RecordFieldDefDisplay> Columns { get; } = new ObservableCollection<RecordFieldDefDisplay>();

        
        
        public override async Task UpdateComponentAsync()
        {
            if (OptionSource != null)
            {
                // An as-cast, so the option source editor receives null if the component is not a
                // selection variable.
                OptionSource.Variable = Component as SelectionVariable;
            }

            // Update the component and re-raise the FixedTable property changed event because
            // the type can change when switching between single and multi select types
            await FixedTableVM.SetComponent(FixedTable);
            RaisePropertyChanged(nameof(FixedTable));

            await base.UpdateComponentAsync();
        }
        
        public ValType VariableAnswerType
        {
            // Reports None when the component is not a selection variable, so bindings always
            // get a value.
            get => !(Component is SelectionVariable sv) ? ValType.None : sv.AnswerType;
            set
            {
                // Writes are ignored on a read-only component, and also when the component is not
                // a selection variable.
                if (Component.IsReadOnly) return;
                if (Component is SelectionVariable sv) sv.AnswerType = value;
            }
        }

        public ISelectionVariableOptionSourceVM OptionSource { get; }

        
        /// <summary>
        /// Only true has an effect, and only when the width mode differs. False is ignored, since
        /// choosing another mode goes through that mode's own setter; the getter is the base value.
        /// </summary>
        public override bool IsRegDialogWidthDefault
        {
            get { return base.IsRegDialogWidthDefault; }
            set
            {
                if (value && Variable.FieldWidth != FieldWidth.Default)
                {
                    Variable.FieldWidth = FieldWidth.Default;
                    Variable.FieldWidthValue = 0;
                }
            }
        }

        public override bool IsRegDialogWidthAutomatic
        {
            get { return base.IsRegDialogWidthAutomatic; }
            set
            {
                if (value && Variable.FieldWidth != FieldWidth.Calculated)
                {
                    // The mode and its paired FieldWidthValue are both set inside one UndoGroup
                    // scope.
                    using (Variable.UndoGroup())
                    {
                        Variable.FieldWidth = FieldWidth.Calculated;
                        Variable.FieldWidthValue = -2;
                    }
                }
            }
        }

        public override bool IsRegDialogWidthFull
        {
            get { return base.IsRegDialogWidthFull; }
            set
            {
                if (value && Variable.FieldWidth != FieldWidth.Full)
                {
                    using (Variable.UndoGroup())
                    {
                        Variable.FieldWidth = FieldWidth.Full;
                        Variable.FieldWidthValue = -1;
                    }
                }
            }
        }

        /// <summary>
        /// The component's DisplayColumn as last recorded by InitializeAsync or a collection event;
        /// OnSelectionVariableChanged compares against it to notice an edit.
        /// </summary>
        private string _lastDisplayColumn;
        /// <summary>
        /// The value shown to the view; it is synced from the component only when the two differ.
        /// </summary>
        private string _displayColumn;

        public string DisplayColumn
        {
            get => _displayColumn;
            set
            {
                DisplayColumnSetter(value);
            }
        }

        /// <summary>
        /// Any exception from applying the new value is caught and discarded, so the binding's set
        /// never fails; fields already changed before the throw keep their new values.
        /// </summary>
        private void DisplayColumnSetter(string value)
        {
            try
            {
                SetDisplayColumnFromView(value);
            }
            catch { }
        }

        private void SetDisplayColumnFromView(string value)
        {
            // An equal value returns at once, so a binding that echoes the same column neither
            // rebuilds Columns nor raises a notification. Otherwise the cache and the component
            // are updated before the columns are rebuilt from the current option source.
            if (_displayColumn != value)
            {
                _displayColumn = value;
                SelectionVariable.DisplayColumn = value;
                var optionSourceFixedTable = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
                UpdateColumns(optionSourceFixedTable);
                RaisePropertyChanged(nameof(DisplayColumn));
            }
        }

        private void SetDisplayColumnFromComponent()
        {
            // A missing variable counts as an empty selection, so _displayColumn never becomes
            // null here.
            var selectedColumn = SelectionVariable?.DisplayColumn ?? string.Empty;
            if (_displayColumn != selectedColumn)
            {
                var optionSourceFixedTable = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
                _displayColumn = selectedColumn;
                RaisePropertyChanged(nameof(DisplayColumn));
                UpdateColumns(optionSourceFixedTable);
            }
        }

        public bool StyleMakesDefaultFieldWidthAutomatic
        {
            get
            {
                // True for the Combobox and SingleSelList single-select styles and for the
                // Checkboxes multi-select style; any other style or variable kind gives false.
                if (SelectionVariable is SingleSelectVariable)
                {
                    var style = (SelectionVariable as SingleSelectVariable).Style;
                    return style == SingleSelectStyle.Combobox ||
                           style == SingleSelectStyle.SingleSelList;
                }
                if (SelectionVariable is MultiSelectVariable)
                {
                    var style = (SelectionVariable as MultiSelectVariable).Style;
                    return style == MultiSelectStyle.Checkboxes;
                }
                return false;
            }
        }

        public bool IsSingleSelectVariable
        {
            get { return SelectionVariable is SingleSelectVariable; }
        }
        
        public EvmeDex.Platform.Components.FixedTable FixedTable
        {
            get { return SelectionVariable.BuiltIn; }
        }

        public FixedTableVM FixedTableVM { get; private set; }

        public bool IsDataTabVisible
        {
            get
            {
                // True only when OptionSource names the built-in table. A null OptionSource gives
                // false, and so does an empty one, even though the lookup falls back to the
                // built-in table.
                return BuiltInTableComponentDescriptor.InternalName.Equals(SelectionVariable.OptionSource);
            }
        }


        public override async Task InitializeAsync(Component component)
        {
            // The built-in table editor is fully initialized before it is stored, and before the
            // base initialization runs.
            var fixedTableVM = new FixedTableVM(
                ((SelectionVariable)component).BuiltIn,
                _dialogService,
                _mergeTextService,
                _advancedMergeFieldService,
                _componentManagementService,
                _eventAggregator,
                Context,
                ComponentTranslationService,
                _testBrowserService,
                _schedulerProvider,
                new FixedTableClipboardManager(new EvmeDex.Platform.Controls.ClipboardManager()),
                new MouseWaitStateManager(),
                true,
                IsModal);

            await fixedTableVM.InitializeAsync(((SelectionVariable)component).BuiltIn);

            FixedTableVM = fixedTableVM;
            // Focus requests from the table editor are re-raised on this view model's own request
            // with the same FocusedProperty.
            FixedTableVM.SetComponentPropertyFocusRequest.SetComponentPropertyFocus += (s, e) =>
            {
                SetComponentPropertyFocusRequest.Raise(e.FocusedProperty);
            };

            await base.InitializeAsync(component);

            if (OptionSource is SelectionVariableOptionSourceVM)
            {
                (OptionSource as SelectionVariableOptionSourceVM).Initialize();
            }

            var cmp = GetOptionSourceFixedTable(SelectionVariable.OptionSource);

            // Snapshots are taken after base initialization; collection events compare the
            // component against them to detect changes.
            _lastOptionSource = SelectionVariable == null ? "" : SelectionVariable.OptionSource;
            _lastDisplayColumn = SelectionVariable == null ? "" : SelectionVariable.DisplayColumn;

            // Columns are rebuilt once more after the display column sync, which rebuilds them
            // only when the cached value changed.
            SetDisplayColumnFromComponent();
            UpdateColumns(cmp);

            // The token is stored so that UnSubscribeFromEvents can release the same subscription,
            // with _refCount passed by reference to both calls.
            ComponentCollectionChangedToken = _eventAggregator.SubscribeToEvent<ComponentCollectionChangedEvent, ComponentCollectionChangedEventArgs>(Context_ComponentCollectionChanged, ref _refCount);
        }

        internal SubscriptionToken ComponentCollectionChangedToken { get; set; }

        public override void UnSubscribeFromEvents()
        {
            _eventAggregator.UnSubscribeFromEvent(ComponentCollectionChangedToken, ref _refCount);
            base.UnSubscribeFromEvents();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both child view models were created by this object, so it disposes them.
                OptionSource.Dispose();
                FixedTableVM.Dispose();

            }

            base.Dispose(disposing);
        }

        private string _lastOptionSource = "";
        protected override void component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Style feeds IsSingleSelectVariable and the width flag, OptionSource feeds
            // IsDataTabVisible and OptionSourceKeyType, and AnswerType feeds VariableAnswerType.
            // The base handler runs afterward for every name.
            switch (e.PropertyName)
            {
                case "Style":
                    RaisePropertyChanged(nameof(IsSingleSelectVariable));
                    RaisePropertyChanged(nameof(StyleMakesDefaultFieldWidthAutomatic));
                    RaisePropertyChanged(nameof(StyleMakesDefaultFieldWidthAutomatic));
                    break;
                case "OptionSource":
                    RaisePropertyChanged(nameof(IsDataTabVisible));
                    RaisePropertyChanged(nameof(OptionSourceKeyType));
                    break;
                
                case "AnswerType":
                    RaisePropertyChanged(nameof(VariableAnswerType));
                    break;
            }

            base.component_PropertyChanged(sender, e);
        }

        public override FocusedProperty SetFocusedProperty(string propertyName, object focusData, ExpanderTag tag)
        {
            // Routes the property to the expander that shows it. Prompt and DisplayColumn open the
            // display tab; Cells, Fields and OptionSource open the options tab; any other name
            // keeps the caller's tag. Example: "Fields" becomes SelVarOptionsTab before the base
            // call.
            switch (propertyName)
            {
                case "Prompt":
                case "DisplayColumn":
                    tag = ExpanderTag.DisplayTab;
                    break;
                case "Cells":
                case "Fields":
                case "OptionSource":
                    tag = ExpanderTag.SelVarOptionsTab;
                    break;
            }

            return base.SetFocusedProperty(propertyName, focusData, tag);
        }

        protected override FixedTableVM GetFixedTableVM()
        {
           // Null until InitializeAsync has stored the built-in table editor.
           return FixedTableVM;
        }
        
        private void Context_ComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            HandleComponentCollectionChanged(e);
        }

        /// <summary>
        /// An internal entry point that runs the same handling as the event subscription, for
        /// callers within the assembly.
        /// </summary>
        internal void HandleComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            OnComponentCollectionChanged(e);
        }

        private void OnComponentCollectionChanged(ComponentCollectionChangedEventArgs e)
        {
            if (SelectionVariable == null) return;
            
            // Update, Add and Remove each go to their own handler; any other action only refreshes
            // the snapshots below.
            if (e.Action == ComponentCollectionChangedAction.Update)
            {
                OnComponentChanged(e.Item.Name);
            }
            else if (e.Action == ComponentCollectionChangedAction.Add)
            {
                OnComponentAdded(e.Item);
            }
            else if (e.Action == ComponentCollectionChangedAction.Remove)
            {
                OnComponentRemoved(e.Item.Name);
            }

            // Snapshots are refreshed only after the handlers, so OnSelectionVariableChanged
            // compares against the values from the previous event. Example: if the component's
            // DisplayColumn is now Name while the cached DisplayColumn is still empty, the
            // mismatch triggers a resync.
            _lastOptionSource = SelectionVariable == null ? "" : SelectionVariable.OptionSource;
            _lastDisplayColumn = SelectionVariable == null ? "" : SelectionVariable.DisplayColumn;
            if (_lastDisplayColumn != DisplayColumn)
            {
                OnDisplayColumnReferenceChanged();
            }
        }

        private void OnComponentChanged(string changedCmpName)
        {
            // A change to the option source component is checked first; only otherwise is a change
            // to this variable itself handled.
            if (SelectionVariable != null && changedCmpName == SelectionVariable.OptionSource)
            {
                OnOptionSourceComponentChanged();
            }
            else if (SelectionVariable != null && changedCmpName == SelectionVariable.Name)
            {
                OnSelectionVariableChanged();
            }
        }

        private void OnOptionSourceComponentChanged()
        {
            // Columns are rebuilt from the changed source. GetSelectedDisplayColumn reads the
            // variable's own DisplayColumn, so a non-empty value is written back unchanged. The
            // key type is then re-announced.
            var ot = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
            UpdateColumns(ot);
            string columnName = GetSelectedDisplayColumn();
            if (!string.IsNullOrEmpty(columnName) && SelectionVariable != null)
            {
                SelectionVariable.DisplayColumn = columnName;
            }
            RaisePropertyChanged(nameof(OptionSourceKeyType));
        }

        private void OnSelectionVariableChanged()
        {        
            // Compared with the snapshots from the previous event or initialization, so only real
            // edits to OptionSource or DisplayColumn trigger work.
            if (SelectionVariable.OptionSource != _lastOptionSource)
            {
                OnOptionSourceReferenceChanged();
            }
            if (SelectionVariable.DisplayColumn != _lastDisplayColumn)
            {
                OnDisplayColumnReferenceChanged();
            }

            // With the built-in table as the source, columns come straight from FixedTable rather
            // than from a lookup.
            if (BuiltInTableComponentDescriptor.InternalName.Equals(SelectionVariable.OptionSource))
            {
                UpdateColumns(FixedTable);
            }
        }

        private void OnDisplayColumnReferenceChanged()
        {
            // The sync may already rebuild Columns. The rebuild that follows runs regardless, so
            // the list also reflects the current source when the cached value was unchanged.
            SetDisplayColumnFromComponent();
            {
                var ot = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
                UpdateColumns(ot);
            }
        }

        private void OnOptionSourceReferenceChanged()
        {
            // Only null returns early; an empty string continues and resolves to the built-in
            // table through GetOptionSourceComponent.
            if (SelectionVariable.OptionSource == null)
            {
                //  If non-selected, the FixedTable tab is visible and this won't be necessary.
                return;
            }
            var ot = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
            UpdateColumns(ot);
            RaisePropertyChanged(nameof(OptionSourceKeyType));
        }

        private void OnComponentAdded(Component addedCmp)
        {
            // A component with this variable's name means the variable itself was added; any other
            // addition matters only if it is the option source.
            if (addedCmp.Name == SelectionVariable.Name)
            {
                OnAddedThisVariable();
            }
            else
            {
                OnAddedOtherComponent(addedCmp);
            }
        }

        private void OnAddedThisVariable()
        {
            var cmp = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
            UpdateColumns(cmp);
        }

        private void OnAddedOtherComponent(Component addedCmp)
        {
            if (addedCmp.Name == SelectionVariable.OptionSource)
            {
                var cmp = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
                UpdateColumns(cmp);
                RaisePropertyChanged(nameof(OptionSourceKeyType));
            }
        }

        private void OnComponentRemoved(string removedCmpName)
        {
            IOptionSourceComponent ot = null;
            // Only the removal of the current option source matters. If the lookup no longer finds
            // it, ot is null and the column list is empty. Columns is then cleared when no display
            // column is selected; otherwise the empty list goes to the synchronizer with the
            // selected name.
            if (SelectionVariable != null && removedCmpName == SelectionVariable.OptionSource)
            {
                ot = GetOptionSourceFixedTable(SelectionVariable.OptionSource);
                UpdateColumns(ot);
                RaisePropertyChanged(nameof(OptionSourceKeyType));
            }
        }


        /// <summary>
        /// The value type of the option source's keys, or None without an option source.
        /// </summary>
        public virtual ValType OptionSourceKeyType
        {
            get
            {
                // Record components report KeysValType directly, and dialogs compute it with a
                // callback that resolves names through Context. With a selection variable but a
                // null or empty OptionSource, the built-in table name is still looked up. Any
                // result that is neither kind, or no result at all, gives None.
                switch (GetOptionSourceFixedTable(SelectionVariable?.OptionSource))
                {
                    case IRecordComponent rc:
                        return rc.KeysValType;
                    case Dialog dlg:
                        return dlg.KeysValType((name, mask) => Context.FindComponent(name, mask));
                    default:
                        return ValType.None;
                }
            }
        }

        IOptionSourceComponent GetOptionSourceFixedTable(string optionSource)
        {
            // The as-cast yields null when the found component cannot serve as an option source.
            return GetOptionSourceComponent(optionSource) as EvmeDex.Platform.Components.IOptionSourceComponent;
        }

        Component GetOptionSourceComponent(string optionSource)
        {
            // A null or empty name is looked up as the built-in table. The variable is passed to
            // each lookup, and no variable means no result.
            if (SelectionVariable != null)
            {
                if (!string.IsNullOrEmpty(optionSource))
                {
                    return Context.FindComponent(optionSource, SelectionVariable);
                }
                else
                {
                    return Context.FindComponent(BuiltInTableComponentDescriptor.InternalName, SelectionVariable);
                }
            }

            return null;
        }

        private void UpdateColumns(IOptionSourceComponent ot)
        {
            // Example: with no selected column and a source that yields no columns, the list is
            // cleared. With any column or any selection, the built list and the selected name go
            // to RecordFieldDefListSynchronizer.Copy.
            var selectedColumnName = GetSelectedDisplayColumn();
            var columnsToDisplay = BuildColumnListToDisplay(ot);
            if (selectedColumnName == "" && columnsToDisplay.Count == 0)
            {
                Columns.Clear();
            }
            else
            {
                RecordFieldDefListSynchronizer.Copy(columnsToDisplay, Columns, selectedColumnName);
            }
        }

        private IList<RecordFieldDefDisplay> BuildColumnListToDisplay(IOptionSourceComponent ot)
        {
            var columnsToDisplay = new List<RecordFieldDefDisplay>();

            GetFixedTableColumns(ot, columnsToDisplay);

            var selectedColumnName = GetSelectedDisplayColumn();
            // When any column exists, an empty entry goes in front. Example: record fields A and B
            // give [empty, A, B], while no fields give an empty list.
            if (columnsToDisplay.Count > 0)
            {
                columnsToDisplay.Insert(0, new RecordFieldDefDisplay());
            }
            
            return columnsToDisplay;
        }

        private void GetFixedTableColumns(IOptionSourceComponent ot, IList<RecordFieldDefDisplay> columns)
        {
            if (ot != null)
            {
                // Dialogs contribute their items by name and type; record components contribute
                // one entry per field, built from DeepCopy(false).
                if (ot is Dialog dialog)
                {
                    var items = dialog.GetDialogItems(Context);
                    foreach (var item in items)
                    {
                        // A single-select item qualifies only if its option source resolves and
                        // has at most one key; either way it skips the type test below.
                        if (item is SingleSelectVariable)
                        {
                            var optionSource = GetOptionSourceFixedTable((item as SingleSelectVariable).OptionSource);
                            if (optionSource != null && optionSource.KeyCount <= 1)
                            {
                                columns.Add(new RecordFieldDefDisplay() { Name = item.Name, DialogItemType = item.Type });
                            }
                            continue;
                        }

                        // Layout, structural and multi-valued item types cannot serve as a display
                        // column, so they are excluded.
                        // (this version's item types: dialogs and dialog elements, multi-select and table variables).
                        if (item.Type != DialogItemType.Dialog && item.Type != DialogItemType.TextDialogElement
                            && item.Type != DialogItemType.HorizontalDividerDialogElement && item.Type != DialogItemType.VerticalSpacingDialogElement
                            && item.Type != DialogItemType.ScriptLinkDialogElement && item.Type != DialogItemType.ApplicationLinkDialogElement
                            && item.Type != DialogItemType.WebLinkDialogElement && item.Type != DialogItemType.ImageDialogElement
                            && item.Type != DialogItemType.InterviewEventDialogElement
                            && item.Type != DialogItemType.MultiSelectVariable && item.Type != DialogItemType.TableVariable)
                        {
                            columns.Add(new RecordFieldDefDisplay() { Name = item.Name, DialogItemType = item.Type });
                        }
                    }
                }
                else if (ot is IRecordComponent rc)
                {
                    foreach (var f in rc.Fields)
                    {
                        columns.Add(new RecordFieldDefDisplay(f.DeepCopy(false)));
                    }
                }
            }
        }

        private RecordFieldDefDisplay GetSelectedColumn(IOptionSourceComponent ot, string displayColumn)
        {
            return Columns?.FirstOrDefault(s => s?.Name == displayColumn);
        }

        private string GetSelectedDisplayColumn()
        {
            if (SelectionVariable == null)
                return "";

            return SelectionVariable.DisplayColumn;            
        }

        public override bool IsValid(out string validationMessage)
        {
            // Base validation runs first, and its message is kept on failure; next, option source
            // errors supply the message. On success the message is null.
            if (base.IsValid(out validationMessage) == false)
                return false;
            if (OptionSource.HasNoErrors == false)
            {
                validationMessage = OptionSource.OptionSourceError;
                return false;
            }
            validationMessage = null;
            return true;
        }
    }
}
