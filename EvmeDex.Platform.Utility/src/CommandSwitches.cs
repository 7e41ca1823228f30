using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Utility {
	/// <summary>
	/// Holds the switches one tool understands and the values a parsed or edited command line gives
	/// them. A switch counts as set only while it is in the with-values list, so every setter keeps
	/// that list in step with the switch's value.
	/// </summary>
	public class CommandSwitches {
		#region Publicly exposed events
		public event EventHandler SwitchesChanged;
		#endregion

		#region Private data
		/// <summary>
		/// Keyed by switch format, so an alias registered with AddRedundantSwitch gets its own key
		/// that points at the same CommandSwitch object as the primary format.
		/// </summary>
		private SortedList<string, CommandSwitch> _listSwitches = new SortedList<string, CommandSwitch>();
		/// <summary>
		/// Only switches that were parsed or set with a value are kept here, keyed by the switch's
		/// own format. Equals, GetHashCode and ToString all read this list, so a switch that was
		/// never set has no effect on any of them.
		/// </summary>
		private SortedList<string, CommandSwitch> _listSwitchesWithValues = new SortedList<string, CommandSwitch>();
		/// <summary>
		/// Maps the parser's enum value, cast to int, to one switch object. The typed getters and
		/// setters go through this map, so they reach an alias and its primary format through the
		/// same object.
		/// </summary>
		private Dictionary<int, CommandSwitch> _dictEnumToSwitches = new Dictionary<int, CommandSwitch>();
		#endregion

		#region Constructors and initializers
		public CommandSwitches() {
			CommandTarget = string.Empty;
			CommandArgsString = string.Empty;
		}

		/// <summary>
		/// Makes a deep copy of other so the two instances share no CommandSwitch objects. Equals
		/// compares only the target and the set values, so an equal source is skipped entirely and
		/// no event is raised.
		/// </summary>
		public void Assign(CommandSwitches other) {
			if (Equals(other)) {
				return;
			}

			CommandTarget = other.CommandTarget;
			CommandArgsString = other.CommandArgsString;

			// First, we need to copy list of switches.
			_listSwitches = new SortedList<string, CommandSwitch>();
			foreach (string key in other._listSwitches.Keys) {
				CommandSwitch source = other._listSwitches[key];
				CommandSwitch cmdSwitch = null;
				// An alias shares its object with the primary format, so the copy already made
				// for that object is reused and kept under other's key.
				foreach (string copiedKey in _listSwitches.Keys) {
					if (ReferenceEquals(other._listSwitches[copiedKey], source)) { cmdSwitch = _listSwitches[copiedKey]; break; }
				}
				if (cmdSwitch == null) {
					cmdSwitch = new CommandSwitch();
					cmdSwitch.Assign(source);
				}
				_listSwitches.Add(key, cmdSwitch);
			}

			// And now, we need to copy the list of switches with values.
			_listSwitchesWithValues = new SortedList<string, CommandSwitch>();
			foreach (string key in other._listSwitchesWithValues.Keys) {
				// Looks up our own copy, so the with-values list points at objects this instance
				// owns and not at other's objects.
				CommandSwitch cmdSwitch = _listSwitches[key];
				_listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch);
			}

			// Copy the dictionary of Switch enumerations to their corresponding command switch objects.
			_dictEnumToSwitches = new Dictionary<int, CommandSwitch>();
			foreach (int key in other._dictEnumToSwitches.Keys) {
				CommandSwitch otherSwitch = other._dictEnumToSwitches[key];
				// Resolves through the new format list so the enum map and the value lists share
				// the same objects again, as they do in the source.
				CommandSwitch ourSwitch = _listSwitches[otherSwitch.Format];
				_dictEnumToSwitches.Add(key, ourSwitch);
			}

			// If the target is changing, we will fire a SwitchChanged event.
			// The event fires after all state is copied, so handlers see the new values.
			SwitchesChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Starts from the target's hash, then adds the list's count and the hash of each set
		/// switch. Only what Equals compares is used, so two instances that Equals calls equal
		/// hash alike.
		/// </summary>
		public override int GetHashCode() {
			int hash = CommandTarget.GetHashCode();
			hash += _listSwitchesWithValues.Count;
			for (int i = 0; i < _listSwitchesWithValues.Count; i++) {
				CommandSwitch cs = _listSwitchesWithValues.Values[i];
				hash += cs.GetHashCode();
			}
			return hash;
		}
		
		public override bool Equals(object obj) {
			// Check for null
			if (obj == null) { return false; }

			// Check to see if they're the same type, first of all
			if (!(obj is CommandSwitches)) {
				return false;
			}

			CommandSwitches oSwitches = (obj as CommandSwitches);

			// If the target is different, we ARE NOT equal our target changes EVERYTHING
			if (CommandTarget != (oSwitches.CommandTarget)) {
				return false;
			}

			// Make sure there aren't more or fewer switches with values in one list or the other - if there are, they're not equal
			if (_listSwitchesWithValues.Count != (oSwitches._listSwitchesWithValues.Count)) {
				return false;
			}

			// Now, go through the list of switches with values and see if every switch in ours has a matching value in theirs
			bool bEqual = true;
			// Compares by position. This works because both lists are SortedLists with the same
			// count, so switches that match sit at the same index once their keys match.
			for (int i = 0; i < _listSwitchesWithValues.Count; i++) {
				CommandSwitch cs1 = _listSwitchesWithValues.Values[i];
				CommandSwitch cs2 = oSwitches._listSwitchesWithValues.Values[i];
				if (!cs1.Equals(cs2)) {
					bEqual = false;
					break;
				}
			}
			return bEqual;
		}

		#region Users of command switches parsers use these functions to define which switches can exist for each target type
		/// <summary>
		/// Registers a primary switch. A format or enum value that is already present makes Add
		/// throw, so each enum value may have only one primary switch.
		/// </summary>
		public void AddSwitch(string format, CommandType commandType, int parserEnumInt, CommandCategory category = CommandCategory.Unassigned) {
			CommandSwitch newSwitch = new CommandSwitch(format, commandType, parserEnumInt, category);
			_listSwitches.Add(format, newSwitch);
			_dictEnumToSwitches.Add(parserEnumInt, newSwitch);
		}

		// This form of AddSwitch is used to add a switch that is exactly like another switch that's already been added
		//		ONLY for the purposes of parsing - don't use this switch for things like setting options etc.
		// The key is to make sure the appropriate dictionaries are set so that both switches return the same values
		public void AddRedundantSwitch(string format, CommandType commandType, int parserEnumInt, CommandCategory category = CommandCategory.Unassigned) {
			CommandSwitch newSwitch;

			// See if we already have a switch that has this parserEnumInt
			if (!_dictEnumToSwitches.TryGetValue(parserEnumInt, out newSwitch)) {
				// We don't - create a brand new switch
				newSwitch = new CommandSwitch(format, commandType, parserEnumInt, category);

				// We need to add the first switch to the enum dictionary keep track of which switch is most recent
				_dictEnumToSwitches.Add(parserEnumInt, newSwitch);
			}

			// Add the redundant switch to the listSwitches dictionary - we never add redundant switches to the list of values
			_listSwitches.Add(format, newSwitch);
		}
		#endregion

		#region Functions for parsing command line strings
		public static string ParseCommandTarget(string cmdLine) {
			int offset;
			return ParseCommandTarget(cmdLine, out offset);
		}

		/// <summary>
		/// Returns the part of the line before the first switch, with the quotes removed, and sets
		/// switchesOffset to the index where parsing of switches should begin. Offsets refer to the
		/// trimmed string, and Parse trims the line before applying them.
		/// </summary>
		public static string ParseCommandTarget(string cmdLine, out int switchesOffset) {
			cmdLine = cmdLine.Trim();
			if (string.IsNullOrWhiteSpace(cmdLine)) {
				switchesOffset = 0;
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder();
			string cmdTarget = string.Empty;
			int cmdIdx = 0;
			int lastQuoteIdx = -1;
			char c = cmdLine[cmdIdx];
			char next = (cmdIdx < cmdLine.Length - 1)? cmdLine[cmdIdx + 1] : '\0';
			bool fInsideQuote = false;

			// A line that starts with '/' has no target; the offset stays at 0 and the whole line
			// is treated as switches.
			if (c != '/') {
				while (cmdIdx < cmdLine.Length) {
					if (c == '"') {
						fInsideQuote = !fInsideQuote;
						lastQuoteIdx = fInsideQuote ? cmdIdx : -1;
						// A closing quote ends the target right away, so whatever follows it on
						// the line is left for the switch parser. For example, "C:\a b.doc" /pr
						// gives the target C:\a b.doc.
						if (cmdTarget.Length == 0 && !fInsideQuote) { cmdTarget = sb.ToString(); cmdIdx++; break; }
					}
					else if (!fInsideQuote && char.IsWhiteSpace(c)) {
						// Unquoted whitespace ends the target only when a '/' follows it directly,
						// so a path with spaces can appear without quotes. A target followed by
						// "-x" stays part of the target.
						if (next == '/') {
							if (cmdTarget.Length == 0) { cmdTarget = sb.ToString(); }
							cmdIdx++;
							break;
						}
						else { sb.Append(c); }
					}
					else { sb.Append(c); }
					c = next;
					cmdIdx++;
					next = (cmdIdx < cmdLine.Length - 1)? cmdLine[cmdIdx + 1] : '\0';
				}
			}
			// Thrown whenever a quote is left open, even when the target was found earlier.
			if (fInsideQuote) { throw new ArgumentException(string.Format("While parsing the command line '{0}', the quote at index {1} did not have a corresponding end quote.", cmdLine, lastQuoteIdx)); }
			switchesOffset = cmdIdx;
			if (cmdTarget.Length == 0) { cmdTarget = sb.ToString(); }
			return cmdTarget;
		}

		public void Parse(string cmdLine) {
			int idx;
			cmdLine = cmdLine.Trim();
			CommandTarget = ParseCommandTarget(cmdLine, out idx);
			// Stores the raw switch text so callers can read it even when a switch in it is
			// unknown.
			CommandArgsString = cmdLine.Substring(idx).Trim();

			if (idx < cmdLine.Length) {
				// Start parsing the switches on the command line
				StringBuilder sb = new StringBuilder();
				int lastQuoteIdx = -1;
				char c = cmdLine[idx];
				char next = (idx < cmdLine.Length - 1)? cmdLine[idx + 1] : '\0';
				bool fInsideQuote = false;

				// Move past any white-space characters
				while (idx < cmdLine.Length && char.IsWhiteSpace(c)) {
					c = next;
					idx++;
					next = (idx < cmdLine.Length - 1)? cmdLine[idx + 1] : '\0';
				}

				// Parse the switches one at a time
				while (idx < cmdLine.Length) {
					// The quotes themselves are dropped, so /tf="a b" reaches
					// ParseIndividualSwitch as tf=a b.
					if (c == '"') {
						fInsideQuote = !fInsideQuote;
						lastQuoteIdx = fInsideQuote ? idx : -1;
					}
					else if (!fInsideQuote && char.IsWhiteSpace(c)) {
						// NOTE:	The parsing doesn't compel users to have to use a / or - in between switches
						//			Because of this, we don't check for a starting slash (/) or dash (-) - instead, we let the parser sort it out
						if (sb.Length > 0) {
							// A string with no leading '/' or '-' is still looked up, so "pr" and
							// "/pr" parse the same way. Unknown switches are ignored without any
							// error.
							ParseIndividualSwitch(sb.ToString());
							sb.Clear();
						}
					}
					else {
						sb.Append(c);
					}
					c = next;
					idx++;
					next = (idx < cmdLine.Length - 1)? cmdLine[idx + 1] : '\0';
				}
				if (fInsideQuote) { throw new ArgumentException(string.Format("While parsing command line '{0}', the quote at index {1} did not have a corresponding end quote.", cmdLine, lastQuoteIdx)); }
				if (sb.Length > 0) {
					ParseIndividualSwitch(sb.ToString());
				}
			}
		}

		private bool ParseIndividualSwitch(string switchString) {
			bool validSwitch = false;
			// Only one leading '/' or '-' is removed; a string such as "--pr" still fails to
			// match.
			if (switchString[0] == '/' || switchString[0] == '-') {
				// Throw away up to the first instance of the desired switch
				switchString = switchString.Substring(1);
			}

			// See if there's an equals sign (=) in the switchString
			string cmdDesc = switchString;
			int iEquals = cmdDesc.IndexOf('=');
			if (iEquals != -1) {
				// We found an equals sign, so extract the first part
				cmdDesc = cmdDesc.Substring(0, iEquals + 1);
			}

			// See if this is a recognized switch type
			if (_listSwitches.ContainsKey(cmdDesc)) {
				// We found a registered switch type
				CommandSwitch cmdSwitch = _listSwitches[cmdDesc];
				if (cmdSwitch != null) {
					// Parse the individual switch
					validSwitch = cmdSwitch.ParseSwitch(cmdDesc, switchString);
					if (validSwitch) {
						// Every spelling of the same switch lands under the switch's own format,
						// the key the setters use.
						if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) {
							_listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch);
						}
					}
				}
			}

			return validSwitch;
		}
		#endregion

		#region Strongly-typed helper functions for specific commands - this is used to get the value of a given switch
		public bool GetBooleanValue(TemplateSwitchEnum valName) {
			bool val = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.BooleanValue;
				}
			}
			return val;
		}
		public bool GetBooleanValue(AutomatorSwitchEnum valName) {
			bool val = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.BooleanValue;
				}
			}
			return val;
		}
		public bool GetBooleanValue(FillerSwitchEnum valName) {
			bool val = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.BooleanValue;
				}
			}
			return val;
		}
		public bool GetBooleanValue(AuthorSwitchEnum valName) {
			bool val = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.BooleanValue;
				}
			}
			return val;
		}

		public string GetStringValue(TemplateSwitchEnum valName) {
			string val = string.Empty;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.StringValue;
				}
			}
			return val;
		}
		public string GetStringValue(AutomatorSwitchEnum valName) {
			string val = string.Empty;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.StringValue;
				}
			}
			return val;
		}
		public string GetStringValue(FillerSwitchEnum valName) {
			string val = string.Empty;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.StringValue;
				}
			}
			return val;
		}
		public string GetStringValue(AuthorSwitchEnum valName) {
			string val = string.Empty;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					val = cmdSwitch.StringValue;
				}
			}
			return val;
		}
		#endregion

		#region Strongly-typed functions to set given switch values
		public bool SetBooleanValue(TemplateSwitchEnum valName, bool val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					// If the current value is the same as the target, no need to change anything
					if (cmdSwitch.BooleanValue != val) {
						cmdSwitch.BooleanValue = val;
						// Add has no ContainsKey guard here. The check just above rules out the
						// duplicate while the list stays in step with BooleanValue, which parsing
						// keeps by keying every spelling under the switch's format.
						if (val) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
						else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		public bool SetBooleanValue(AutomatorSwitchEnum valName, bool val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					cmdSwitch.BooleanValue = val;
					if (val) {
						if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
					}
					else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
					bSuccess = true;
				}
			}
			return bSuccess;
		}
		public bool SetBooleanValue(FillerSwitchEnum valName, bool val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					cmdSwitch.BooleanValue = val;
					if (val) {
						if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
					}
					else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
					bSuccess = true;
				}
			}
			return bSuccess;
		}
		public bool SetBooleanValue(AuthorSwitchEnum valName, bool val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					cmdSwitch.BooleanValue = val;
					if (val) {
						if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
					}
					else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
					bSuccess = true;
				}
			}
			return bSuccess;
		}

		public bool SetStringValue(TemplateSwitchEnum valName, string val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					// If the current value is the same as the target, there's no need to change anything
					if (val != cmdSwitch.StringValue) {
						cmdSwitch.StringValue = val;
						// An empty or null value counts as unset and removes the switch, which
						// also removes it from ToString and Equals.
						if (!string.IsNullOrEmpty(val)) {
							if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
						}
						else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		public bool SetStringValue(AutomatorSwitchEnum valName, string val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					// If the current value is the same as the target, there's no need to change anything
					if (val != cmdSwitch.StringValue) {
						cmdSwitch.StringValue = val;
						if (!string.IsNullOrEmpty(val)) {
							if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
						}
						else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		public bool SetStringValue(FillerSwitchEnum valName, string val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					// If the current value is the same as the target, there's no need to change anything
					if (val != cmdSwitch.StringValue) {
						cmdSwitch.StringValue = val;
						if (!string.IsNullOrEmpty(val)) {
							if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
						}
						else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		public bool SetStringValue(AuthorSwitchEnum valName, string val) {
			bool bSuccess = false;
			int iSwitchEnum = (int)valName;
			if (_dictEnumToSwitches.ContainsKey(iSwitchEnum)) {
				CommandSwitch cmdSwitch = _dictEnumToSwitches[iSwitchEnum];
				if (cmdSwitch != null) {
					// If the current value is the same as the target, there's no need to change anything
					if (val != cmdSwitch.StringValue) {
						cmdSwitch.StringValue = val;
						if (!string.IsNullOrEmpty(val)) {
							if (!_listSwitchesWithValues.ContainsKey(cmdSwitch.Format)) { _listSwitchesWithValues.Add(cmdSwitch.Format, cmdSwitch); }
						}
						else { _listSwitchesWithValues.Remove(cmdSwitch.Format); }
						bSuccess = true;
					}
				}
			}
			return bSuccess;
		}
		#endregion

		/// <summary>
		/// Rebuilds the switches in format order, each one followed by a space. Only values that
		/// contain a space are wrapped in quotes, and a switch set through an alias is printed
		/// under its primary format.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			foreach (CommandSwitch cmdSwitch in _listSwitchesWithValues.Values) {
				sb.Append("/" + cmdSwitch.Format);
				if (cmdSwitch.Format[cmdSwitch.Format.Length - 1] == '=') {
					if (cmdSwitch.StringValue.IndexOf(' ') != -1) { sb.Append('"'); }
					sb.Append(cmdSwitch.StringValue);
					if (cmdSwitch.StringValue.IndexOf(' ') != -1) { sb.Append('"'); }
				}
				sb.Append(" ");
			}
			return sb.ToString();
		}

		#region Publicly exposed properties
		public string CommandTarget { get; set; }
		public string CommandArgsString { get; private set; }
		#endregion

		/// <summary>
		/// Returns a new sorted copy each time, so the order follows CommandSwitchComparer rather
		/// than the key order, and callers cannot change the internal list.
		/// </summary>
		public IEnumerable<CommandSwitch> SwitchesWithValues {
			get {
				CommandSwitchComparer comparer = new CommandSwitchComparer();
				var orderedList = _listSwitchesWithValues.Values.ToList();
				orderedList.Sort(comparer);
				return orderedList;
			}
		}
	}
}
