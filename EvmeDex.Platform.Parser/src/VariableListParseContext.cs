using System.IO;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Parse context for a variable list (dialog): each item of the list is a variable name.
	/// </summary>
	public class VariableListParseContext : ParseContext
	{
		private readonly string _compName;
		private int _listIndex;

		public VariableListParseContext(string itemFilePath, string cmpFilePath, string compName,
			ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose) : base(itemFilePath, cmpFilePath, parsePurpose)
		{
			_compName = compName;
			_listIndex = -1;
		}

		public VariableListParseContext(VariableListParseContext variableListParseContext, string newItemFilePath = null)
			: base(variableListParseContext, newItemFilePath)
		{
			_compName = variableListParseContext._compName;
			_listIndex = variableListParseContext._listIndex;
		}

		public override ParseContextType ContextType => ParseContextType.VariableList;

		public override ParseContext DeepCopy(string newItemFilePath = null)
		{
			return new VariableListParseContext(this, newItemFilePath);
		}

		public override string GetDescription()
		{
			return _compName;
		}

		public override string GetFieldLocationText()
		{
			// The list index is zero-based and shown one-based.
			return _listIndex < 0 ? string.Empty : "Item " + (_listIndex + 1);
		}

		public override string GetLocationText(ParseLocationType includeLocs, bool multiLine)
		{
			string str = string.Empty;
			string lst = GetFieldLocationText();
			bool bci = (includeLocs & ParseLocationType.ComponentLocInfo) != 0;
			bool bfi = (includeLocs & ParseLocationType.FileLocInfo) != 0;
			bool bli = (includeLocs & ParseLocationType.FieldLocInfo) != 0 && !string.IsNullOrEmpty(lst);
			if (bci)
			{
				str += multiLine ? "Dialog: " : "in dialog '";
				str += _compName;
				str += multiLine ? "" : "'";
				if (bfi || bli)
					str += (multiLine ? '\n' : ' ');
			}
			if (bfi)
			{
				str += multiLine ? "Component File: " : "in component file ";
				str += multiLine ? _cmpFilePath : Path.GetFileName(_cmpFilePath);
				if (bli)
					str += (multiLine ? '\n' : ' ');
			}
			if (bli)
			{
				str += multiLine ? "Location: " : "at ";
				str += multiLine ? lst : lst.ToLower();
			}
			return str;
		}

		public string GetCompName()
		{
			return _compName;
		}

		public int GetListIndex()
		{
			return _listIndex;
		}

		public void SetListIndex(int listIndex)
		{
			_listIndex = listIndex;
		}

		public override bool Equals(ParseContext other)
		{
			if (!base.Equals(other))
				return false;
			var that = (VariableListParseContext)other;
			return _compName == that._compName && _listIndex == that._listIndex;
		}
	}
}
