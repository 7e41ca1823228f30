#region Namespaces

using System;
using EvmeDex.Platform.Utility;

#endregion

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Defines an answer option
	/// </summary>
	/// <remarks>
	/// This type is used as the element type for the Options property of the list-type variable definition classes.
	/// </remarks>
	public class Option : UndoableObject<Option>, IEquatable<Option> {

		/// <summary>
		/// Read-only blank option with no resource. Assign(null) copies from it.
		/// </summary>
		public static readonly Option Empty = new Option(true);

		private string _name;
		private string _prompt;
		private bool _isAutoSelect;
		private Resource _resource;

		public Option() {
			_name = string.Empty;
			_prompt = string.Empty;
			_isAutoSelect = false;
			_resource = null;
		}
		public Option(bool readOnly) : base(readOnly) {
			_name = string.Empty;
			_prompt = string.Empty;
			_isAutoSelect = false;
			_resource = null;
		}
		public Option(string name, string prompt, Resource resource = null) {
			_name = name;
			_prompt = prompt;
			_isAutoSelect = false;
			// The given resource is copied, not stored, and the copy is owned by this option.
			if ((object)resource != null)
				_resource = new Resource(resource, false) { Owner = this };
		}
		public Option(Option other, bool readOnly = false) : base(other, readOnly) {
			_name = other._name;
			_prompt = other._prompt;
			_isAutoSelect = other._isAutoSelect;
			if ((object)other._resource != null) {
				// A read-only copy takes a snapshot of the resource and leaves its Owner unset. An
				// editable copy gets its own resource, owned by the new option.
				_resource = readOnly ? other._resource.Snapshot() : new Resource(other._resource, false);
				if (!readOnly)
					_resource.Owner = this;
			}
		}

		public override Option DeepCopy(bool readOnly = false) {
			return new Option(this, readOnly);
		}

		public string Name {
			get { return _name; }
			set { SetValue(ref _name, value, "Name"); }
		}

		public string Prompt {
			get { return _prompt; }
			set { SetValue(ref _prompt, value, "Prompt"); }
		}

		public string ActualPrompt {
			// Falls back to the name when no prompt is set. For example, name "Yes" with prompt ""
			// shows "Yes".
			get { return !string.IsNullOrEmpty(_prompt) ? _prompt : _name; }
		}

		/// <summary>
		/// Specifies if this option should be selected by default.
		/// </summary>
		/// <remarks>
		/// <para>
		/// In dialogs, the auto-select option should be highlighted when the dialog is first loaded.  If a
		/// user changes selection to a different option, then the auto-selected option should be deselected.
		/// </para>
		/// <para>This value only has meaning when applied to the answer file.</para>
		/// </remarks>
		public bool IsAutoSelect {
			get { return _isAutoSelect; }
			set { SetValue(ref _isAutoSelect, value, "IsAutoSelect"); }
		}

		/// <summary>
		/// Reports if this option has a resource associated with it.
		/// </summary>
		/// <returns>True if a resource is associated with this option.</returns>
		/// <remarks>This method allows callers to determine if a resource is assigned to this option
		/// without actually creating a new empty instance if none is assigned.</remarks>
		public bool HasResource() {
			// Reads the field directly, because the Resource getter would create an empty
			// resource.
			return (object)_resource != null;
		}
		/// <summary>
		/// Gets or sets the resource associated with this item.
		/// </summary>
		/// <remarks>
		/// If the item's interview template defines a resource for this option, the corresponding resource object can be associated
		/// with the option using this property.  When adding options to a sequence file, if the resource is included it must match
		/// the one defined by the interview template.  It is an error to include a foreign resource.
		/// </remarks>
		public Resource Resource {
			get {
				if ((object)_resource == null) {
					// The resource is created lazily on first read. Read-only options share
					// Resource.Empty instead of creating one, and it is given no owner.
					_resource = _isReadOnly ? EvmeDex.Platform.Components.Resource.Empty : new Resource();
					if (!_isReadOnly)
						_resource.Owner = this;
				}
				return _resource;
			}
			// The passed resource is not stored. Its values are assigned into this option's own
			// resource, which is created first if needed.
			set { this.Resource.Assign(value); }
		}

		/// <summary>
		/// Updates this object's properties to match those of another instance.
		/// </summary>
		/// <param name="other">An instance of <see cref="T:EvmeDex.Platform.Components.Option"/> containing the new property values.</param>
		/// <returns>Bool indicating if the update modified the objects original state.</returns>
		public bool Assign(Option other) {
			if ((object)other == null)
				other = Option.Empty;

			if (!string.Equals(_name, other._name, StringComparison.Ordinal) || !string.Equals(_prompt, other._prompt, StringComparison.Ordinal)
				|| _isAutoSelect != other._isAutoSelect || !object.Equals(_resource, other._resource)) {
				ThrowIfReadOnly();
				using (UndoGroup()) {
					this.Name = other.Name;
					this.Prompt = other.Prompt;
					this.IsAutoSelect = other.IsAutoSelect;
					// Skipped when neither side has a resource, so assigning does not create an
					// empty one through the getter.
					if ((object)this._resource != null || (object)other._resource != null)
						this.Resource = other._resource;
				}
				return true;
			}
			else
				return false;
		}

		public override bool Equals(object obj) {
			return Equals(obj as Option);
		}
		/// <summary>
		/// Equality uses the name alone and ignores case. "Yes" and "YES" are equal even with
		/// different prompts, selection or resources.
		/// </summary>
		public bool Equals(Option other) {
			if((object)other == null)
				return false;
			if (object.ReferenceEquals(this, other))
				return true;

			// Compare option names case insensitively
			return String.Compare(other.Name, this._name, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override int GetHashCode() {
			// Every option hashes to 0: the name can change, and a read-only option can equal a
			// mutable one, which must share its hash.
			return 0;
		}

		public static bool Equals(Option a, Option b) {
			return ((object)a == null) ? ((object)b == null) : a.Equals(b);
		}
		public static bool operator ==(Option a, Option b) {
			return Equals(a, b);
		}
		public static bool operator !=(Option a, Option b) {
			return !Equals(a, b);
		}

	}
}
