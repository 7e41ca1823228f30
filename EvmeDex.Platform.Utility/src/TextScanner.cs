using System;
using System.Text;
using System.Threading;

namespace EvmeDex.Platform.Utility
{
    internal class TextScanner : IScanner
    {
        private const char RightParen = ')';
        private const char SRC_END_OF_SOURCE = '\0';

        private const char WORD_OPENING_SMART_QUOTE = '“';
        private const char WORD_CLOSING_SMART_QUOTE = '”';
        private const string ReservedSymbols = ".:,=<>+-*/!%()$[];?{}";
        private static readonly Token[] s_symbolTokens = new Token[]
        {
            Token.periodTkn, Token.colonTkn, Token.commaTkn, Token.equalTkn, Token.lessThanTkn,
            Token.greaterThanTkn, Token.plusTkn, Token.minusTkn, Token.multiplyTkn, Token.divideTkn,
            Token.notTkn, Token.percentTkn, Token.leftParenTkn, Token.rightParenTkn, Token.dollarTkn,
            Token.leftSqrBrktTkn, Token.rightSqrBrktTkn, Token.semiColonTkn, Token.questionMarkTkn,
            Token.leftBraceTkn, Token.rightBraceTkn
        }; // must match symbol token definitions.

        #region public member functions

        public TextScanner(string srcText = "", CancellationToken ct = default(CancellationToken))
        {
            _src = new ScannerSource();
            _tokenText = new StringBuilder();
            SetSourceText(srcText);
            _ct = ct;
            Init();
        }

        #region IScanner interface implementation

        public void SetSourceText(string srcText)
        {
            _src.SetSourceText(srcText);
            GetChar();
            _curToken = Token.noTkn;
            _sourceModified = false;
        }

        public string GetSourceText()
        {
            return _src.GetSourceText();
        }

        public Token GetToken(bool allowEscSeq = true)
        {
            CancellationToken ct = _ct;
            {
                ct.ThrowIfCancellationRequested();
            }

            _tokenText.Clear();

            SkipWhiteSpace();
            _tokenStart = _src.GetOffset();

            if (_ch == TextScanner.SRC_END_OF_SOURCE)
            {
                // we are at the end of the source text;
                _curToken = Token.endOfSrcTkn;
                return _curToken;
            }

            // Is it a possible word (i.e. identifier or keyword)?
            if (char.IsLetter(_ch))
            {
                // we may have a word (identifier or keyword)
                StringBuilder matchText = new StringBuilder();
                int savePos;
                int tstart = _tokenStart;
                Token token = Token.unknownTkn;

                if (ScanWord(_tokenText))
                {
                    // token is a single word...
                    token = IsKeyword(_tokenText);
                }

                if (token == Token.unknownTkn)
                {
                    token = Token.identTkn;
                }

                // Runs only while multi-word names are allowed and whitespace follows the first
                // word; each pass tries to absorb one more word into the current token. When the
                // flag is off, exactly one word is read.
                while ((_ch != '\x0') && IsCharSpace(_ch) && _bAllowEvilComponentNames)
                {
                    while (_ch == ' ')
                    {
                        GetChar();
                    }

                    if (IsCharSpace(_ch))
                    {
                        SkipWhiteSpace();
                    }
                    else
                    {
                        // check for multi-word keyword token
                        savePos = tstart;
                        tstart = _src.GetOffset();

                        bool wordScanned = ScanWord(matchText);
                        if (matchText.Length > 0)
                        {
                            // detect and protect symbol tokens from being added to words
                            bool bPushWordBack = false;
                            // Bare operators such as "=", "<=" or "!=" standing alone, or any word
                            // starting with "//", must not be glued onto a word; they are rewound
                            // so the next call returns them as symbols or a comment.
                            if (((_ch == '\x0' || IsCharSpace(_ch)) && (
                                (matchText.Length == 1 && "=<>+-*/".IndexOf(matchText[0]) >= 0) ||
                                (matchText.Length == 2 && "<>!".IndexOf(matchText[0]) >= 0 && matchText[1] == '='))) ||
                                (matchText.Length >= 2 && matchText[0] == '/' && matchText[1] == '/'))
                            {
                                // push symbol text back onto stream...
                                bPushWordBack = true;
                            }
                            else if (wordScanned)
                            {
                                // We may have a multi-word keyword, such as: "GREATER OR EQUAL"
                                // if matchText token type is a context sensitive keyword, we need to special-case for block-start
                                // "WITH STARTS MORE THAN"

                                if (matchText.Length == 4 && token == Token.identTkn && matchText.ToString() == "WITH")
                                {
                                    // Handles "... STARTS WITH" and "... ENDS WITH": the trailing
                                    // STARTS or ENDS is cut from the token text and the scan
                                    // rewinds to the start of that word, so the next call reads it
                                    // again. The length checks (>7, >5) require at least one
                                    // character before the " STARTS" or " ENDS" suffix.
                                    if (_tokenText.Length > 7 && _tokenText.ToString().EndsWith(" STARTS"))
                                    {
                                        _tokenText.Remove(_tokenText.Length - 7, 7);
                                        // savePos is the start of the previous word (STARTS or
                                        // ENDS), not of WITH, so that word is scanned again.
                                        _src.SetOffset(savePos);
                                        GetChar();
                                        // trim STARTS from tokenText and reset linstream, return WITH as an identifier
                                        _curToken = Token.identTkn;
                                        return _curToken;
                                    }
                                    else if (_tokenText.Length > 5 && _tokenText.ToString().EndsWith(" ENDS"))
                                    {
                                        _tokenText.Remove(_tokenText.Length - 5, 5);
                                        _src.SetOffset(savePos);
                                        GetChar();
                                        // trim ENDS from tokenText and reset linstream, return WITH as an identifier
                                        _curToken = Token.identTkn;
                                        return _curToken;
                                    }
                                }

                                // The joined phrase is checked first, so a multi-word keyword such
                                // as "GREATER OR EQUAL" is preferred over treating its words as
                                // parts of an identifier.
                                StringBuilder mergedWord = new StringBuilder();
                                mergedWord.Append(_tokenText);
                                mergedWord.Append(' ');
                                mergedWord.Append(matchText);
                                Token keywordTkn = IsKeyword(mergedWord);
                                if (keywordTkn != Token.unknownTkn)
                                {
                                    // We just read a key word construct
                                    _tokenText.Append(' ');
                                    _tokenText.Append(matchText);
                                    token = keywordTkn;
                                }
                                else if (token == Token.identTkn && IsKeyword(matchText) == Token.unknownTkn)
                                {
                                    // This is a plain old identifier
                                    _tokenText.Append(' ');
                                    _tokenText.Append(matchText);
                                }
                                else
                                {
                                    bPushWordBack = true;
                                    // This word must be part of the next token if there is one...
                                }
                            }
                            else if (token == Token.identTkn)
                            {
                                _tokenText.Append(' '); // restore whitespace
                                _tokenText.Append(matchText);
                            }
                            else
                            {
                                bPushWordBack = true;
                                // Can not have an identifier as the last word in the sequence...
                            }

                            // Rewinds to the start of the rejected word. GetChar then reloads _ch
                            // with that word's first character.
                            if (bPushWordBack)
                            {	// rewind input stream
                                _src.SetOffset(tstart);
                                GetChar();
                            }
                        }
                    }
                }
                // We can have a situation where the parser hasn't indicated that
                // a multi-word identifier is allowed...  If this is the case, we
                // will read just one word, 'token' will have the _first_ token
                // parsed in the identifier (usually, but not always, identTkn).
                _curToken = token;
                return token;
            }

            // Is it a number?
            if (IsCharDigit(_ch))
            {
                // we may have a number
                bool bHasDecimalPoint = false;

                // iterate through the characters until we hit a non digit character
                while (_ch != TextScanner.SRC_END_OF_SOURCE && (IsCharDigit(_ch) || (!bHasDecimalPoint && (bHasDecimalPoint = (_ch == '.')))))
                {
                    _tokenText.Append(_ch);
                    GetChar();
                }

                if (bHasDecimalPoint)
                {
                    _curToken = Token.decimalTkn;
                }
                else
                {
                    _curToken = Token.integerTkn;
                }
                return _curToken;
            }

            // Is it a string?
            if (_ch == '"' || _ch == WORD_OPENING_SMART_QUOTE)
            {
                // we could have a text literal
                char quote = _ch;
                Token token = Token.textTkn;
                bool hitMatching = false;

                GetChar();

                while (_ch != TextScanner.SRC_END_OF_SOURCE)
                {
                    // An escape adds a backslash to the text unless it is \r or \t. \r becomes a
                    // CR followed by an LF ("\r\n"). Any other escaped character, including a
                    // quote, is kept with its backslash and then handled as an ordinary character.
                    if (allowEscSeq && _ch == '\\')
                    {
                        GetChar();
                        if (_ch == 'r')
                        {
                            _ch = '\r';
                            _tokenText.Append(_ch);
                            _ch = '\n';
                        }
                        else if (_ch == 't')
                        {
                            _ch = '\t';
                        }
                        else
                        {
                            char ch = '\\';
                            _tokenText.Append(ch);
                        }
                    }

                    // A doubled closing quote is an escaped quote. The second quote is appended as
                    // text and scanning goes on. Only a single closing quote ends the literal.
                    if ((quote == '"' && _ch == '"') || (quote == WORD_OPENING_SMART_QUOTE && _ch == WORD_CLOSING_SMART_QUOTE))
                    {
                        char matchingQuote = _ch;
                        GetChar();
                        if (_ch == 0 || _ch != matchingQuote)
                        {
                            hitMatching = true;
                            _curToken = token;
                            return _curToken;
                        }
                    }

                    _tokenText.Append(_ch);
                    GetChar();
                }

                // An unterminated literal becomes unknownTkn. The opening quote is put back in
                // front so the text shows what was read.
                if (!hitMatching)
                {
                    _tokenText.Insert(0, "\"");
                    // we ran into a non-quote character, we just have a string token not a text literal
                    token = Token.unknownTkn;
                }

                _curToken = token;
                return _curToken;
            }

            // Is it a literal placeholder?
            if (_ch == '⟦')
            {
                // we could have a literal placeholder
                Token token = Token.literalPHolderTkn;
                bool hitMatching = false;

                GetChar();

                while (_ch != TextScanner.SRC_END_OF_SOURCE)
                {
                    // Same escape handling as for quoted text.
                    if (allowEscSeq && _ch == '\\')
                    {
                        GetChar();
                        if (_ch == 'r')
                        {
                            _ch = '\r';
                            _tokenText.Append(_ch);
                            _ch = '\n';
                        }
                        else if (_ch == 't')
                        {
                            _ch = '\t';
                        }
                        else
                        {
                            char ch = '\\';
                            _tokenText.Append(ch);
                        }
                    }

                    // A doubled '⟧' stands for one literal '⟧' inside the placeholder; a single
                    // one closes it.
                    if (_ch == '⟧')
                    {
                        char matchingQuote = _ch;
                        GetChar();
                        if (_ch == 0 || _ch != matchingQuote)
                        {
                            hitMatching = true;
                            _curToken = token;
                            return _curToken;
                        }
                    }

                    _tokenText.Append(_ch);
                    GetChar();
                }

                if (!hitMatching)
                {
                    // An unclosed placeholder is returned as unknownTkn, with its opening bracket
                    // restored in the text.
                    _tokenText.Insert(0, "⟦");
                    // we ran into a non-quote character, we just have a string token not a text literal
                    token = Token.unknownTkn;
                }

                _curToken = token;
                return _curToken;
            }

            // Is it a symbol (i.e. operator)?
            int index;
            // The index into ReservedSymbols is also the index into s_symbolTokens, so both lists
            // must keep the same order and length.
            if (IsReservedSymbol(out index))
            {
                _tokenText.Append(_ch);
                Token oldToken = s_symbolTokens[index];
                GetChar();

                if (_ch != TextScanner.SRC_END_OF_SOURCE)
                {
                    // A '.' may start a dotted keyword such as .TRUE. Characters are lowercased
                    // and read up to the next whitespace, then looked up as a keyword together
                    // with the dot.
                    if (oldToken == Token.periodTkn)
                    {
                        // the literal '.' character is passed back in tokenText
                        // if .TRUE. or .FALSE. are encountered, then we get back a boolTkn
                        // and the tokenText is TRUE or FALSE
                        int oldOffset = _src.GetOffset();
                        while (_ch != TextScanner.SRC_END_OF_SOURCE && !(IsCharSpace(_ch)))
                        {
                            char ch = char.ToLower(_ch);
                            _tokenText.Append(ch);
                            GetChar();
                        }

                        oldToken = IsKeyword(_tokenText);

                        if (oldToken == Token.unknownTkn)
                        {
                            // push back the unknown token if we could not parse a keyword
                            oldToken = Token.periodTkn;
                            // reset old stream position
                            _tokenText.Clear();
                            char ch = GetReservedSymbol(Token.periodTkn);
                            _tokenText.Append(ch);
                            // oldOffset is the offset of the character just after the '.', so
                            // scanning resumes right after the dot.
                            _src.SetOffset(oldOffset);
                            GetChar();
                        }
                    }
                    else if ((oldToken == Token.lessThanTkn || oldToken == Token.greaterThanTkn || oldToken == Token.notTkn) && _ch == '=')
                    {
                        // "<=", ">=", "!="
                        if (oldToken == Token.lessThanTkn)
                        {
                            // "<="
                            oldToken = Token.lessThanEquTkn;
                        }
                        else if (oldToken == Token.greaterThanTkn)
                        {
                            // ">="
                            oldToken = Token.greaterThanEquTkn;
                        }
                        else
                        {
                            // "!="
                            oldToken = Token.notEqualTkn;
                        }
                        _tokenText.Append(_ch);
                        GetChar();
                    }
                    else if (oldToken == Token.divideTkn && _ch == '/')
                    {
                        // Comment
                        oldToken = Token.commentTkn;
                        _tokenText.Append(_ch);
                        GetChar();
                        // process comment...all text to end of curLine is part of comment
                        while (_ch != TextScanner.SRC_END_OF_SOURCE && _ch != '\r' && _ch != '\n')
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                    }
                }
                _curToken = oldToken;
                return oldToken;
            }

            // Must have just unknown junk...
            _tokenText.Append(_ch);
            GetChar();
            // Unrecognised text runs to the next whitespace character and is returned as a single
            // unknownTkn.
            while (_ch != TextScanner.SRC_END_OF_SOURCE && !IsCharSpace(_ch))
            {
                _tokenText.Append(_ch);
                GetChar();
            }
            _curToken = Token.unknownTkn;
            return _curToken;
        }

        /// <summary>
        /// Splits text at the given break characters. Each character of breakSymbols maps to the
        /// token at the same index in tknArray, so both must have the same length. Quoted text and
        /// placeholders are copied as a whole, so break characters inside them do not split the
        /// text.
        /// </summary>
        public Token GetToken(string breakSymbols, Token[] tknArray)
        {
            // not sure if the cancellation should throw (as cancelled is not an error) or simply return what's been
            // processed so far. Throwing could have some unintended consequences if someone were to not be aware of this
            // usage of ThrowIfCancelled
            _ct.ThrowIfCancellationRequested();

            _tokenText.Clear();

            SkipWhiteSpace();
            _tokenStart = _src.GetOffset();

            while (true)
            {
                // At end of source, any pending text is returned first as identTkn. endOfSrcTkn is
                // returned only when nothing is pending.
                if (_ch == TextScanner.SRC_END_OF_SOURCE)
                {
                    // we are at the end of the source text
                    if (_tokenText.Length == 0)
                    {
                        _curToken = Token.endOfSrcTkn;
                    }
                    else
                    {
                        // we have pending identifier text to be returned first
                        // but first compress any white space...
                        StripWhiteSpace(_tokenText);
                        _curToken = Token.identTkn;
                    }
                    return _curToken;
                }
                else
                {
                    // not at the end of our source text yet
                    int index = breakSymbols.IndexOf(_ch);
                    if (index >= 0)
                    {
                        // current character is a break symbol
                        if (_tokenText.Length == 0)
                        {
                            // there is no pending text, so we just return the break symbol
                            _tokenText.Append(_ch);
                            GetChar();
                            _curToken = tknArray[index];
                        }
                        else
                        {
                            // we have pending text to return
                            // but first compress any white space...
                            StripWhiteSpace(_tokenText);
                            _curToken = Token.identTkn;
                        }
                        return _curToken;
                    }
                    else if (_ch == '/')
                    {
                        // we could have a comment!
                        int offset = _src.GetOffset();
                        GetChar();
                        if (_ch != TextScanner.SRC_END_OF_SOURCE && _ch == '/')
                        {
                            // we have a comment!
                            if (_tokenText.Length == 0)
                            {
                                // return whole comment line
                                _tokenText.Append("//");
                                GetChar();
                                // Unlike GetToken, a comment here runs to the end of the source,
                                // not just to the end of the line.
                                while (_ch != TextScanner.SRC_END_OF_SOURCE)
                                {
                                    _tokenText.Append(_ch);
                                    GetChar();
                                }
                                _curToken = Token.commentTkn;
                            }
                            else
                            {
                                // return text up to '//'
                                _src.SetOffset(offset);
                                GetChar();
                                StripWhiteSpace(_tokenText);
                                _curToken = Token.identTkn;
                            }
                            return _curToken;
                        }
                        else
                        {
                            _tokenText.Append('/');
                        }
                    }
                    else if (_ch == '"')
                    {
                        // Copies everything up to and including the closing quote, so break
                        // characters and "//" inside quotes do not end the token. If there is no
                        // closing quote, copying stops at the end of the source.
                        do
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                        while (_ch != TextScanner.SRC_END_OF_SOURCE && _ch != '"');

                        if (_ch != TextScanner.SRC_END_OF_SOURCE)
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                    }
                    else if (_ch == '⟦')
                    {
                        do
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                        while (_ch != TextScanner.SRC_END_OF_SOURCE && _ch != '⟧');

                        if (_ch != TextScanner.SRC_END_OF_SOURCE)
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                    }
                    else
                    {
                        _tokenText.Append(_ch);
                        GetChar();
                    }
                }
            }
        }

        public Token GetFmtToken(bool bSkipDelimiters)
        {
            // allow '\r' '\n' '='  split off...
            if (bSkipDelimiters)
            {
                // An empty breakSymbols never matches a character, so the null token array is
                // never indexed.
                return GetToken("", null);
            }

            Token[] tokenArray = new Token[1] { Token.colonTkn };
            return GetToken(":", tokenArray);
        }

        public int GetScanPosition()
        {
            return _src.GetOffset();
        }

        public void SetScanPosition(int pos)
        {
            _src.SetOffset(pos);
            GetChar();
        }

        public char GetCurrentChar()
        {
            return _ch;
        }

        public string GetTokenText()
        {
            return _tokenText.ToString();
        }

        /// <summary>
        /// Replaces the current token's text in the source with tokenText. The source is cut from
        /// the token start to the end of the last token character, with trailing whitespace
        /// excluded, and the scan resumes right after the new text.
        /// </summary>
        public void SetTokenText(string tokenText)
        {
            string oldSource = _src.GetSourceText();
            // must save the old scan position
            int newEnd = GetScanPosition();
            StringBuilder newSourceBuf = new StringBuilder(oldSource.Length + tokenText.Length);

            // When the scan has not run off the end, the offset points past the token. The loop
            // walks back over the whitespace before the current character to find where the token
            // really ends.
            if (!_src.AtEndOfSource() || _ch != TextScanner.SRC_END_OF_SOURCE)
            {
                while (IsCharSpace(oldSource[--newEnd]))
                {
                }
            }

            newEnd++;

            newSourceBuf.Append(oldSource, 0, GetTokenStart());
            newSourceBuf.Append(tokenText);
            newSourceBuf.Append(oldSource, newEnd, oldSource.Length - newEnd);
            _src.SetSourceText(newSourceBuf.ToString());
            SetScanPosition(GetTokenStart() + tokenText.Length);
            _sourceModified = true;
        }

        public bool SourceTextModified()
        {
            return _sourceModified;
        }

        public int GetTokenStart()
        {
            return _tokenStart;
        }

        public int GetTokenEnd()
        {
            int tokenEnd = GetScanPosition();

            // At end of source the offset is the last character, which may or may not belong to
            // the token. The branches below decide whether that final character is included.
            if (_src.AtEndOfSource())
            {
                if (IsCharSpace(_src.GetSourceText()[tokenEnd]))
                { // last scan was due to seeing whitespace
                }
                else if (_src.GetSourceText()[tokenEnd] == RightParen && _curToken != Token.rightParenTkn)
                {
                    // regerdless if this is a right-paren, the token we're actually
                    // interested in is right before this..
                    tokenEnd--;
                }
                else if (tokenEnd > 0 && tokenEnd > GetTokenStart() && _curToken != Token.identTkn && _curToken != Token.textTkn
                    && _curToken != Token.literalPHolderTkn && _curToken != Token.commentTkn && IsCharSpace(_src.GetSourceText()[tokenEnd - 1]))
                {
                    tokenEnd--;
                }
            }
            else
            {
                --tokenEnd;
            }

            // Trailing whitespace is never part of the token. The result is an exclusive end
            // offset.
            while (tokenEnd >= 0 && IsCharSpace(_src.GetSourceText()[tokenEnd]))
            {
                --tokenEnd;
            }

            tokenEnd++;

            return tokenEnd;
        }

        //-------------------------------------------------------------------------
        //--- AtSourceEnd: return true if at end of source text

        public bool AtSourceEnd()
        {
            return _src.AtEndOfSource();
        }

        public void SetAllowEvilComponentNames(bool bAllow)
        {
            _bAllowEvilComponentNames = bAllow;
        }

        #endregion
        #endregion

        #region private

        /// <summary>
        /// Reads the text one character at a time. The offset is one past the last character read,
        /// so GetOffset returns the position of the current character.
        /// </summary>
        public class ScannerSource
        {
            private string _srcText;
            private int _len;
            private int _offset;

            public ScannerSource()
            {
                SetSourceText(string.Empty);
            }

            public ScannerSource(string srcText)
            {
                SetSourceText(srcText);
            }

            public void SetSourceText(string srcText)
            {
                _srcText = srcText ?? string.Empty;
                _len = _srcText.Length;
                _offset = 0;
            }

            public string GetSourceText()
            {
                return _srcText;
            }

            public char GetChar()
            {
                if (_offset >= _len)
                {
                    // Past the end, GetChar returns '\0'. Because of this, a NUL inside the source
                    // also looks like the end of the text to the scanner.
                    return TextScanner.SRC_END_OF_SOURCE;
                }
                return _srcText[_offset++];
            }

            // returns the offset of the last character gotton with GetChar()
            public int GetOffset()
            {
                return _offset - 1;
            }

            /// <summary>
            /// The caller must call GetChar afterwards so that _ch matches the new position.
            /// SetOffset does not check its range.
            /// </summary>
            public void SetOffset(int newOffset)
            {
                _offset = newOffset;
                _len = _srcText.Length;
            }

            public bool AtEndOfSource()
            {
                return _offset >= _len;
            }
        }

        private ScannerSource _src;
        private char _ch;
        private StringBuilder _tokenText;
        private int _tokenStart;
        private Token _curToken;
        private bool _sourceModified;
        private bool _bAllowEvilComponentNames;
        private readonly CancellationToken _ct;

        private void Init()
        {
            _bAllowEvilComponentNames = true;
        }

        /// <summary>
        /// Every control character counts as whitespace, not just spaces, tabs and line breaks.
        /// </summary>
        private bool IsCharSpace(char ch)
        {
            return ch <= ' ';
        }

        private bool IsCharDigit(char ch)
        {
            return ch >= '0' && ch <= '9';
        }

        /// <summary>
        /// Finds the character for a symbol token, using the matching index in ReservedSymbols.
        /// Returns '\0' for tokens that are not symbols.
        /// </summary>
        public static char GetReservedSymbol(Token token)
        {
            int i;
            int symbolCount = s_symbolTokens.Length;
            for (i = 0; i < symbolCount && token != s_symbolTokens[i]; i++)
            {
            } // find the specified token index

            if (i >= symbolCount)
            { // if token is not a symbol return null char
                return '\0';	// note if token is found index will be lt symbolCount
            }
            return ReservedSymbols[i];  // return the token character
        }

        private bool IsReservedSymbol(out int index)
        {
            index = ReservedSymbols.IndexOf(_ch);
            return (index >= 0);
        }

        private void GetChar()
        {
            _ch = _src.GetChar();
        }

        private void SkipWhiteSpace()
        {
            while (_ch != TextScanner.SRC_END_OF_SOURCE && IsCharSpace(_ch))
            {
                GetChar();
            }
        }

        private void StripWhiteSpace(StringBuilder text)
        {
            // first find first non-white character
            int curlen = text.Length, i = 0;

            for (; i < curlen && IsCharSpace(text[i]); i++)
            {
            }

            if (i >= curlen)
            {
                // the whole string is whitespace,just return empty
                text.Clear();
                return;
            }

            // now strip off trailing white space...
            int j;

            // j stops at i, so at least one non-space character is kept. For "  ab " this gives
            // i=2 and j=3, leaving "ab".
            for (j = curlen - 1; j > i && IsCharSpace(text[j]); j--)
            {
            }

            int newlen = j - i + 1;

            if (newlen < curlen)
            {
                if (j + 1 < curlen)
                {
                    text.Remove(j + 1, curlen - j - 1);
                }

                if (i > 0)
                {
                    text.Remove(0, i);
                }
            }
        }

        private Token IsKeyword(StringBuilder matchText)
        {
            return Keyword.LookupKeyword(matchText.ToString());
        }

        /// <summary>
        /// Reads up to whitespace or a delimiter. Operator characters such as '=' or '&lt;' do not
        /// stop it, which is why the caller checks for bare operators separately. Returns true only
        /// when every character is an uppercase letter, digit, '_', 'π' or 'τ', and only such words
        /// are checked as keywords. An empty word also returns true.
        /// </summary>
        private bool ScanWord(StringBuilder word)
        {
            bool allCaps = true;
            word.Clear();
            while (_ch != TextScanner.SRC_END_OF_SOURCE && !IsCharSpace(_ch) && ".:,%()$[]\"⟦⟧{}".IndexOf(_ch) < 0)
            {
                if (allCaps && !char.IsUpper(_ch) && !char.IsDigit(_ch) && _ch != '_' && _ch != 'π' && _ch != 'τ')
                {
                    allCaps = false; // once false stays false
                }
                word.Append(_ch);
                GetChar();
            }
            return allCaps;
        }

        #endregion
    }
}
