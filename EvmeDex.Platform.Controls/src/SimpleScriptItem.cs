/*
 * Builds the entries shown in the Script Editor's item list and holds each one's display data:
 * name, sort key, tooltip, paste text, category, and component and value result types. Static
 * factories turn a component descriptor, or a local or parameter definition, into an item,
 * choosing its paste text and result types from the component or value type. The format-type
 * filter decides which names the descriptor factory wraps in quotes. Two Prism events are also
 * declared, one carrying component collection change arguments and one with no payload.
 */
using System.Collections.Generic;
using Prism.Events;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls {
	#region ScriptItem
	// This class constructs items to display in the Script Editor
	public class SimpleScriptItem : IScriptItem {
		private string					_name;
		/// <summary>
		/// Left null unless set, in which case PrimarySort falls back to Name.
		/// </summary>
		private string					_primarySort;
		private string					_toolTip;
		private string					_pasteText;
		private ScriptItemCategory		_category;
		/// <summary>
		/// Nullable because some items get no component type, such as locals whose value type has
		/// no mapping.
		/// </summary>
		private CompType?				_resultType;
		private ValType?				_valueResultType;

		/// <summary>
		/// Defaults to Any; no constructor or factory here changes it.
		/// </summary>
		private ScriptEditorListRestriction _restrictionFlags = ScriptEditorListRestriction.Any;

		public SimpleScriptItem() { }
		/// <summary>
		/// PrimarySort follows Name and ValueResultType stays null with this constructor.
		/// </summary>
		public SimpleScriptItem(string name, string tooltip, string pasteText, ScriptItemCategory category, CompType resultType) {
			_name = name;
			_toolTip = tooltip;
			_pasteText = pasteText;
			_category = category;
			_resultType = resultType;
		}
		public SimpleScriptItem(string primarySort, string name, string tooltip, string pasteText, ScriptItemCategory category, CompType resultType) {
			_primarySort = primarySort;
			_name = name;
			_toolTip = tooltip;
			_pasteText = pasteText;
			_category = category;
			_resultType = resultType;
		}

		#region IScriptItem Members
		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}

		public string PrimarySort {
			get {
				return _primarySort ?? Name;
			}
			set {
				_primarySort = value;
			}
		}

		public string ToolTip {
			get {
				return _toolTip;
			}
			set {
				_toolTip = value;
			}
		}

		public string PasteText {
			get {
				return _pasteText;
			}
			set {
				_pasteText = value;
			}
		}

		public ScriptItemCategory Category {
			get {
				return _category;
			}
			set {
				_category = value;
			}
		}

		public CompType? ResultType {
			get {
				return _resultType;
			}
			set {
				_resultType = value;
			}
		}

		public ValType? ValueResultType {
			get {
				return _valueResultType;
			}
			set {
				_valueResultType = value;
			}
		}
		#endregion

		#region Component definitions
		/// <summary>
		/// Returns null when the descriptor is null or has an empty FilePath. Otherwise the paste
		/// text starts as the descriptor name and is decorated by component type.
		/// </summary>
		public static SimpleScriptItem SimpleScriptItemFromComponentDescriptor(IComponentDescriptor d) {
			if (d == null) { 
				return null;
			}

			if (string.IsNullOrEmpty(d.FilePath)) {
				return null;
			}

			SimpleScriptItem item = new SimpleScriptItem();
			string pasteText = d.Name;
			if (IsFormatComponentType(d.Type)) {
				// Format components paste as their name passed through Util.InQuotes.
				pasteText = Util.InQuotes(pasteText);
			} else {
				if (d.Type == CompType.compVarType) {
					// The cast relies on compVarType descriptors returning a ComputedVariable.
					ComputedVariable comp = (ComputedVariable)d.GetComponent(true);
					if (comp.HasParameters()) {
						
						List<string> bottomButtons = new List<string>();
						foreach (CompParameterDef param in comp.Parameters) {
							
							//Convert ValType to parameter string
							string parameterType = "TEXT";
							switch (param.Type) {
								case ValType.Text:
									parameterType = "TEXT";
									break;
								case ValType.Number:
									parameterType = "NUM";
									break;
								case ValType.Date:
									parameterType = "DATE";
									break;
								case ValType.TrueFalse:
									parameterType = "TRUE_FALSE";
									break;
							}
							// A Number parameter named rate becomes ⟦rate:NUM⟧.
							bottomButtons.Add(string.Format("{0}{1}:{2}{3}", '⟦', param.Name, parameterType, '⟧'));
			
						}
						// With parameters rate and d, the paste text becomes Name(⟦rate:NUM⟧,
						// ⟦d:DATE⟧). Without parameters the bare name is pasted.
						pasteText = pasteText + string.Format("({0})", string.Join(", ", bottomButtons));
					}
					item.ValueResultType = comp.ValType;
				}
				else if (d.Type == CompType.singleSelectVarType || d.Type == CompType.multiSelectVarType)
				{
					// Selection variables, whose options come from an option source, take their
					// value type from the descriptor instead of loading the component.
					item.ValueResultType = d.ValueType;
				}
			}
			// ResultType is always the descriptor type. Other variable types keep a null
			// ValueResultType.
			item.ResultType = d.Type;
			item.Name = d.Name;
			item.PasteText = pasteText;
			return item;
		}

		/// <summary>
		/// Both overloads take only the name and value type, so parameters and local variables
		/// produce identical items.
		/// </summary>
		public static SimpleScriptItem SimpleScriptItemFromLocalDef(CompParameterDef d) {
			if (d == null) {
				return null;
			}
			return SimpleScriptFromLocal(d.Name, d.Type);
		}

		public static SimpleScriptItem SimpleScriptItemFromLocalDef(LocalVarDef d) {
			if (d == null) {
				return null;
			}
			return SimpleScriptFromLocal(d.Name, d.Type);
		}

		/// <summary>
		/// The name is pasted unquoted, and each of the four value types maps to its matching
		/// variable component type. Any other value type leaves ResultType null.
		/// </summary>
		private static SimpleScriptItem SimpleScriptFromLocal(string name, ValType answerType) {
			SimpleScriptItem item = new SimpleScriptItem { Name = name, PasteText = name };
			switch (answerType) {
				case ValType.Text:
					item.ResultType = CompType.textVarType;
					break;
				case ValType.Number:
					item.ResultType = CompType.numberVarType;
					break;
				case ValType.Date:
					item.ResultType = CompType.dateVarType;
					break;
				case ValType.TrueFalse:
					item.ResultType = CompType.trueFalseVarType;
					break;
			}
			return item;
		}
		#endregion
        
		#region Script Editor Component Type Filters
		/// <summary>
		/// True for the seven variable component types, including computed and selection variables.
		/// </summary>
		public static bool IsVariableComponentType(CompType compType){
			switch (compType) {
				case CompType.numberVarType:
				case CompType.textVarType:
				case CompType.dateVarType:
				case CompType.trueFalseVarType:
				case CompType.compVarType:
				case CompType.singleSelectVarType:
				case CompType.multiSelectVarType:
					return true;
			}
			return false;
		}

		/// <summary>
		/// True for the eight format component types; the descriptor factory uses this to decide
		/// quoting.
		/// </summary>
		public static bool IsFormatComponentType(CompType compType){
			switch (compType) {
				case CompType.textFormatType:
				case CompType.numberFormatType:
				case CompType.dateFormatType:
				case CompType.trueFalseFormatType:
				case CompType.multChoiceFormatType:
				case CompType.groupFormatType:
				case CompType.rowFormatType:
				case CompType.tableFormatType:
					return true;
			}
			return false;
		}
		#endregion

		#region Script Editor List Restriction
		public ScriptEditorListRestriction RestrictionFlags {
			get {
				return _restrictionFlags;
			}
			set {
				_restrictionFlags = value;
			}
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Prism event whose payload is a ComponentCollectionChangedEventArgs.
	/// </summary>
	public class InvokeScriptValidation : PubSubEvent<ComponentCollectionChangedEventArgs> {
	}

	/// <summary>
	/// Payload-less Prism event.
	/// </summary>
	public class ScriptEditorRefreshEvent : PubSubEvent {
	}
}
