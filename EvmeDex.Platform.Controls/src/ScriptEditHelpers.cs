/*
 * Supplies syntax colouring for a script editor built on Actipro's text framework.
 * ScriptEditorLexer passes the whole snapshot text to ScriptEditContext to get a list of
 * attributed ranges, and keeps that list until the text changes. It reports each range to the
 * lexer target as an HDTokenBase whose id is the range's Token value, or 7 or 8 for identifiers
 * and variables flagged as component or local. HDTokenIdProvider describes this id space to the
 * framework. HDTokenTagger maps each token id back to a classification type, asking
 * ScriptEditContext for the attribute of ordinary tokens.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;

namespace EvmeDex.Platform.Controls
{
    #region HDTokenIdProvider
    class HDTokenIdProvider : ITokenIdProvider
    {
        /// <summary>
        /// Ids given to identifier or variable ranges whose attribute marks them as component
        /// (0x800) or local (0x2000); HDTokenTagger tests the same two numbers.
        /// </summary>
        public const int ID_CMP   = 7;
        public const int ID_LOCAL = 8;

        /// <summary>
        /// The range starts inverted so the first enum value seen sets both bounds; MinId and MaxId
        /// come only from Token values, not from the two extra ids.
        /// </summary>
        int _maxId = Int32.MinValue;
        int _minId = Int32.MaxValue;
        Dictionary<Token, string> _dictK = new Dictionary<Token, string>();
        Dictionary<Token, string> _dictD = new Dictionary<Token, string>();

        public HDTokenIdProvider()
        {
            // Enum names that share a numeric value yield equal Token values, and the ContainsKey
            // check keeps only the first name for each value.
            foreach (Token tok in Enum.GetValues(typeof(Token)))
            {
                int id = (int)tok;
                if (!_dictK.ContainsKey(tok))
                {
                    _dictK[tok] = Keyword.GetTokenName(tok);
                    _dictD[tok] = Keyword.GetTokenString(tok);
                    if (id > _maxId)
                        _maxId = id;
                    if (id < _minId)
                        _minId = id;
                }
            }

            // this provider also supports ID_CMP and ID_LOCAL

            _dictK[(Token)ID_CMP] = "cmpTkn";
            // The indexer adds these entries, or replaces them if the enum already has values 7 or
            // 8; their descriptions are empty.
            _dictD[(Token)ID_CMP] = "";

            _dictK[(Token)ID_LOCAL] = "localTkn";
            _dictD[(Token)ID_LOCAL] = "";
        }

        public int MaxId
        {
            get { return _maxId; }
        }

        public int MinId
        {
            get { return _minId; }
        }

        /// <summary>
        /// True for every Token value plus 7 and 8; GetDescription and GetKey throw
        /// KeyNotFoundException for any id this rejects.
        /// </summary>
        public bool ContainsId(int id)
        {
            return _dictK.ContainsKey((Token)id);
        }

        public string GetDescription(int id)
        {
            return _dictD[(Token)id];
        }

        public string GetKey(int id)
        {
            return _dictK[(Token)id];
        }
    }
    #endregion

    #region HDTokenTagger
    class HDTokenTagger : TokenTagger
    {
        public HDTokenTagger(ICodeDocument document)
            : base(document)
        {
        }

        /// <summary>
        /// Returns null when the document's LanguageData is not a ScriptEditContext, so no
        /// classification is applied.
        /// </summary>
        public override IClassificationType ClassifyToken(IToken token)
        {
            ScriptEditContext editContext = Document.LanguageData as ScriptEditContext;
            if (editContext == null)
            {
                Logger.Log.Debug(SubSystem.TemplateEditing, "ScriptEditContext null in HDTokenTagger");
                return null;
            }

            Token tok = (Token)token.Id;
            const int ID_CMP = 7;
            const int ID_LOCAL = 8;
            // These checks come before the attribute lookup because the lexer gives ids 7 and 8 in
            // place of identTkn or varTkn.
            if (token.Id == ID_CMP)
                return CT_COMPONENT;
            if (token.Id == ID_LOCAL)
                return CT_LOCAL;
            if (tok == Token.identTkn || tok == Token.varTkn)
                // should never happen, because attr fortoken determines new tokenId
                return CT_UNRECOGNIZED;
            // The attribute is looked up by token only, with null for the first two arguments, and
            // matched against ScriptEditContext's attribute constants.
            int attr = editContext.GetScriptTokenAttribute(null, null, tok);
            switch (attr)
            {
                case ScriptEditContext.HD_SOURCETEXT_ATTR_INSTRUCTION:
                    return CT_INSTRUCTION;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_EXPRESSION:
                    return CT_EXPRESSION;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_COMPONENT:
                    return CT_COMPONENT;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_LOCAL:
                    return CT_LOCAL;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_TEXT_VALUE:
                    return CT_TEXT_VALUE;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_OTHER_VALUE:
                    return CT_OTHER_VALUE;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_PLACEHOLDER:
                    return CT_PLACEHOLDER;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_OPERATOR:
                    return CT_OPERATOR;

                case ScriptEditContext.HD_SOURCETEXT_ATTR_COMMENT:
                    return CT_COMMENT;

                default:
                    return CT_UNRECOGNIZED;
            }
        }

        /// <summary>
        /// Shared by all taggers; the string passed to each constructor is the classification key
        /// the editor's styles are bound to.
        /// </summary>
        public static ClassificationType CT_INSTRUCTION = new ClassificationType("HD_INSTRUCTION");
        public static ClassificationType CT_EXPRESSION = new ClassificationType("HD_EXPRESSION");
        public static ClassificationType CT_COMPONENT = new ClassificationType("HD_COMPONENT");
        public static ClassificationType CT_LOCAL = new ClassificationType("HD_LOCAL");
        public static ClassificationType CT_TEXT_VALUE = new ClassificationType("HD_TEXT_VALUE");
        public static ClassificationType CT_OTHER_VALUE = new ClassificationType("HD_OTHER_VALUE");
        public static ClassificationType CT_PLACEHOLDER = new ClassificationType("HD_PLACEHOLDER");
        public static ClassificationType CT_OPERATOR = new ClassificationType("HD_OPERATOR");
        public static ClassificationType CT_COMMENT = new ClassificationType("HD_COMMENT");
        public static ClassificationType CT_UNRECOGNIZED = new ClassificationType("HD_UNRECOGNIZED");
    }
    #endregion

    #region HDTokenBase
    /// <summary>
    /// Holds an id set when it is built, so the lexer can emit ids such as 7 and 8 that are not
    /// taken straight from a range's Token.
    /// </summary>
    class HDTokenBase : TokenBase
    {
        int _id;

        public HDTokenBase(int startOffset, int length, TextPosition startPosition, TextPosition endPosition, int id)
            : base(startOffset, length, startPosition, endPosition)
        {
            _id = id;
        }

        public override int Id
        {
            get { return _id; }
        }

    }
    #endregion

    #region ScriptEditorLexer

    class ScriptEditorLexer : ILexer
    {
        ScriptEditContext _context;
        /// <summary>
        /// One static provider serves every lexer instance, since the id space does not depend on
        /// the context.
        /// </summary>
        private static HDTokenIdProvider s_tokenIdProvider = new HDTokenIdProvider();

        ITextSnapshot _snapshot;
        string _text;
        List<ScriptEditContext.HDTextRangeAttr> _rangeList = new List<ScriptEditContext.HDTextRangeAttr>();
        /// <summary>
        /// Kept between Parse calls, so a parse that starts near the previous one needs only a
        /// short walk through the range list.
        /// </summary>
        int _curIndex;

        public ScriptEditorLexer(ScriptEditContext context)
        {
            _context = context;
        }

        #region IKeyedObject Members
        public string Key
        {
            get { return "EvmeDexLexer"; }
        }
        #endregion

        public ScriptEditContext Context
        {
            get { return _context; }
        }

        #region IToken implementation

        public ITokenIdProvider TokenIdProvider
        {
            get { return s_tokenIdProvider; }
        }

        /// <summary>
        /// Tokens come only from the cached range list, never from scanning characters. The walks
        /// below rely on ranges being ordered by position.
        /// </summary>
        public TextRange Parse(TextSnapshotRange snapshotRange, ILexerTarget parseTarget)
        {
            ITextSnapshot snapshot = snapshotRange.Snapshot;
            // Snapshots are compared by reference; the text is then compared too, so a new
            // snapshot with unchanged text keeps the existing ranges and index.
            if (snapshot != _snapshot)
            {
                _snapshot = snapshotRange.Snapshot;
                var newText = _snapshot.GetText(LineTerminator.Newline);  // needed for CP's
                if (_text != newText)
                {   // only re-calculate conditional text if new snapshot contains different text
                    _text = newText;
                    _context.OnGetScriptTextAttributes(_text, _rangeList);
                    _curIndex = 0;
                }
            }
            int startPos = snapshotRange.StartOffset;
            // The target may move the start offset before parsing begins.
            parseTarget.OnPreParse(ref startPos);
            if (_rangeList.Count > 0)
            {
                // Steps back while the start lies before the current range, then forward past
                // ranges that end at or before it. With ranges [0,5), [5,9), [9,12), index 0 and
                // start 7, the forward walk moves to index 1 and stops, since 7 < 9; parsing then
                // begins at 5.
                while (_curIndex > 0)
                {
                    if (startPos < _rangeList[_curIndex]._startPos)
                    {
                        _curIndex--;
                        continue;
                    }
                    break;
                }
                while (_curIndex < _rangeList.Count - 1)
                {
                    if (startPos >= _rangeList[_curIndex]._endPos)
                    {
                        _curIndex++;
                        continue;
                    }
                    break;
                }
                int parseStart = _rangeList[_curIndex]._startPos;
                // Overwritten for each emitted token, so after the loop it holds the end of the
                // last token reported.
                int endPos = _rangeList[_curIndex]._endPos;  // will be FINAL end

                bool moreTokens = true;
                while (moreTokens)
                {
                    ScriptEditContext.HDTextRangeAttr range = _rangeList[_curIndex];
                    int id = (int)range._token;
                    // Only identifier and variable ranges with exactly attribute 0x2000 or 0x800
                    // are re-numbered; every other range keeps its Token value as id.
                    if (range._token == Token.identTkn || range._token == Token.varTkn)
                    {
                        if (range._attr == 0x2000)
                            id = HDTokenIdProvider.ID_LOCAL;
                        else if (range._attr == 0x800)
                            id = HDTokenIdProvider.ID_CMP;
                    }
                    startPos = range._startPos;
                    endPos = range._endPos;
                    int length = endPos - startPos;
                    // Line and column positions are taken from the snapshot for the range's
                    // offsets.
                    TextSnapshotRange rng = TextSnapshotRange.FromSpan(snapshotRange.Snapshot, startPos, length);
                    TextPosition startPosition = rng.StartPosition;
                    TextPosition endPosition = rng.EndPosition;
                    HDTokenBase token = new HDTokenBase(startPos, length, startPosition, endPosition, id);
                    // The target's return value decides whether to continue. When it stops,
                    // _curIndex stays on the token just emitted; at the end of the list it stays
                    // on the last index.
                    moreTokens = parseTarget.OnTokenParsed(token, null);
                    if (moreTokens)
                    {
                        if (_curIndex < _rangeList.Count - 1)
                            _curIndex++;
                        else
                            moreTokens = false;
                    }
                }
                parseTarget.OnPostParse(endPos);
                // The reported range runs from the first emitted range's start to the last one's
                // end, so it can begin before the requested offset.
                return new TextRange(parseStart, endPos - parseStart);
            }
            else
            {
                // With no ranges, no tokens are emitted and the whole text is reported as parsed.
                parseTarget.OnPostParse(_text.Length);
                return new TextRange(0, _text.Length);
            }
        }

        /// <summary>
        /// Clearing both caches forces the next Parse to fetch ranges again and reset the index,
        /// even when the text is unchanged.
        /// </summary>
        public void Invalidate()
        {
            _snapshot = null;
            _text = null;
        }

        #endregion

    }

    #endregion

}
