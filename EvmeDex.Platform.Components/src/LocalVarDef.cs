#region Namespaces

using System;
using System.ComponentModel;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

#endregion

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Represents the definition of a local variable in a Logic or Auto Text item.
	/// </summary>
	/// <remarks>
	/// This type is used as the element type for the <seealso cref="EvmeDex.Platform.Components.IComponent.LocalVariables"/> list.
	/// </remarks>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class LocalVarDef : UndoableObject<LocalVarDef>, IEquatable<LocalVarDef>, ILocalVarDef {

		private string _name;
		private ValType _type;

		/// <summary>
		/// Read-only instance with an empty name and String type. Assign(null) copies from it,
		/// which resets this definition to those values.
		/// </summary>
		public static readonly LocalVarDef Empty = new LocalVarDef(true);

		public LocalVarDef() {
			_name = string.Empty;
			_type = ValType.Text;
		}
		public LocalVarDef(bool readOnly)
			: base(readOnly) {
			_name = string.Empty;
			_type = ValType.Text;
		}
		public LocalVarDef(string name, ValType varType) {
			_name = name;
			_type = varType;
		}
		public LocalVarDef(LocalVarDef other, bool readOnly = false)
			: base(other, readOnly) {
			_name = other._name;
			_type = other._type;
		}

		public override LocalVarDef DeepCopy(bool readOnly = false) {
			return new LocalVarDef(this, readOnly);
		}

		/// <summary>
		/// Gets or sets the name of the local variable.
		/// </summary>
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("LocalName_DisplayName")]
		[LocalizedDescription("LocalName_Description")]
		public string Name {
			get { return _name; }
			set { SetValue(ref _name, value, "Name"); }
		}

		/// <summary>
		/// Gets or sets the <seealso cref="T:EvmeDex.Platform.Answers.ValType"/> of the local variable.
		/// </summary>
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("LocalType_DisplayName")]
		[LocalizedDescription("LocalType_Description")]
		public ValType Type {
			get { return _type; }
			set { SetValue(ref _type, value, "Type"); }
		}

		/// <summary>
		/// Updates this object's properties to match those of another instance.
		/// </summary>
		/// <param name="other">An instance of <see cref="T:EvmeDex.Platform.Components.LocalVarDef"/> containing the new property values.</param>
		/// <returns>Bool indicating if the update modified the objects original state.</returns>
		public bool Assign(LocalVarDef other) {
			if ((object)other == null)
				other = LocalVarDef.Empty;

			// Comparing first means an unchanged value returns false without opening an undo
			// group. A read-only instance therefore throws only when an actual change is
			// requested.
			if (!Equals(other)) {
				ThrowIfReadOnly();
				// Both setters share one undo group, so a single undo restores the name and the
				// type together.
				using (UndoGroup()) {
					this.Name = other.Name;
					this.Type = other.Type;
				}
				return true;
			}
			else
				return false;
		}

		public override bool Equals(object obj) {
			return Equals(obj as LocalVarDef);
		}
		public bool Equals(LocalVarDef other) {
			if((object)other == null)
				return false;
			if (object.ReferenceEquals(this, other))
				return true;

			// The name comparison is ordinal and case-sensitive, unlike Option, which ignores
			// case.
			return this._name == other._name
				&& this._type == other._type;
		}
		public override int GetHashCode() {
			// All instances hash to 0: Name can change after they are added to a hash set, and a
			// read-only snapshot can equal a mutable instance, which must share its hash.
			return 0;
		}

		public static bool Equals(LocalVarDef a, LocalVarDef b) {
			return ((object)a == null) ? ((object)b == null) : a.Equals(b);
		}
		public static bool operator ==(LocalVarDef a, LocalVarDef b) {
			return Equals(a, b);
		}
		public static bool operator !=(LocalVarDef a, LocalVarDef b) {
			return !Equals(a, b);
		}

	}
}
