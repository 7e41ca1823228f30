namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Where a field stands in the document: the field repository sets the flags from the field's place in its tree.
	/// </summary>
	public class FieldContext {
		internal bool _inTable;
		internal bool _isPicture;
		internal bool _inHeaderFooter;
		internal bool _inNoteOrComment;
		internal bool _inTextBox;

		public bool InTable => _inTable;
		public bool IsPicture => _isPicture;
		public bool InHeaderFooter => _inHeaderFooter;
		public bool InNoteOrComment => _inNoteOrComment;
		public bool InTextBox => _inTextBox;
	}
}
