using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Mvvm;

using MvvmValidation;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using CompViewLoc = EvmeDex.Platform.Views.Developer.LocalResources.ComponentManagerViewResources;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	public partial class RecordDefinitionViewModel : BindableBase, IDisposable {
		private readonly NameKind _nameKind;
		private RecordFieldsDef _recordFieldsDef;
		private IRecordComponent _recordComponent;

		private bool disposedValue = false;

		internal Task<MvvmValidation.ValidationResult> ValidationResultTask;

		/// <param name="nameKind">The naming rule the field names are checked against.</param>
		public RecordDefinitionViewModel(NameKind nameKind) {
			_nameKind = nameKind;
			InsertItemCommand = new DelegateCommand(InsertItem, CanInsertItem);
			DeleteItemCommand = new DelegateCommand(DeleteItem, CanDeleteItem);
			MoveItemUpCommand = new DelegateCommand(MoveItemUp, CanMoveItemUp);
			MoveItemDownCommand = new DelegateCommand(MoveItemDown, CanMoveItemDown);
			Validator = new ValidationHelper();
			// The list is validated by running each field's own rules, which read the flags the
			// duplicate and all-optional checks set.
			Validator.AddRule(nameof(FieldsWithValidation), () => {
				var result = new RuleResult();
				foreach (IValidatable field in FieldsWithValidation) {
					foreach (var error in field.Validate().Result.ErrorList) {
						result.AddError(error);
					}
				}
				return result;
			});
		}

		/// <summary>
		/// Marks every repeat of an earlier name as duplicated; the first occurrence stays clean,
		/// so with names A, B, A only index 2 is flagged.
		/// </summary>
		public void CheckForDuplicateFieldNames() {
			Dictionary<String, List<Int32>> items = new Dictionary<String, List<Int32>>();

			for (int index = 0; index < FieldsWithValidation?.Count; index++) {
				RecordDefinitionValidation field = FieldsWithValidation[index];
				String name = field.Name;

				// Only the last row may have an ignorable empty name, since it is the row being
				// filled in; an empty name elsewhere still counts.
				field.CanIgnoreEmptyName = index == FieldsWithValidation.Count - 1 && String.IsNullOrWhiteSpace(name);
				Boolean keyExists = items.ContainsKey(name);

				// Don't report errors for an end-user-ignorable empty name
				// The CanIgnoreEmptyName property makes the InsteadValidationHelper IsVaild call valid for an empty name 
				// even when the Validate IsNameDuplicated call is has an error for duplicate names.
				field.IsNameDuplicated = keyExists && !field.CanIgnoreEmptyName;

				if (keyExists) {
					items[name].Add(index);
				}
				else {
					// The first occurrence of a name is always reset, clearing a flag left from an
					// earlier pass.
					field.IsNameDuplicated = false;
					items.Add(name, new List<Int32>() { index });
				}
			}
		}

		private String _allOptionalKeysError;

		/// <summary>
		/// Reports an error only when keys exist and every key is optional; with no keys the
		/// message is cleared.
		/// </summary>
		public void CheckForAllOptionalKeys() {
			if (_recordFieldsDef.HasAnyKey && _recordFieldsDef.Where(f => f.IsKey).All(f => f.IsOptional)) {
				AllOptionalKeysError = CompViewLoc.RecordVariableAllOptionalKeysError;
			}
			else {
				AllOptionalKeysError = string.Empty;
			}
		}

		/// <summary>
		/// AllOptionalKeysError is an error message that is assigned when variable has keys and they are all optional,
		/// which is a validation error that only applies to table variables.
		/// All validation on the Record Variable page in the Component Manager is done through the back end component validation.
		/// </summary>
		/// <remarks>AllOptionalKeysError is intentionally not done through the InstanceValidationHelper object on Checkin and Save
		/// because the Validate handler does not report validation errors when the HasAnyKey property is false and AllOptionalKeysError has an error assigned.</remarks>
		public String AllOptionalKeysError {
			get { return _allOptionalKeysError; }
			set {
				if (_allOptionalKeysError != value) {
					_allOptionalKeysError = value;
					RaisePropertyChanged(nameof(AllOptionalKeysError));
				}
			}
		}

		/// <summary>
		/// Wraps _recordFieldsDef.IsReadOnly
		/// </summary>
		public Boolean IsReadOnly {
			get { return _recordFieldsDef.IsReadOnly; }
		}

		public Boolean HasKeys {
			// Only table variables and fixed tables carry key fields.
			get { return _recordComponent is Components.TableVariable || _recordComponent is Components.FixedTable; }
		}

		public Boolean IsOptionalAvailable {
			// Optional fields are offered for table variables only.
			get { return _recordComponent is Components.TableVariable; }
		}

		public IEnumerable<ValType> ValidFieldTypes { get; }

		public ObservableCollection<RecordDefinitionValidation> FieldsWithValidation {
			get { return _wrappedCollection.WrappedCollection; }
		}

		public IRecordComponent RecordComponent {
			get {
				return _recordComponent;
			}
			set {
				if (_recordComponent != value) {
					_recordComponent = value;
					// Null component gives a null field list, which FieldsCollection then wraps as
					// empty.
					FieldsCollection = _recordComponent?.Fields;
				}
			}
		}

		public RecordFieldsDef FieldsCollection {
			get { return _recordFieldsDef; }
			set {
				if (_recordFieldsDef != value) {
					_recordFieldsDef = value;
					RaisePropertyChanged(nameof(FieldsCollection));
					RaisePropertyChanged(nameof(IsReadOnly));
					// Command availability depends on Count and IsReadOnly of the new list, so it
					// is refreshed right away.
					RaiseSelectedCommandsCanExecuteChanged();
					//Update the wrapped property value when the source value changes (Both Instance value and items in list are the same).
					if (null != _wrappedCollection) {
						_wrappedCollection.Dispose();
					}
					_wrappedCollection = new ValueWrappedObservableCollection<RecordFieldDef, RecordDefinitionValidation>(() => {
						return new RecordDefinitionValidation(_nameKind);
					});
					// The callback runs on each change to the source list: duplicate and
					// all-optional checks must run before validation so the rules see current
					// flags.
					_wrappedCollection.Initialize(_recordFieldsDef, () => {
						CheckForDuplicateFieldNames();
						CheckForAllOptionalKeys();
						ValidationResultTask = Validator.ValidateAsync(nameof(FieldsWithValidation));
						RaiseSelectedCommandsCanExecuteChanged();
					});
					RaisePropertyChanged(nameof(FieldsWithValidation));
					// Validates once for the initial contents, since the change callback only
					// fires on later edits.
					ValidationResultTask = Validator.ValidateAsync(nameof(FieldsWithValidation));
				}
			}
		}

		/// <summary>
		/// Wraps the action to perform to Add the item to the collection.  The callback argument is to given the instance RecordFieldDef object to add to the collection.
		/// </summary>
		/// <remarks>This callback needs to be assigned after the FieldsCollection has been updated.</remarks>
		public void SetAddFieldCallback(Action<RecordFieldDef> callback) {
			if (null != _wrappedCollection) {
				_wrappedCollection.AddToSourceCollectionCallback = callback;
			}
		}

		private Int32 _selectedIndex;
		public Int32 SelectedIndex {
			get { return _selectedIndex; }
			set {
				if (_selectedIndex != value) {
					_selectedIndex = value;
					RaisePropertyChanged();
					RaiseSelectedCommandsCanExecuteChanged();
				}
			}
		}

		//
		// Commands
		//

		#region InsertCommand
		public DelegateCommand InsertItemCommand { get; }

		private Boolean CanInsertItem() {
			if (!_recordFieldsDef.IsReadOnly && SelectedIndex >= 0 && SelectedIndex < FieldsCollection.Count) {
				// Insertion is blocked while any field has an empty name, so there is never more
				// than one blank row to fill.
				return !_recordFieldsDef.Any(f => f.Name == string.Empty);
			}
			return false;
		}

		private void InsertItem() {
			try {
				if (!CanInsertItem()) {
					return;
				}
				// The index is restored after insert so the selection stays on the new blank row
				// at that position.
				Int32 hold = SelectedIndex;
				_recordComponent.InsertField(SelectedIndex, string.Empty, ValType.Text);
				SelectedIndex = hold;
			}
			catch (Exception ex) {
				Logger.Log.Exception(ex);
			}
		}
		#endregion InsertCommand

		#region DeleteCommand
		public DelegateCommand DeleteItemCommand { get; }

		private Boolean CanDeleteItem() {
			return !_recordFieldsDef.IsReadOnly && SelectedIndex >= 0 && SelectedIndex < FieldsCollection.Count;
		}

		private void DeleteItem() {
			if (!CanDeleteItem()) {
				return;
			}

			// Keeping the same index selects the field that moved up into the removed slot.
			Int32 hold = SelectedIndex;
			_recordComponent.RemoveField(hold);
			SelectedIndex = hold;
		}
		#endregion DeleteCommand

		#region MoveItemUpCommand
		public DelegateCommand MoveItemUpCommand { get; }

		private Boolean CanMoveItemUp() {
			return !_recordFieldsDef.IsReadOnly && SelectedIndex > 0 && SelectedIndex < FieldsCollection.Count;
		}

		private void MoveItemUp() {
			if (!CanMoveItemUp()) {
				return;
			}

			var newIndex = SelectedIndex - 1;
			if (newIndex < 0 || newIndex >= FieldsCollection.Count) {
				return;
			}
			else {
				_recordComponent.MoveField(SelectedIndex, newIndex);
			}
		}
		#endregion MoveItemUpCommand

		#region MoveItemDownCommand
		public DelegateCommand MoveItemDownCommand { get; }

		private Boolean CanMoveItemDown() {
			// The last row cannot move down, so the bound is Count - 1.
			return !_recordFieldsDef.IsReadOnly && SelectedIndex >= 0 && SelectedIndex < (FieldsCollection.Count - 1);
		}

		private void MoveItemDown() {
			if (!CanMoveItemDown()) {
				return;
			}

			var newIndex = SelectedIndex + 1;
			if (newIndex <= 0 || newIndex > FieldsCollection.Count) {
				return;
			}
			else {
				_recordComponent.MoveField(SelectedIndex, newIndex);
			}
		}
		#endregion MoveItemDownCommand

		private void RaiseSelectedCommandsCanExecuteChanged() {
			InsertItemCommand.RaiseCanExecuteChanged();
			DeleteItemCommand.RaiseCanExecuteChanged();
			MoveItemUpCommand.RaiseCanExecuteChanged();
			MoveItemDownCommand.RaiseCanExecuteChanged();
		}

		//
		// disposable support
		//
		#region IDispose Support
		protected ValidationHelper Validator { get; }

		/// <summary>
		/// Wraps the _recordFieldsDef collection for any error state validation feedback.
		/// </summary>
		private ValueWrappedObservableCollection<RecordFieldDef, RecordDefinitionValidation> _wrappedCollection;

		/// <summary>
		/// Removes the validator rules so no rule closures keep this view model alive.
		/// </summary>
		protected virtual void Dispose(Boolean disposing) {
			if (!disposedValue) {
				if (disposing) {
					_wrappedCollection.Dispose();
					Validator.RemoveAllRules();
				}
				disposedValue = true;
			}
		}

		public void Dispose() {
			Dispose(true);
		}
		#endregion IDispose Support
	}
}
