/*
 * Supplies parameter hints in a script editor. Typing "(" records the caret offset and requests a
 * session, which scans the text before the caret down to its last token. An identifier token is
 * looked up as a component and formatted from a computed variable's parameters; any other token is
 * matched against the built-in function tooltips. _startOffset and _endOffset bracket the call
 * being hinted. Typing ")", editing into that span, or moving the selection left of its start on
 * the same line closes the popup and resets both offsets to zero.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using System;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Controls {
	internal class HDScriptParameterInfoProvider : ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.ParameterInfoProviderBase, IEditorDocumentTextChangeEventSink, IEditorViewSelectionChangeEventSink {
		/// <summary>
		/// Static, so every provider instance shares one function list.
		/// </summary>
		private static IFunctionDefinitionProvider s_functionProvider = new FunctionDefinitionProvider();

		private ParameterInfoSession _session;
		private IComponentRepositoryContext _componentRepositoryContext;
		/// <summary>
		/// One scanner is reused, and its source text is replaced on each request.
		/// </summary>
		private IScanner _scanner = ScannerFactory.CreateTextScanner("");
		/// <summary>
		/// _startOffset is where the hinted name begins; _endOffset is the last offset of the typed
		/// "(". An _endOffset of zero means no call is tracked.
		/// </summary>
		private int _startOffset;
		private int _endOffset;

		public HDScriptParameterInfoProvider(IComponentRepositoryContext componentRepositoryContext) {
			_componentRepositoryContext = componentRepositoryContext;
		}

		public void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e) {
			if (editor == null || e == null || e.Handled)
				return;

			// Closes when a Backspace selection meets the span extended by one character, or when
			// any change meets the unextended span. Because && binds tighter than ||, the
			// Backspace test applies only to the extended range.
			if (_endOffset > 0) {
				TextPositionRange oldRange = e.OldSnapshot.TextRangeToPositionRange(new TextRange(_startOffset, _endOffset + 1));
				TextPositionRange oldRangeWithoutParents = e.OldSnapshot.TextRangeToPositionRange(new TextRange(_startOffset, _endOffset));
				TextPositionRange currentSelection = e.TextChange.SelectionPositionRange;
				
				string text = e.OldSnapshot.TextRange.ToString();

				if (currentSelection.IntersectsWith(oldRange) && e.TextChange.Type == TextChangeTypes.Backspace || currentSelection.IntersectsWith(oldRangeWithoutParents)) {
					RequestCloseSession();
				}
			}

			// Only typed text can match a case; other changes pass through the switch untouched.
			string input = e.TypedText;

			switch (input) {
				case "(":
						// Stored before RequestSession, which sets _startOffset from the scanned
						// token.
						_endOffset = e.NewSnapshot.PositionRangeToTextRange(e.TextChange.SelectionPositionRange).LastOffset;
						RequestSession(editor.ActiveView);
						break;
					case ")":
						RequestCloseSession();
						break;
			}
		}

		public void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e) { }

		public void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e) {
			// Fires only while the caret stays on its line; moving the selection start left of the
			// name closes the hint.
			if (e.LastCaretPosition.Line == e.CaretPosition.Line && view.Selection.StartOffset < _startOffset) {
				RequestCloseSession();
			}
		}

		/// <summary>
		/// The loop leaves tokText and tokBeforeParen holding the text and kind of the last token
		/// scanned. _startOffset becomes the last occurrence of that text. Returns true even when
		/// no hint text was found and no session opened.
		/// </summary>
		public override bool RequestSession(IEditorView view) {
			if (view == null)
				return false;
			
			_scanner.SetSourceText(GetScriptText(view));

			string tokText = "";
			Token token = _scanner.GetToken(true);
			Token tokBeforeParen = Token.noTkn;
			while(token != Token.noTkn) {
				tokBeforeParen = token;
				tokText = _scanner.GetTokenText();
				token = _scanner.GetToken(true);
			}
			_startOffset = GetScriptText(view).LastIndexOf(tokText);
			string hintText = "";
			if (tokBeforeParen == Token.identTkn) {
				var compDef = _componentRepositoryContext.FindComponent(tokText);
				hintText = GenerateComputationHint(compDef);
			} else {
				hintText = GetBuiltInFunctionHint(tokText);
			}
			if (!string.IsNullOrEmpty(hintText)) {
				OpenSession(view, hintText);
			}
			return true;
		}

		private string GetScriptText(IEditorView view) {
			return view.CurrentSnapshot.GetSubstring(0, view.Selection.StartOffset - 1);
		}

		/// <summary>
		/// Exact, case-sensitive match on the name; the first match's tooltip is used, and an empty
		/// string is returned when none matches.
		/// </summary>
		private string GetBuiltInFunctionHint(string tokenText) {
			var retVal = new StringBuilder();
			var tokenDefProvider = new HDTokenIdProvider();
			var itemProvider = new ScriptItemProvider(ScriptEditorListRestriction.None);
			var funcItem = s_functionProvider.ScriptItemFunctions.Where(i => i.Name.Equals(tokenText)).FirstOrDefault();
			if (funcItem != null) {
				retVal.Append(funcItem.ToolTip);
			}

			return retVal.ToString();
		}

		/// <summary>
		/// Hints only computed variables with at least one parameter. A variable Rate with a: Int
		/// and b: Float yields "Rate( a: Int, b: Float)". Any other component, or null, yields an
		/// empty string.
		/// </summary>
		private string GenerateComputationHint(Component component) {
			var retVal = new StringBuilder();
			if (component != null && component.CompType == CompType.compVarType && 0 < ((ComputedVariable)component).Parameters.Count) {
				var comp = (ComputedVariable)component;
				retVal.Append(comp.Name).Append("( ");
				for (int i = 0; i < comp.Parameters.Count; i++) {
					retVal.Append(comp.Parameters[i].Name).Append(": ");
					retVal.Append(comp.Parameters[i].Type.ToString());
					if (i < comp.Parameters.Count - 1)
						retVal.Append(", ");
				}
				retVal.Append(")");
			}

			return retVal.ToString();
		}

		/// <summary>
		/// Scrolls the caret into view first, then anchors the popup at the selection's first
		/// offset.
		/// </summary>
		private void OpenSession(IEditorView view, string hintText) {
			_session = new ParameterInfoSession();

			_session.Items.Add(new SignatureItem(new PlainTextContentProvider(hintText)));

			view.Scroller.ScrollToCaret();
			_session.Open(view, new TextRange(view.Selection.FirstOffset));

		}

		/// <summary>
		/// The offsets are reset even when no session is open, so tracking stops either way.
		/// </summary>
		private void RequestCloseSession() {
			_startOffset = 0;
			_endOffset = 0;

			if (_session != null && _session.IsOpen) {
				_session.Close(true);
			}
		}
	}
}
