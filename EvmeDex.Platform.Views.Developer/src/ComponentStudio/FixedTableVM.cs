/*
 * Keeps an editable grid (Rows, made of FixedTableDataGridRow) in two-way sync with the FixedTable
 * component's Rows collection, and exposes the column, row and clipboard commands the table editor
 * uses. Two flags, _transferToGrid and _transferToComponent, mark which way a change is flowing,
 * so each side's collection handler skips the echo of a change the other side made.
 * UpdateComponentAsync binds the record, rebuilds the grid and subscribes to component row
 * changes, and the grid carries one extra blank row past the component's rows. Column commands act
 * at ColumnDisplayIndex and row commands at SelectedIndex; with IsFirstColumnFixed, column 0
 * cannot be inserted before, removed, moved or renamed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class FixedTableVM : BaseComponentViewModel
	{
		private IRecordComponent _record;
		/// <summary>
		/// True while component changes are being copied into grid rows; GridRows_CollectionChanged
		/// and GridRow_CellChanged check it so those grid changes are not written back to the
		/// component.
		/// </summary>
		internal bool _transferToGrid;

		/// <summary>
		/// True while grid changes are being written into FixedTable.Rows;
		/// ComponentRows_CollectionChanged returns early while it is set, so the component change
		/// does not add a second grid row.
		/// </summary>
		private bool _transferToComponent;
		private int _selectedIndex;
		private IFixedTableClipboardManager _fixedTableClipboardManager;
		private IWaitStateManager _waitStateManager;
		private int _columnDisplayIndex;

		/// <summary>
		/// Format pattern for per-column property names, e.g. GetColumnPropertyName(2) yields
		/// "FixedTableColumn_2".
		/// </summary>
		public static readonly string DynamicColumnName = "FixedTableColumn_{0}";

		public static string GetColumnPropertyName (int index)
		{
			return string.Format (DynamicColumnName, index);
		}

		public RecordDefinitionViewModel RecordDefinition { get; } = new RecordDefinitionViewModel(NameKind.Component);

		public ObservableCollection<FixedTableDataGridRow> Rows { get; } = new ObservableCollection<FixedTableDataGridRow>();
		/// <summary>
		/// -1 means no grid column is selected; the value is passed unchanged to the clipboard
		/// manager.
		/// </summary>
		private int _selectedColumnIndex = -1;
		/// <summary>
		/// Set by ReorderingColumn when a column drag starts and read by ReorderColumn as the
		/// source index when it ends.
		/// </summary>
		public int ReorderStartIndex { get; set; } = -1;

		public FixedTableVM (FixedTable component, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService, ISchedulerProvider schedulerProvider,
			IFixedTableClipboardManager fixedTableClipboardManager, IWaitStateManager waitStateManager, bool isFirstColumnFixed, bool isModal) : base (component, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, context, componentTranslationService, testBrowserService, schedulerProvider, isModal)
		{
			_fixedTableClipboardManager = fixedTableClipboardManager;
			_waitStateManager = waitStateManager;

			IsFirstColumnFixed = isFirstColumnFixed;

			// The grid side is subscribed here, but the component side is only subscribed in
			// UpdateComponentAsync, once a component is bound.
			Rows.CollectionChanged += GridRows_CollectionChanged;

			AppendColumnCommand = new DelegateCommand (AppendColumn, CanAppendColumn);
			InsertColumnCommand = new DelegateCommand (InsertColumn, CanInsertColumn);
			RemoveColumnCommand = new DelegateCommand (RemoveColumn, CanRemoveColumn);
			MoveColumnRightCommand = new DelegateCommand (MoveColumnRight, CanMoveColumnRight);
			MoveColumnLeftCommand = new DelegateCommand (MoveColumnLeft, CanMoveColumnLeft);
			RenameColumnCommand = new DelegateCommand (RenameColumn, CanRenameColumn);
			ReorderingColumnCommand = new DelegateCommand (ReorderingColumn);
			ReorderColumnCommand = new DelegateCommand (ReorderColumn);

			InsertRowCommand = new DelegateCommand (InsertRow, CanInsertRow);
			DeleteRowCommand = new DelegateCommand (DeleteRow, CanDeleteRow);
			MoveRowUpCommand = new DelegateCommand (MoveRowUp, CanMoveRowUp);
			MoveRowDownCommand = new DelegateCommand (MoveRowDown, CanMoveRowDown);

			PasteCommand = new DelegateCommand (Paste, CanPaste);
			CopyCommand = new DelegateCommand (Copy, CanCopy);
		}

		public override async Task InitializeAsync (Component component)
		{
			await base.InitializeAsync (component);
			RecordDefinition.SetAddFieldCallback (AddRecordField);
			RecordDefinition.FieldsCollection.CollectionChanged += FieldsCollection_CollectionChanged;
		}

		/// <summary>
		/// Adds the field and pads every existing row with an empty cell so each row keeps one cell
		/// per field; the outer undo group lets a single undo revert both steps.
		/// </summary>
		private void AddRecordField (RecordFieldDef def)
		{
			using (FixedTable.UndoGroup ()) {
				RecordDefinition.FieldsCollection.Add (def);
				// Component record definition changes might affect the fixed table rows/columns, which should be treaded as a single undoable transaction
				using (FixedTable.UndoGroup (string.Empty)) {
					// Add an empty cell to each existing row
					foreach (var row in FixedTable.Rows) {
						row.Cells.Add (string.Empty);
					}
				}
			}
		}

		public bool HasFields {
			get {
				return RecordDefinition.FieldsCollection.Count > 0;
			}
		}

		public FixedTable FixedTable {
			// Cast rather than 'as': any other component type throws InvalidCastException here.
			get => (FixedTable)Component;
		}

		#region RowListBox SelectedIndex
		/// <summary>
		/// Changing the selected row refreshes the can-execute state of the row and column commands
		/// that depend on it.
		/// </summary>
		public int SelectedIndex {
			get => _selectedIndex;
			set {
				if (value != _selectedIndex) {
					_selectedIndex = value;
					RaiseSelectedCommandsCanExecuteChanged ();
					RaisePropertyChanged ();
				}
			}
		}
		#endregion

		#region DataGrid SelectedIndicces
		public int SelectedColumnIndex {
			get => _selectedColumnIndex;
			set {
				if (_selectedColumnIndex != value) {
					_selectedColumnIndex = value;
					RaisePropertyChanged ();
				}
			}
		}
		#endregion

		/// <summary>
		/// Index of the column the column commands act on. Setting it does not refresh command
		/// availability; RaiseSelectedCommandsCanExecuteChanged does that.
		/// </summary>
		public int ColumnDisplayIndex {
			get {
				return _columnDisplayIndex;
			}
			set {
				if (_columnDisplayIndex != value) {
					_columnDisplayIndex = value;
					RaisePropertyChanged ();
				}
			}
		}

		public bool IsFirstColumnFixed { get; }

		#region AppendColumn command

		public DelegateCommand AppendColumnCommand { get; }

		private bool CanAppendColumn ()
		{
			if (FixedTable == null) {
				return false;
			}
			// Checks the view model's own read-only state, where the other column commands check
			// FixedTable.IsReadOnly.
			return !IsReadOnly;
		}

		private void AppendColumn ()
		{
			var proceed = false;

			var request = new CreateFixedTableColumnInteractionRequestContext() {
				ColumnType = ValType.Text,
				IsBuiltInTable = IsFirstColumnFixed,
				RecordsFieldDef = FixedTable.Fields
			};

			// proceed is read right after this call, so a column is added only if the callback has
			// already run when ShowNotification returns.
			_dialogService.ShowNotification ("CreateFixedTableColumnView", request, r => {
				proceed = request.Confirmed;
			});

			if (proceed) {
				FixedTable.AddField (request.ColumnName, request.ColumnType);
				// The new column is the last one; with 3 fields after the add, focus goes to
				// column 2.
				SetFocusedDataColumn (FixedTable.FieldsCount - 1);
			}
		}

		/// <summary>
		/// Asks the view to focus the Cells property at row 0, column columnIndex, in the tab for
		/// this table kind (the options tab when the component is named BUILTIN).
		/// </summary>
		private void SetFocusedDataColumn (int columnIndex)
		{
			var focusedProperty = new FocusedProperty {
				PropertyName = "Cells",
				PropertyIndex = 0,
				PropertyIndex2 = columnIndex,
				FocusData = null,
				FieldNumber = -1,
				FieldOffset = 0,
				Offset = 0,
				ContainerTag = Component.Name == @"BUILTIN" ? ExpanderTag.SelVarOptionsTab : ExpanderTag.FixedTableValuesTab
			};

			SetComponentPropertyFocusRequest.Raise (focusedProperty);
		}

		#endregion AppendColumn command

		#region InsertColumn command

		public DelegateCommand InsertColumnCommand { get; }

		private bool CanInsertColumn ()
		{
			if (FixedTable == null) {
				return false;
			}
			// With a fixed first column, inserting at 0 would put the new column in front of the
			// fixed one.
			if (ColumnDisplayIndex == 0 && IsFirstColumnFixed) {
				return false;
			}
			return !FixedTable.IsReadOnly && ColumnDisplayIndex >= 0 && ColumnDisplayIndex < FixedTable.Fields.Count;
		}

		/// <summary>
		/// Inserts a new column at the current position of <see cref="ColumnDisplayIndex"/>.
		/// </summary>
		public void InsertColumn ()
		{
			// Repeats the guard because this public method can be called without going through the
			// command.
			if (!CanInsertColumn ()) {
				return;
			}
			var proceed = false;

			var request = new CreateFixedTableColumnInteractionRequestContext() {
				ColumnType = ValType.Text,
				IsBuiltInTable = IsFirstColumnFixed,
				RecordsFieldDef = FixedTable.Fields
			};

			_dialogService.ShowNotification ("CreateFixedTableColumnView", request, r => {
				proceed = request.Confirmed;
			});

			if (proceed) {
				// InsertField pushes the old column at this index one place right, so focusing the
				// same index lands on the new column.
				FixedTable.InsertField (ColumnDisplayIndex, request.ColumnName, request.ColumnType);
				SetFocusedDataColumn (ColumnDisplayIndex);
			}
		}

		#endregion InsertColumn command

		#region RemoveColumn command

		public DelegateCommand RemoveColumnCommand { get; }

		private bool CanRemoveColumn ()
		{
			if (FixedTable == null) {
				return false;
			}
			if (ColumnDisplayIndex == 0 && IsFirstColumnFixed) {
				return false;
			}
			// Fields.Count > 1 keeps at least one column in the table.
			return !FixedTable.IsReadOnly && FixedTable.Fields.Count > 1 && ColumnDisplayIndex >= 0 && ColumnDisplayIndex < FixedTable.Fields.Count;
		}

		/// <summary>
		/// Removes the column at <see cref="ColumnDisplayIndex"/>.
		/// </summary>
		public void RemoveColumn ()
		{
			if (!CanRemoveColumn ()) {
				return;
			}
			FixedTable.RemoveField (ColumnDisplayIndex);
		}

		#endregion RemoveColumn command

		#region MoveColumnRight command

		public DelegateCommand MoveColumnRightCommand { get; }

		private bool CanMoveColumnRight ()
		{
			if (FixedTable == null) {
				return false;
			}

			if (ColumnDisplayIndex == 0 && IsFirstColumnFixed) {
				return false;
			}
			// The upper bound leaves out the last column; with 4 fields, indices 0 to 2 can move
			// right (1 to 2 when the first column is fixed).
			return !FixedTable.IsReadOnly && ColumnDisplayIndex >= 0 && ColumnDisplayIndex < FixedTable.Fields.Count - 1;
		}

		/// <summary>
		/// Moves the column at <see cref="ColumnDisplayIndex"/> one position to the right.
		/// </summary>
		public void MoveColumnRight ()
		{
			if (!CanMoveColumnRight ()) {
				return;
			}

			FixedTable.MoveField (ColumnDisplayIndex, ColumnDisplayIndex + 1);
			SetFocusedDataColumn (ColumnDisplayIndex + 1);
		}

		#endregion MoveColumnRight command

		#region MoveColumnLeft command

		public DelegateCommand MoveColumnLeftCommand { get; }

		private bool CanMoveColumnLeft ()
		{
			if (FixedTable == null) {
				return false;
			}

			// Blocks index 1 so nothing can swap into the fixed column's position 0.
			if (ColumnDisplayIndex == 1 && IsFirstColumnFixed) {
				return false;
			}
			return !FixedTable.IsReadOnly && ColumnDisplayIndex > 0 && ColumnDisplayIndex < FixedTable.Fields.Count;
		}

		/// <summary>
		/// Moves the column at <see cref="ColumnDisplayIndex"/> one position to the left.
		/// </summary>
		public void MoveColumnLeft ()
		{
			if (!CanMoveColumnLeft ()) {
				return;
			}
			FixedTable.MoveField (ColumnDisplayIndex, ColumnDisplayIndex - 1);
			SetFocusedDataColumn (ColumnDisplayIndex - 1);
		}
		#endregion MoveColumnLeft command

		#region ReorderColumn command
		public DelegateCommand ReorderingColumnCommand { get; }

		private void ReorderingColumn ()
		{
			// Remembers the drag source; ReorderColumn later moves from this index to wherever
			// ColumnDisplayIndex points after the drop.
			ReorderStartIndex = ColumnDisplayIndex;
		}

		#region ReorderColumn command

		public DelegateCommand ReorderColumnCommand { get; }

		/// <summary>
		/// Moves the column at <see cref="ReorderStartIndex"/> to the position at <see cref="ColumnDisplayIndex"/>.
		/// </summary>
		private void ReorderColumn ()
		{
			// Moves only when both source and target fall inside the field list; otherwise nothing
			// happens.
			if (ColumnDisplayIndex >= 0 && ColumnDisplayIndex < FixedTable.Fields.Count && ReorderStartIndex >= 0 && ReorderStartIndex < FixedTable.Fields.Count) {
				FixedTable.MoveField (ReorderStartIndex, ColumnDisplayIndex);
			}
		}

		#endregion ReorderColumn command
		#endregion

		#region RenameColumn command

		public DelegateCommand RenameColumnCommand { get; }

		private bool CanRenameColumn ()
		{
			if (FixedTable == null) {
				return false;
			}
			if (ColumnDisplayIndex == 0 && IsFirstColumnFixed) {
				return false;
			}
			return !FixedTable.IsReadOnly && ColumnDisplayIndex >= 0 && ColumnDisplayIndex < FixedTable.Fields.Count;
		}

		/// <summary>
		/// Renames the column at <see cref="ColumnDisplayIndex"/>.
		/// </summary>
		public void RenameColumn ()
		{
			if (!CanRenameColumn ()) {
				return;
			}
			if (ColumnDisplayIndex < 0 || ColumnDisplayIndex >= FixedTable.FieldsCount) {
				throw new ArgumentOutOfRangeException (nameof (ColumnDisplayIndex));
			}
			// Only publishes the field definition; the renaming is done by whoever subscribes to
			// ColumnRenameEvent.
			_eventAggregator.GetEvent<ColumnRenameEvent> ().Publish (FixedTable.Fields[ColumnDisplayIndex]);
		}
		#endregion RenameColumn command

		#region DeleteRow command

		public DelegateCommand DeleteRowCommand { get; }

		private bool CanDeleteRow ()
		{
			if (FixedTable == null) {
				return false;
			}
			// The bound is FixedTable.Rows.Count, not Rows.Count, so selecting the grid's trailing
			// blank row disables delete.
			return !FixedTable.Fields.IsReadOnly && SelectedIndex >= 0 && SelectedIndex < FixedTable.Rows.Count;
		}

		/// <summary>
		/// Deletes the row at the index specified by <see cref="SelectedIndex"/>.
		/// </summary>
		private void DeleteRow ()
		{
			if (!CanDeleteRow ()) {
				return;
			}
			var idx = SelectedIndex;

			// Removing the grid row also removes the matching component row, through
			// GridRows_CollectionChanged, because _transferToGrid is false here.
			RemoveRow (idx);

			// Keeps the selection at the same position, or at the last grid row. With 3 component
			// rows, deleting index 2 leaves index 2, now the blank row; an empty grid gives -1.
			SelectedIndex = Math.Min (idx, Rows.Count - 1);
			// Needed because the setter raises nothing when the index is unchanged, which is the
			// usual case after a delete.
			RaiseSelectedCommandsCanExecuteChanged ();

		}

		#endregion DeleteRow command

		#region MoveRowUp command

		public DelegateCommand MoveRowUpCommand { get; }

		private bool CanMoveRowUp ()
		{
			if (FixedTable == null) {
				return false;
			}

			// Row 0 cannot move up, and the blank trailing row is out of range.
			return !FixedTable.IsReadOnly && SelectedIndex > 0 && SelectedIndex < FixedTable.Rows.Count;
		}

		private void MoveRowUp ()
		{
			if (!CanMoveRowUp ()) {
				return;
			}

			// The grid Move reaches GridRows_CollectionChanged, which moves the component row the
			// same way.
			Rows.Move (SelectedIndex, SelectedIndex - 1);
		}

		#endregion MoveRowUp command

		#region MoveRowDown command

		public DelegateCommand MoveRowDownCommand { get; }

		private bool CanMoveRowDown ()
		{
			if (FixedTable == null) {
				return false;
			}

			// Count - 1 keeps the last component row from moving down into the blank row.
			return !FixedTable.IsReadOnly && SelectedIndex >= 0 && SelectedIndex < FixedTable.Rows.Count - 1;
		}

		private void MoveRowDown ()
		{
			if (!CanMoveRowDown ()) {
				return;
			}

			Rows.Move (SelectedIndex, SelectedIndex + 1);
		}

		#endregion MoveRowDown command

		#region InsertRow command

		public DelegateCommand InsertRowCommand { get; }

		private bool CanInsertRow ()
		{
			if (FixedTable == null) {
				return false;
			}
			// Inserting needs a selected component row; with no component rows, Count - 1 is -1
			// and insert is disabled.
			return !FixedTable.Fields.IsReadOnly && SelectedIndex >= 0 && SelectedIndex <= FixedTable.Rows.Count - 1;
		}

		/// <summary>
		/// Inserts an empty row at the index specified by <see cref="SelectedIndex"/>.
		/// Other rows after the insert point will shift down.
		/// </summary>
		private void InsertRow ()
		{
			if (!CanInsertRow ()) {
				return;
			}

			var idx = SelectedIndex;

			// The component insert comes first with _transferToComponent set, so
			// ComponentRows_CollectionChanged does not create a grid row. The grid insert follows
			// with _transferToGrid set, so GridRows_CollectionChanged does not insert into the
			// component again.
			_transferToComponent = true;

			FixedTable.Rows.Insert (idx, new FixedTableRow (FixedTable.Fields.Select (f => string.Empty)));

			_transferToComponent = false;
			_transferToGrid = true;
			// Builds an empty grid row bound to the component row just inserted at the same index.
			CreateFixedTableDataGridRow (FixedTable.Fields.Select (f => string.Empty), FixedTable.Rows[idx], idx);
			_transferToGrid = false;
			Rows[idx].Validate ();

			SelectedIndex = idx;
		}

		#endregion InsertRow command

		#region Paste command

		public DelegateCommand PasteCommand { get; }

		private void Paste ()
		{
			_waitStateManager.WaitForIdleState ();

			// A negative SelectedIndex pastes from row 0; SelectedColumnIndex is passed as is,
			// including -1.
			_fixedTableClipboardManager.Paste (FixedTable, SelectedIndex >= 0 ? SelectedIndex : 0, SelectedColumnIndex);
		}

		private bool CanPaste ()
		{
			if (FixedTable == null) {
				return false;
			}

			return _fixedTableClipboardManager.CanPaste (FixedTable, SelectedIndex, SelectedColumnIndex);
		}

		#endregion Paste command

		#region Copy command

		public DelegateCommand CopyCommand { get; }


		private void Copy ()
		{
			_fixedTableClipboardManager.Copy (FixedTable);
		}

		private bool CanCopy ()
		{
			return _fixedTableClipboardManager.CanCopy (FixedTable);
		}
		#endregion Copy command

		/// <summary>
		/// Mirrors component row changes into the grid. Changes the grid itself started are skipped
		/// through _transferToComponent.
		/// </summary>
		private void ComponentRows_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_transferToComponent) {
				return;
			}
			var idx = 0;
			_transferToGrid = true;

			switch (e.Action) {
			case NotifyCollectionChangedAction.Add:
				// Copies one cell per record field, in order, so the new row needs at least as
				// many cells as there are fields.
				var newItem = FixedTable.Rows[e.NewStartingIndex];
				var newList = new List<string> ();
				foreach (var item in RecordDefinition.FieldsCollection) {
					newList.Add (newItem.Cells[idx++]);
				}
				CreateFixedTableDataGridRow (newList, newItem, e.NewStartingIndex);
				break;
			case NotifyCollectionChangedAction.Remove:
				RemoveRow (e.OldStartingIndex);
				break;
			case NotifyCollectionChangedAction.Replace:
				// Updates the existing grid cells in place, keeping the same row object and its
				// CellChanged subscription.
				var oldRow = Rows[e.OldStartingIndex];

				foreach (var item in FixedTable.Rows[e.OldStartingIndex].Cells) {
					oldRow.Cells[idx++].Content = item;
				}
				break;
			case NotifyCollectionChangedAction.Move:
				// The arguments here are in the same order as the component move. Any change
				// must keep the grid order identical to the component order, or later index-based
				// syncing writes to the wrong rows.
				Rows.Move (e.OldStartingIndex, e.NewStartingIndex);
				break;
			case NotifyCollectionChangedAction.Reset:
				// Disposes every grid row, then rebuilds from the component, which also adds back
				// the trailing blank row.
				while (Rows.Count > 0) {
					var r = Rows.First ();
					Rows.Remove (r);
					r.Dispose ();
				}
				LoadRowsFromComponent ();
				break;
			}
			_transferToGrid = false;
		}

		/// <summary>
		/// Removes the row from the grid before disposing it; the removal fires
		/// GridRows_CollectionChanged, which either unsubscribes the row or removes the matching
		/// component row.
		/// </summary>
		private void RemoveRow (int index)
		{
			var row = Rows[index];
			Rows.RemoveAt (index);
			row.Dispose ();
		}

		private void GridRows_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			// Echo of a change made from the component side: only drop the removed row's handler
			// and refresh command state.
			if (_transferToGrid) {
				if (e.Action == NotifyCollectionChangedAction.Remove) {
					((FixedTableDataGridRow)e.OldItems[0]).CellChanged -= GridRow_CellChanged;
				}
				RaiseSelectedCommandsCanExecuteChanged ();
				CopyCommand.RaiseCanExecuteChanged ();
				return;
			}

			_transferToComponent = true;
			int index;

			switch (e.Action) {
			case NotifyCollectionChangedAction.Add:
				FixedTable.Rows.Insert (e.NewStartingIndex, new FixedTableRow (Rows[e.NewStartingIndex].Cells.Select (c => c.Content)));
				break;
			case NotifyCollectionChangedAction.Remove:
				// The trailing blank grid row has no component row. With 3 component rows,
				// removing grid index 3 leaves the component untouched.
				if (FixedTable.Rows.Count > e.OldStartingIndex) {
					var removingRow = (FixedTableDataGridRow)e.OldItems[0];
					FixedTable.Rows.RemoveAt (e.OldStartingIndex);
					removingRow.Dispose ();
				}
				break;
			case NotifyCollectionChangedAction.Replace:
				var replacingRow = Rows[e.OldStartingIndex];
				index = 0;

				foreach (var cell in replacingRow.Cells) {
					// Writes cell contents back by position into the component row at the same
					// index.
					FixedTable.Rows[e.OldStartingIndex].Cells[index++] = cell.Content;
				}
				break;
			case NotifyCollectionChangedAction.Move:
				FixedTable.Rows.Move (e.OldStartingIndex, e.NewStartingIndex);
				break;
			}
			CopyCommand.RaiseCanExecuteChanged ();
			_transferToComponent = false;
		}

		/// <summary>
		/// Writes a grid cell edit into the component. An edit in the trailing blank row (index
		/// equal to the component row count) first appends a new blank grid row, then adds an empty
		/// component row bound to the edited grid row, and then writes the value.
		/// </summary>
		private void GridRow_CellChanged (object sender, CellChangedEventArgs e)
		{
			var rowIdx = Rows.IndexOf ((FixedTableDataGridRow)sender);

			if (rowIdx == FixedTable.Rows.Count) {
				_transferToGrid = true;
				CreateFixedTableDataGridRow ();
				_transferToGrid = false;
				AddNewComponentRow ();
			}
			// Skipped while _transferToGrid is set, so grid updates pushed from the component are
			// not written back.
			if (!_transferToGrid) {
				_transferToComponent = true;
				var row = FixedTable.Rows[rowIdx];
				// A row with too few cells gets one appended; e.g. with 2 cells, an edit at
				// ColIndex 2 becomes the third cell.
				if (row.Cells.Count > e.ColIndex) {
					row.Cells[e.ColIndex] = e.Cell;
				} else {
					row.Cells.Add (e.Cell);
				}
				_transferToComponent = false;
			}
		}

		protected override void component_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == @"Fields") {
				// _record is only assigned in UpdateComponentAsync, so the field collection is
				// rebound from it after a component is bound.
				RecordDefinition.FieldsCollection = _record.Fields;
			}
			base.component_PropertyChanged (sender, e);
		}

		private void FieldsCollection_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged (nameof (HasFields));
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				// Guard for a component with no row collection; the grid side is still
				// unsubscribed and disposed below.
				if (FixedTable?.Rows != null) {
					FixedTable.Rows.CollectionChanged -= ComponentRows_CollectionChanged;
				}
				foreach (var row in Rows) {
					row.CellChanged -= GridRow_CellChanged;
					row.Dispose ();
				}
				Rows.CollectionChanged -= GridRows_CollectionChanged;
				RecordDefinition.FieldsCollection.CollectionChanged -= FieldsCollection_CollectionChanged;
				RecordDefinition.Dispose ();
			}
			base.Dispose (disposing);
		}

		protected override string GetVMPropertyFromComponentProperty (string propertyName)
		{
			// Maps the component's Fields property to the view model's FieldsCollection for change
			// notifications.
			if (propertyName == @"Fields") {
				return nameof (RecordDefinitionViewModel.FieldsCollection);
			}
			return base.GetVMPropertyFromComponentProperty (propertyName);
		}
		public override FocusedProperty SetFocusedProperty (string propertyName, object focusData, ExpanderTag tag)
		{
			// Routes focus to the tab that edits the named property; other names keep the caller's
			// tag.
			if (propertyName == "Cells") {
				tag = ExpanderTag.FixedTableValuesTab;
			} else if (propertyName == "RecordFieldDef.Name" || propertyName == "Type" || propertyName == "IsKey" || propertyName == "IsOptional") {
				tag = ExpanderTag.RecordDefTab;
			} else if (propertyName == @"Annotation") {
				tag = ExpanderTag.NotesTab;
			}
			return base.SetFocusedProperty (propertyName, focusData, tag);
		}

		protected override FixedTableVM GetFixedTableVM ()
		{
			return this;
		}

		/// <summary>
		/// Append, Paste, Copy and the reorder commands are not refreshed here; Copy is refreshed
		/// separately by the grid row handler.
		/// </summary>
		public void RaiseSelectedCommandsCanExecuteChanged ()
		{
			InsertColumnCommand?.RaiseCanExecuteChanged ();
			RemoveColumnCommand?.RaiseCanExecuteChanged ();
			MoveColumnRightCommand?.RaiseCanExecuteChanged ();
			MoveColumnLeftCommand?.RaiseCanExecuteChanged ();
			RenameColumnCommand?.RaiseCanExecuteChanged ();
			InsertRowCommand?.RaiseCanExecuteChanged ();
			DeleteRowCommand?.RaiseCanExecuteChanged ();
			MoveRowUpCommand?.RaiseCanExecuteChanged ();
			MoveRowDownCommand?.RaiseCanExecuteChanged ();
		}
		/// <summary>
		/// Binds the record, rebuilds the grid from the component and then hooks component row
		/// changes, in that order, so the rebuild does not trigger the handler.
		/// </summary>
		public override async Task UpdateComponentAsync ()
		{
			if ((Component is IRecordComponent) == false) {
				throw new ArgumentOutOfRangeException (nameof (Component), string.Format ("Argument must of type {0}", typeof (IRecordComponent)));
			}
			_record = (IRecordComponent)Component;
			RecordDefinition.RecordComponent = _record;

			foreach (var r in Rows) {
				r.Dispose ();
			}
			Rows.Clear ();
			LoadRowsFromComponent ();

			// Removing before adding keeps repeated calls from subscribing the handler twice.
			FixedTable.Rows.CollectionChanged -= ComponentRows_CollectionChanged;
			FixedTable.Rows.CollectionChanged += ComponentRows_CollectionChanged;

			RaisePropertyChanged (nameof (HasFields));

			await base.UpdateComponentAsync ();
		}

		/// <summary>
		/// _transferToGrid is set while rows are added, so the grid handler does not insert them
		/// into the component again. One blank row goes at the end to take new entries.
		/// </summary>
		private void LoadRowsFromComponent ()
		{
			_transferToGrid = true;
			foreach (FixedTableRow row in FixedTable.Rows) {
				CreateFixedTableDataGridRow (row.Cells, row);
			}
			CreateFixedTableDataGridRow ();

			_transferToGrid = false;
			RaiseSelectedCommandsCanExecuteChanged ();
		}

		private void CreateFixedTableDataGridRow ()
		{
			CreateFixedTableDataGridRow (RecordDefinition.FieldsCollection.Select (f => string.Empty), null);
		}

		/// <summary>
		/// Cells past FixedTable.Fields.Count are dropped: 5 cells with 3 fields give a 3-cell row.
		/// An index of -1, or one at or past Rows.Count, appends the row.
		/// </summary>
		private void CreateFixedTableDataGridRow (IEnumerable<string> cells, FixedTableRow fixedTableRow, int index = -1)
		{
			var row = new FixedTableDataGridRow (FixedTable, fixedTableRow, this, PropertyTemplateModel, _schedulerProvider);

			var idx = 0;
			foreach (var cell in cells) {
				if (idx >= FixedTable.Fields.Count) {
					break;
				}
				row.AddCell (CreateGridCell (cell), fixedTableRow);
				idx++;
			}

			row.CellChanged += GridRow_CellChanged;

			if (index >= 0 && index < Rows.Count) {
				Rows.Insert (index, row);
			} else {
				Rows.Add (row);
			}
		}


		/// <summary>
		/// Runs each grid row's validation, the trailing blank row included.
		/// </summary>
		public void RowValidate ()
		{
			foreach (var row in Rows) {
				row.Validate ();
			}
		}

		internal FixedTableDataGridCell CreateGridCell (string content)
		{
			return new FixedTableDataGridCell (content, PropertyTemplateModel, _dialogService, _schedulerProvider, _eventAggregator);
		}

		/// <summary>
		/// Inserts a component row matching the grid row at index, unless the change came from the
		/// component side.
		/// </summary>
		private void OnGridRowAdded (int index)
		{
			if (!_transferToGrid) {
				_transferToComponent = true;
				FixedTable.Rows.Insert (index, new FixedTableRow (Rows[index].Cells.Select (c => c.Content)));
				_transferToComponent = false;
			}
		}

		/// <summary>
		/// Builds an empty component row with one cell per field and adds it with
		/// _transferToComponent set, so no extra grid row is created. It then binds it to the grid
		/// row at the same index: with 3 component rows, the edited grid row 3 is bound to the new
		/// component row 3.
		/// </summary>
		private void AddNewComponentRow ()
		{
			FixedTableRow newRow = new FixedTableRow ();
			foreach (var item in RecordDefinition.FieldsCollection) {
				newRow.Cells.Add ("");
			}
			_transferToComponent = true;
			FixedTable.Rows.Add (newRow);
			_transferToComponent = false;
			Rows[FixedTable.Rows.Count - 1].FixedTableRow = FixedTable.Rows[FixedTable.Rows.Count - 1];
		}
	}
}
