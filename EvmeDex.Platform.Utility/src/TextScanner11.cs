namespace EvmeDex.Platform.Utility;

using System.Text;
using System.Threading;

/// <summary>
/// Scanner over one source string that keeps a single lookahead character in _ch, so every method
/// assumes _ch already holds the character at _src.GetOffset().
/// </summary>
internal class TextScanner11 : IScanner
{
    private const char RightParen = ')';
    private const char SRC_END_OF_SOURCE = '\0';

    private ScannerSource _src;
    private char _ch;
    private StringBuilder _tokenText;
    private int _tokenStart;
    private Token _curToken;
    private bool _sourceModified;
    private readonly CancellationToken _ct;

    /// <summary>
    /// Cursor over the source text; _offset always points one past the character last returned by
    /// GetChar.
    /// </summary>
    public class ScannerSource
    {
        private string _srcText;        // Pointer to source text.
        private int _len;               // Length of source text.
        private int _offset;            // Current offset.

        public ScannerSource()
        {
            SetSourceText(string.Empty);
        }   // end of ScannerSource constructor

        public ScannerSource(string srcText)
        {
            SetSourceText(srcText);
        }   // end of ScannerSource constructor

        public void SetSourceText(string srcText)
        {
            // A null source is treated as empty, so GetChar at once returns SRC_END_OF_SOURCE.
            _srcText = srcText ?? string.Empty;
            _len = _srcText.Length;
            _offset = 0;

        }   // end of SetSourceText method

        public string GetSourceText()
        {
            if (_srcText == null)
            {
                return string.Empty;
            }

            return _srcText;
        }   // end of GetSourceText method

        /// <summary>
        /// Past the end this keeps returning SRC_END_OF_SOURCE without moving _offset, so callers
        /// may read past the end any number of times.
        /// </summary>
        public char GetChar()
        {
            if (_offset >= _len)
                return SRC_END_OF_SOURCE;

            return _srcText[_offset++];
        }   // end of GetChar method

        /// <summary>
        /// Minus one because _offset has already moved past the character now held in the scanner's
        /// lookahead, so this is that character's index, and -1 before any read.
        /// </summary>
        public int GetOffset() { return _offset - 1; }

        /// <summary>
        /// The caller must follow this with a GetChar to reload the lookahead, or _ch stays stale.
        /// </summary>
        public void SetOffset(int newOffset)
        {
            _offset = newOffset;
            _len = _srcText.Length;
        }   // end of SetOffset method

        public bool AtEndOfSource() { return _offset >= _len; }
    }


    // Predicates

    private bool IsCharSpace(char ch)
    {
        // Any control character counts as white space as well as ' ', and so does '\0', so callers
        // test for SRC_END_OF_SOURCE before this.
        return ch <= ' ';
    }   // end of IsCharSpace method

    private bool IsCharDigit(char ch)
    {
        return ch >= '0' && ch <= '9';
    }   // end of IsCharDigit method


    // End of Predicates

    // This list should match the ReservedSymbols list
    private static readonly Token[] s_symbolTokens = {
        Token.periodTkn, Token.colonTkn, Token.commaTkn, Token.equalTkn, Token.lessThanTkn,
        Token.greaterThanTkn, Token.plusTkn, Token.minusTkn, Token.multiplyTkn, Token.divideTkn,
        Token.notTkn, Token.percentTkn, Token.leftParenTkn, Token.rightParenTkn, Token.dollarTkn,
        Token.leftSqrBrktTkn, Token.rightSqrBrktTkn, Token.semiColonTkn, Token.questionMarkTkn };

    // A character should be put in here only if this set of symbols plays well with the
    // other code.  Not every symbol will work nicely with the rest of the code base and
    // the lexer because there are odd one-off parsing rules for the different symbols.
    private const string ReservedSymbols = ".:,=<>+-*/!%()$[];?";
    private const char WORD_OPENING_SMART_QUOTE = '“';
    private const char WORD_CLOSING_SMART_QUOTE = '”';

    /// <summary>
    /// Maps a symbol token back to its character by matching index with ReservedSymbols, e.g.
    /// Token.commaTkn at index 2 gives ','. A token not in the table returns '\0'.
    /// </summary>
    public static char GetReservedSymbol(Token token)
    {
        var numSyms = s_symbolTokens.Length;

        var entry = 0;
        while (entry < numSyms && token != s_symbolTokens[entry])
        {
            ++entry;
        }

        if (entry >= numSyms)
        {
            return SRC_END_OF_SOURCE;
        }
        else
        {
            return ReservedSymbols[entry];
        }
    }   // end of GetReservedSymbol method

    /// <summary>
    /// index is the position in ReservedSymbols, which GetToken uses as an index into
    /// s_symbolTokens, so both lists must keep the same order and length.
    /// </summary>
    private bool IsReservedSymbol(out int index)
    {
        index = ReservedSymbols.IndexOf(_ch);
        return index >= 0;
    }   // end of IsReservedSymbol method

    // Source text methods.

    private void GetChar()
    {
        _ch = _src.GetChar();
    }   // end of GetChar method

    private void SkipWhiteSpace()
    {
        while (_ch != SRC_END_OF_SOURCE && IsCharSpace(_ch))
        {
            GetChar();
        }
    }   // end of SkipWhiteSpace method

    /// <summary>
    /// Trims leading and trailing white space in place. The tail is removed first so the right-hand
    /// index is still valid. All-space text becomes empty.
    /// </summary>
    private void StripWhiteSpace(StringBuilder text)
    {
        var len = text.Length;
        var left = 0;

        while (left < len && IsCharSpace(text[left]))
        {
            ++left;
        }

        if (left < len)
        {
            var right = len - 1;

            while (right > left && IsCharSpace(text[right]))
            {
                --right;
            }

            var newLen = right - left + 1;

            if (newLen < len)
            {
                if (right + 1 < len)
                {
                    text.Remove(right + 1, len - right - 1);
                }

                if (left > 0)
                {
                    text.Remove(0, left);
                }
            }
        }
        else
        {
            text.Clear();
        }

    }   // end of StripWhiteSpace method

    private Token IsKeyword(StringBuilder matchText)
    {
        return Keyword.LookupKeyword(matchText.ToString());
    }   // end of IsKeyword method

    // Keywords are EvmeDex keywords - IF, ELSEIF, etc.
    private bool ScanWord(StringBuilder word)
    {
        // Note: we're changing this function so that it no longer strips extra
        // white space after the substring that makes up the word.  At the
        // moment the code will keep the substring as is.
        var bIsEverCapitalized = true;
        word.Clear();

        // Stops at white space or at one of these break characters, but not at '=', '<' and the
        // like, so "a=b" scans as one word.
        while (_ch != SRC_END_OF_SOURCE &&
        !IsCharSpace(_ch) &&
        ".:,%()$[]\"⟦⟧".IndexOf(_ch) < 0)
        {
            // Returns true only if every character is upper case, a digit, '_', 'π' or 'τ'. Only
            // such words are looked up as keywords.
            if (bIsEverCapitalized &&
                    !(char.IsUpper(_ch) || char.IsDigit(_ch) || _ch == '_' || _ch == 'π' || _ch == 'τ'))
            {
                bIsEverCapitalized = false;
            }
            word.Append(_ch);
            GetChar();
        }

        return bIsEverCapitalized;
    }   // end of ScanWord method

    private void Init()
    {
        // Joining words into multi-word names is on by default and can be turned off with
        // SetAllowEvilComponentNames.
        _bAllowEvilComponentNames = true;
    }   // end of Init method

    public TextScanner11(string srcText = "", CancellationToken ct = default)
    {
        _src = new ScannerSource();
        _tokenText = new StringBuilder();
        SetSourceText(srcText);
        _ct = ct;

        Init();
    }   // end of constructor

    public void SetSourceText(string srcText)
    {
        _src.SetSourceText(srcText);
        // Loads the first character so _ch is valid before the first GetToken.
        GetChar();                              // Get the first character into scanner's buffer.
        _curToken = Token.noTkn;
        _sourceModified = false;
    }   // end of SetSourceText(string srcText)

    public string GetSourceText()
    {
        return _src.GetSourceText();
    }   // end of GetSourceText method

    // We have quoted text.  Note that since the different quotes
    // will not work well together, we take the quote that started the
    // line and make that the end.
    public Token GetToken(bool allowEscSeq = true)
    {
        _ct.ThrowIfCancellationRequested();
        _tokenText.Clear();
        SkipWhiteSpace();

        // Taken after white space is skipped, so the token start is the index of its first
        // character.
        _tokenStart = _src.GetOffset();

        if (_ch == SRC_END_OF_SOURCE)
        {
            _curToken = Token.endOfSrcTkn;
            return _curToken;
        }

        if (char.IsLetter(_ch) || _ch == '{')
        {
            var extendedWordToTry = new StringBuilder();
            var wordStart = _tokenStart;
            var tempTokenType = Token.unknownTkn;

            // We start off reading the first "word", and it may be an IF THEN ELSE ELSEIF.
            var bIsEverCapitalized = ScanWord(_tokenText);

            // We're greedy looking for keywords so first we just try to recognize keywords
            // that are only one word.
            if (bIsEverCapitalized)
            {
                tempTokenType = IsKeyword(_tokenText);
            }

            if (tempTokenType == Token.unknownTkn)
            {
                tempTokenType = Token.identTkn;
            }

            // It seems to me we could rewrite this whole thing substantially better
            // now that we have chances to clone scanner objects.

            while (_ch != SRC_END_OF_SOURCE && IsCharSpace(_ch) && _bAllowEvilComponentNames)
            {
                // Only plain spaces are skipped here. Any other white space ends up in
                // SkipWhiteSpace below.
                while (_ch != SRC_END_OF_SOURCE && _ch == ' ')
                {
                    GetChar();
                }

                if (IsCharSpace(_ch))
                {
                    // Zap all the extra whitespace away, because matching on
                    // something like WITH(empty space)X is inappropriate.
                    SkipWhiteSpace();
                    continue;
                }
                else
                {
                    // Since we got past the spaces, we need to
                    // update the start point.
                    var tempOffset = wordStart;

                    wordStart = _src.GetOffset();

                    // So we build up more words

                    var myMoreBitsOfWord = extendedWordToTry;
                    // extendedWordToTry is reused, and ScanWord clears it first.
                    var tempIsEverCapitalized = ScanWord(myMoreBitsOfWord);

                    // If the text didn't end or it doesn't seem
                    // like the first word we threw in was a keyword.
                    // Example: (miles * hours = miles hours)
                    if (myMoreBitsOfWord.Length > 0)
                    {
                        // This block is for handling symbols which are not
                        // valid in terms of "more words."  So, for example if
                        // someone was writing (mydays * cost = pay) we should
                        // not want that to just keep going and look for
                        // "cost =", which does not exist.
                        //
                        // If the user is trying to write something like:
                        // var currentWords could be:
                        // 0: blah
                        // 1: blah >
                        // 2: blah <=

                        var bDoneWithWords = false;

                        // This seems wrong because it means
                        // comparing using <= or >= will never work.

                        // This could actually be great, it means
                        // someone's not using greedy matching with
                        // these symbols and they might need a space
                        // between them and > or < anyway, because
                        // we just don't know what they mean.
                        if (((_ch == SRC_END_OF_SOURCE || IsCharSpace(_ch)) &&
                                ((myMoreBitsOfWord.Length == 1 && "=<>+-*/".IndexOf(myMoreBitsOfWord[0]) >= 0) ||
                                 (myMoreBitsOfWord.Length == 2 &&
                                  "<>!".IndexOf(myMoreBitsOfWord[0]) >= 0 &&
                                  myMoreBitsOfWord[1] == '='))) ||
                                (myMoreBitsOfWord.Length >= 2 &&
                                 myMoreBitsOfWord[0] == '/' &&
                                 myMoreBitsOfWord[1] == '/'))
                        {
                            bDoneWithWords = true;
                        }
                        else
                        {
                            if (tempIsEverCapitalized)
                            {
                                // When "WITH" follows a name that ends in " STARTS" or " ENDS",
                                // the suffix is cut off the name and the scan is rewound to the
                                // start of that suffix word, so the keyword can be read next.
                                if (myMoreBitsOfWord.Length == 4 &&
                                        tempTokenType == Token.identTkn &&
                                        myMoreBitsOfWord.ToString() == "WITH")
                                {
                                    const int STARTS_LENGTH = 7;
                                    const int ENDS_LENGTH = 5;

                                    // If the user typed into a RichTextBox, they may have
                                    // appended a "STARTS" instead of "STARTS WITH", so
                                    // let's go back a few steps and make it so the scanner
                                    // thinks "STARTS WITH" was actually typed
                                    if (_tokenText.Length > STARTS_LENGTH &&
                                            _tokenText.ToString().EndsWith(" STARTS"))
                                    {
                                        // pop off the last bit
                                        _tokenText.Remove(_tokenText.Length - STARTS_LENGTH, STARTS_LENGTH);
                                        // tempOffset is the start of "STARTS", so the next
                                        // GetToken reads "STARTS WITH" fresh.
                                        _src.SetOffset(tempOffset);
                                        GetChar();
                                        _curToken = Token.identTkn;

                                        return _curToken;
                                    }
                                    // If the user typed into a RichTextBox, they may have
                                    // appended an "ENDS" instead of "ENDS WITH", so
                                    // let's go back a few steps and make it so the scanner
                                    // thinks "ENDS WITH" was actually typed
                                    else if (_tokenText.Length > ENDS_LENGTH &&
                                             _tokenText.ToString().EndsWith(" ENDS"))
                                    {
                                        // pop off the last bit
                                        _tokenText.Remove(_tokenText.Length - ENDS_LENGTH, ENDS_LENGTH);
                                        _src.SetOffset(tempOffset);
                                        GetChar();
                                        _curToken = Token.identTkn;

                                        return _curToken;
                                    }
                                }

                                // Get the new compound word as a line of text for lookup as a reserved keyword
                                var textLine = new StringBuilder();
                                textLine.Append(_tokenText);
                                textLine.Append(' ');
                                textLine.Append(myMoreBitsOfWord);
                                // The two-word form is tried as a keyword first, e.g. "ELSE" plus
                                // "IF".
                                var newTempTokenType = IsKeyword(textLine);

                                if (newTempTokenType != Token.unknownTkn)
                                {
                                    _tokenText.Append(' ');
                                    _tokenText.Append(myMoreBitsOfWord);
                                    tempTokenType = newTempTokenType;
                                }
                                else
                                {
                                    // Cannot find both words together in the keyword list
                                    if (tempTokenType == Token.identTkn &&
                                            IsKeyword(myMoreBitsOfWord) == Token.unknownTkn)
                                    {
                                        // Allowing a new word (any word) to be
                                        // appended on the end might not necessarily
                                        // be the right thing to do, I'm not sure.
                                        _tokenText.Append(' ');
                                        _tokenText.Append(myMoreBitsOfWord);
                                    }
                                    // We know this because of the two tests above
                                    // It's the case where tempToken is not equal to identTkn
                                    // so not only was not (tempTokenType == Token.identTkn)
                                    // not true, but also not((tempTokenType == Token.identTkn)
                                    // or (IsKeyword(myMoreBitsOfWord) == Token.unknownTkn))
                                    // which means also that IsKeyword(myMoreBitsOfWord) was not
                                    // Token.unknownTkn, which means that the word could be a
                                    // reserved word, so we want to quit trying to munch it
                                    // onto a bunch of words.
                                    else
                                    {
                                        // Cannot find both words in the list together,
                                        // but cannot append identifiers together either.
                                        // This would be a case of way too many words in
                                        // a row.

                                        bDoneWithWords = true;
                                    }
                                }
                            }
                            else
                            {
                                // If the first word was an acceptable identifier (ever capped)
                                // Append whatever words we found.
                                if (tempTokenType == Token.identTkn)
                                {
                                    _tokenText.Append(' ');
                                    _tokenText.Append(myMoreBitsOfWord);
                                }
                                // Cannot append identifiers together this would be
                                // a case of way too many words in a row.
                                else
                                {
                                    bDoneWithWords = true;
                                }
                            }
                        }

                        if (bDoneWithWords)
                        {
                            // Rewinds to the start of the rejected word so it is scanned again as
                            // the next token.
                            _src.SetOffset(wordStart);
                            GetChar();
                        }

                    }
                    // The idea is to e.g. allow FOO BAR but not FOO @ BAR because
                    // @ is an invalid character
                }
            }   // end of while (isspace and bAllowedEvil)

            _curToken = tempTokenType;
            return _curToken;
        }   // end of if letter or '{'
        else if (IsCharDigit(_ch))
        {
            var bAlreadyFoundDecimalPoint = false;

            while (_ch != SRC_END_OF_SOURCE &&
                    (IsCharDigit(_ch) || !bAlreadyFoundDecimalPoint && (bAlreadyFoundDecimalPoint = _ch == '.')))
            {
                _tokenText.Append(_ch);
                GetChar();
            }

            if (bAlreadyFoundDecimalPoint)
            {
                _curToken = Token.decimalTkn;
            }
            else
            {
                _curToken = Token.integerTkn;
            }

            return _curToken;
        }
        else if (_ch == '"' ||
                 _ch == WORD_OPENING_SMART_QUOTE)
        {
            var textTkn = Token.textTkn;
            // The closing quote has to match the kind that opened: '"' closes with '"', '“' closes
            // only with '”'.
            var quoteStart = _ch;
            var foundMatchingQuote = false;

            // Move on to the character after the quote mark we found above
            GetChar();

            // Then, we record all characters until we hit the matching quote
            // or the end of the source.
            while (_ch != SRC_END_OF_SOURCE)
            {
                if (allowEscSeq && _ch == '\\')
                {
                    GetChar();

                    // \r adds both "\r\n". \t adds a tab. Any other escape keeps the backslash and
                    // the next character as they are.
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
                        var backslash = '\\';
                        _tokenText.Append(backslash);
                    }
                }

                // A doubled closing quote does not end the text; one quote is kept and the second
                // is read as the next character. So "a""b" gives a"b.
                if ((quoteStart == '"' && _ch == '"') ||
                        (quoteStart == WORD_OPENING_SMART_QUOTE && _ch == WORD_CLOSING_SMART_QUOTE))
                {
                    var quoteEnd = _ch;
                    GetChar();      // Get the next character, because we've got to check for "HElloo"xx

                    if (_ch == SRC_END_OF_SOURCE || _ch != quoteEnd)
                    {
                        // If we've hit a matching quote and not consecutive matching quotes
                        foundMatchingQuote = true;
                        _curToken = textTkn;
                        return _curToken;
                    }
                }
                _tokenText.Append(_ch);
                GetChar();
            }

            if (!foundMatchingQuote)
            {
                // This part would not work with the "last one wins" strategy,
                // because we would apparently need to not call GetToken() to
                // parse the next U+201D as text, and instead, call the text scanner
                // somewhere to get a token right after the unclosed U+201c.  I guess
                // it would have to be not a smart quote for this to work.
                textTkn = Token.unknownTkn;
                // Unclosed text becomes unknownTkn, and a '"' is put back at the front even if it
                // opened with a smart quote.
                _tokenText.Insert(0, "\"");
            }

            _curToken = textTkn;
            return _curToken;
        }
        else if (_ch == '⟦')
        {
            // Placeholder text between ⟦ and ⟧, with the same escape and doubling rules as quoted
            // text.
            var textTkn = Token.literalPHolderTkn;
            var foundMatchingQuote = false;

            GetChar();

            // Then, we record all characters until we hit the matching quote
            // or the end of the source.
            while (_ch != SRC_END_OF_SOURCE)
            {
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
                        _tokenText.Append('\\');
                    }
                }

                if (_ch == '⟧')
                {
                    var quoteEnd = _ch;
                    GetChar();      // Get the next character, because we've got to check for "HElloo"xx

                    if (_ch == SRC_END_OF_SOURCE || _ch != quoteEnd)
                    {
                        // If we've hit a matching quote and not consecutive matching quotes
                        foundMatchingQuote = true;
                        _curToken = textTkn;
                        return _curToken;
                    }
                }
                _tokenText.Append(_ch);
                GetChar();
            }

            if (!foundMatchingQuote)
            {
                // Unclosed placeholder becomes unknownTkn with its opening ⟦ put back.
                _tokenText.Insert(0, '⟦');
                textTkn = Token.unknownTkn;
            }

            _curToken = textTkn;
            return _curToken;
        }

        // Quoted Text finished.
        // Okay, now we're going to try to look for reserve symbols

        if (IsReservedSymbol(out int whichSymbol))
        {
            _tokenText.Append(_ch);
            var tempTokenType = s_symbolTokens[whichSymbol];
            GetChar();

            // Below we check to see if it's a period character, because that means
            // we're sure we're currently at {} extended syntax.  The problem is, we
            // shouldn't be greedy matching on the variable names there need to be
            // spaces before and after the period.  (The spaces should get tossed away
            // later in processing.)

            if (_ch != SRC_END_OF_SOURCE)
            {
                // In extended syntax we're sure of something going on.
                if (tempTokenType == Token.periodTkn) // If _ch == . already
                {
                    // We're not greedy matching on the chance that there may be
                    // keywords as parameters and properties.

                    var sourceOffset = _src.GetOffset();       // mark

                    // After '.' the rest up to white space is added in lower case and the whole
                    // run, such as ".name", is looked up as a keyword.
                    while (_ch != SRC_END_OF_SOURCE && !IsCharSpace(_ch))
                    {
                        var charAppend = char.ToLower(_ch);
                        _tokenText.Append(charAppend);
                        GetChar();
                    }

                    tempTokenType = IsKeyword(_tokenText);

                    // No match: go back to a plain '.' token and rescan from just after it.
                    if (tempTokenType == Token.unknownTkn)
                    {
                        tempTokenType = Token.periodTkn;
                        _tokenText.Clear();
                        var charAppend = GetReservedSymbol(Token.periodTkn);
                        _tokenText.Append(charAppend);
                        _src.SetOffset(sourceOffset);
                        GetChar();  // We have to appear after the . character.
                    }
                }
                // If we are reading in a < > ! or / we need to be smarter, because
                // we have to handle / / (divide) / / = (comment) or < > ! =.  So
                // we peek ahead one more character to check for that case.
                else if (tempTokenType == Token.lessThanTkn ||
                         tempTokenType == Token.greaterThanTkn ||
                         tempTokenType == Token.notTkn ||
                         tempTokenType == Token.divideTkn)
                {
                    // Joins "<=", ">=" and "!=". '/' followed by '/' starts a comment that runs to
                    // the end of the line, leaving the line break unread.
                    if (tempTokenType != Token.divideTkn && _ch == '=')
                    {
                        if (tempTokenType == Token.lessThanTkn)
                        {
                            tempTokenType = Token.lessThanEquTkn;
                        }
                        else if (tempTokenType == Token.greaterThanTkn)
                        {
                            tempTokenType = Token.greaterThanEquTkn;
                        }
                        else
                        {
                            tempTokenType = Token.notEqualTkn;
                        }
                        _tokenText.Append(_ch);
                        GetChar();
                    }
                    else if (tempTokenType == Token.divideTkn && _ch == '/')
                    {
                        tempTokenType = Token.commentTkn;
                        _tokenText.Append(_ch);
                        GetChar();

                        while (_ch != SRC_END_OF_SOURCE && _ch != '\r' && _ch != '\n')
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }
                    }
                }

            }   // If it ends with a symbol, that's fine.
            _curToken = tempTokenType;
            return tempTokenType;
        }   // end of else ( It was a reserved symbol )

        // If we do not recognize the token here, then we can probably
        // try at the factoring level.

        // Critical assumption: Somehow unrecognized text input
        // needs to break.
        //
        // Here's my idea for why: what if we got a number then we
        // try to convert it to an integer, but it is like 8e19034?
        // What if we got textTkn, why don't we just append it to
        // the other text?  What i'm saying is that we don't have
        // to dispatch tokens thrice through the system with three
        // different methods.  I don't see the point in keeping
        // the factoring specialization stuff in the parser because
        // of the way the parser is being called by the boolean
        // expression evaluators.
        _tokenText.Append(_ch);
        GetChar();

        while (_ch != SRC_END_OF_SOURCE && !IsCharSpace(_ch))
        {
            _tokenText.Append(_ch);
            GetChar();
        }

        _curToken = Token.unknownTkn;
        return _curToken;
    }   // end of GetToken method

    private bool _bAllowEvilComponentNames;

    /*
        Breakup symbols don't really work right because I never allowed
        the user to greedy match with symbols in the same way that I
        allowed users to say 'Cost' and have GetToken() say 'Cost Per'
        unless 'Cost Per' fails to be a valid component/variable and
        then revert back to just 'Cost'.  In fact I wrote the greedy
        matching code (see other GetToken method) for optimizing
        performance and code readability, because it doesn't *need*
        to be greedy like that, it just helps get stuff done faster.

        We call this greedy matching, because it tries to match as many
        words together as possible at the beginning.  So,
        "name Myname period first" tries to match -> "name Myname",
        then "name Myname period", then "name Myname period first"
        and eventually comes back to the point where "name Myname period"
        is returned.  The client had already handled matching the single
        word "Name" so we never try to see if a reserved keyword on
        the SLLexer and EvmeDexEnvironmentParser is present.

        At some point we realize that the only way the data is going to
        get parsed right is when we let the symbols get in on the fun as
        well as words, to support the idea that we can say
        '(field1 + field2) - (field 4 * field 3)'.

        One idea to do this is to say "well, if we foresee a situation
        where = matches with = instead of == then let's just multisearch
        for multicharacter symbols here."  We're not going to do that,
        because that's a really twisted cellophane.  If we're going to
        manipulate multicharacter symbols, they could be intermingled
        with words so we need to do string checks everytime we read
        anything that matches !char.IsLetter(ch)isalpha, not just
        '=' signs or 'with' signs.  That's really twisted stuff, so
        we're just going to leave that alone a and analyze done later

        ----------------------------------------------------------------------------
        ISSUE:
        market Place is a single variable name, but Market ( Place is two
        variables.  We introduce extended variable syntax to be able to deal
        with this.  This should be supported.

        ISSUE:
        Logic shouldn't be checking for plus symbols when you're trying to do
        stuff in the Where-sections
        */

    // The Plan (2000 / 5 / 30):
    //
    // Rewrite sections of the code to make them more straight-line only then merge
    // back in the special tables of tokens that we need to look at.

    public Token GetToken(string breakSymbols, Token[] tknArray)
    {
        _ct.ThrowIfCancellationRequested();
        _tokenText.Clear();
        SkipWhiteSpace();
        _tokenStart = _src.GetOffset();

        while (true)
        {
            if (_ch == SRC_END_OF_SOURCE)
            {
                if (_tokenText.Length == 0)
                {
                    _curToken = Token.endOfSrcTkn;
                }
                else
                {
                    StripWhiteSpace(_tokenText);
                    _curToken = Token.identTkn;
                }

                return _curToken;
            }

            var symbolAt = breakSymbols.IndexOf(_ch);

            if (symbolAt >= 0)
            {
                if (_tokenText.Length == 0)
                {
                    _tokenText.Append(_ch);
                    GetChar();
                    _curToken = tknArray[symbolAt];
                }
                else
                {
                    StripWhiteSpace(_tokenText);
                    _curToken = Token.identTkn;
                }

                return _curToken;
            }

            if (_ch == '/')
            {
                // Kept so "//" after some text can be left unread. Only whole-line comments are
                // consumed here, and they run to the end of the source, not the end of the line.
                var pos = _src.GetOffset();

                GetChar();

                if (_ch != SRC_END_OF_SOURCE && _ch == '/')
                {
                    if (_tokenText.Length == 0)
                    {
                        _tokenText.Append("//");
                        GetChar();

                        while (_ch != SRC_END_OF_SOURCE)
                        {
                            _tokenText.Append(_ch);
                            GetChar();
                        }

                        _curToken = Token.commentTkn;
                    }
                    else
                    {
                        _src.SetOffset(pos);
                        GetChar();
                        StripWhiteSpace(_tokenText);
                        _curToken = Token.identTkn;
                    }

                    return _curToken;
                }
                // A single '/' is kept as text; _ch already holds the character after it.
                _tokenText.Append('/');
            }
            else if (_ch == '"')
            {
                // Quote symbol.

                do
                {
                    _tokenText.Append(_ch);
                    GetChar();

                    if (_ch == SRC_END_OF_SOURCE)
                    {
                        break;
                    }

                }
                while (_ch != '"');

                if (_ch == SRC_END_OF_SOURCE)
                {
                    continue;
                }

                _tokenText.Append(_ch);
                GetChar();
            }
            else if (_ch == '⟦')
            {
                // Quote symbol.

                do
                {
                    _tokenText.Append(_ch);
                    GetChar();

                    if (_ch == SRC_END_OF_SOURCE)
                    {
                        break;
                    }

                }
                while (_ch != '⟧');

                if (_ch == SRC_END_OF_SOURCE)
                {
                    continue;
                }

                _tokenText.Append(_ch);
                GetChar();
            }
            else
            {
                _tokenText.Append(_ch);
                GetChar();
            }
        }
    }   // end of GetToken method

    public Token GetFmtToken(bool bSkipDelimiters)
    {
        if (bSkipDelimiters)
        {
            // An empty break list means the whole remaining text comes back as one token, so the
            // null array is never indexed.
            return GetToken("", null);
        }

        var delims = new Token[] { Token.colonTkn };
        return GetToken(":", delims);
    }   // end of GetFmtToken method

    public int GetScanPosition()
    {
        return _src.GetOffset();
    }   // end of GetScanPosition method

    public void SetScanPosition(int pos)
    {
        // The lookahead has to be reloaded after any jump.
        _src.SetOffset(pos);
        GetChar();
    }   // end of SetScanPosition method

    public char GetCurrentChar()
    {
        return _ch;
    }   // end of GetCurrentChar method

    public string GetTokenText()
    {
        return _tokenText.ToString();
    }   // end of GetTokenText method

    // This functions sets the tokenText to the given string
    // and adjusts the original source text and supporting
    // variables to conform with this change.
    //
    // CHANGE: Previous versions of this code only allowed
    // one SetTokenText call to occur per "sequence of"
    // GetToken calls.  Now we make sure the source doesn't
    // overlap (start at or before) where the token that
    // will get set starts.
    public void SetTokenText(string tokenText)
    {
        var curSrc = _src.GetSourceText();
        var tokenEnd = GetScanPosition();

        var newSrc =
            new StringBuilder(curSrc.Length + tokenText.Length);

        // If it's about the last token.
        if (!(_src.AtEndOfSource() && _ch == SRC_END_OF_SOURCE))
        {
            // Steps back over the lookahead character and the white space before it to reach the
            // token's last character. This indexes curSrc with no lower bound.
            do
            {
                --tokenEnd;
            }
            while (IsCharSpace(curSrc[tokenEnd]));
        }

        ++tokenEnd;

        // note that this next line is very quite intentionally replacing one less char than
        // is in _tokenText.Length.  That's because we leave out the token that is currently
        // being updated.
        newSrc.Append(curSrc, 0, GetTokenStart());
        newSrc.Append(tokenText);
        newSrc.Append(curSrc, tokenEnd, curSrc.Length - tokenEnd);
        _src.SetSourceText(newSrc.ToString());

        // The scan goes on after the new text, so that text is never scanned again.
        SetScanPosition(GetTokenStart() + tokenText.Length);

        _sourceModified = true;
    }   // end of SetTokenText method

    public bool SourceTextModified()
    {
        return _sourceModified;
    }   // end of SourceTextModified method

    public int GetTokenStart()
    {
        return _tokenStart;
    }   // end of GetTokenStart method

    // We use this to grab only the end of the currently read token
    // without strippping any of the trailing whitespace.  (We didn't
    // strip this when the text was read in the first place.)
    public int GetTokenEnd()
    {
        var tokenEnd = GetScanPosition();

        if (_src.AtEndOfSource())
        {
            // If it's equal to a space, break away the appropriate   
            // number of characters to get to the end of the         
            // token.                                                
            if (IsCharSpace(_src.GetSourceText()[tokenEnd]))
            {
                // handled all right, but we need to fall down and skip
                // all the whitespaces up to the first non-white space
            }
            // Here is a special case of what the client sees when it
            // calls this function:  If the client has an end of
            // file string and it ends with some white space and a
            // right paren, don't change anything because the right
            // paren is not part of the token.  It's an extra quirk
            // that should only be limited to end of file cases and
            // other right paren cases.  We don't want to change
            // anything else in there.  The client assumes this
            // because the right paren counts as something that has
            // caused the token to break.
            else if (_src.GetSourceText()[tokenEnd] == RightParen &&
                     _curToken != Token.rightParenTkn)
            {
                --tokenEnd;
            }
            // This is the second crime, if the end of the token IS
            // the end of the source (because this will cause us to
            // count backwards INTO the token) and the last character
            // is whitespace, and the current token is not an
            // identifier, number, or text token, then we need to trim
            // whitespace characters off the end until we get to some
            // real characters, because if the current token is a
            // symbol token (NOT ALWAYS the case, like if we are
            // looking for factorTkn) then the string is safe to trim.
            else if (tokenEnd > 0 && tokenEnd > GetTokenStart() &&
                     _curToken != Token.identTkn && _curToken != Token.textTkn &&
                     _curToken != Token.literalPHolderTkn && _curToken != Token.commentTkn &&
                     IsCharSpace(_src.GetSourceText()[tokenEnd - 1]))
            {
                --tokenEnd;
            }

        }
        else
        {
            --tokenEnd;
        }   // end if AtSourceEnd()
        // Trailing white space is walked back over, so the result is never past the last non-space
        // character.
        while (tokenEnd >= 0 && IsCharSpace(_src.GetSourceText()[tokenEnd])) { --tokenEnd; }
        return tokenEnd + 1;
    }   // end of GetTokenEnd method

    public bool AtSourceEnd()
    {
        return _src.AtEndOfSource();
    }   // end of AtEnd method

    public void SetAllowEvilComponentNames(bool bAllow)
    {
        _bAllowEvilComponentNames = bAllow;
    }   // end of SetAllowEvilComponentNames method
}   // end of TextScanner class
