/*
 * Keeps marked variable names, each with a mark text, and converts them to and from a
 * caret-terminated buffer. The first mark added for a name is kept and later adds for it are
 * ignored; a null mark is stored as empty.
 */
using System.Collections.Generic;
using System.Text;

namespace EvmeDex.Platform.Parser
{
	public class MarkedVariables
	{
		private Dictionary<string, string> _markedVars;

		#region Construction and destruction
		public MarkedVariables()
		{
			_markedVars = new Dictionary<string, string>();
		}
		#endregion Construction and destruction

		#region Methods
		public void ClearMarkedVars()
		{
			_markedVars.Clear();
		}

		public IEnumerable<string> AllMarkedVariables
		{
			get { return _markedVars.Keys; }
		}

		public void AddVarMark(string varName, string markText = null)
		{
			if (!_markedVars.ContainsKey(varName))
				_markedVars[varName] = markText ?? string.Empty;
		}

		/// <summary>
		/// A missing name also returns empty, so a stored empty mark looks the same as an absent
		/// name.
		/// </summary>
		public string LookupVarMark(string varName)
		{
			if (!_markedVars.TryGetValue(varName, out var mark))
				return string.Empty;

			return mark;
		}

		public int NumVarMarks()
		{
			return _markedVars.Count;
		}

		/// <summary>
		/// Only text followed by a caret is taken: "a^b^c" adds a and b, each with the mark Marked,
		/// and drops c.
		/// </summary>
		public void ParseBuffer(string markedVarsBuf)
		{
			if (string.IsNullOrEmpty(markedVarsBuf))
				return;

			string remainingStr = markedVarsBuf;
			int caretIndex = remainingStr.IndexOf('^');
			while (caretIndex != -1)
			{
				AddVarMark(remainingStr.Substring(0, caretIndex), "Marked");
				remainingStr = remainingStr.Substring(caretIndex + 1);
				caretIndex = remainingStr.IndexOf('^');
			}
		}

		/// <summary>
		/// Writes only names, each followed by a caret, and drops the mark texts, so ParseBuffer
		/// restores the names with the mark Marked. Returns the buffer's length.
		/// </summary>
		public int ComposeBuffer(out string buffer)
		{
			StringBuilder sb = new StringBuilder();

			foreach (KeyValuePair<string, string> pair in _markedVars)
			{
				sb.Append(pair.Key);
				sb.Append('^');
			}

			buffer = sb.ToString();
			return buffer.Length;
		}
		#endregion Methods
	}
}
