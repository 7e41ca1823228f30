/*
 * Dialog is a Variable component that groups other variables by name, carries a script with its
 * own local variables, and holds repeat, spreadsheet and prompt-layout settings. Items and local
 * variables are created lazily on first access to their properties. Read-only instances use shared
 * snapshots or empty collections, and collections on writable instances have their owner set to
 * the dialog. Two name-to-index dictionaries cache lookups into locals and items; each is built on
 * first lookup and reused until its Invalidate method sets it back to null. The key-related
 * members scan items for IsKey and resolve each item's name through a caller-supplied
 * findComponent callback to learn its value type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Items are stored as names plus placement and mapping, not as component references, so every
	/// type or key query needs a lookup function to resolve them.
	/// </summary>
	public class Dialog : Variable, IScriptComponent, IOptionSourceComponent {

		private string _childPrompt;
		private DialogItemsInfo _items;
		private LocalVarsDef _localVars;
		private string _script;
		private RepeatType _repeatType;
		private bool _isOnParent;
		private bool _linkVariables;
		private bool _alwaysStop;
		private string _repeatTitle;
		private string _addIterationButtonText;
		private int _maxSpreadsheetRows;
		private TrueFalseGroupType _groupType;
		private bool _noneOfTheAbove;
		private PromptPosition _promptPosition;
		private bool _promptAlignLeft;
		private int _maxPromptWidth;
		private bool _hideIfVarsUnused;
		private bool _hideChildButtons;
		private bool _hideSpreadsheetButtons;
		private bool _trimEndmostIterations;
		private string _answerSource;

		/// <summary>
		/// Cache from local variable name to its index in _localVars; null means not yet built.
		/// IsLocalName(name, out isParam, out index) fills it and InvalidateLocalMap clears it.
		/// </summary>
		private Dictionary<string, int> _localMap;

		/// <summary>
		/// Cache from item name to its index in _items; null means not yet built. IsLocalName(name,
		/// out index) fills it and InvalidateItemMap clears it.
		/// </summary>
		private Dictionary<string, int> _itemMap;

		/// <summary>
		/// Throws ArgumentOutOfRangeException for any comp type not listed, for example
		/// staticTextType.
		/// </summary>
		public static DialogItemType CompTypeToDialogItemType(CompType compType) {
			switch (compType) {
				case CompType.textVarType:
					return DialogItemType.TextVariable;
				case CompType.numberVarType:
					return DialogItemType.NumberVariable;
				case CompType.dateVarType:
					return DialogItemType.DateVariable;
				case CompType.imageVarType:
					return DialogItemType.ImageVariable;
				case CompType.trueFalseVarType:
					return DialogItemType.TrueFalseVariable;
				case CompType.multChoiceVarType:
					return DialogItemType.MultipleChoiceVariable;
				case CompType.singleSelectVarType:
					return DialogItemType.SingleSelectVariable;
				case CompType.multiSelectVarType:
					return DialogItemType.MultiSelectVariable;
				case CompType.compVarType:
					return DialogItemType.ComputedVariable;
				case CompType.recordVarType:
					return DialogItemType.RecordVariable;
				case CompType.tableVarType:
					return DialogItemType.TableVariable;
				case CompType.variableListType:
					return DialogItemType.Dialog;
				default:
					throw new ArgumentOutOfRangeException("compType");
			}
		}

		/// <summary>
		/// Unlike CompTypeToDialogItemType this never throws: any unlisted item type falls back to
		/// staticTextType, which the forward mapping would then reject, so the two are not exact
		/// inverses.
		/// </summary>
		public static CompType DialogItemTypeToCompType(DialogItemType type) {
			switch (type) {
				case DialogItemType.TextVariable:
					return CompType.textVarType;
				case DialogItemType.NumberVariable:
					return CompType.numberVarType;
				case DialogItemType.DateVariable:
					return CompType.dateVarType;
				case DialogItemType.ImageVariable:
					return CompType.imageVarType;
				case DialogItemType.TrueFalseVariable:
					return CompType.trueFalseVarType;
				case DialogItemType.MultipleChoiceVariable:
					return CompType.multChoiceVarType;
				case DialogItemType.SingleSelectVariable:
					return CompType.singleSelectVarType;
				case DialogItemType.MultiSelectVariable:
					return CompType.multiSelectVarType;
				case DialogItemType.ComputedVariable:
					return CompType.compVarType;
				case DialogItemType.RecordVariable:
					return CompType.recordVarType;
				case DialogItemType.TableVariable:
					return CompType.tableVarType;
				case DialogItemType.Dialog:
					return CompType.variableListType;
				default:
					return CompType.staticTextType;
			}
		}

		/// <summary>
		/// Defaults: 10 spreadsheet rows, a prompt width of 12 (the lowest value the MaxPromptWidth
		/// setter accepts), and linking, left-aligned prompts, hide-if-unused and trimming switched
		/// on; strings start empty rather than null.
		/// </summary>
		public Dialog() {
			_childPrompt = string.Empty;
			_script = string.Empty;
			_linkVariables = true;
			_repeatTitle = string.Empty;
			_addIterationButtonText = string.Empty;
			_maxSpreadsheetRows = 10;
			_promptAlignLeft = true;
			_maxPromptWidth = 12;
			_hideIfVarsUnused = true;
			_trimEndmostIterations = true;
			_answerSource = string.Empty;
		}

		/// <summary>
		/// Sets the same defaults as the parameterless constructor, so a new field needs
		/// initialising in both.
		/// </summary>
		public Dialog(string name)
			: base(name) {
			_childPrompt = string.Empty;
			_script = string.Empty;
			_linkVariables = true;
			_repeatTitle = string.Empty;
			_addIterationButtonText = string.Empty;
			_maxSpreadsheetRows = 10;
			_promptAlignLeft = true;
			_maxPromptWidth = 12;
			_hideIfVarsUnused = true;
			_trimEndmostIterations = true;
			_answerSource = string.Empty;
		}

		/// <summary>
		/// A read-only copy takes snapshots of the collections and leaves their owner unset; a
		/// writable copy builds new collections owned by this dialog. Null collections stay null
		/// and are created lazily later. The caches are copied into new dictionaries, so
		/// invalidating one instance's cache leaves the other's intact.
		/// </summary>
		public Dialog(Dialog other, bool readOnly = false)
			: base(other, readOnly) {
			_childPrompt = other._childPrompt;
			if (other._items != null) {
				_items = readOnly ? other._items.Snapshot() : new DialogItemsInfo(other._items, readOnly);
				if (!readOnly)
					_items.Owner = this;
			}
			if (other._localVars != null) {
				_localVars = readOnly ? other._localVars.Snapshot() : new LocalVarsDef(other._localVars, readOnly);
				if (!readOnly)
					_localVars.Owner = this;
			}
			_script = other._script;
			_repeatType = other._repeatType;
			_isOnParent = other._isOnParent;
			_linkVariables = other._linkVariables;
			_alwaysStop = other._alwaysStop;
			_repeatTitle = other._repeatTitle;
			_addIterationButtonText = other._addIterationButtonText;
			_maxSpreadsheetRows = other._maxSpreadsheetRows;
			_groupType = other._groupType;
			_noneOfTheAbove = other._noneOfTheAbove;
			_promptPosition = other._promptPosition;
			_promptAlignLeft = other._promptAlignLeft;
			_maxPromptWidth = other._maxPromptWidth;
			_hideIfVarsUnused = other._hideIfVarsUnused;
			_hideChildButtons = other._hideChildButtons;
			_hideSpreadsheetButtons = other._hideSpreadsheetButtons;
			_trimEndmostIterations = other._trimEndmostIterations;
			_answerSource = other._answerSource;
			if (other._localMap != null)
				_localMap = new Dictionary<string, int>(other._localMap);
			if (other._itemMap != null)
				_itemMap = new Dictionary<string, int>(other._itemMap);
		}
		public override Component DeepCopy(bool readOnly = false) {
			return new Dialog(this, readOnly);
		}

		/// <summary>
		/// Overridden only to hide it from the property grid; the value still lives in the base
		/// class.
		/// </summary>
		[Browsable(false)]
		public override string Prompt {
			get { return base.Prompt; }
			set { base.Prompt = value; }
		}

		public override CompType CompType {
			get { return CompType.variableListType; }
		}

		public override DialogItemType Type {
			get { return DialogItemType.Dialog; }
		}

		/// <summary>
		/// Fixed to TrueFalse for every dialog, regardless of its items.
		/// </summary>
		[Browsable(false)]
		public override ValType ValType {
			get { return ValType.TrueFalse; }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_ChildPrompt_DisplayName")]
		[LocalizedDescription("DI_ChildPrompt_Description")]
		public string ChildPrompt
		{
			get { return _childPrompt; }
			set { SetValue(ref _childPrompt, value, "ChildPrompt"); }
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DI_ItemsCount_DisplayName")]
		[LocalizedDescription("DI_ItemsCount_Description")]
		[Browsable(false)]
		public int ItemsCount {
			// Reads the field directly so that asking for the count never triggers the lazy
			// creation in Items.
			get { return (_items != null) ? _items.Count : 0; }
		}

		public int GetItemsCount()
		{
			return ItemsCount;
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DI_Items_DisplayName")]
		[LocalizedDescription("DI_Items_Description")]
		public DialogItemsInfo Items {
			// Read-only dialogs get the shared DialogItemsInfo.Empty with no owner; writable ones
			// get a new collection owned by this dialog.
			get {
				if (_items == null) {
					_items = _isReadOnly ? DialogItemsInfo.Empty : new DialogItemsInfo();
					if (!_isReadOnly)
						_items.Owner = this;
				}
				return _items;
			}
			// Copies the value into the existing collection instead of replacing the instance, so
			// the owner link survives; Placement and Mappings notifications fire only when
			// AssignItems returns true.
			set {
				if (Items.AssignItems(value)) {
					OnPropertyChanged("Placement");
					OnPropertyChanged("Mappings");
				}
			}
		}

		/// <summary>
		/// Passes the collection's FindComponent method as the lookup callback.
		/// </summary>
		public IEnumerable<IDialogItem> GetDialogItems(IComponentCollection context) {
			if (context == null)
				throw new ArgumentNullException("context");
			return GetDialogItems(context.FindComponent);
		}

		/// <summary>
		/// Lazily evaluated, so names are looked up during enumeration, in item order. Items with
		/// empty names, unresolved names, or components that are not IDialogItem are dropped. Going
		/// through Items may create an empty collection.
		/// </summary>
		public IEnumerable<IDialogItem> GetDialogItems(Func<string, CompMask, Component> findComponent) {
			if (findComponent == null)
				throw new ArgumentNullException("findComponent");
			return from i in Items
				   select string.IsNullOrEmpty(i.Name) ? null : findComponent(i.Name, CompMask.M_ALL_DLGITEMS) as IDialogItem into di
				   where di != null
				   select di;
		}

		/// <summary>
		/// A null argument is handed on as null to the Items setter, and AssignItems decides what
		/// that means.
		/// </summary>
		public void SetItems(IEnumerable<DialogItemInfo> items) {
			Items = (items != null) ? new DialogItemsInfo(items) : null;
		}

		/// <summary>
		/// Clears only an existing, non-empty collection, so no collection is allocated just to be
		/// emptied.
		/// </summary>
		public void ClearItems() {
			if (ItemsCount > 0)
				_items.Clear();
		}

		public void AddItem(DialogItemInfo item) {
			Items.Add(item);
		}

		public void AddItem(string name, VariablePlacement placement = VariablePlacement.Default, VariableMap mapping = null) {
			AddItem(new DialogItemInfo(name, placement, mapping));
		}

		/// <summary>
		/// True when the named variable is one of this dialog's items.
		/// </summary>
		public bool HasVariable(string name) {
			// The ItemsCount check comes first so a dialog without items does not allocate a
			// collection through Items.
			return ItemsCount > 0 && Items.Any(i => i.Name == name);
		}

		/// <summary>
		/// A dialog has no parameters, so IsLocalName always reports isParam false and only local
		/// variables are found.
		/// </summary>
		public bool HasParameters() {
			return false;
		}

		public int GetParamsCount() {
			return 0;
		}

		public CompParameterDef GetParam(int i) {
			return null;
		}

		[LocalizedCategory("Script_Category")]
		[LocalizedDisplayName("CO_LocalVars_DisplayName")]
		[LocalizedDescription("CO_LocalVars_Description")]
		public LocalVarsDef LocalVars {
			// Lazy creation follows the same read-only and owner rules as Items.
			get {
				if (_localVars == null) {
					_localVars = _isReadOnly ? LocalVarsDef.Empty : new LocalVarsDef();
					if (!_isReadOnly)
						_localVars.Owner = this;
				}
				return _localVars;
			}
			// Unlike Items, the AssignItems result is ignored and no extra property notification
			// is raised here.
			set {
				LocalVars.AssignItems(value);
			}
		}

		public void SetLocalVars(LocalVarsDef vars) {
			LocalVars = vars;
		}

		public void SetLocalVars(IEnumerable<LocalVarDef> vars) {
			LocalVars = (vars != null) ? new LocalVarsDef(vars) : null;
		}

		public void ClearLocalVars() {
			if (HasLocalVars())
				_localVars.Clear();
		}

		public void AddLocalVar(LocalVarDef localVar) {
			LocalVars.Add(localVar);
		}

		public void AddLocalVar(string name, ValType varType) {
			AddLocalVar(new LocalVarDef(name, varType));
		}

		/// <summary>
		/// Returns the raw field, which may be null, whereas the LocalVars property would create an
		/// empty collection.
		/// </summary>
		public LocalVarsDef GetLocalVars() {
			return _localVars;
		}

		public bool HasLocalVars() {
			return _localVars != null && _localVars.Count > 0;
		}

		public int GetLocalVarsCount() {
			return (_localVars != null) ? _localVars.Count : 0;
		}

		/// <summary>
		/// Indexes _localVars directly, so local variables must exist and the index must come from
		/// a lookup such as IsLocalName.
		/// </summary>
		public ILocalVarDef GetLocalVar(int i) {
			return _localVars[i];
		}

		internal override void InvalidateLocalMap() {
			_localMap = null;
		}

		internal void InvalidateItemMap() {
			_itemMap = null;
		}

		/// <summary>
		/// The map is built once from _localVars and reused until InvalidateLocalMap runs, so edits
		/// to the variables must be followed by invalidation or indices go stale. With duplicate
		/// names the last index wins: locals "a", "b", "a" give a→2, b→1.
		/// </summary>
		public bool IsLocalName(string name, out bool isParam, out int index) {
			var localMap = _localMap;
			if (localMap == null) {
				var count = (_localVars == null) ? 0 : _localVars.Count;
				localMap = new Dictionary<string, int>(count);
				for (int i = 0; i < count; i++)
					localMap[_localVars[i].Name] = i;
				_localMap = localMap;
			}
			if (localMap.Count > 0) {
				if (localMap.TryGetValue(name, out index)) {
					isParam = false;
					return true;
				}
			}
			// A miss returns false with index 0, so callers must check the result before using the
			// index.
			isParam = false;
			index = 0;
			return false;
		}

		public bool HasLocals() {
			return HasParameters() || HasLocalVars();
		}

		/// <summary>
		/// Expects the isParam and index pair produced by IsLocalName, where isParam is always
		/// false for a dialog.
		/// </summary>
		public string GetLocalName(bool isParam, int index) {
			return !isParam ? GetLocalVar(index).Name : GetParam(index).Name;
		}

		public ValType GetLocalType(bool isParam, int index) {
			return !isParam ? GetLocalVar(index).Type : GetParam(index).Type;
		}

		[Browsable(false)]
		public override string DefFormat {
			get { return base.DefFormat; }
			set { base.DefFormat = value; }
		}

		[Browsable(false)]
		public override string DefUnansText {
			get { return base.DefUnansText; }
			set { base.DefUnansText = value; }
		}

		[Browsable(false)]
		public override char DefFillChar {
			get { return base.DefFillChar; }
			set { base.DefFillChar = value; }
		}

		[Browsable(false)]
		public override int DefFieldWidth {
			get { return base.DefFieldWidth; }
			set { base.DefFieldWidth = value; }
		}

		[Browsable(false)]
		public override MergeAlignment DefAlignment {
			get { return base.DefAlignment; }
			set { base.DefAlignment = value; }
		}
		[LocalizedCategory("Script_Category")]
		[LocalizedDisplayName("CO_Script_DisplayName")]
		[LocalizedDescription("CO_Script_Description")]
		public string Script
		{
			get { return _script; }
			set { SetValue(ref _script, value, "Script"); }
		}

		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DI_RepeatType_DisplayName")]
		[LocalizedDescription("DI_RepeatType_Description")]
		public RepeatType RepeatType {
			get { return _repeatType; }
			// IsRepeated is captured before the change so its own notification fires only when
			// moving between None and a repeating type.
			set {
				var wasRepeated = IsRepeated;
				SetValue(ref _repeatType, value, "RepeatType");
				if (IsRepeated != wasRepeated)
					OnPropertyChanged("IsRepeated");
			}
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_IsOnParent_DisplayName")]
		[LocalizedDescription("DI_IsOnParent_Description")]
		public bool IsOnParent
		{
			get { return _isOnParent; }
			set { SetValue(ref _isOnParent, value, "IsOnParent"); }
		}
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("LinkVariables_DisplayName")]
		[LocalizedDescription("LinkVariables_Description")]
		public bool LinkVariables
		{
			get { return _linkVariables; }
			set { SetValue(ref _linkVariables, value, "LinkVariables"); }
		}
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("AlwaysStop_DisplayName")]
		[LocalizedDescription("AlwaysStop_Description")]
		public bool AlwaysStop
		{
			get { return _alwaysStop; }
			set { SetValue(ref _alwaysStop, value, "AlwaysStop"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_RepeatTitle_DisplayName")]
		[LocalizedDescription("DI_RepeatTitle_Description")]
		public string RepeatTitle
		{
			get { return _repeatTitle; }
			set { SetValue(ref _repeatTitle, value, "RepeatTitle"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_AddIterationButtonText_DisplayName")]
		[LocalizedDescription("DI_AddIterationButtonText_Description")]
		public string AddIterationButtonText
		{
			get { return _addIterationButtonText; }
			set { SetValue(ref _addIterationButtonText, value, "AddIterationButtonText"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_MaxSpreadsheetRows_DisplayName")]
		[LocalizedDescription("DI_MaxSpreadsheetRows_Description")]
		public int MaxSpreadsheetRows
		{
			// Clamped to 1–99 on both read and write, so even a stored value outside that range
			// reads within it: 0 reads as 1 and 150 as 99.
			get { return Math.Max(1, Math.Min(_maxSpreadsheetRows, 99)); }
			set { SetValue(ref _maxSpreadsheetRows, Math.Max(1, Math.Min(value, 99)), "MaxSpreadsheetRows"); }
		}
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("GroupType_DisplayName")]
		[LocalizedDescription("GroupType_Description")]
		public TrueFalseGroupType GroupType
		{
			get { return _groupType; }
			set { SetValue(ref _groupType, value, "GroupType"); }
		}
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("NoneOfTheAbove_DisplayName")]
		[LocalizedDescription("NoneOfTheAbove_Description")]
		public bool NoneOfTheAbove
		{
			get { return _noneOfTheAbove; }
			set { SetValue(ref _noneOfTheAbove, value, "NoneOfTheAbove"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_PromptPosition_DisplayName")]
		[LocalizedDescription("DI_PromptPosition_Description")]
		public PromptPosition PromptPosition
		{
			get { return _promptPosition; }
			set { SetValue(ref _promptPosition, value, "PromptPosition"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_PromptAlignLeft_DisplayName")]
		[LocalizedDescription("DI_PromptAlignLeft_Description")]
		public bool PromptAlignLeft
		{
			get { return _promptAlignLeft; }
			set { SetValue(ref _promptAlignLeft, value, "PromptAlignLeft"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_MaxPromptWidth_DisplayName")]
		[LocalizedDescription("DI_MaxPromptWidth_Description")]
		public int MaxPromptWidth
		{
			get { return _maxPromptWidth; }
			// Clamped to 12–50 only on write: 5 is stored as 12 and 80 as 50. The getter returns
			// the stored value unchanged.
			set { SetValue(ref _maxPromptWidth, Math.Max(12, Math.Min(value, 50)), "MaxPromptWidth"); }
		}
		[LocalizedCategory("Behavior_Category")]
		[LocalizedDisplayName("HideIfVarsUnused_DisplayName")]
		[LocalizedDescription("HideIfVarsUnused_Description")]
		public bool HideIfVarsUnused
		{
			get { return _hideIfVarsUnused; }
			set { SetValue(ref _hideIfVarsUnused, value, "HideIfVarsUnused"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_HideChildButtons_DisplayName")]
		[LocalizedDescription("DI_HideChildButtons_Description")]
		public bool HideChildButtons
		{
			get { return _hideChildButtons; }
			set { SetValue(ref _hideChildButtons, value, "HideChildButtons"); }
		}
		[LocalizedCategory("Display_Category")]
		[LocalizedDisplayName("DI_HideSpreadsheetButtons_DisplayName")]
		[LocalizedDescription("DI_HideSpreadsheetButtons_Description")]
		public bool HideSpreadsheetButtons
		{
			get { return _hideSpreadsheetButtons; }
			set { SetValue(ref _hideSpreadsheetButtons, value, "HideSpreadsheetButtons"); }
		}
		[Browsable(false)]
		public bool TrimEndmostIterations {
			get { return _trimEndmostIterations; }
			set { SetValue(ref _trimEndmostIterations, value, "TrimEndmostIterations"); }
		}
		[Browsable(false)]
		public VariablePlacement[] Placement {
			get {
				// Builds a new array on every read, parallel to the items by index; with no items
				// it returns an empty array without creating a collection.
				var placement = new VariablePlacement[ItemsCount];
				for (int i = 0; i < placement.Length; i++)
					placement[i] = _items[i].Placement;
				return placement;
			}
		}
		[Browsable(false)]
		public string AnswerSource
		{
			get { return _answerSource; }
			set { SetValue(ref _answerSource, value, "AnswerSource"); }
		}
		[Browsable(false)]
		public VariableMap[] Mappings {
			get {
				// Same pattern as Placement: a fresh array, index-aligned with the items.
				var mappings = new VariableMap[ItemsCount];
				for (int i = 0; i < mappings.Length; i++)
					mappings[i] = _items[i].Mapping;
				return mappings;
			}
		}
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("DI_IsRepeated_DisplayName")]
		[LocalizedDescription("DI_IsRepeated_Description")]
		public bool IsRepeated {
			get { return _repeatType != RepeatType.None; }
		}

		[Browsable(false)]
		public bool HasFields {
			// These field members read _items directly, like ItemsCount, so they never allocate
			// the collection.
			get { return (_items != null) && (_items.Count > 0); }
		}

		[Browsable(false)]
		public int FieldsCount {
			get { return (_items != null) ? _items.Count : 0; }
		}

		[Browsable(false)]
		public bool HasAnyKey {
			get { return _items != null && _items.Any(f => f.IsKey); }
		}

		[Browsable(false)]
		public bool HasSingleKey {
			get { return KeyCount == 1; }
		}

		[Browsable(false)]
		public int KeyCount {
			get { return (_items != null) ? _items.Count(f => f.IsKey) : 0; }
		}

		/// <summary>
		/// Returns -1 when no item is a key. With keys at indices 1 and 3, FirstKeyIndex is 1,
		/// LastKeyIndex is 3, KeyIndices yields 1 then 3, and KeyCount is 2.
		/// </summary>
		[Browsable(false)]
		public int FirstKeyIndex {
			get {
				int numFields = FieldsCount;
				for (int i = 0; i < numFields; i++) {
					if (_items[i].IsKey)
						return i;
				}
				return -1;
			}
		}

		[Browsable(false)]
		public int LastKeyIndex {
			get {
				int numFields = FieldsCount, lastKeyIndex = -1;
				for (int i = 0; i < numFields; i++) {
					if (_items[i].IsKey)
						lastKeyIndex = i;
				}
				return lastKeyIndex;
			}
		}

		/// <summary>
		/// An iterator, so _items is read as the caller enumerates, not when the property is
		/// fetched.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<int> KeyIndices {
			get {
				int numFields = FieldsCount;
				for (int i = 0; i < numFields; i++) {
					if (_items[i].IsKey)
						yield return i;
				}
			}
		}

		/// <summary>
		/// Item-name counterpart of the locals lookup, with the same rules: built once, reused
		/// until InvalidateItemMap, last duplicate wins, and index 0 with false on a miss.
		/// </summary>
		public bool IsLocalName(string name, out int index) {
			var itemMap = _itemMap;
			if (itemMap == null) {
				var count = FieldsCount;
				itemMap = new Dictionary<string, int>(count);
				for (int i = 0; i < count; i++)
					itemMap[_items[i].Name] = i;
				_itemMap = itemMap;
			}
			if (itemMap.Count > 0 && itemMap.TryGetValue(name, out index))
				return true;
			index = 0;
			return false;
		}

		public string GetLocalName(int index) {
			return _items[index].Name;
		}

		public bool GetLocalIsKey(int index) {
			return _items[index].IsKey;
		}

		/// <summary>
		/// Returns Undefined as soon as any key's type is not a valid column type, and Undefined
		/// when there are no keys. With exactly one valid key it returns that key's type; with
		/// several valid keys it returns None. For example, one Number key gives Number and two
		/// Text keys give None.
		/// </summary>
		public ValType KeysValType(Func<string, CompMask, Component> findComponent) {
			int numFields = FieldsCount, numKeys = 0;
			var keyType = ValType.Undefined;
			for (int i = 0; i < numFields; i++) {
				if (_items[i].IsKey) {
					keyType = GetLocalType(i, findComponent);
					if (!Value.IsValidColumnType(keyType))
						return ValType.Undefined;
					numKeys++;
				}
			}
			return (numKeys <= 1) ? keyType : ValType.None;
		}

		/// <summary>
		/// Unlike KeysValType, keys with unusable types are skipped rather than aborting. Fields
		/// follow item order and are named by item names; with no keys the record is empty.
		/// </summary>
		public RecordValue KeysDummyRecordValue(Func<string, CompMask, Component> findComponent) {
			int numFields = FieldsCount;
			var keyType = ValType.Undefined;
			var keyRecordFields = new List<Tuple<string, Value>>();
			for (int i = 0; i < numFields; i++) {
				var di = _items[i];
				if (di.IsKey) {
					keyType = GetLocalType(i, findComponent);
					if (Value.IsValidColumnType(keyType))
						keyRecordFields.Add(Tuple.Create(di.Name, Value.DummyValue(keyType)));
				}
			}
			return new RecordValue(keyRecordFields);
		}

		/// <summary>
		/// Resolves the item name with the column mask. Text, number, date and true/false variables
		/// map to fixed types; a single-select variable contributes its own ValType only if that is
		/// a valid column type. Every other case, including an empty name or an unresolved lookup,
		/// gives Undefined.
		/// </summary>
		public ValType GetLocalType(int index, Func<string, CompMask, Component> findComponent) {
			var item = _items[index];
			var localVar = !String.IsNullOrEmpty(item.Name) ? findComponent(item.Name, CompMask.M_ALL_DLGITEM_COLUMNS) : null;
			if (localVar == null)
				return ValType.Undefined;
			switch (localVar.CompType) {
				case CompType.textVarType:
					return ValType.Text;
				case CompType.numberVarType:
					return ValType.Number;
				case CompType.dateVarType:
					return ValType.Date;
				case CompType.trueFalseVarType:
					return ValType.TrueFalse;
				case CompType.singleSelectVarType:
					var valType = localVar.ValType;
					return Value.IsValidColumnType(valType) ? valType : ValType.Undefined;
				default:
					return ValType.Undefined;
			}
		}

		/// <summary>
		/// The resolved component is cast to Variable. An item counts as optional when its comp
		/// type's numeric value is at most that of dateVarType, or it is single-select, and it does
		/// not warn when unanswered. The unsigned comparison means any negative enum value fails
		/// the range test.
		/// </summary>
		public bool GetLocalIsOptional(int index, Func<string, CompMask, Component> findComponent) {
			var item = _items[index];
			var localVar = !String.IsNullOrEmpty(item.Name) ? findComponent(item.Name, CompMask.M_ALL_DLGITEM_COLUMNS) : null;
			if (localVar == null)
				return false;
			var v = (Variable)localVar;
			var type = v.CompType;
			return ((uint)type <= (uint)CompType.dateVarType || type == CompType.singleSelectVarType) && !v.WarnIfUnanswered;
		}
	}
}
