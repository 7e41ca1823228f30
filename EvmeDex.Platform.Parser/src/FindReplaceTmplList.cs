/*
 * Maps find text to replace text using case-insensitive ordinal keys. It can be filled from
 * value-tuple pairs or from Tuple pairs, and every pair goes through the Add method below, which
 * turns a null replacement into an empty string.
 */
using System; 
using System.Collections.Generic; 
using System.Linq;

namespace EvmeDex.Platform.Parser {
    public class FindReplaceTmplList : Dictionary<string, string> {
		public FindReplaceTmplList() : this(Enumerable.Empty<(string findText, string replaceText)>()) { }
		/// <summary>
		/// With case-insensitive keys, "Name" and "NAME" in the same input collide, so the second
		/// Add throws an ArgumentException.
		/// </summary>
		public FindReplaceTmplList (IEnumerable<(string findText, string replaceText)> findReplacePairs) : base(StringComparer.OrdinalIgnoreCase) {
			if (findReplacePairs == null)
				throw new ArgumentNullException(nameof(findReplacePairs));
			
			foreach (var (findText, replaceText) in findReplacePairs)
				Add(findText, replaceText);
		}

        /// <summary>
        /// This overload takes System.Tuple pairs and sends them through the same Add, so null
        /// replacements and duplicate keys behave as in the value-tuple constructor.
        /// </summary>
        public FindReplaceTmplList(IEnumerable<Tuple<string, string>> findReplacePairs) : base(StringComparer.OrdinalIgnoreCase) {
			if (findReplacePairs == null)
				throw new ArgumentNullException(nameof(findReplacePairs));
			
			foreach (var d in findReplacePairs)
				Add(d.Item1, d.Item2);
		}

		public void Add(string findText, string replaceText) {
			base.Add(findText, replaceText ?? string.Empty);
		}
	}
}
