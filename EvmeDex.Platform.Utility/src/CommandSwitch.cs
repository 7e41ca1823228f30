namespace EvmeDex.Platform.Utility {
	/// <summary>
	/// One switch of a tool's command line (see CommandSwitches): its format ("pr", or "ps=" for a switch
	/// that takes a value), its kind, the parser's enum value and the value the command line gave it.
	/// </summary>
	public class CommandSwitch {
		public CommandSwitch() {
			Format = string.Empty;
			StringValue = string.Empty;
		}

		public CommandSwitch(string format, CommandType commandType, int parserEnumInt, CommandCategory category) {
			Format = format;
			CommandType = commandType;
			ParserEnumInt = parserEnumInt;
			CommandCategory = category;
			StringValue = string.Empty;
		}

		public string Format { get; private set; }
		public CommandType CommandType { get; private set; }
		public int ParserEnumInt { get; private set; }
		public CommandCategory CommandCategory { get; private set; }
		public bool BooleanValue { get; set; }
		public string StringValue { get; set; }

		public void Assign(CommandSwitch other) {
			Format = other.Format;
			CommandType = other.CommandType;
			ParserEnumInt = other.ParserEnumInt;
			CommandCategory = other.CommandCategory;
			BooleanValue = other.BooleanValue;
			StringValue = other.StringValue;
		}

		/// <summary>
		/// Takes the value of switchString ("ps=text" or "pr"), whose format part is cmdDesc: a format
		/// ending in '=' takes the text after it, any other switch is turned on.
		/// </summary>
		public bool ParseSwitch(string cmdDesc, string switchString) {
			if (cmdDesc.EndsWith("=")) {
				StringValue = switchString.Substring(cmdDesc.Length);
			}
			else {
				BooleanValue = true;
			}
			return true;
		}

		public override bool Equals(object obj) {
			CommandSwitch other = obj as CommandSwitch;
			return other != null && Format == other.Format && CommandType == other.CommandType
				&& ParserEnumInt == other.ParserEnumInt && CommandCategory == other.CommandCategory
				&& BooleanValue == other.BooleanValue && StringValue == other.StringValue;
		}

		public override int GetHashCode() {
			return (Format ?? string.Empty).GetHashCode() ^ ParserEnumInt ^ (BooleanValue ? 1 : 0) ^ (StringValue ?? string.Empty).GetHashCode();
		}
	}
}
