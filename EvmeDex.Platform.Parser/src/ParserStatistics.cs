/*
 * Gathers parse statistics: a running count of template fields and an ordered log of inserted
 * templates. BeginInsert logs a file name and EndInsert logs a null marker, so calls must pair up
 * for the indentation in ToString to come out right.
 */
using System;
using System.Collections.Generic;
using System.Text; // StringBuilder
using EvmeDex.Platform.Parser.Properties; // Resources

namespace EvmeDex.Platform.Parser {
	public class ParserStatistics {
		List<string> _insertFileNames;
		int _templateFieldCount;

		public ParserStatistics() {
			_insertFileNames = new List<string>();
		}

		public void BeginInsert(string fileName) {
			if (fileName == null) {
				throw new ArgumentNullException("fileName");
			}

			_insertFileNames.Add(fileName);
		}

		public void EndInsert() {
			// The null marks where an insert ended, and ToString uses it to step the indentation
			// back out.
			_insertFileNames.Add(null);
		}

		public void TemplateField() {
			_templateFieldCount++;
		}

		public override string ToString() {
			StringBuilder result = new StringBuilder();
			int fieldNumber = 0;
			int indent = 0;

			if (_insertFileNames.Count > 0) {
				result.AppendLine("  Inserted templates:");

				foreach (string fileName in _insertFileNames) {
					if (fileName != null) {
						indent++;
						fieldNumber++;

						result.Append("  ");
						// Numbers are right-aligned in three columns. For Begin a, Begin b, End,
						// End, Begin c, the output shows a at 1 with two spaces, b at 2 with four,
						// and c at 3 with two.
						result.Append(string.Format("{0,3}", fieldNumber));
						result.Append(new String(' ', indent * 2));
						result.AppendLine(fileName);
					} else {
						indent--;
					}
				}
			} else {
				result.AppendLine("  No inserted templates.");
			}

			result.AppendLine(string.Format("  {0} template fields.", _templateFieldCount));

			return result.ToString();
		}
	}
}
