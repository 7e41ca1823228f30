/*
 * Maps find text to replace text using case-sensitive ordinal key matching, filled from a sequence
 * of pairs. A null replacement is stored as an empty string.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 

namespace EvmeDex.Platform.Parser {
	public class FindReplaceNameList : Dictionary<string, string> {
		public FindReplaceNameList() : this(Enumerable.Empty<(string findText, string replaceText)>()) { }
		public FindReplaceNameList (IEnumerable<(string findText, string replaceText)> findReplacePairs) : base(StringComparer.Ordinal) {
			if (findReplacePairs == null)
				throw new ArgumentNullException(nameof(findReplacePairs));
			
			foreach (var (findText, replaceText) in findReplacePairs)
				Add(findText, replaceText);
		}
		/// <summary>
		/// This hides Dictionary.Add, so it applies only through this type. A duplicate or null
		/// find text still throws in the base.
		/// </summary>
		public void Add(string findText, string replaceText) {
			base.Add(findText, replaceText ?? string.Empty);
		}
	}
}
