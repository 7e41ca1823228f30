/*
 * Turns the dot-command fields of a form-processor document into text and formatting. ParseDotCmds
 * walks fields through the IDotCmdFormProc and tracks destination nesting on a DestStack. It hands
 * each field to ParseField, which tokenizes it with one reused scanner and acts on the first
 * token. When connected to a template, field text is also written back as hidden fields, except
 * inside merged text. Two values carry over from one field to the next. _delayCapitalize lets a
 * first-cap field affect the following field. _bInMergedText lets merge-field tokens turn hidden
 * copies off until the end of the source.
 */
using System;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Parser.Properties;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Parser state is per instance and each call updates it, so one instance should drive one
	/// ParseDotCmds pass at a time.
	/// </summary>
	internal class DotCodeParser
	{
		private IDotCmdFormProc _pFP;
		private bool _bHonorFontName;
		private bool _bConnToTpl;
		private IScanner _scanner;
		private bool _bInMergedText;
		private bool _delayCapitalize;

        public DotCodeParser(IDotCmdFormProc pFP, bool bHonorFontName, bool bConnToTpl)
		{
			_pFP = pFP;
			_bHonorFontName = bHonorFontName;
			_bConnToTpl = bConnToTpl;
			// The scanner starts with empty text and is later pointed at each field's text with
			// SetSourceText, so one scanner serves every field.
			_scanner = ScannerFactory.CreateTextScanner("");
			_bInMergedText = false;
		}

        private string _sError = string.Empty;
		/// <summary>
		/// Once an error text is recorded, ParseField and ParseDotCmds return false.
		/// </summary>
		private void SetError(string szError) 
		{
			_sError = szError;
		}

		public string GetErrorText() 
		{
			// error string
			return _sError;
		}

		public bool HasError() 
		{
			return !string.IsNullOrEmpty(_sError);
		}

        /// <summary>
        /// Integer tokens are read as int. Any other token text is read as a double and truncated
        /// by the cast, so "2.7" gives 2 and "-2.7" gives -2.
        /// </summary>
        internal static int GetNumberLiteral(IScanner scanner, Token token)
        {
            if (token == Token.integerTkn)
                return Util.StrToInt(scanner.GetTokenText(), 0);

            return (int)Util.StrToDouble(scanner.GetTokenText(), 0);
        }

        /// <summary>
        /// Holds the text of the field being parsed. The punctuation lookahead in ParseField
        /// overwrites it with each field it scans.
        /// </summary>
        string _fldText = string.Empty;

        /// <summary>
        /// Keeps one entry per open destination. Each entry has its own punctuation stack, so
        /// nested destinations do not share punctuation sets.
        /// </summary>
        DestStack _destStack = new DestStack();

        
		/// <summary>
		/// Handles the field in _fldText by its first token and returns false if an error has been
		/// recorded. After a first-cap field, _delayCapitalize stays set for one more field; every
		/// other field clears it at the end.
		/// </summary>
		private bool ParseField() 
		{
			bool bIsOpenField;
	
			_scanner.SetSourceText(_fldText);
			Token tkn = _scanner.GetToken(true);

			// Only a first-cap field leaves _delayCapitalize alone at the end, so a delayed
			// capital reaches the next field, such as an "an" field.
			bIsOpenField = (tkn == Token.firstCapDotCmdTkn);

			switch (tkn) 
			{
				// For these keywords, the token text is inserted only when there is no previous
				// entity, or when insertion is allowed and the previous character is not one of
				// the punctuation marks in IsEvmeDexSentencePunct.
				case Token.askTkn:
                case Token.ifTkn:
                case Token.elseTkn:
                case Token.endIfTkn:
                case Token.elseIfTkn:
				{
					// first insert any field text.
					bool bCanInsert;
					int chPrev;

					bool bGetPrev = _pFP.GetPrevEntity(out bCanInsert, out chPrev);
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}
					if (!bGetPrev || (bCanInsert && !IsEvmeDexSentencePunct(chPrev))) {
						_pFP.Insert(_scanner.GetTokenText());
						if (IsSettingHiddenMarkers()) {
							_pFP.InsertHiddenField(string.Empty);
						}
					}
				}
					break;

				// A begin field whose next token is text opens a new punctuation set. A begin
				// field without text is a separator that inserts the next part of the current set.
				case Token.punctBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					tkn = _scanner.GetToken(true);
					if (tkn == Token.textTkn) 
					{
						// new set of punctuation
						if (!_destStack.IsEmpty() && _destStack.GetTopPunctStack().Push()) 
						{
							// parse the punctuation
							string szParentText = _scanner.GetTokenText();
							// The set's parts come from the text of the opening field, which is
							// split by ComputeGroupParts.
							_destStack.GetTopPunctStack().GetTopParts().ComputeGroupParts(szParentText);

							// find end of field
							int i = 1;	// level
							// Scans ahead to count this set's separators, then returns to the
							// saved position so the main loop still visits those fields. Level i
							// rises for a nested set and falls on an end. Only separators at level
							// 1 add to the top count. For example, begin-with-text, separator,
							// separator, end raises the count twice and stops when i reaches 0.
							IDotCmdMkr pMkr = _pFP.AllocMarker();
							if (pMkr != null) 
							{
								_pFP.GetPos(pMkr);

								BoundaryType boundaryType;
								while (i > 0 && _pFP.GetNextField(out _fldText, false, DestDepthOption.CurDestOnly, out boundaryType)) 
								{
									_scanner.SetSourceText(_fldText);
									tkn = _scanner.GetToken(true);
									if (tkn == Token.punctBeginDotCmdTkn)
									{
										tkn = _scanner.GetToken(true);
										if (tkn == Token.textTkn) 
										{
											i++;	// doing nested punct
										} 
										else 
										{
											// bump count for this part
											// since we don't know the number of terminal parts in this level yet
											// continue to bump this count until we reach the GroupEnd field
											if (1 == i) 
											{
												_destStack.GetTopPunctStack().IncTopCount();
											}
										}
									} 
									else if (tkn == Token.punctEndDotCmdTkn) 
									{
										i--;
									}
								}

								// restore pos
								_pFP.SetPos(pMkr);

								// free marker
								_pFP.FreeMarker(pMkr);
							}
						}
					} 
					else if (!_destStack.IsEmpty() && !_destStack.GetTopPunctStack().IsEmpty()) 
					{

						// insert punctuation and advance
						string szPunct = _destStack.GetTopPunctStack().GetTopParts().GetPart(_destStack.GetTopPunctStack().GetTopIndex(), _destStack.GetTopPunctStack().GetTopCount());
						if (!string.IsNullOrEmpty(szPunct)) 
						{
							_pFP.Insert(szPunct);
						}
						_destStack.GetTopPunctStack().IncTopIndex();
					}
					break;
				}

				case Token.punctEndDotCmdTkn :
				{
					
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					// An end with no set open on the top destination is ignored.
					if (!_destStack.IsEmpty() && !_destStack.GetTopPunctStack().IsEmpty()) 
					{
						// pop punctuation off the stack
						_destStack.GetTopPunctStack().Pop();
					}
					break;
				}

				case Token.boldBeginDotCmdTkn :
				{

					// In the begin cases the hidden copy is written before the property opens; in
					// the end cases it is written after the property closes.
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_BOLD);
					break;
				}

				case Token.boldEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_BOLD);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}
			
				case Token.italicsBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_ITALICS);
					break;
				}

				case Token.italicsEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_ITALICS);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.fontBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					// The next token is taken as the font name whatever its type. When font names
					// are not honored, the field changes nothing but the hidden copy.
					if (_bHonorFontName) 
					{
						tkn = _scanner.GetToken(true);
						_pFP.BeginFontName(_scanner.GetTokenText());
					}
					break;
				}

				case Token.fontEndDotCmdTkn :
				{
					// A failure from EndFontName is recorded with SetError, so this call and
					// ParseDotCmds return false.
					if (_bHonorFontName && !_pFP.EndFontName()) 
					{
						SetError(_pFP.GetErrorTxt());
					}


					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.underlineBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_UNDERLINE);
					break;
				}

				case Token.underlineEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_UNDERLINE);
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}


				case Token.allCapsBeginDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_CAPS);
					break;
				}

				case Token.allCapsEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_CAPS);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.strikeBeginDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_STRIKE);
					break;
				}

				case Token.strikeEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_STRIKE);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.webLinkBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					// A link opens only when the field carries a text token, but the end field
					// always calls EndLink.
					tkn = _scanner.GetToken(true); // should be a string
					if (tkn == Token.textTkn)
						_pFP.BeginLink(_scanner.GetTokenText());
					break;
				}

				case Token.webLinkEndDotCmdTkn :
				{
					_pFP.EndLink();

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.smallCapsBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_SMALL_CAPS);
					break;
				}

				case Token.smallCapsEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_SMALL_CAPS);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.fontSizeBeginDotCmdTkn :
                    {

                    if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

                    // Only a signed number starts a zoom. For "-2" the sign sets bNeg, the literal
                    // gives 2, and the zoom is -2. An unsigned size field opens nothing, but its
                    // end field still calls EndFontZoom.
                    tkn = _scanner.GetToken(true);
                    if (tkn == Token.plusTkn || tkn == Token.minusTkn)
                    {
                        bool bNeg = (tkn == Token.minusTkn);
                        tkn = _scanner.GetToken(true);
                        int iZoomLevel = GetNumberLiteral(_scanner, tkn);
                        if (bNeg)
                            iZoomLevel *= -1;
                        _pFP.BeginFontZoom(iZoomLevel);
                    }

					break;
				}

				case Token.fontSizeEndDotCmdTkn :
				{
					_pFP.EndFontZoom();

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.hiddenBeginDotCmdTkn :
				{

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.BeginCharProp(CharProp.CP_HIDDEN);
					break;
				}

				case Token.hiddenEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_HIDDEN);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.leftApostropheDotCmdTkn :
				{
					// Each symbol case inserts its symbol between the hidden field text and an
					// empty hidden field, so the symbol sits between two markers.
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_LA);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.rightApostropheDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_RA);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.leftQuoteDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_LQ);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}

					break;
				}

				case Token.rightQuoteDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_RQ);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.nonBreakSpaceDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_NS);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.optionalHyphenDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_OH);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.lineBreakDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_LB);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.pageBreakDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_PB);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.nonBreakHyphenDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_NH);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.tabCharDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_TC);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.paragraphCharDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_PC);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.paragraphMarkDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_PM);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}

				case Token.sectionCharDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					_pFP.Insert(SymbolCode.SC_SC);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(string.Empty);
					}
					break;
				}


				// capitalization
				case Token.leadCapBeginDotCmdTkn :
				case Token.titleCapBeginDotCmdTkn :
				{
					bool bCan;
					int ch;
					bool bDelay;

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					// The matching property is opened, then the current entity is upper-cased at
					// once if it can be changed; the delay flag from GetCurEntity is not used
					// here.
					if (tkn == Token.leadCapBeginDotCmdTkn)
					{
						_pFP.BeginCharProp(CharProp.CP_LCAPS);
					}
					else

						_pFP.BeginCharProp(CharProp.CP_TCAPS);

                    _pFP.GetCurEntity(out bCan, out ch, out bDelay);
					if (bCan)
					{
						// The character is written back only when upper-casing changes it. 'a'
						// becomes 'A', while 'A' or a digit is left alone.
						int chNew = char.ToUpper((char)ch);
						if (ch != chNew)
							_pFP.SetEntityChar(chNew);
					}
					break;
				}

				case Token.firstCapDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					bool bCan;
					int ch;
					// The delay flag is stored in the field, not a local. If it is set, no capital
					// is applied now, and the flag survives into the next field because
					// bIsOpenField is true here.
					_pFP.GetCurEntity(out bCan, out ch, out _delayCapitalize);
					if (bCan && !_delayCapitalize)
					{
						int chNew = char.ToUpper((char)ch);
						if (ch != chNew)
							_pFP.SetEntityChar(chNew);
					}
					break;
				}

				case Token.leadCapEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_LCAPS);
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				case Token.titleCapEndDotCmdTkn :
				{
					_pFP.EndCharProp(CharProp.CP_TCAPS);

					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					break;
				}

				
				case Token.anDotCmdTkn :
				{
					if (IsSettingHiddenMarkers()) {
						_pFP.InsertHiddenField(_fldText);
					}

					// Peeks at the next entity through a marker and restores the position, so the
					// article is inserted at the original spot.
					bool bCanInsert = false;
					IDotCmdMkr pMkr = _pFP.AllocMarker();
					if (pMkr != null) 
					{
						_pFP.GetPos(pMkr);

						int chNext;
						_pFP.GetNextEntity(out bCanInsert, out chNext, true);
						_pFP.SetPos(pMkr);

						// A following vowel in either case gives "an", otherwise "a". Before
						// "apple" this inserts "an", and "An" after a delayed first-cap field.
						// Before "pear" it inserts "a" or "A".
						if (bCanInsert && "AaEeIiOoUu".IndexOf((char)chNext) >= 0)
						{
							_pFP.Insert(_delayCapitalize ? "An" : "an");
						}
						else
						{
							_pFP.Insert(_delayCapitalize ? "A" : "a");
						}

						_pFP.FreeMarker(pMkr);

						if (IsSettingHiddenMarkers()) {
							_pFP.InsertHiddenField(string.Empty);
						}
					}
					break;
				}

				case Token.imageDotCmdTkn :
					// The file path must come as a text token; any other token inserts nothing.
					if (_scanner.GetToken(false) == Token.textTkn)
						_pFP.InsertFile(_scanner.GetTokenText());
					break;

				case Token.mergeParagraphDotCmdTkn :
					_pFP.MergeParagraphs();
					break;

				case Token.mergeParagraphReverseDotCmdTkn:
					_pFP.ReverseMergeParagraphs();
					break;

				default:
				{
					// see if this text is to be inserted by the tech editor
					if (_bConnToTpl)
					{
						_pFP.InsertHiddenField(_fldText);
						if (tkn == Token.endOfSrcTkn)
							_bInMergedText = false;
						else if (IsMergeFieldToken(tkn))
							_bInMergedText = true;
					}
					break;
				}
			}
		
			// The delay set by a first-cap field lasts only through the field that follows it.
			if (!bIsOpenField)
				_delayCapitalize = false;
		
			return !HasError();
		}

		/// <summary>
		/// Decides, for the keyword case above, whether the previous character ends a phrase: one
		/// of ! . : ; ? or a comma.
		/// </summary>
		private bool IsEvmeDexSentencePunct(int ch) 
		{
			switch (ch) 
			{
				case '!':
				case '.':
				case ':':
				case ';':
				case '?':
				case ',':
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns false for the listed structural and control tokens and true for any other token,
		/// which then counts as merged text.
		/// </summary>
		private bool IsMergeFieldToken(Token tkn)
		{
			switch(tkn)
			{
				case Token.repeatTkn:
				case Token.endRepeatTkn:
				case Token.spanTkn:
				case Token.endSpanTkn:
				case Token.filterTkn:
				case Token.insertTkn:
				case Token.concealTkn:
				case Token.defaultTkn:
				case Token.setTkn:
				case Token.limitTkn:
				case Token.formatTkn:
				case Token.languageTkn:
				case Token.endOfSrcTkn:
				case Token.addTkn:
				case Token.clearTkn:
				case Token.assembleTkn:
				case Token.commentTkn:
				case Token.lineBreakDotCmdTkn:
				case Token.pageBreakDotCmdTkn:
				case Token.tabCharDotCmdTkn:
				case Token.headerTkn:
				case Token.footerTkn:
				case Token.tableTkn:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Hidden copies are written only when connected to a template and not inside merged text.
		/// </summary>
		private bool IsSettingHiddenMarkers()
		{
			return _bConnToTpl && !_bInMergedText;
		}

 

		/// <summary>
		/// The first Push gives the outermost destination its own entry, which the final Pop
		/// removes. DestStart and DestEnd boundaries keep the stack in step with nesting, and each
		/// field boundary goes to ParseField. Any other boundary type records DOT_CODE_ERROR and
		/// stops. The loop ends when GetNextField returns false.
		/// </summary>
		public bool ParseDotCmds() 
		{
			_destStack.Push();

			while (true) 
			{
				// now parse nested text
				BoundaryType iBoundaryType;
				if (!_pFP.GetNextField(out _fldText, true, DestDepthOption.CurDestOnly, out iBoundaryType))
					break;

				switch (iBoundaryType) 
				{
					case BoundaryType.DestStart:
						_destStack.Push();
						break;

					case BoundaryType.DestEnd:
						_destStack.Pop();
						break;

					case BoundaryType.FieldBoundary:
					{
						// A failed field stops the whole pass at once, leaving the remaining
						// fields unparsed.
						if (!ParseField()) 
						{
							return false;
						}
						break;
					}

					default:
						SetError(Resources.DOT_CODE_ERROR);
						_destStack.Pop();
						return false;
				}
			}

			_destStack.Pop();

			return !HasError();
		}
	}
}
