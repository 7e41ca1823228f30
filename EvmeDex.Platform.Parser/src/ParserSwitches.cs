/*
 * Holds the parser's command-line switch flags and converts them to and from text. TryParse looks
 * for "/ni" and then "/rc", cutting each match out of the string. Any text left over makes it fail
 * with a resource message. ToString writes the set flags back in the same order.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Parser {
	public class ParserSwitches {
		public ParserSwitches() {
		}

		public bool NoInterview { get; set; }
		public bool KeepRepeatContext { get; set; }

		public static bool TryParse(string switches, out ParserSwitches parserSwitches, out string errMsg) {
			// A fresh instance is returned even when parsing fails, so callers always receive a
			// non-null object.
			parserSwitches = new ParserSwitches();
			errMsg = string.Empty;

			switches = (switches ?? string.Empty).Trim();
			// Null or all-whitespace input succeeds with both flags false.
			if (string.IsNullOrEmpty(switches)) return true;

			int switchPos;
			int iSwitchesLen = switches.Length;

			switchPos = switches.IndexOf("/ni");
			if (switchPos >= 0) {
				if (switchPos + 3 <= iSwitchesLen || char.IsWhiteSpace(switches[switchPos + 3]) || switches[switchPos + 3] == '/') {
					parserSwitches.NoInterview = true;
					// Only the first occurrence is removed and the rest is trimmed again. Input
					// "/ni /rc" therefore becomes "/rc" before the next search.
					switches = (switches.Substring(0, switchPos) + switches.Substring(switchPos + 3)).Trim();
				}
			}

			switchPos = switches.IndexOf("/rc");
			if (switchPos >= 0) {
				if (switchPos + 3 <= iSwitchesLen || char.IsWhiteSpace(switches[switchPos + 3]) || switches[switchPos + 3] == '/') {
					parserSwitches.KeepRepeatContext = true;
					switches = (switches.Substring(0, switchPos) + switches.Substring(switchPos + 3)).Trim();
				}
			}

			//
			// We have removed any switches we recognized. Now, if there's anything left,
			// it's an unrecognized switch.
			//
			if (!string.IsNullOrEmpty(switches)) {
				// The leftover text is inserted into the message so that the unknown switch can be
				// reported.
				errMsg = string.Format(EvmeDex.Platform.Parser.Properties.Resources.NO_ASSEMBLE_SWITCH, switches);
				return false; // Unrecognized switch
			}

			return true;
		}

		public override string ToString() {
			List<string> args = new List<string>();

			if (this.NoInterview) args.Add("/ni");
			if (this.KeepRepeatContext) args.Add("/rc");

			// Flags are joined with single spaces, so both set gives "/ni /rc" and neither gives
			// an empty string.
			return args.Count > 0 ? string.Join(" ", args) : string.Empty;
		}
	}
}
