using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components.Properties;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	//	Component is the base class for all definition-time objects. 
	//	These are all "message-aware" components.
	abstract public class Component : IEquatable<Component>, IComponent, IUndoable, INotifyPropertyChanged {

		#region Constants
		public const string ReadOnlyMsg = @"This component is read-only.";
		public const string RemovedMsg = @"This component is read-only. It was removed from a component collection but the undo history still has a reference to it. If you want to make changes to it, first make a copy using the function DeepCopy().";
		#endregion

		#region Fields
		private string _name;
		private string _title;
		private bool _isAutoTitle;
		private DateTime? _creationDate;
		private string _createdBy;
		private DateTime? _modificationDate;
		private string _modifiedBy;
		private string _annotation;
		private Dictionary<string, string> _props;
		protected readonly bool _isReadOnly;
		private Component _snapshot;
		#endregion

		#region Construction
		protected Component() {
			_name = string.Empty;
			_title = string.Empty;
			_isAutoTitle = false;
			_creationDate = null;
			_createdBy = string.Empty;
			_modificationDate = null;
			_modifiedBy = string.Empty;
			_annotation = string.Empty;
			_isReadOnly = false;
		}
		protected Component(string name) {
			_name = name;
			_title = string.Empty;
			_isAutoTitle = false;
			_creationDate = null;
			_createdBy = string.Empty;
			_modificationDate = null;
			_modifiedBy = string.Empty;
			_annotation = string.Empty;
			_isReadOnly = false;
		}
		protected Component(Component other, bool readOnly = false) {
			if (other == null) {
				throw new ArgumentNullException(nameof(other));
			}
			this._name = other._name;
			this._title = other._title;
			this._isAutoTitle = other._isAutoTitle;
			this._creationDate = other._creationDate;
			this._createdBy = other._createdBy;
			this._modificationDate = other._modificationDate;
			this._modifiedBy = other._modifiedBy;
			this._annotation = other._annotation;
			// The dictionary is copied so that property edits on the copy do not reach the source.
			// An empty or absent dictionary leaves the copy's null.
			if (other._props != null && other._props.Count > 0) {
				this._props = new Dictionary<string, string>(other._props);
			}
			// The copy starts with no owner, no snapshot and not removed, whatever the source's
			// state.
			this._isReadOnly = readOnly;
			// Copy unknown XML parts.
			UnknownXmlAttributes = other.UnknownXmlAttributes;
			// These lists are assigned by reference, so the copy and the source hold the same list
			// instances.
			UnknownXmlElements = other.UnknownXmlElements;
		}
		#endregion

		#region Copy

		abstract public Component DeepCopy(bool readOnly = false);

		// implementation of IUndoable.DeepCopyIUndoable. Calls the specific DeepCopy.
		public IUndoable DeepCopyIUndoable(bool readOnly = false) {
			return DeepCopy(readOnly);
		}
		#endregion

		#region Equality

		public override bool Equals(object obj) {
			return Equals(obj as Component);
		}

		public bool Equals(Component other) {
			if (other == null) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			return this._name == other.Name;
		}

		/// <summary>
		/// Mutable components hash to 0 because Name can change while they sit in a hash set, and a
		/// name-based hash would then point to the wrong bucket. Read-only copies cannot be
		/// renamed, so they hash by name. Equals compares names only.
		/// </summary>
		public override int GetHashCode() {
			if (_isReadOnly) {
				return _name.GetHashCode();
			}
			return 0;
		}
		#endregion

		#region Ownership

		[Browsable(false)]
		public ComponentCollection CompLib {
			get {
				for (IUndoable owner = Owner; owner != null; owner = owner.Owner) {
					if (owner is ComponentCollection cc)
						return cc;
				}
				return null;
			}
		}

		//	=== IUndoable public members ===
		[Browsable(false)]
		public IUndoable Owner { get; set; }

		[Browsable(false)]
		public bool IsShadowComponent { get; set; }

		[Browsable(false)]
		public bool IsRemoved { get; set; }

		[Browsable(false)]
		public bool IsReadOnly {
			// Removed components count as read-only even if they were created writable.
			get { return _isReadOnly || IsRemoved; }
		}

		// Throws if this component is read-only.
		protected internal void ThrowIfReadOnly() {
			// Removed is tested first so that a component that is both removed and read-only
			// reports the more specific message.
			if (IsRemoved) {
				throw new InvalidOperationException(RemovedMsg);
			}
			if (_isReadOnly) {
				throw new InvalidOperationException(ReadOnlyMsg);
			}
		}

		/// <summary>
		/// Returns a cached read-only deep copy. Invalidate clears the cache on every StoreUndo, so
		/// the next call copies the current state. A read-only component is its own snapshot.
		/// </summary>
		public Component Snapshot() {
			if (_isReadOnly) {
				return this;
			}
			if (_snapshot == null) {
				_snapshot = DeepCopy(true);
			}
			return _snapshot;
		}

		// implementation of IUndoable.SnapshotIUndoable. Calls the specific Snapshot.
		public IUndoable SnapshotIUndoable() {
			return Snapshot();
		}
		#endregion

		#region Miscellaneous Properties (readonly)

		//	Returns the component with the specified by name.
		//	Used to look for child components used in computes
		virtual public Component FindChildComponent(string name, CompMask compMask) {
			// The base class has no children, so it returns null for any non-null name. A null
			// name throws, and overrides decide the real lookup.
			if (name == null) {
				throw new ArgumentNullException(nameof(name));
			}

			if (name == string.Empty) {
				return null;
			}

			return null;
		}
		public Component FindChildComponent(string name) {
			return FindChildComponent(name, CompMask.M_ALL_COMPONENTS);
		}
		public Component FindChildComponent(string name, CompType compType) {
			return FindChildComponent(name, CompTypeToMask(compType));
		}

		#endregion

		#region Properties

		[Browsable(false)]
		virtual public IEnumerable<Component> ChildComponents => Enumerable.Empty<Component>();

		[Browsable(false)]
		public string Name {
			get {
				return _name;
			}
			set {
				// Renames through a collection notify it with the old and new names before the
				// field changes. The read-only check comes first so the collection is never told
				// about a rename that then fails. Only components owned by a collection, or with
				// no owner, can be renamed.
				if (_name != value) {
					if (Owner == null) {
						SetValue(ref _name, value, nameof(Name));
					} else if (Owner is ComponentCollection cc) {
						ThrowIfReadOnly();
						cc.NotifyRenameComponent(this, _name, value);
						SetValue(ref _name, value, nameof(Name));
					} else {
						throw new ArgumentException("It is currently not supported to change the name of a component that is a child component");
					}
				}
			}
		}

		/// <summary>Returns true if the name is valid.</summary>
		/// <param name="name">Name to check.</param>
		/// <param name="errMsg">Possible error message.</param>
		/// <param name="nameKind">
		/// NameKind.CheckReservedWords: Checks that the name is not a reserved word.
		/// </param>
		static public bool IsValidName(string name, out string errMsg, NameKind nameKind = NameKind.Component) {
			return NameChecker.IsValidName(name, out errMsg, nameKind, false);
		}

		/// <summary>Checks a component name for validity. Returns true if it is valid.</summary>
		/// <remarks>This version is limited and is incomplete. It only checks for missing names,
		/// names with leading/trailing space, or names with invalid delimiters.</remarks>
		static public bool IsValidName(string name, CompType compType, out string errMsg) {
			errMsg = string.Empty;

			// Check for no name, leading or trailing space, invalid delimiters.
			if (string.IsNullOrEmpty(name) ||
				char.IsWhiteSpace(name[0]) ||
				char.IsWhiteSpace(name[name.Length - 1]) ||
				name.Length > 100) {
				return NameChecker.IsValidName(name, out errMsg, NameKind.Component, false);
			}

			// Variable types and the listed types use the general check with the last argument
			// false. Format types below use it with true.
			if (compType < CompType.lastVarType
				|| compType == CompType.variableListType
				|| compType == CompType.personalInfoType
				|| compType == CompType.dataBaseType
				|| compType == CompType.spanType
				|| compType == CompType.fixedTableType) {
				// These can share names with other things. Just make sure it's not a reserved word.
				return NameChecker.IsValidName(name, out errMsg, NameKind.Component, false);
			}

			if (compType < CompType.lastFormatType) {
				// Make sure it's not a reserved word.
				return NameChecker.IsValidName(name, out errMsg, NameKind.Component, true);
			}

			// Check for reserved characters.
			if (compType == CompType.preferenceType) {
				// Preference names must be wrapped in parentheses, e.g. "(Units)". Types reaching
				// the final return pass without any reserved-word check.
				if (name[0] != '(' || name[name.Length - 1] != ')') {
					errMsg = Resources.PRF_NO_PARENS_IN_NAME;
					return false;
				}
			}

			return true;
		}

		public bool HasValidLocalNames(out string errMsg) {
			errMsg = string.Empty;

			// are we the kind of compiler element to do this?
			if (CompType == CompType.compVarType || CompType == CompType.variableListType) {
				// These casts throw InvalidCastException if a component of these types does not
				// implement the interface.
				IScriptComponent sc = (IScriptComponent)this;

				NameKind nk = NameKind.Parameter;
				int cLocalVars = sc.GetLocalVarsCount();
				int cParams = sc.GetParamsCount();

				// check params are unique
				for (int p = 0; p < cParams; ++p) {
					string param = sc.GetParam(p).Name;

					// check it is a legal name
					if (!IsValidName(param, out errMsg, nk)) {
						return false;
					}

					bool bLocalIsParam;
					int nLocalIndex;
					// A parameter must resolve to itself: a parameter at the same index. Resolving
					// to a local, or to another parameter, means the name is used twice. The first
					// problem found stops the check.
					if (sc.IsLocalName(param, out bLocalIsParam, out nLocalIndex)) {
						if (!bLocalIsParam || nLocalIndex != p) {
							errMsg = string.Format(Resources.IDS_DUPLICATE_NAME, nk, param);
							return false;
						}
					}
				}

				// check locals are unique
				nk = NameKind.LocalVariable;
				for (int p = 0; p < cLocalVars; ++p) {
					string lv = sc.GetLocalVar(p).Name;

					if (!IsValidName(lv, out errMsg, nk)) {
						return false;
					}

					bool bLocalIsParam;
					int nLocalIndex;
					if (sc.IsLocalName(lv, out bLocalIsParam, out nLocalIndex)) {
						// A local must resolve to a local at its own index. Resolving to a
						// parameter or an earlier local is a duplicate.
						if (bLocalIsParam || nLocalIndex != p) {
							errMsg = string.Format(Resources.IDS_DUPLICATE_NAME, nk, lv);
							return false;
						}
					}
				}
			} else if (CompType == CompType.recordVarType || CompType == CompType.fixedTableType || CompType == CompType.tableVarType) {
				// checking for unique fields
				IRecordComponent rec = (IRecordComponent)this;

				NameKind nk = CompType == CompType.recordVarType ? NameKind.RecordField : NameKind.TableColumn;

				int cFields = rec.FieldsCount;

				for (int f = 0; f < cFields; ++f) {
					string strField = rec.Fields[f].Name;

					// check it is a legal name
					if (!IsValidName(strField, out errMsg, nk)) {
						return false;
					}

					// A field must resolve to its own index. Any other index means an earlier
					// field has the same name.
					if (rec.IsLocalName(strField, out int loc)) {
						if (loc != f) {
							errMsg = string.Format(Resources.IDS_DUPLICATE_NAME, nk, strField);
							return false;
						}
					}
				}
			}

			return true;
		}

		[Browsable(false)]
		virtual public ValType ValType {
			get {
				return ValType.Undefined;
			}
		}

		#endregion

		#region Miscellaneous Properties

		[LocalizedCategory(@"General_Category")]
		[LocalizedDisplayName(@"ComponentType_DisplayName")]
		[LocalizedDescription(@"ComponentType_Description")]
		abstract public CompType CompType { get; }

		//	Used for emails and other UI elements.
		[LocalizedCategory(@"Display_Category")]
		[LocalizedDisplayName(@"ComponentTitle_DisplayName")]
		[LocalizedDescription(@"ComponentTitle_Description")]
		virtual public string Title {
			get { return _title; }
			set {
				// Both changes form one undo step. IsAutoTitle is cleared only if the stored title
				// actually changed, so setting the same text keeps an automatic title automatic.
				using (UndoGroup()) {
					string oldTitle = InternalTitle;
					InternalTitle = value;
					if (InternalTitle != oldTitle) {
						IsAutoTitle = false;
					}
				}
			}
		}

		/// <note internal="true">Don't ever call SetTitle() within an object's Title setter.</note>
		public void SetTitle(string title, bool isAutoTitle = false) {
			using (UndoGroup()) {
				InternalTitle = title;
				IsAutoTitle = isAutoTitle;
			}
		}

		/// <note type="overway">
		/// This used to be protected, but had to be made internal for the compiler.
		/// Must be called within an UndoGroup.
		/// </note>
		internal string InternalTitle {
			get { return _title; }
			set {
				SetValue(ref _title, value, nameof(InternalTitle), nameof(Title));
			}
		}

		[Browsable(false)]
		public bool IsAutoTitle {
			get { return _isAutoTitle; }
			set { SetValue(ref _isAutoTitle, value, nameof(IsAutoTitle)); }
		}

		[Browsable(false)]
		public DateTime? CreationDate {
			get { return _creationDate; }
			set { SetValue(ref _creationDate, value, nameof(CreationDate)); }
		}

		[Browsable(false)]
		public string CreatedBy {
			get { return _createdBy; }
			set { SetValue(ref _createdBy, value, nameof(CreatedBy)); }
		}

		[Browsable(false)]
		public DateTime? ModificationDate {
			get { return _modificationDate; }
			set { SetValue(ref _modificationDate, value, nameof(ModificationDate)); }
		}

		[Browsable(false)]
		public string ModifiedBy {
			get { return _modifiedBy; }
			set { SetValue(ref _modifiedBy, value, nameof(ModifiedBy)); }
		}

		[LocalizedCategory(@"Notes_Category")]
		[LocalizedDisplayName(@"ComponentAnnotation_DisplayName")]
		[LocalizedDescription(@"ComponentAnnotation_Description")]
		public string Annotation {
			get { return _annotation; }
			set { SetValue(ref _annotation, value, nameof(Annotation)); }
		}

		#endregion

		#region Unknown XML
		/// <summary>
		/// List that holds any XML attributes that were not deserialized by the Platform because they are
		/// unknown to it. Client applications may take advantage of this list to store extra XML attributes in
		/// a component without breaking compatibility with the Platform.
		/// </summary>
		/// <remarks>
		/// The TemplateFile setter populates this list when a template is opened. When the template is saved and the
		/// TemplateFile getter is called, the code that generates the XML adds attributes back to the serialized
		/// output from this list.
		/// </remarks>
		internal List<UnknownXmlAttribute> UnknownXmlAttributes { get; set; }

		/// <summary>
		/// Adds an unknown attribute to the list.
		/// </summary>
		/// <param name="prefix">Prefix of the attribute</param>
		/// <param name="localName">Local name of the attribute (excluding namespace)</param>
		/// <param name="namespaceUri">Namespace of the attribute</param>
		/// <param name="value">Value of the attribute</param>
		internal void AddUnknownXmlAttribute(string prefix, string localName, string namespaceUri, string value) {
			if (UnknownXmlAttributes == null) {
				UnknownXmlAttributes = new List<UnknownXmlAttribute>();
			}
			UnknownXmlAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
		}

		/// <summary>
		/// List that holds unknown XML child elements of this component.
		/// </summary>
		internal List<String> UnknownXmlElements { get; set; }

		/// <summary>
		/// Adds an unknown XML element to the list.
		/// </summary>
		/// <param name="elemText">The full XML text for the unknown element</param>
		internal void AddUnknownXmlElement(string elemText) {
			if (UnknownXmlElements == null) {
				UnknownXmlElements = new List<string>();
			}
			UnknownXmlElements.Add(elemText);
		}

		#endregion

		public bool GetProperty(string name, out string value) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			if (_props != null && _props.TryGetValue(name, out value)) {
				return true;
			}
			// A missing property yields an empty string, not null.
			value = string.Empty;
			return false;
		}

		public void SetProperty(string name, string value) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// An existing key records its old value, so undo restores it. A new key records only
			// the name, so undo removes it. StoreUndo runs first, so a read-only component throws
			// before the dictionary is touched.
			if (_props != null && _props.TryGetValue(name, out string oldValue)) {
				// The property already exists.
				if (oldValue != value) {
					this.StoreUndo(v => { SetProperty(v.Key, v.Value); }, new KeyValuePair<string, string>(name, oldValue), 6);
					_props[name] = value;
					OnPropertyChanged(name);
					SetModified();
				}
			} else {
				this.StoreUndo(v => { RemoveProperty(v); }, name, 6);
				if (_props == null) {
					_props = new Dictionary<string, string>();
				}
				_props[name] = value;
				OnPropertyChanged(name);
				SetModified();
			}
		}

		public bool ContainsProperty(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			return _props != null && _props.ContainsKey(name);
		}

		public bool RemoveProperty(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			if (_props != null && _props.TryGetValue(name, out string oldValue)) {
				// Undo re-adds the property with the value it had before removal.
				this.StoreUndo(v => { SetProperty(v.Key, v.Value); }, new KeyValuePair<string, string>(name, oldValue), 7);
				_props.Remove(name);
				OnPropertyChanged(name);
				SetModified();
				return true;
			}
			return false;
		}

		#region Encryption
		internal static string EncryptString(string str, bool encrypt) {
			// Null and empty strings are returned unchanged in both directions.
			if (string.IsNullOrEmpty(str)) {
				return str;
			}

			// An arbitrary 16-byte key.
			byte[] key = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");

			// ECB mode does not use the IV; it is set to 16 zero bytes.
			byte[] iv = new byte[16];

			if (encrypt) {
				byte[] plainTextBytes = System.Text.Encoding.Unicode.GetBytes(str);

				byte[] cipherTextBytes;

				using (System.Security.Cryptography.Rijndael rij = System.Security.Cryptography.Rijndael.Create()) { // crypto class
					rij.BlockSize = 128;
					rij.Mode = System.Security.Cryptography.CipherMode.ECB;
					// Zero padding fills to a 16-byte multiple. For example "abc" is 6 UTF-16
					// bytes, padded to 16, and 16 bytes give 24 Base64 characters.
					rij.Padding = System.Security.Cryptography.PaddingMode.Zeros;
					rij.Key = key;
					rij.IV = iv;
					System.Security.Cryptography.ICryptoTransform encryptor = rij.CreateEncryptor(rij.Key, rij.IV);
					using (MemoryStream ms = new MemoryStream()) {
						using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write)) {
							cs.Write(plainTextBytes, 0, plainTextBytes.Length);
						}
						cipherTextBytes = ms.ToArray();
					}
				}
				return Convert.ToBase64String(cipherTextBytes);
			} else {
				// decrypt
				using (System.Security.Cryptography.Rijndael rij = System.Security.Cryptography.Rijndael.Create()) { // crypto class
					rij.BlockSize = 128;
					rij.Mode = System.Security.Cryptography.CipherMode.ECB;
					rij.Padding = System.Security.Cryptography.PaddingMode.Zeros;
					rij.Key = key;
					rij.IV = iv;

					// Convert.FromBase64String throws FormatException on text that is not Base64.
					byte[] plainTextBytes = Convert.FromBase64String(str);

					System.Security.Cryptography.ICryptoTransform decryptor = rij.CreateDecryptor(rij.Key, rij.IV);

					using (MemoryStream ms = new MemoryStream(plainTextBytes))
					using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read)) {
						using (MemoryStream ms2 = new MemoryStream()) {
							cs.CopyTo(ms2);
							byte[] decryptedBytes = ms2.ToArray();
							int decryptedByteCount = decryptedBytes.Length;
							// Padding zeros are removed two bytes at a time to keep UTF-16
							// character boundaries. In the example above, 16 bytes are trimmed
							// back to 6. At least 2 bytes are always kept.
							for (; decryptedByteCount > 2 && (decryptedBytes[decryptedByteCount - 1] == 0 && decryptedBytes[decryptedByteCount - 2] == 0); decryptedByteCount -= 2);
							return System.Text.Encoding.Unicode.GetString(decryptedBytes, 0, decryptedByteCount);
						}
					}
				}
			}
		}
		#endregion

		#region Internals
		internal void CompModified(bool changeOnly = false) {
			// Changes bubble up through parent components until a collection is reached. Shadow
			// components never report.
			if (!IsShadowComponent && Owner != null) {
				if (Owner is ComponentCollection cc) {
					cc.OnCompLibChange(this, changeOnly);
				} else if (Owner is Component c) {
					c.CompModified(changeOnly);
				}
			}
		}
		#endregion

		#region INotifyPropertyChanged

		// Extends the INotifyPropertyChanged implementation to support undo.

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propName) {
			if (PropertyChanged != null) {
				// Handler exceptions go to UndoHandler instead of propagating, so the setter that
				// raised the event still finishes its own steps.
				using (UndoChangeBarrier()) {
					try {
						PropertyChanged(this, new PropertyChangedEventArgs(propName));
					} catch (Exception e) {
						// Ensure there are no exceptions in user's PropertyChanged implementations.
						// Exceptions in event handlers can be swallowed in WPF so that change notifications
						// do not fail. We want to know if something goes wrong in a Dispatcher or user's event handler!
						UndoHandler.HandleNotificationException(GetType().Name, nameof(PropertyChanged), e);
					}
				}
			}
		}

		#endregion

		#region IUndoable

		// A facade exposure of the internal CompModified function.
		public void SetChanged() {
			CompModified(true);
		}

		// A facade exposure of the internal CompModified function.
		public void SetModified() {
			CompModified(false);
		}

		public void Invalidate(object obj, bool isPropChange) {
			// Dropping the cached snapshot forces the next Snapshot() call to copy the current
			// state.
			_snapshot = null;
			if (!IsShadowComponent && Owner != null) {
				if (Owner is ComponentCollection cc) {
					cc.OnComponentChanged(this);
				}
			}
		}

		/// <summary>
		/// With no owner these return null, and a using block on null is allowed.
		/// </summary>
		public IDisposable UndoGroup(string msg = null) => Owner?.UndoGroup(msg);
		public IDisposable UndoChangeBarrier() => Owner?.UndoChangeBarrier();
		public IDisposable TaggedGroup(object tag) => Owner?.TaggedGroup(tag);

		public UndoStatus StoreUndo<TVal>(Object obj, string propName, TVal val, TVal newVal) {
			ThrowIfReadOnly();
			Invalidate(obj, true);

			// Shadow and detached components record no undo, but they still get the read-only
			// check and invalidation above.
			return ((IsShadowComponent || Owner == null) ? UndoStatus.None : Owner.StoreUndo<TVal>(obj, propName, val, newVal));
		}

		public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, TVal newVal, System.Collections.Specialized.NotifyCollectionChangedAction action, int index = -1) {
			ThrowIfReadOnly();
			Invalidate(a.Target, false);

			return ((IsShadowComponent || Owner == null) ? UndoStatus.None : Owner.StoreUndo<TVal>(a, val, newVal, action, index));
		}

		public UndoStatus StoreUndo<TVal>(Action<TVal> a, TVal val, int hint) {
			ThrowIfReadOnly();
			Invalidate(a.Target, false);

			return ((IsShadowComponent || Owner == null) ? UndoStatus.None : Owner.StoreUndo<TVal>(a, val, hint));
		}

		internal void AssignRefValue<TVal>(ref TVal val, TVal newVal, UndoStatus status) where TVal : IUndoable {
			// IsUndoing marks an undo or redo in progress. ItemAdded marks that the old value
			// should be kept for the history rather than detached.
			bool isCopy = (status & UndoStatus.IsUndoing) == UndoStatus.IsUndoing;
			bool remove = (status & UndoStatus.ItemAdded) == UndoStatus.ItemAdded;
			if (val != null) {
				// Unhook old one.
				if (remove) {
					val.IsRemoved = true;
				} else {
					val.Owner = null;
				}
			}
			if (newVal == null) {
				val = newVal;
			} else {
				// On undo, our own previously removed child is revived in place. Anything else is
				// deep-copied so the caller's object is never shared, and the copy is owned by
				// this component.
				if (isCopy && remove && newVal.IsRemoved && ReferenceEquals(newVal.Owner, this)) {
					val = newVal;
					val.IsRemoved = false;
				} else {
					val = (TVal)newVal.DeepCopyIUndoable();
					val.Owner = this;
				}
			}
		}

		//	Used for value types - property and no collection change events - guaranteed to require a new value
		//	can be any type, but use the object identifier
		internal bool SetValue<TVal>(ref TVal val, TVal newVal, [System.Runtime.CompilerServices.CallerMemberName] string propName = null, params String[] propNamesNotify) {
			// Equality goes through Equals, so two components with the same name count as equal
			// here and the assignment is skipped. Null on both sides is also no change, and the
			// method returns false.
			if (val == null ? newVal != null : !val.Equals(newVal)) {
				// store old value
				StoreUndo<TVal>(this, propName, val, newVal);

				val = newVal;
				//	notify of the property change so views know to update
				if (propNamesNotify.Length > 0) {
					foreach (string s in propNamesNotify) {
						OnPropertyChanged(s);
					}
				} else {
					OnPropertyChanged(propName);
				}
				SetModified();
				return true;
			}
			return false;
		}

		internal bool SetRefValue<TVal>(ref TVal val, TVal newVal, string propName, params String[] propNamesNotify) where TVal : IUndoable {
			if (val == null ? newVal != null : !val.Equals(newVal)) {
				// store old value
				UndoStatus status = StoreUndo<TVal>(this, propName, val, newVal);

				AssignRefValue(ref val, newVal, status);

				//	notify of the property change so views know to update
				if (propNamesNotify.Length > 0) {
					foreach (string s in propNamesNotify) {
						OnPropertyChanged(s);
					}
				} else {
					OnPropertyChanged(propName);
				}
				SetModified();
				return true;
			}
			return false;
		}
		#endregion

		#region Init
		private readonly static string[] s_compTypeNames =
			Resources.COMP_TYPE_NAMES.Split('~');
		private readonly static string[] s_compTypeNamesLong =
			Resources.COMP_TYPE_NAMES_LONG.Split('~');

		static public string CompTypeName(CompType compType) {
			int iIndex = (int)compType;
			// Out-of-range indexes and blank entries in the '~'-separated resource both fall back
			// to the generic component name.
			string s = 0 <= iIndex && iIndex < s_compTypeNames.Length ? s_compTypeNames[iIndex] : string.Empty;

			// Default to generic name.
			return string.IsNullOrWhiteSpace(s) ? Resources.COMP_TYPE_COMPONENT : s;
		}

		static public string CompTypeNameFull(CompType compType) {
			int iIndex = (int)compType;
			string s = 0 <= iIndex && iIndex < s_compTypeNamesLong.Length ? s_compTypeNamesLong[iIndex] : string.Empty;

			// Default to generic name.
			return string.IsNullOrWhiteSpace(s) ? Resources.COMP_TYPE_COMPONENT : s;
		}

		/// <summary>
		/// Indexed by (int)CompType, so entries must stay in the enum's order. M_NULL_MASK fills
		/// slots with no mask of their own.
		/// </summary>
		private static readonly CompMask[] s_compMasks = new CompMask[] {
			CompMask.M_TEXT_VAR,
			CompMask.M_NUMBER_VAR,
			CompMask.M_DATE_VAR,
			CompMask.M_TRUE_FALSE_VAR,
			CompMask.M_MULT_CHOICE_VAR,
			CompMask.M_COMPUTED_VAR,
			CompMask.M_LIST_VAR,
			CompMask.M_STATIC_TEXT_VAR,
			CompMask.M_CLAUSE_VAR,
			CompMask.M_RECORD_VAR,
			CompMask.M_TABLE_VAR,
			CompMask.M_SINGLE_SELECT_VAR,
			CompMask.M_MULTI_SELECT_VAR,
			CompMask.M_IMAGE_VAR,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,

			CompMask.M_TEXT_FORMAT,
			CompMask.M_NUMBER_FORMAT,
			CompMask.M_DATE_FORMAT,
			CompMask.M_TRUE_FALSE_FORMAT,
			CompMask.M_MULT_CHOICE_FORMAT,
			CompMask.M_GROUP_FORMAT,
			CompMask.M_ROW_FORMAT,
			CompMask.M_TABLE_FORMAT,
			CompMask.M_NULL_MASK,
			CompMask.M_NULL_MASK,

			CompMask.M_TEXT_VALIDATION,

			CompMask.M_VARIABLE_LIST,
			CompMask.M_PERSONAL_INFO,
			CompMask.M_EXPRESSION,
			CompMask.M_PREFERENCE,
			CompMask.M_DATABASE,
			CompMask.M_SPAN,
			CompMask.M_FIXEDTABLE,
		};

		//	This maps component types to CompMask values.
		static public CompMask CompTypeToMask(CompType compType) {
			CompMask compMask;

			// The aggregate types are handled before indexing. Any other value past the end of the
			// table throws IndexOutOfRangeException.
			if (compType == CompType.lastVarType) {
				compMask = CompMask.M_ALL_VARIABLES;
			} else if (compType == CompType.lastType) {
				compMask = CompMask.M_ALL_COMPONENTS;
			} else {
				compMask = s_compMasks[(int)compType];
			}
			return compMask;
		}

		static public bool IsComponentFlagSet(CompMask compMask, CompType compType) {
			return compMask.HasFlag(CompTypeToMask(compType));
		}

		/// <summary>
		/// Returns true if specified component type is allowed in a component mask.
		/// Logically similar to IsComponentFlagSet, but specifically ignores a check for
		/// variable types or format types, since component types &gt;= CompMask.M_ALL_COMPONENTS also need
		/// special handling for variables and formats.
		/// </summary>
		/// <param name="comp">Component to be compared.</param>
		/// <param name="compType">Component type used for comparison.</param>
		/// <returns>Returns true if specified component type is allowed in a component mask.</returns>
		static public bool Match(Component comp, CompType compType) {
			// lastType matches everything. lastVarType matches any variable type, and
			// lastFormatType matches any type strictly between lastVarType and lastFormatType.
			return comp != null &&
				(compType == CompType.lastType ||
				 comp.CompType == compType ||
				 (compType == CompType.lastVarType && comp.CompType < CompType.lastVarType) ||
				 (compType == CompType.lastFormatType && comp.CompType > CompType.lastVarType && comp.CompType < CompType.lastFormatType));
		}

		static public bool Match(Component comp, DialogItemType type) {
			return comp != null && comp is IDialogItem && ((IDialogItem)comp).Type == type;
		}

		static public bool Match(Component comp, CompMask compMask) {
			return comp != null &&
				(compMask == CompMask.M_ALL_COMPONENTS ||
				 (s_compMasks[(int)comp.CompType] & compMask) != 0);
		}

		static public CompType ValTypeToCompType(ValType valType) {
			switch (valType) {
				case ValType.Text: return CompType.textVarType;
				case ValType.Number: return CompType.numberVarType;
				case ValType.Date: return CompType.dateVarType;
				case ValType.TrueFalse: return CompType.trueFalseVarType;
				case ValType.MultipleChoice: return CompType.multChoiceVarType;
				case ValType.Image: return CompType.imageVarType;
				// Unmapped value types fall back to a text variable.
				default: return CompType.textVarType;
			}
		}

		#endregion

		#region Compiler hooks

		// This function computes the signature of a component.
		// Used by the compiler to determine if a cached DMFT is still valid. If any of a component's refrenced
		// names has changed, this signature will change. Currently it is up the component developer to compute
		// the signature of each included name.
		// Also if one of a component's "children" has changed, e.g., if a field is deleted or its name is
		// modified, the signature should change.
		public uint GetComponentNameHash() {
			return (uint)_name.GetHashCode();
		}
		public uint GetComponentSignature() {
			Util.NotImplemented();
			return GetComponentNameHash();
		}


		#endregion

		/// <summary>
		/// A location is the path from the top-level component down. Null, or a path of one
		/// element, means top-level.
		/// </summary>
		static public bool IsTopLevel(Component component, Component[] location) {
			if (component == null) {
				throw new ArgumentNullException(nameof(component));
			}

			if (location == null) {
				return true;
			}

			return location.Length <= 1;
		}

		static public String GetFullName(Component component, Component[] location) {
			if (component == null) {
				throw new ArgumentNullException(nameof(component));
			}

			if (location == null) {
				return component.Name;
			}

			// Names are joined with tabs, e.g. "Rec\tField". SplitFullName reverses this.
			return location.Length <= 1 ? component.Name : String.Join("\t", location.Select(c => c.Name));
		}

		static public String GetTopLevelName(Component component, Component[] location) {
			if (component == null) {
				throw new ArgumentNullException(nameof(component));
			}

			if (location == null) {
				return component.Name;
			}

			return location.Length <= 1 ? component.Name : location[0].Name;
		}

		static public Component GetTopLevelComponent(Component component, Component[] location) {
			if (component == null) {
				throw new ArgumentNullException(nameof(component));
			}

			if (location == null) {
				return component;
			}

			return location.Length <= 1 ? component : location[0];
		}

		static public Component[] CombineLocation(Component component, Component[] location, Component childComponent) {
			if (component == null) {
				throw new ArgumentNullException(nameof(component));
			}

			if (childComponent == null) {
				throw new ArgumentNullException(nameof(childComponent));
			}

			if (location == null) {
				return new Component[] { component, childComponent };
			}

			// A short or null path starts a new two-element path. Longer paths are copied with the
			// child appended, so the caller's array is never modified.
			return location.Length <= 1
				? new[] { component, childComponent }
				: new List<Component>(location) { childComponent }.ToArray();
		}

		static public String[] SplitFullName(string fullName) {
			if (fullName == null) {
				throw new ArgumentNullException(nameof(fullName));
			}

			return fullName.Split('\t');
		}

		// This version doesn't allocate the array of components.
		static public String GetTopLevelName(string fullName) {
			int tabIndex = fullName.IndexOf('\t');
			// Returns the text before the first tab, or the whole string when there is no tab. A
			// null fullName throws NullReferenceException here.
			return tabIndex < 0 ? fullName : fullName.Substring(0, tabIndex);
		}
	}
}
