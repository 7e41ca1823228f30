/*
 * A template parameter definition with a name and a value type, compared by value through Equals,
 * copied through the copy constructor, and changed through the base class's SetValue.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// One parameter of a computed variable or dialog script: a name and a value type (the item of <see cref="CompParametersDef"/>).
	/// </summary>
	public class CompParameterDef : UndoableObject<CompParameterDef>, IEquatable<CompParameterDef>, ILocalVarDef {
		private string _name;
		private ValType _type;

		public CompParameterDef() {
			_name = string.Empty;
			_type = ValType.Text;
		}
		public CompParameterDef(string name, ValType paramType) {
			_name = name;
			_type = paramType;
		}
		public CompParameterDef(CompParameterDef other, bool readOnly = false)
			: base(other, readOnly) {
			_name = other._name;
			_type = other._type;
		}

		/// <summary>
		/// Hands readOnly on to the base through the copy constructor, so the copy can be made
		/// read-only while the source stays as it is.
		/// </summary>
		public override CompParameterDef DeepCopy(bool readOnly = false) {
			return new CompParameterDef(this, readOnly);
		}

		public string Name {
			get { return _name; }
			set { SetValue(ref _name, value, "Name"); }
		}

		public ValType Type {
			get { return _type; }
			set { SetValue(ref _type, value, "Type"); }
		}

		public override bool Equals(object obj) {
			return Equals(obj as CompParameterDef);
		}
		/// <summary>
		/// Names are compared with the string == operator, which is ordinal and case-sensitive, so
		/// "Amount" and "amount" differ; null is never equal.
		/// </summary>
		public bool Equals(CompParameterDef other) {
			if ((object)other == null)
				return false;
			return object.ReferenceEquals(this, other) || (_name == other._name && _type == other._type);
		}
		public override int GetHashCode() {
			return 0;
		}
	}
}
