using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	/// <summary>
	/// Provides downcasted DataGrid view for FixedTable component.
	/// </summary>
	public class FixedTableDataGrid : DataGrid, IDisposable {
		#region Constructors

		/// <summary>
		/// Registers the dependency properties. SelectedColumnIndex defaults to -1, which is the
		/// same value UpdateSelectedColumnIndex sets when there is no current column.
		/// </summary>
		static FixedTableDataGrid() {

			OptionColumnsProperty = DependencyProperty.Register(
				"OptionColumns",
				typeof(RecordFieldsDef),
				typeof(FixedTableDataGrid),
				new PropertyMetadata(null, new PropertyChangedCallback(OnOptionColumnsChanged)));

			ComponentRepositoryContextProperty = DependencyProperty.Register(
				"ComponentRepositoryContext",
				typeof(IComponentRepositoryContext),
				typeof(FixedTableDataGrid),
				new PropertyMetadata(null, new PropertyChangedCallback(OnComponentRepositoryContextChanged)));

			FixedTableProperty = DependencyProperty.Register(
				"FixedTable",
				typeof(FixedTable),
				typeof(FixedTableDataGrid),
				new PropertyMetadata(null, new PropertyChangedCallback(OnFixedTableReferenceChanged)));

			SelectedColumnIndexProperty = DependencyProperty.Register(
				"SelectedColumnIndex",
				typeof(int),
				typeof(FixedTableDataGrid),
				new PropertyMetadata(-1));

			PasteCommandProperty = DependencyProperty.Register(
				"PasteCommand",
				typeof(ICommand),
				typeof(FixedTableDataGrid),
				new PropertyMetadata(null));

			EditingElementStyle = new Style(typeof(TextBox));
			EditingElementStyle.Setters.Add(new Setter(TextBox.PaddingProperty, new Thickness(4.0)));
			EditingElementStyle.Setters.Add(new Setter(TextBox.BorderThicknessProperty, new Thickness(0.0)));

			ElementStyle = new Style(typeof(TextBlock));
			ElementStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(4.0)));
		}

		public FixedTableDataGrid() : base() {
			Loaded += FixedTableDataGrid_Loaded;
			Unloaded += FixedTableDataGrid_Unloaded;
		}

		/// <summary>
		/// Runs on every load, so these handlers are attached again each time. Columns are built
		/// now only if the grid is visible; a hidden grid waits for IsVisibleChanged.
		/// </summary>
		private void FixedTableDataGrid_Loaded(object sender, RoutedEventArgs e) {
			// this one traps when the view as a whole is visible or not, e.g. when changing tabs
			this.IsVisibleChanged += FixedTableDataGrid_IsVisibleChanged;

			this.GotKeyboardFocus += FixedTableDataGrid_GotKeyboardFocus;

			SelectedCellsChanged += FixedTableDataGrid_SelectedCellsChanged;

			if (this.IsVisible) {
				UpdateColumnList();
			}

			UpdateSelectedColumnIndex();

		}

		private void FixedTableDataGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			// Focus can arrive without a selection change, so the selected row and column index
			// are resynced here.
			this.Dispatcher.Invoke(() => SyncRowWithCurrentCell());
		}

		private void FixedTableDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {
			UpdateSelectedColumnIndex();
		}

		#endregion Constructors

		#region OptionColumns

		// Using a DependencyProperty as the backing store for RecordFieldsDef.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty OptionColumnsProperty;

		public RecordFieldsDef OptionColumns {
			get { return (RecordFieldsDef)GetValue(OptionColumnsProperty); }
			set { SetValue(OptionColumnsProperty, value); }
		}

		private static void OnOptionColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((FixedTableDataGrid)d).OnOptionColumnsChanged((RecordFieldsDef)e.OldValue, (RecordFieldsDef)e.NewValue);
		}

		/// <summary>
		/// CollectionChangedEventManager holds the handler weakly, so the field collection does not
		/// keep this grid alive. The rebuild runs after resubscribing, so edits to the new
		/// collection are already tracked.
		/// </summary>
		private void OnOptionColumnsChanged(RecordFieldsDef oldVal, RecordFieldsDef newVal) {
			if (oldVal != null || newVal != null) {
				if (oldVal != null) {
					CollectionChangedEventManager.RemoveHandler(oldVal, OptionColumns_CollectionChanged);
				}
				if (newVal != null) {
					CollectionChangedEventManager.AddHandler(newVal, OptionColumns_CollectionChanged);
				}
				UpdateColumnList();
			}
		}

		#endregion Options

		#region ComponentRepositoryContext

		// Using a DependencyProperty as the backing store for ComponentRepositoryContext.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ComponentRepositoryContextProperty;

		public IComponentRepositoryContext ComponentRepositoryContext {
			get { return (IComponentRepositoryContext)GetValue(ComponentRepositoryContextProperty); }
			set { SetValue(ComponentRepositoryContextProperty, value); }
		}

		private static void OnComponentRepositoryContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((FixedTableDataGrid)d).OnComponentRepositoryContextChanged((IComponentRepositoryContext)e.OldValue, (IComponentRepositoryContext)e.NewValue);
		}

		/// <summary>
		/// This is a strong subscription to the context event. It is dropped here when the context
		/// changes, and also in Dispose.
		/// </summary>
		private void OnComponentRepositoryContextChanged(IComponentRepositoryContext oldVal, IComponentRepositoryContext newVal) {
			if (_context != null) {
				_context.ComponentCollectionChanged -= OnComponentCollectionChanged;
			}
			_context = newVal;
			if (_context != null) {
				_context.ComponentCollectionChanged += OnComponentCollectionChanged;
			}
		}

		// context field
		private IComponentRepositoryContext _context;

		/// <summary>
		/// Reads FixedTable.Name, so FixedTable must be set once a context is attached. Only a
		/// rename whose item name matches the current table name rebuilds the columns.
		/// </summary>
		private void OnComponentCollectionChanged(object sender, ComponentCollectionChangedEventArgs e) {
			// see if it's the (possibly renamed) table that's changed
			if (e.Action == ComponentCollectionChangedAction.Update && e.Item.Name == FixedTable.Name) {
				OnFixedTablePropertiesChanged();
			}
		}

		private void OnFixedTablePropertiesChanged() {
			UpdateColumnList();
		}
		#endregion ComponentRepositoryContext

		#region FixedTable

		// Using a DependencyProperty as the backing store for FixedTable.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty FixedTableProperty;

		public FixedTable FixedTable {
			get { return (FixedTable)GetValue(FixedTableProperty); }
			set { SetValue(FixedTableProperty, value); }
		}

		private static void OnFixedTableReferenceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((FixedTableDataGrid)d).OnFixedTableReferenceChanged((FixedTable)e.OldValue, (FixedTable)e.NewValue);
		}

		private void OnFixedTableReferenceChanged(FixedTable oldVal, FixedTable newVal) {
			UpdateColumnList();
		}

		#endregion FixedTable

		#region SelectedColumnIndex

		// Using a DependencyProperty as the backing store for SelectedColumnIndex.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty SelectedColumnIndexProperty;

		public int SelectedColumnIndex {
			get { return (int)GetValue(SelectedColumnIndexProperty); }
			set { SetValue(SelectedColumnIndexProperty, value); }
		}

		#endregion SelectedColumnIndex

		#region PasteCommand

		// Using a DependencyProperty as the backing store for PasteCommand.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty PasteCommandProperty;

		public ICommand PasteCommand {
			get { return (ICommand)GetValue(PasteCommandProperty); }
			set { SetValue(PasteCommandProperty, value); }
		}

		#endregion PasteCommand

		/// <summary>
		/// Ctrl+V without Shift goes to PasteCommand. It is marked handled only if the command can
		/// execute; otherwise the key falls through to the base handler.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			if (e.Key == Key.V && IsControlKeyDown(e.KeyboardDevice) && !IsShiftKeyDown(e.KeyboardDevice)) {
				// got to handle the special paste case here, as the "normal" handler will never get called while we're editing
				if (PasteCommand != null && PasteCommand.CanExecute(null)) {
					e.Handled = true;
					PasteCommand.Execute(null);
				}
			}
			else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Return) {
				// Up, Down and Enter are offered first to an open fast-field drop-down. If the
				// field view handles them, the base DataGrid navigation is skipped.
				var c = CurrentCell.Column as DataGridTemplatableTextColumn;
				if (c != null) {
					var r = CurrentCell.Item as FixedTableDataGridRow;
					// The column's position in Columns is used as the index into the row's cells, so the bounds check
					// guards against a column position beyond the row's cell list.
					int ci = Columns.IndexOf(c);
					if (r != null && ci >= 0 && ci < r.Cells.Count && r.Cells[ci].TemplateViewModel.IsFastFieldOpen) {
						var source = e.OriginalSource as DependencyObject;
						if (source != null) {
							// look for a field view as a visual parent, if it's there, ask it to process up/down arrow keys and enter
							// where this matters is that if the field view is showing its drop-down list and the user types a character,
							// the list will update, and we want the up/down/enter first, not the datagrid's cell navigation ones
							var view = source.GetVisualParent<FastMergeFieldView>();
							if (view != null) {
								view.ForcePreviewKeyDownHandling(e);
								if (e.Handled) {
									return;
								}
							}
						}
					}
				}
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Bindings are restored before the base preparation runs. Items that are not
		/// FixedTableDataGridRow get only the base handling.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			var row = element as DataGridRow;
			if (row != null) {
				var r = item as FixedTableDataGridRow;
				if (r != null) {
					// make the row visually a little smaller so user sees that there's something funny
					row.MaxHeight = MaxRowHeight;

					// because the grid doesn't for some reason maintain proper bindings to the template/text-proper visual components
					// between item additions, we need to do it manually, which is what this method is for
					UpdateRowBindings(row, r);
				}
			}
			base.PrepareContainerForItemOverride(element, item);
		}

		/// <summary>
		/// Cells whose containers are not yet generated come back null and are skipped, so only
		/// realized cells are rebound.
		/// </summary>
		private void UpdateRowBindings(DataGridRow gridRow, FixedTableDataGridRow itemRow) {
			int count = GetColumnsCount();
			for (int i = 0; i < count; ++i) {
				var cell = GetCell(gridRow, i);
				if (cell != null) {
					cell.DataContext = itemRow;
					FrameworkElement contentElement = GetCellGeneratedElement(cell);
					if (contentElement is TemplatableTextFocusScope) {
						DataGridTemplatableTextColumn.UpdateCellBinding(cell, CreateColumnBinding(i), contentElement);
					}
					else if (contentElement is ExpressionOrTextEditor) {
						DataGridEditableTextColumn.UpdateCellBinding(cell, CreateColumnBinding(i), contentElement);
					}
				}
			}
		}

		private const double MaxRowHeight = 200.0;

		/// <summary>
		/// The index i is the container index within the row's cells presenter, not a display
		/// position.
		/// </summary>
		private DataGridCell GetCell(DataGridRow gridRow, int i) {
			var presenter = GetDataGridCellsPresenter(gridRow);
			return (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(i);
		}

		/// <summary>
		/// Searches the visual tree depth-first and returns the first presenter found, or null if
		/// there is none.
		/// </summary>
		private DataGridCellsPresenter GetDataGridCellsPresenter(DependencyObject parent) {
			int childNum = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0 ; i < childNum ; i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child == null) {
					break;
				}
				else {
					var presenter = child as DataGridCellsPresenter;
					if (presenter != null) {
						return presenter;
					}
					else {
						presenter = GetDataGridCellsPresenter(child);
						if (presenter != null) {
							return presenter;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Searches depth-first. At each child, a TemplatableTextFocusScope is matched before an
		/// ExpressionOrTextEditor, and the search does not descend into a match.
		/// </summary>
		private FrameworkElement GetCellGeneratedElement(DependencyObject parent) {
			int childNum = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0 ; i < childNum ; i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child == null) {
					break;
				}
				else {
					// is this the right one we're looking for?
					var fe = child as TemplatableTextFocusScope;
					if (fe != null) {
						return fe;
					}
					var e = child as ExpressionOrTextEditor;
					if (e != null) {
						return e;
					}
					else {
						// no, time to recurse
						var result = GetCellGeneratedElement(child);
						if (result != null) {
							return result;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Assumes every row has as many cells as the first. Returns 0 when there are no items or
		/// when the first item is not an IFixedTableDataGridRow.
		/// </summary>
		private int GetColumnsCount() {
			if (Items.Count > 0) {
				var ftItem = Items[0] as IFixedTableDataGridRow;
				if (ftItem != null) {
					return ftItem.Cells.Count;
				}
			}
			return 0;
		}

		private static bool IsControlKeyDown(KeyboardDevice kbd) {
			return kbd.IsKeyDown(Key.LeftCtrl) || kbd.IsKeyDown(Key.RightCtrl);
		}

		private static bool IsShiftKeyDown(KeyboardDevice kbd) {
			return kbd.IsKeyDown(Key.LeftShift) || kbd.IsKeyDown(Key.RightShift);
		}

		/// <summary>
		/// This handler unhooks itself, so the column cleanup here runs only on the first unload.
		/// </summary>
		private void FixedTableDataGrid_Unloaded(object sender, RoutedEventArgs e) {
			Unloaded -= FixedTableDataGrid_Unloaded;
			this.IsVisibleChanged -= FixedTableDataGrid_IsVisibleChanged;
			this.GotKeyboardFocus -= FixedTableDataGrid_GotKeyboardFocus;
			CleanupColumns();
		}

		private void FixedTableDataGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (this.IsVisible) {
				UpdateColumnList();
			}
		}

		#region Columns

		private void OptionColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			UpdateColumnList();
		}

		private void SyncRowWithCurrentCell() {
			// work around the DataGrid not selecting the row properly because we turned off some of the DataGrid's native selection handling
			if (CurrentCell.Item != SelectedItem) {
				SelectedItem = CurrentCell.Item;
			}
			UpdateSelectedColumnIndex();
		}

		/// <summary>
		/// DisplayIndex is the on-screen position, which can differ from the Columns index once
		/// columns are reordered.
		/// </summary>
		private void UpdateSelectedColumnIndex() {
			if (CurrentColumn == null) {
				SelectedColumnIndex = -1;
			}
			else {
				SelectedColumnIndex = CurrentColumn.DisplayIndex;
			}
		}

		/// <summary>
		/// Turned off on every call so the grid never adds generated columns beside the built ones.
		/// A rebuild clears and unhooks every cell editor, which is why the up-to-date check comes
		/// first.
		/// </summary>
		private void UpdateColumnList() {
			AutoGenerateColumns = false;
			if (ColumnsAreUpToDate()) {
				// already by-the-book up-to-date, nothing to do
				return;
			}
			BuildColumnList();
		}

		private void BuildColumnList() {

			// Without a FixedTableVM context the existing columns are kept. CreateColumnHeader
			// also casts the DataContext to FixedTableVM.
			if (!(this.DataContext is FixedTableVM)) {
				return;
			}

			bool freezeFirstColumn = ((FixedTableVM)this.DataContext).IsFirstColumnFixed;

			CleanupColumns();
			if (this.OptionColumns != null) {
				int colIndex = 0;
				foreach (var column in this.OptionColumns) {
					DataGridColumn col;
					// Columns that can hold fields get the templatable editor; all others get the
					// expression-or-text editor.
					if (CanColumnHaveFields(OptionColumns[colIndex])) {
						col = new DataGridTemplatableTextColumn {
							Header = CreateColumnHeader(column, colIndex),
							IsReadOnly = false,
							Width = new DataGridLength(150, DataGridLengthUnitType.Pixel),
							Binding = CreateColumnBinding(colIndex),
							DisplayIndex = colIndex
						};
					}
					else {
						// Key columns get no script context; the others need
						// ComponentRepositoryContext to be set. PreviousKeyState and PreviousType
						// record what the column was built for, and ColumnsAreUpToDate compares
						// PreviousType against the current field type.
						col = new DataGridEditableTextColumn() {
							ScriptEditContext = column.IsKey ? null : new ScriptEditContext(ComponentRepositoryContext.GetEditorContext(), column.Type, new Prism.Events.EventAggregator()) { FontName =  SystemFonts.MessageFontFamily.Source },
							PreviousKeyState = column.IsKey,
							PreviousType = column.Type,
							Header = CreateColumnHeader(column, colIndex),
							IsReadOnly = false,
							Width = new DataGridLength(150, DataGridLengthUnitType.Pixel),
							Binding = CreateColumnBinding(colIndex),
							DisplayIndex = colIndex
						};
					}
					// For a fixed first column, only its own reordering is disabled.
					if (colIndex == 0 && freezeFirstColumn) {
						col.CanUserReorder = false;
					}
					Columns.Add(col);
					colIndex++;
				}

				if (Columns.Count > 0) {
					// make the rightmost column take up all remaining space, any time the column list is refreshed (and not just on grid initialization)
					Columns[Columns.Count - 1].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
				}
			}
		}

		/// <summary>
		/// Only templatable text columns are walked. Row containers exist only for realized rows,
		/// so virtualized rows are not visited. All columns are cleared afterwards regardless of
		/// type.
		/// </summary>
		private void CleanupColumns() {
			// unhook data bindings for the templated text columns to avoid memory leaks
			foreach (DataGridTemplatableTextColumn column in Columns.Where(c => c is DataGridTemplatableTextColumn)) {
				// because column visuals are virtualized, we have to iterate through the current item set
				// looking for visual containers to find the column content presenter that generates the text box subtree
				if (this.ItemsSource != null) {
					foreach (var o in this.ItemsSource) {
						var r = this.ItemContainerGenerator.ContainerFromItem(o) as DataGridRow;
						if (r != null) {
							var p = column.GetCellContent(r) as TemplatableTextFocusScope;
							if (p != null) {
								p.DataContext = null;
								ViewUtility.RemoveTriggersAndBehaviorsRecursively(p);
							}
							else {
								var p2 = column.GetCellContent(r) as ExpressionOrTextEditor;
								if (p2 != null) {
									ViewUtility.RemoveTriggersAndBehaviorsRecursively(p2);
								}
							}
						}
					}
				}
			}

			Columns.Clear();
		}

		/// <summary>
		/// A rebuild is needed when the counts differ, a header's definition differs, a column's
		/// class is not exactly the expected one, or an editable column's field type has changed.
		/// Headers whose DataContext is not a FixedTableDataGridHeaderVM skip the definition check.
		/// </summary>
		private bool ColumnsAreUpToDate() {
			if (this.OptionColumns == null && this.Columns == null) {
				return true;
			}

			if (this.OptionColumns == null) {
				return Columns.Count == 0;
			}

			if (this.Columns == null) {
				return false;
			}

			if (OptionColumns.Count != Columns.Count) {
				return false;
			}

			int colIndex = 0;
			foreach (var column in this.OptionColumns) {
				var header = Columns[colIndex].Header as FixedTableDataGridHeader;
				if (header != null) {
					var vm = header.DataContext as FixedTableDataGridHeaderVM;
					if (vm != null && vm.Definition != column) {
						return false;
					}
				}
				if (CanColumnHaveFields(OptionColumns[colIndex])) {
					if (Columns[colIndex].GetType() != typeof(DataGridTemplatableTextColumn)) {
						return false;
					}
				}
				else {
					if (Columns[colIndex].GetType() != typeof(DataGridEditableTextColumn)) {
						return false;
					}
					var col = Columns[colIndex] as DataGridEditableTextColumn;
					if (col != null && column.Type != col.PreviousType) {
						return false;
					}
				}
				colIndex++;
			}

			return true;
		}

		private object CreateColumnHeader(RecordFieldDef column, int index) {
			return new FixedTableDataGridHeader() {
				DataContext = new FixedTableDataGridHeaderVM(column, ((FixedTableVM)this.DataContext).EventAggregator) { ColumnIndex = index }
			};
		}

		/// <summary>
		/// The path is the row property for the column, followed by ".TemplateViewModel" for
		/// field-capable columns or ".Content" otherwise. PropertyChanged pushes every keystroke to
		/// the source, and INotifyDataErrorInfo errors show on the cell.
		/// </summary>
		private Binding CreateColumnBinding(int index) {
			string bindingPath = FixedTableVM.GetColumnPropertyName(index);
			if (CanColumnHaveFields(OptionColumns[index])) {
				bindingPath += ".TemplateViewModel";
			}
			else {
				bindingPath += ".Content";
			}
			// we don't set TargetNullValue here, as we want DataGridEditableTextColumn to produce the appropriate classic behavior of empty bordered edit fields for columns that don't support Fast Fields
			return new Binding(bindingPath) {
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				ValidatesOnNotifyDataErrors = true,
			};
		}

		/// <summary>
		/// Requires FixedTable to be set.
		/// </summary>
		private bool CanColumnHaveFields (RecordFieldDef column) {
			return FixedTable.CanColumnHaveFields (column);
		}

		#endregion Columns

		#region Resource Cleanup

		// track finalization (since this control isn't immediately tied to a component)
		private bool _disposed;

		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// On finalization only the flag is set. Handlers, columns and behaviors are released only
		/// through Dispose().
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					if (_context != null) {
						_context.ComponentCollectionChanged -= OnComponentCollectionChanged;
					}
					CleanupColumns();
					this.Loaded -= FixedTableDataGrid_Loaded;
					this.Unloaded -= FixedTableDataGrid_Unloaded;
					ViewUtility.RemoveTriggersAndBehaviors (this);
				}
				_disposed = true;
			}
		}

		~FixedTableDataGrid() {
			Dispose(false);
		}

		#endregion Finalization

		// styling for cells
		private static Style EditingElementStyle;
		private static Style ElementStyle;

	}
}
