using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.LocalResources;
using MvvmValidation;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// View model for a row in the fixed table data grid
	/// </summary>
	public class FixedTableDataGridRow : BindableBase, ICustomTypeDescriptor, IFixedTableDataGridRow, IDisposable, IValidatable, INotifyDataErrorInfo
	{
		/// <summary>
		/// Owning table; its Fields and Rows collections are subscribed in the constructor and
		/// unsubscribed in Dispose, so this row must be disposed to stop receiving their events.
		/// </summary>
		FixedTable _fixedTable;
		FixedTableVM _fixedTableVM;
		ISchedulerProvider _schedulerProvider;

		public ObservableCollection<FixedTableDataGridCell> Cells { get; } = new ObservableCollection<FixedTableDataGridCell>();

		public FixedTableDataGridRow(FixedTable fixedTable, FixedTableRow fixedTableRow, FixedTableVM fixedTableVM,
										ComponentPropertyTemplateModel template, ISchedulerProvider schedulerProvider)
		{
			_fixedTable = fixedTable ?? throw new ArgumentNullException("fixedTable");
			FixedTableRow = fixedTableRow;
			_fixedTableVM = fixedTableVM ?? throw new ArgumentNullException("fixedTableVM");
			_schedulerProvider = schedulerProvider;

			// The validator and adapter must exist before ResetValidationRules and before
			// ErrorsChanged is hooked, because that event forwards straight to the adapter.
			Validator = new ValidationHelper();
			NotifyDataErrorInfoAdapter = new NotifyDataErrorInfoAdapter(Validator);
			ResetValidationRules();
			ErrorsChanged += Validation_ErrorsChanged;
			Cells.CollectionChanged += GridCells_CollectionChanged;
  			_fixedTable.Fields.CollectionChanged += ComponentColumns_CollectionChanged;
			_fixedTable.Rows.CollectionChanged += ComponentRows_CollectionChanged;
		}

		#region - Validation -
		/// <summary>
		/// One rule per field, keyed by the column property name for its index. Rules capture the
		/// index, so they are rebuilt whenever columns are added, removed or moved.
		/// </summary>
		void ResetValidationRules()
		{
			Validator.RemoveAllRules();

			for (int i = 0; i < _fixedTable.Fields.Count; ++i)
				Validator.AddRule(FixedTableVM.GetColumnPropertyName(i), CreateValidationRule(i));
		}

		/// <summary>
		/// Key columns whose cell currently shows an error text set by the rules below. It stops
		/// the same text being written again on every pass and marks which cells to clear once the
		/// error is gone.
		/// </summary>
		List<RecordFieldDef> KeysWithErrors = new List<RecordFieldDef>();

		/// <summary>
		/// Builds the rule for column i. A missing cell or blank content fails only for key
		/// columns; malformed record field names are checked only when the content contains '«';
		/// duplicates are checked for every key column.
		/// </summary>
		Func<RuleResult> CreateValidationRule(int i)
		{
			return () =>
			{
				var result = new RuleResult();

				if (this.FixedTableRow != null)
				{
					bool hasError = false;
					var col = _fixedTable.Fields[i];

					//check for empty column
					if (i >= Cells.Count || string.IsNullOrWhiteSpace(Cells[i].Content))
					{
						if (col.IsKey)
						{
							hasError = true;
							if (i >= Cells.Count)
								result.AddError(string.Format(ComponentManagerViewResources.FixedTableError_KeyValueMissing, col.Name));
							else if (!KeysWithErrors.Contains(col))
							{
								// Setting ErrorText raises the cell's Validate event, which would
								// re-enter Validate from inside a rule; the flag makes
								// Cell_Validate skip that call.
								DontValidate = true;    // avoids infinite recursion
								Cells[i].ErrorText = string.Format(ComponentManagerViewResources.FixedTableError_KeyValueMissing, col.Name);
								DontValidate = false;
								KeysWithErrors.Add(col);
							}
						}
					}
					//check for invalid record field name
					else if (Cells[i].Content.Contains('«') && col.Type == ValType.Record && col.IsKey && !NameChecker.IsValidName(Cells[i].Content, out var reason))
					{
						hasError = true;
						if (!KeysWithErrors.Contains(col))
						{
							DontValidate = true;    // avoids infinite recursion
							Cells[i].ErrorText = string.Format(ComponentManagerViewResources.FixedTableError_KeyValueNoFields, col.Name);
							DontValidate = false;
							KeysWithErrors.Add(col);
						}
					}

					//check for duplicate key
					if (col.IsKey && i < Cells.Count && !IsKeyContentUnique(Cells[i].Content, i))
					{
						hasError = true;
						if (!KeysWithErrors.Contains(col))
						{
							DontValidate = true;    // avoids infinite recursion
							Cells[i].ErrorText = string.Format(ComponentManagerViewResources.FixedTableError_KeyValueDuplicate, col.Name);
							DontValidate = false;
							KeysWithErrors.Add(col);
						}
					}

					// Error text is cleared only when this rule set it, so the first failing check
					// for a key column decides the message until that column is valid again.
					if (i < Cells.Count)
						if (!hasError && KeysWithErrors.Contains(col))          // remove cell error text
						{
							Cells[i].ErrorText = "";
							KeysWithErrors.Remove(col);
						}
						else if (Cells[i].FoundErrors)
						{
							result.AddError(Cells[i].ErrorText);
						}

					// hasError is local to each call, so this reset has no effect on later passes.
					hasError = false;           // reset for next pass
				}

				return result;
			};
		}

		/// <summary>
		/// Returns false when another grid row matches this content in column cellIndex. With a
		/// single key the match is exact and case-sensitive. With a compound key, every other key
		/// column must also match, ignoring case: for keys in columns 0 and 2, rows ("a","x","B")
		/// and ("A","y","b") are duplicates.
		/// </summary>
		bool IsKeyContentUnique(string content, int cellIndex)
		{
			// check for errors
			if (_fixedTable.HasSingleKey)
			{
				// Assumes every other row has at least cellIndex + 1 cells; there is no bounds
				// check in this branch.
				foreach (var r in _fixedTableVM.Rows.Where(r => r != this))
					if (r.Cells[cellIndex].Content == content)
						return false;
			}
			else
			{
				int[] keys = _fixedTable.KeyIndices.Where(i => i != cellIndex).ToArray();
				foreach (var r in _fixedTableVM.Rows.Where(r => r != this))
				{
					// check if the cells are different (if they're different, then the keys
					// might be different, so we don't want to flag a duplicate key)
					if (cellIndex >= 0 && cellIndex < r.Cells.Count
						&& string.Equals(r.Cells[cellIndex].Content, content, StringComparison.InvariantCultureIgnoreCase))
					{
						// we found a cell with the same content so far, now check all the other cells
						// (in case we might not have a duplicate if there are multiple keys defined)
						bool cellsDiff = false;
						foreach (var i in keys)
						{
							cellsDiff = !string.Equals(r.Cells[i].Content, Cells[i].Content, StringComparison.InvariantCultureIgnoreCase);
							if (cellsDiff)        // different cell contents
								break;            // this row won't be a duplicate, move to the next row
						}

						// this is definitely a duplicate as we didn't find any other columns with different contents
						if (!cellsDiff)
							return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// HasErrors and ValidationError are computed from the adapter, so bindings must be told to
		/// read them again whenever the error set changes.
		/// </summary>
		private void Validation_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
		{
			RaisePropertyChanged("HasErrors");
			RaisePropertyChanged("ValidationError");
		}

		public bool IsValid()
		{
			return !NotifyDataErrorInfoAdapter.HasErrors;
		}

		public bool HasErrors
		{
			get { return NotifyDataErrorInfoAdapter.HasErrors; }
		}

		public string ValidationError
		{
			get
			{
				if (!HasErrors)
					return string.Empty;

				// The rules run again here, so the text shows the current state of the rules and
				// not a stored copy of it.
				return string.Join("\r\n", Validator.GetResult().ErrorList.Select(f => f.ErrorText));
			}
		}

		/// <summary>
		/// Handlers go straight to the adapter, so the constructor's own subscription depends on
		/// the adapter already being set.
		/// </summary>
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
		{
			add { NotifyDataErrorInfoAdapter.ErrorsChanged += value; }
			remove { NotifyDataErrorInfoAdapter.ErrorsChanged -= value; }
		}

		public ValidationHelper Validator { get; private set; }
		private NotifyDataErrorInfoAdapter NotifyDataErrorInfoAdapter { get; set; }

		public Task<ValidationResult> Validate()
		{
			return Task.FromResult(Validator.ValidateAll());
		}

		public IEnumerable GetErrors(string propertyName)
		{
			return NotifyDataErrorInfoAdapter.GetErrors(propertyName);
		}
		#endregion

		private FixedTableRow _fixedTableRow;
		/// <summary>
		/// Moving the cell subscription from the old model row to the new one keeps only one model
		/// row driving this grid row. Setting the same row again changes nothing.
		/// </summary>
		public FixedTableRow FixedTableRow
		{
			get { return _fixedTableRow; }
			set
			{
				if (_fixedTableRow != value)
				{
					if (_fixedTableRow != null)
						_fixedTableRow.Cells.CollectionChanged -= ComponentCells_CollectionChanged;
					_fixedTableRow = value;
					if (_fixedTableRow != null)
						_fixedTableRow.Cells.CollectionChanged += ComponentCells_CollectionChanged;
				}
			}
		}

		void ComponentCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Each added model cell overwrites the matching grid cell when one already
					// exists and appends a new one when it does not, so the grid can never have
					// fewer cells than the model after the add.
					for (int i = e.NewStartingIndex; i < e.NewItems.Count + e.NewStartingIndex; ++i)
					{
						// Any items with lower indices already exist
						if (i < Cells.Count)
							Cells[i].Content = FixedTableRow.Cells[i];
						else
							AddCell(_fixedTableVM.CreateGridCell(FixedTableRow.Cells[i]), FixedTableRow);
					}
					break;
				
				case NotifyCollectionChangedAction.Replace:
					if (FixedTableRow != null)
					{
						// Forces _transferToGrid on while the grid cell is updated from the model,
						// then restores the earlier value, so the change is seen as coming from
						// the model and not as a user edit.
						var tempTransfer = _fixedTableVM._transferToGrid;
						_fixedTableVM._transferToGrid = true;
						Cells[e.NewStartingIndex].Content = FixedTableRow.Cells[e.NewStartingIndex];
						_fixedTableVM._transferToGrid = tempTransfer;
					}
					break;
			}
		}

		/// <summary>
		/// Respond to changes in the fixed table
		/// </summary>
		/// <remarks>
		/// Removed/moved columns are handled in the <see cref="FixedTableVM"/>
		/// </remarks>
		/// <param name="sender">Object raising <see cref="NotifyCollectionChangedEventHandler"/> event</param>
		/// <param name="e">Event arguments</param>
		void ComponentRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var item in e.OldItems)
				{
					var fixedTableRow = item as FixedTableRow;
					if (fixedTableRow != null)
						fixedTableRow.Cells.CollectionChanged -= ComponentCells_CollectionChanged;
				}
			}
		}

		/// <summary>
		/// Respond to changes in the fixed table
		/// </summary>
		/// <remarks>
		/// Editor handles new columns if rows are empty, but will not create new cells when rows are not empty.
		/// As an alternative, updates have been moved to the <see cref="FixedTableVM"/>.
		/// </remarks>
		/// <param name="sender">Object raising <see cref="NotifyCollectionChangedEventHandler"/> event</param>
		/// <param name="e">Event arguments</param>
		private void ComponentColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// New columns start empty in this row; the rules are rebuilt below so the rule
					// indices line up with the shifted cells.
					InsertCell(_fixedTableVM.CreateGridCell(""), e.NewStartingIndex);
					break;

				case NotifyCollectionChangedAction.Remove:
					RemoveCell(e.OldStartingIndex);
					break;

				case NotifyCollectionChangedAction.Move:
					// A move is ignored when either index is outside this row's cells.
					if (Cells.Count > e.OldStartingIndex && Cells.Count > e.NewStartingIndex)
						Cells.Move(e.OldStartingIndex, e.NewStartingIndex);
					break;

				default:
					break;
			}

			// remove and resort indices for validation rules
			ResetValidationRules();
		}

		/// <summary>
		/// Handles updating the component model if a cell is replaced and it is not empty.
		/// All other cases should be handled by <see cref="FixedTableDataGridCell.ContentChanged"/> event handler.
		/// </summary>
		void GridCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Replace)
				RaiseCellChanged(Cells[e.OldStartingIndex], e.OldStartingIndex);
		}

		void Cell_Validate(object sender, EventArgs e) { if (!DontValidate) Validate(); }

		/// <summary>
		/// Respond to changes in the local data grid
		/// </summary>
		/// <param name="sender"><see cref="FixedTableDataGridCell"/> raising <see cref="ContentChanged"/> event</param>
		/// <param name="e">Event arguments</param>
		void Cell_ContentChanged(object sender, EventArgs e)
		{
			// The sender's position in Cells gives the column index; if the cell is no longer in
			// Cells, no event is raised.
			var i = 0;
			foreach (var cell in Cells)
			{
				if (sender == cell)
				{
					RaiseCellChanged(cell, i);
					break;
				}
				++i;
			}
		}

		bool DontValidate;

		public event EventHandler<CellChangedEventArgs> CellChanged;
		/// <summary>
		/// Tells listeners first, then refreshes the column binding, then revalidates, so
		/// validation sees the value already passed on.
		/// </summary>
		void RaiseCellChanged(FixedTableDataGridCell cell, int colIndex)
		{
			CellChanged?.Invoke(this, new CellChangedEventArgs(cell.Content, colIndex));
			RaisePropertyChanged(FixedTableVM.GetColumnPropertyName(colIndex));
			Validate();
		}

		/// <summary>
		/// Cells are updated by views through collection modifiers to ensure the collection is 
		/// regenerated when using a grouping style (<see cref="ICollectionView.GroupDescriptions"/>).
		/// For example: <see cref="System.Windows.Data.PropertyGroupDescription"/>
		/// </summary>
		public void AddCell(FixedTableDataGridCell cell, FixedTableRow fixedTableRow)
		{
			Cells.Add(cell);

			cell.ContentChanged += Cell_ContentChanged;
			cell.Validate += Cell_Validate;
		}

		/// <summary>
		/// Not the best way to handle this, but this is assume the vm is purpose built for this specific view and model.
		/// </summary>
		/// <param name="index">cell's index</param>
		public void InsertCell(FixedTableDataGridCell cell, int index)
		{
			Cells.Insert(index, cell);

			cell.ContentChanged += Cell_ContentChanged;
			cell.Validate += Cell_Validate;
		}

		/// <summary>
		/// Not the best way to handle this, but this is assume the vm is purpose built for this specific view and model.
		/// </summary>
		/// <param name="index">cell's index</param>
		private void RemoveCell(int index)
		{
			Cells[index].ContentChanged -= Cell_ContentChanged;
			Cells[index].Validate -= Cell_Validate;
			Cells.RemoveAt(index);
		}

		#region - Disposing -

		private bool _disposed;
		private bool disposedValue = false;

		public bool Disposed => disposedValue;

		/// <summary>
		/// Repeat calls skip the cleanup, but IsDisposed is set and PropertyChanged is raised on
		/// every call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Validator.RemoveAllRules();
					Cells.CollectionChanged -= GridCells_CollectionChanged;
					_fixedTable.Fields.CollectionChanged -= ComponentColumns_CollectionChanged;
					_fixedTable.Rows.CollectionChanged -= ComponentRows_CollectionChanged;

					// Cell template view models are disposed before the cells are removed, while
					// they can still be reached through Cells.
					foreach (var cell in Cells)
						cell.TemplateViewModel.Dispose();

					for (int i = Cells.Count - 1; i >= 0; --i)
						RemoveCell(i);
					Cells.Clear();

					// Detaches from every model row of the table, not only the current one, since
					// earlier rows may still hold a subscription.
					foreach (var row in _fixedTable.Rows)
						row.Cells.CollectionChanged -= ComponentCells_CollectionChanged;
				}

				disposedValue = true;
			}

			IsDisposed = true;
		}

		public bool IsDisposed
		{
			get { return _disposed; }
			private set
			{
				_disposed = value;
				RaisePropertyChanged("IsDisposed");
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#region - ICustomTypeDescriptor -

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		/// <summary>
		/// Adds one descriptor per field after the normal properties, so grid columns can bind to
		/// the cell for each index by name.
		/// </summary>
		public PropertyDescriptorCollection GetProperties()
		{
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
			PropertyDescriptorCollection newProps = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
			
			// copy base class properties
			foreach (PropertyDescriptor prop in properties)
				newProps.Add(prop);
			
			// add indexable properties
			for (int i = 0; i < _fixedTable.Fields.Count; ++i)
				newProps.Add(new FixedTableCellPropertyDescriptor(i));

			return newProps;
		}

		/// <summary>
		/// The attribute filter is ignored; the full list is always returned.
		/// </summary>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return GetProperties();
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		#endregion
	}
}
