using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Prism.Mvvm;

using MvvmValidation;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.Interfaces;

using CompViewLoc = EvmeDex.Platform.Views.Developer.LocalResources.ComponentManagerViewResources;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	/// <summary>
	/// Wraps one RecordFieldDef for the grid, adding per-field validation and error notification.
	/// </summary>
	public class RecordDefinitionValidation : BindableBase, IValidatable, IDisposable, INotifyDataErrorInfo, IValueWrapper<RecordFieldDef> {
		//For Prism ND binding support. It is not used in this class. 
		public Action RefreshParentValidation;

		//The backing field for RecordFieldDef
		public RecordFieldDef _recordDef;

		//Instance validation for this object.
		public ValidationHelper Validator { get; private set; }
		//An wrapper that will raise INotifyDataErrorInfo notifications to the handlers.
		private NotifyDataErrorInfoAdapter NotifyDataErrorInfoAdapter { get; set; }

		public RecordFieldDef RecordDef {
			get { return _recordDef; }
			// Handlers are moved from the old definition to the new so edits to a replaced
			// definition no longer reach this wrapper.
			set {
				//Remove the PropertyChanged event handler from the current instance value, if one exists.
				if (_recordDef != null) {
					_recordDef.PropertyChanged -= Def_PropertyChanged;
				}

				//Assign the instance value to set the source to a new field definition instance.
				_recordDef = value;

				//Add the PropertyChanged event handler from the instance value, if one exists.
				if (_recordDef != null) {
					_recordDef.PropertyChanged += Def_PropertyChanged;
				}

				//Raise update for all of the property errors since the source has changed.
				RaiseAllPropertyChanged();
			}
		}

		private void RaiseAllPropertyChanged() {
			RaisePropertyChanged(nameof(Name));
			RaisePropertyChanged(nameof(Type));
			RaisePropertyChanged(nameof(IsKey));
			RaisePropertyChanged(nameof(IsOptional));
			RaisePropertyChanged(nameof(HasErrors));
		}

		internal RecordDefinitionValidation(RecordFieldDef def, NameKind nameKind) {
			RecordDef = def;
			SetupValidation(nameKind);
		}

		public RecordDefinitionValidation(NameKind nameKind) {
			RecordDef = new RecordFieldDef();
			SetupValidation(nameKind);
		}

		/// <summary>
		/// Forwards field edits to the UI and re-runs the owner's list-wide checks such as
		/// duplicates.
		/// </summary>
		private void Def_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			RaisePropertyChanged(e.PropertyName);
			OwnerValidation?.Invoke();
			RaisePropertyChanged(nameof(HasErrors));
		}

		/// <summary>
		/// The name of the field; assigned values are sanitized.
		/// </summary>
		public String Name {
			// Names are sanitized on assignment, so the stored name can differ from what was
			// typed.
			set { RecordDef.Name = CmpUtil.GetSanitizedComponentName(value, true); }
			get {
				return RecordDef?.Name ?? string.Empty;
			}
		}

		/// <summary>
		/// Answers.ValType of the field.
		/// </summary>
		public ValType Type {
			set { RecordDef.Type = value; }
			get {
				return RecordDef?.Type ?? ValType.None;
			}
		}

		/// <summary>
		/// Can a field be possibly be considered a key field for this record component?
		/// </summary>
		public Boolean IsKey {
			set { RecordDef.IsKey = value; }
			get {
				return RecordDef?.IsKey ?? false;
			}
		}

		/// <summary>
		/// Returns a value saying if a field is able to have no value (empty cells in tables).
		/// </summary>
		public Boolean IsOptional {
			set { RecordDef.IsOptional = value; }
			get {
				return RecordDef?.IsOptional ?? false;
			}
		}

		/// <summary>
		/// Returns a value saying if the Name of the record variable field is unique. No defined components allowed duplicate names.
		/// </summary>
		public Boolean IsNameDuplicated { get; set; }

		/// <summary>
		/// A value used by consumers of the field definitions view to allow the empty name error to be ignored, but keeping other errors invalid.
		/// </summary>
		/// <remarks>This is work code between the Validation helper assistants used. Other approaches were a dead end. For more information on 
		/// why this is needed, MVVM view Prism's custom validation API.</remarks>
		public Boolean CanIgnoreEmptyName { get; set; }

		public Action<IValueWrapper<RecordFieldDef>> ValueChangedAction { get; set; }

		public bool IsEqualTo(RecordFieldDef value) {
			return RecordDef.Equals(value);
		}

		private void SetupValidation(NameKind nameKind) {
			Validator = new ValidationHelper();
			NotifyDataErrorInfoAdapter = new NotifyDataErrorInfoAdapter(Validator);

			Validator.AddRule(nameof(Name), () => {
				var result = new RuleResult();

				// empty field names are allowed by allowing the CanIgnoreEmptyName property to be set to true. (the last row in the add field mode is empty value that the end user has to fill in to validate).
				// f the state of the UI is not in the empty state that is acceptable for the end user, then the name must be valid, should it be checked and status set as such.
				String errorMessage = string.Empty;
				// A blank name passes only on the ignorable last row; whitespace counts as blank.
				if (string.IsNullOrWhiteSpace(Name) && CanIgnoreEmptyName) {
					return result;
				}
				else {
					if (!NameChecker.IsValidName(RecordDef.Name, out errorMessage, nameKind, false)) {
						result.AddError(errorMessage);
					}
				}
				return result;
			});

			// Duplicate check is a separate rule so its message shows alongside any name syntax
			// error.
			Validator.AddRule(nameof(Name), () => {
				var result = new RuleResult();

				if (IsNameDuplicated) {
					result.AddError(string.Format(CompViewLoc.RecordVariableDuplicateNameError, Name));
				}
				return result;
			});

			Validator.AddRule(nameof(Type), () => {
				var result = new RuleResult();

				if (!IsValidValType()) {
					result.AddError(CompViewLoc.RecordVariableInvalidTypeError);
				}
				return result;
			});

			ErrorsChanged += Validation_ErrorsChanged;
		}

		private void Validation_ErrorsChanged(object sender, DataErrorsChangedEventArgs e) {
			RaisePropertyChanged(nameof(HasErrors));
			RaisePropertyChanged(nameof(ValidationError));
		}

		/// <summary>
		/// Returns whether the field type is one of the Answers.ValType values valid for fields.
		/// </summary>
		public Boolean IsValidValType() {
			// Only String, Number, Date and Boolean are accepted field types; None from a missing
			// definition fails.
			return Type == ValType.Text || Type == ValType.Number || Type == ValType.Date || Type == ValType.TrueFalse;
		}

		/// <summary>
		/// A value to tell the consuming code that some validation rule has been broken. Use this value to enable the Ok button.
		/// </summary>
		public Boolean HasErrors {
			get {
				return NotifyDataErrorInfoAdapter.HasErrors;
			}
		}

		/// <summary>
		/// Get the first string error in the list, if one is available. This value can be consumed by the client code to update user feedback.
		/// </summary>
		public String ValidationError {
			get {
				// Shows just the first error across all rules.
				return HasErrors ? (String)Validator.GetResult().ErrorList.FirstOrDefault() : string.Empty;
			}
		}

		#region IValueWrapper
		public RecordFieldDef Value {
			get { return RecordDef; }
			set { RecordDef = value; }
		}

		public Action OwnerValidation { private get; set; }
		#endregion IValueWrapper

		#region INotifyDataErrorInfo methods
		public IEnumerable GetErrors(string propertyName) {
			// An empty property name returns null instead of entity-level errors.
			return string.IsNullOrEmpty(propertyName) ?
				null : NotifyDataErrorInfoAdapter.GetErrors(propertyName);
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged {
			add { NotifyDataErrorInfoAdapter.ErrorsChanged += value; }
			remove { NotifyDataErrorInfoAdapter.ErrorsChanged -= value; }
		}

		/// <summary>
		/// If there are no errors, then this instance is valid.
		/// </summary>
		public Boolean IsValid() {
			return !NotifyDataErrorInfoAdapter.HasErrors;
		}

		public Task<ValidationResult> Validate() {
			return Task.FromResult(Validator.ValidateAll());
		}
		#endregion INotifyDataErrorInfo methods

		#region IDispose support
		private Boolean _disposedValue = false;

		protected virtual void Dispose(Boolean disposing) {
			if (!_disposedValue) {
				if (disposing) {
					// Unhooks the definition handler so a shared RecordFieldDef does not keep a
					// disposed wrapper alive.
					ErrorsChanged -= Validation_ErrorsChanged;
					Validator.RemoveAllRules();

					if (_recordDef != null) {
						_recordDef.PropertyChanged -= Def_PropertyChanged;
					}
				}
				_disposedValue = true;
			}
		}

		public void Dispose() {
			Dispose(true);
		}
		#endregion IDispose support
	}
}
