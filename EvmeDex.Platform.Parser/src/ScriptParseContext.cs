/*
 * Tracks the parse position for a script, and when the script enters a text region it routes
 * position, repeat and field-counting calls into a nested TextParseContext, which can in turn hold
 * another script. Each call decides by InText and by the text context's InScript whether to act
 * here or forward one level down. Position fields are -1 after a reset, and the text context is
 * created on the first OnBeginText and reused afterwards.
 */
using System;

namespace EvmeDex.Platform.Parser
{
	public class ScriptParseContext:ParseContext
	{
		int _scanPosition;
		int _lastCompScanPosition;

		bool _inText;
		TextParseContext _textParseContext;

		//Constructor and copy-constructor
		public ScriptParseContext(string itemFilePath, string cmpFilePath, ParsePurposeType parsePurpose = ParsePurposeType.UndefinedPurpose)
			: base(itemFilePath, cmpFilePath, parsePurpose)
		{
			_textParseContext = null;
			ResetScriptParseContext();
		}

		/// <summary>
		/// Copies the nested text context too, passing the new item path, so the copy does not
		/// share it with the source.
		/// </summary>
		public ScriptParseContext (ScriptParseContext scriptParseContext, string newItemFilePath = null)
			: base (scriptParseContext, newItemFilePath)
		{
			_scanPosition = scriptParseContext._scanPosition;
			_lastCompScanPosition = scriptParseContext._lastCompScanPosition;
			_inText = scriptParseContext._inText;
			if (scriptParseContext._textParseContext  == null)
				_textParseContext = null;
			else
				_textParseContext = new TextParseContext (scriptParseContext._textParseContext, newItemFilePath);
		}
		
		//Overridables
		public override ParseContextType ContextType 
        {
			get { return ParseContextType.Script; } 
        }

		public override ParseContext DeepCopy(string newItemFilePath = null)
		{
			return new ScriptParseContext (this, newItemFilePath);
		}
		
		public override string GetDescription ()  
		{ 
			return string.Empty;
		}

		public override string GetFieldLocationText ()  
		{ 
			int [] offsetArray = new int [1];
			// The context string starts with this context's own scan position, followed by "|" and
			// the nested text context's string, and only one entry is requested.
			GetScriptContextArray(offsetArray, 1);
			return string.Format("Position {0}", offsetArray [0]);
		}

		public override void SetScanPosition(int scanPosition)  
		{ 
			// Forwards only when a script is open inside the current text; while in plain text,
			// the outer script's position is updated instead.
			if (InText () && _textParseContext.InScript ())
				_textParseContext.SetScanPosition(scanPosition);
			else
				_scanPosition = scanPosition;
		}

		
		public override void SetLastCompScanPosition(int scanPosition)  
		{ 
			if (InText () && _textParseContext.InScript ())
				_textParseContext.SetLastCompScanPosition(scanPosition);
			else
				_lastCompScanPosition = scanPosition;
		}

		public override int GetLastCompScanPosition () 
		{ 
			return InText () && _textParseContext.InScript () ? _textParseContext.GetLastCompScanPosition() : _lastCompScanPosition;
		}

		public override void OnBeginText() 
		{
			// When already in text, a new text region is started only inside a nested script; a
			// text region directly inside text is ignored.
			if (InText ()) 
            {
				//Already in text, so forward to current subcontext
				if (_textParseContext.InScript ())
					_textParseContext.OnBeginText();
			}
			else 
            {
				//Reset/Create a new text context
				if (_textParseContext != null)
					_textParseContext.ResetTextParseContext ();
				else
					_textParseContext = new TextParseContext(ItemFilePath, CmpFilePath, GetParsePurposeType());
				//Set current subcontext
				_inText = true;
			}
		}

		public override void OnEndText() 
		{
			// Outside a nested script this leaves text mode, and the text context keeps its state
			// until the next OnBeginText resets it.
			if (InText() && _textParseContext.InScript())
				_textParseContext.OnEndText();
			else 
				_inText = false;
		}

		public override void OnBeginScript() 
		{
			if (InText()) 
				_textParseContext.OnBeginScript();
		}

		public override void OnEndScript() 
		{
			if (InText()) 
				_textParseContext.OnEndScript();
		}
		
		public override bool IsFieldCountingEnabled()  
		{ 
			// Suspend and Resume do nothing outside text, so plain script always reports counting
			// as enabled.
			return InText () ? _textParseContext.IsFieldCountingEnabled () : true;
		}

		public override void SuspendFieldCounting()  
		{ 
			if (InText ())
				_textParseContext.SuspendFieldCounting ();
		}

		public override void ResumeFieldCounting()  
		{ 
			if (InText ())
				_textParseContext.ResumeFieldCounting ();
		}
		
		public override void PushRepeat()  
		{ 
			if (InText ())
				_textParseContext.PushRepeat ();
		}

		public override void PopRepeat()  
		{ 
			if (InText ())
				_textParseContext.PopRepeat ();
		}
		
		public override void ResetTopRepeat()  
		{ 
			if (InText ())
				_textParseContext.ResetTopRepeat ();
		}

		//Class specific public members
		public bool InText() 
		{ 
			return _inText;
		}

		public void ResetScriptParseContext()
		{
			// -1 marks that no position has been recorded yet.
			_scanPosition = _lastCompScanPosition = -1;
			_inText = false;
		}

		public string GetScriptContextString() 
		{ 
			// For example, scan position 12 inside text yields "12|" followed by the text
			// context's own string.
			string ret10 = _scanPosition.ToString ();

			if (InText ())
				ret10 += "|" + _textParseContext.GetTextContextString ();

			return ret10;
		}

		public int GetScriptContextArray (int [] contextArray, int contextArraySize)
        {
			return GetContextArray (GetScriptContextString (), contextArray, contextArraySize); 
		}

		
		public override bool Equals(ParseContext other) 
		{
			if (!base.Equals (other))
				return false;
			ScriptParseContext that = (ScriptParseContext)other;
			return _scanPosition == that._scanPosition &&
				_lastCompScanPosition == that._lastCompScanPosition &&
				_inText == that._inText &&
				_textParseContext == that._textParseContext;
		}
	}
}
