/*
 * Maps the template language's keyword spellings to Token values and back, and tells a tokenizer
 * which characters can appear inside a keyword. The static constructor fills a string-to-Token
 * dictionary and a 256-slot character table in one pass through AddKeyword, before any of the
 * methods can read them. LookupKeyword reads the dictionary for an exact, case-sensitive match,
 * and IsKeywordChar reads the character table. GetTokenString scans the same dictionary in the
 * other direction before falling back to punctuation symbols. GetTokenName stands apart: it is a
 * fixed switch that gives each token a readable name. AddKeyword is private and is called only
 * from the constructor, so the tables do not change after construction.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Holds only static state. Both lookup tables are built once and shared by every caller, and
    /// the public constants are the exact texts the tables are keyed by, so comparing a token's
    /// text against a constant and looking it up give the same answer.
    /// </summary>
    public static class Keyword
    {
        // EvmeDex keywords set up in the keyword hash table 
        #region Keyword constants

        // Special characters in markers: pi and tau
        public const char CH_PI = 'π';
        /// <summary>
        /// Must stay equal to the single character of TAU_TKN_STR, as CH_PI must for PI_TKN_STR.
        /// IsKeywordChar relies on each pair agreeing, because the character table never sees
        /// either character.
        /// </summary>
        public const char CH_TAU = 'τ';

        // literal placeholder markers
        public const char CH_LPL = '⟦';
        public const char CH_RPL = '⟧';

        // language keywords
        public const string ARA_TKN_STR = "ARA";
        public const string ARE_TKN_STR = "ARE";
        public const string BEL_TKN_STR = "BEL";
        public const string CHS_TKN_STR = "CHS";
        public const string CSY_TKN_STR = "CSY";
        public const string DAN_TKN_STR = "DAN";
        public const string DEA_TKN_STR = "DEA";
        public const string DES_TKN_STR = "DES";
        public const string DEU_TKN_STR = "DEU";
        public const string ENG_TKN_STR = "ENG";
        public const string ESN_TKN_STR = "ESN";
        public const string ETI_TKN_STR = "ETI";
        public const string FRA_TKN_STR = "FRA";
        public const string ITA_TKN_STR = "ITA";
        public const string JPN_TKN_STR = "JPN";
        public const string LTH_TKN_STR = "LTH";
        public const string LVI_TKN_STR = "LVI";
        public const string NLD_TKN_STR = "NLD";
        public const string NOR_TKN_STR = "NOR";
        public const string PLK_TKN_STR = "PLK";
        public const string PTB_TKN_STR = "PTB";
        public const string RUS_TKN_STR = "RUS";
        public const string SVE_TKN_STR = "SVE";
        public const string THA_TKN_STR = "THA";
        public const string ZHH_TKN_STR = "ZHH";

        /// <summary>
        /// Multi-word keywords are single dictionary keys that contain one space. That space is
        /// therefore marked as a keyword character, and a lookup must pass the words joined by
        /// exactly one space.
        /// </summary>
        public const string ABSOLUTE_VALUE_TKN_STR = "ABSOLUTE VALUE";
        /// <summary>
        /// Registered as addTkn. GetTokenString returns this word for addTkn, while the symbol "+"
        /// belongs to the separate plusTkn.
        /// </summary>
        public const string ADD_TKN_STR = "ADD"; // binary operator
        public const string AGE_TKN_STR = "AGE";
        public const string ALL_TKN_STR = "ALL";
        public const string ALWAYS_TKN_STR = "ALWAYS";
        public const string AND_TKN_STR = "AND"; // binary operator
        /// <summary>
        /// ANSWER FILE is a prefix of ANSWER FILE NAME. The dictionary holds both as separate exact
        /// keys, so whoever builds the lookup string decides which of the two is matched.
        /// </summary>
        public const string ANSWER_FILE_TKN_STR = "ANSWER FILE";
        public const string ANSWER_FILE_NAME_TKN_STR = "ANSWER FILE NAME";
        public const string ANSWERED_TKN_STR = "ANSWERED";
        /// <summary>
        /// Each of the twelve month abbreviations has its own token. They are three letters, so a
        /// full month name such as "APRIL" looks up as unknownTkn.
        /// </summary>
        public const string APR_TKN_STR = "APR"; // month of year
        public const string ASCEND_TKN_STR = "ASCEND";
        public const string ASK_TKN_STR = "ASK";
        public const string ASSEMBLE_TKN_STR = "ASSEMBLE";
        public const string AUG_TKN_STR = "AUG"; // month of year
        /// <summary>
        /// BEGIN CLAUSES and END CLAUSES are separate keys with separate tokens, and both contain a
        /// space like the other multi-word keywords.
        /// </summary>
        public const string BEGINCLAUSES_TKN_STR = "BEGIN CLAUSES";
        public const string CLEAR_TKN_STR = "CLEAR";
        /// <summary>
        /// Placeholder keywords are joined with underscores, so the underscore counts as a keyword
        /// character in IsKeywordChar.
        /// </summary>
        public const string COMPUTED_VAR_PH_TKN_STR = "COMPUTATION_VAR";
        public const string CONCEAL_TKN_STR = "CONCEAL";
        public const string CONTAINS_TKN_STR = "CONTAINS";
        /// <summary>
        /// These two get their own tokens, startsWithTkn and endsWithTkn. GetTokenName lists them
        /// next to containsTkn among the binary operators.
        /// </summary>
        public const string STARTS_WITH_TKN_STR = "STARTS WITH";
        public const string ENDS_WITH_TKN_STR = "ENDS WITH";
        public const string COUNT_TKN_STR = "COUNT";
        public const string COUNTER_TKN_STR = "COUNTER";
        /// <summary>
        /// DATE, DATE OF and DATE_VAR are three keys with three different tokens. An exact lookup
        /// of "DATE" gives datePHolderTkn and never dateOfTkn.
        /// </summary>
        public const string DATE_PHOLDER_TKN_STR = "DATE";
        public const string DATE_OF_TKN_STR = "DATE OF";        // DATE OF is now an alias for DAY OF, MONTH OF, and Year OF
        public const string DATE_VAR_PH_TKN_STR = "DATE_VAR";
        /// <summary>
        /// DAY is registered with daysTkn, the same token as DAYS. Both spellings therefore
        /// tokenize identically, and GetTokenString can return only one of them for daysTkn.
        /// </summary>
        public const string DAY_TKN_STR = "DAY";
        public const string DAY_OF_TKN_STR = "DAY OF";          // returns date's day in month
        public const string DAY_OF_WEEK_TKN_STR = "DAY OF WEEK"; //returns date's day name
        public const string DAYS_TKN_STR = "DAYS";              // unit of time (also attribute)
        /// <summary>
        /// DAYS FROM, MONTHS FROM and YEARS FROM each begin with a word that is also a key on its
        /// own. Only the exact two-word text reaches the FROM token.
        /// </summary>
        public const string DAYS_FROM_TKN_STR = "DAYS FROM";    // computes # of days from two dates
        public const string DEBUG_TKN_STR = "DEBUG";
        public const string DEC_TKN_STR = "DEC"; // month of year
        public const string DECREMENT_TKN_STR = "DECREMENT";
        public const string DEFAULT_TKN_STR = "DEFAULT";
        public const string DESCEND_TKN_STR = "DESCEND";
        public const string DLLCALL_TKN_STR = "DLLCALL";
        public const string ELSE_TKN_STR = "ELSE";
        /// <summary>
        /// The key contains a space, so "ELSEIF" written as one word is not a key and looks up as
        /// unknownTkn. END IF follows the same rule.
        /// </summary>
        public const string ELSEIF_TKN_STR = "ELSE IF";
        /// <summary>
        /// END is a key on its own and also the first word of END CLAUSES, END IF, END INSERT, END
        /// REPEAT, END SPAN and END WHILE. Which token comes back depends only on the exact string
        /// passed to LookupKeyword.
        /// </summary>
        public const string END_TKN_STR = "END";
        public const string ENDCLAUSES_TKN_STR = "END CLAUSES";
        public const string ENDIF_TKN_STR = "END IF";
        public const string ENDINSERT_TKN_STR = "END INSERT";
        public const string ENDREPEAT_TKN_STR = "END REPEAT";
        public const string ENDSPAN_TKN_STR = "END SPAN";
        public const string ENDWHILE_TKN_STR = "END WHILE";
        public const string ERASE_TKN_STR = "ERASE";
        /// <summary>
        /// The key is the full word EXECUTE, not the shorter form in the constant's name, so "EXEC"
        /// looks up as unknownTkn.
        /// </summary>
        public const string EXEC_TKN_STR = "EXECUTE";
        public const string EXPOSE_TKN_STR = "EXPOSE";
        public const string EXPRESSION_PH_TKN_STR = "EXPRESSION";
        public const string FALSE_TKN_STR = "FALSE";
        public const string FEB_TKN_STR = "FEB"; // month of year
        public const string FILTER_TKN_STR = "FILTER";
        public const string FIRST_TKN_STR = "FIRST";
        public const string FOOTER_TKN_STR = "FOOTER";
        public const string FORMAT_TKN_STR = "FORMAT";
        public const string FROM_TKN_STR = "FROM"; // complement of TO
        /// <summary>
        /// GRAY and UNGRAY are distinct keys with separate tokens. Lookup matches whole keys only,
        /// so the shared ending does not link them.
        /// </summary>
        public const string GRAY_TKN_STR = "GRAY";          // also attribute
        public const string HEADER_TKN_STR = "HEADER";
        public const string HIDE_TKN_STR = "HIDE";
        public const string IF_TKN_STR = "IF";
        public const string IMAGE_TKN_STR = "IMAGE";        // also attribute
        public const string INCREMENT_TKN_STR = "INCREMENT";
        public const string INIKEY_TKN_STR = "INIKEY";      // returns a string from an .ini file
        public const string INSERT_TKN_STR = "INSERT";
        /// <summary>
        /// Registered as integerFuncTkn, not integerTkn. integerTkn stands for integer literals and
        /// has no keyword text, so GetTokenString returns an empty string for it.
        /// </summary>
        public const string INTEGER_TKN_STR = "INTEGER";    // function token
        public const string JAN_TKN_STR = "JAN"; // month of year
        public const string JUL_TKN_STR = "JUL"; // month of year
        public const string JUN_TKN_STR = "JUN"; // month of year
        public const string KEEP_TKN_STR = "KEEP";
        public const string LANGUAGE_TKN_STR = "LANGUAGE";
        public const string LAST_TKN_STR = "LAST";
        /// <summary>
        /// Registered as lengthTkn. The function name is matched only as the whole upper-case word.
        /// </summary>
        public const string LENGTH_TKN_STR = "LENGTH"; // returns length of string argument
        public const string LIMIT_TKN_STR = "LIMIT";
        /// <summary>
        /// LIST_PHOLDER_TKN_STR further down has the same text. The dictionary holds one key
        /// "LIST", and a lookup of it always yields listTkn.
        /// </summary>
        public const string LIST_TKN_STR = "LIST"; // list var type: contains operator
        public const string MAR_TKN_STR = "MAR"; // month of year
        public const string MAX_TKN_STR = "MAX"; // "MAX { arg1, arg2 } -- return greater of arg1 and arg2"
        public const string MAY_TKN_STR = "MAY"; // month of year
        public const string MID_TKN_STR = "MID";
        public const string MIN_TKN_STR = "MIN";
        /// <summary>
        /// Like DAY, MONTH shares monthsTkn with MONTHS, so the singular and plural forms are
        /// indistinguishable once tokenized.
        /// </summary>
        public const string MONTH_TKN_STR = "MONTH";        // also attribute
        public const string MONTH_OF_TKN_STR = "MONTH OF";   // replaces DATE OF as of 2.0
        public const string MONTHS_TKN_STR = "MONTHS";      // unit of time
        public const string MONTHS_FROM_TKN_STR = "MONTHS FROM"; // computes # of months from two dates
        /// <summary>
        /// Placeholder and variable-placeholder forms come in pairs with distinct tokens. For
        /// example, "MULT_CHOICE" gives multChoicePHolderTkn and "MULT_CHOICE_VAR" gives
        /// multChoiceVarPHolderTkn.
        /// </summary>
        public const string MC_PHOLDER_TKN_STR = "MULT_CHOICE";
        public const string MC_VAR_PH_TKN_STR = "MULT_CHOICE_VAR";
        public const string MS_PHOLDER_TKN_STR = "MULT_SELECT";
        public const string MS_VAR_PH_TKN_STR = "MULT_SELECT_VAR";
        public const string TBL_PHOLDER_TKN_STR = "TABLE";
        public const string TBL_VAR_PH_TKN_STR = "TABLE_VAR";
        public const string NEXT_TKN_STR = "NEXT";
        public const string MY_TKN_STR = "MY";
        /// <summary>
        /// NO is registered with falseTkn, and YES is registered with trueTkn. Either spelling
        /// therefore tokenizes exactly as FALSE or TRUE does.
        /// </summary>
        public const string NO_TKN_STR = "NO";
        public const string NONE_TKN_STR = "NONE";
        public const string NOT_TKN_STR = "NOT"; // unary operator
        public const string NOV_TKN_STR = "NOV"; // month of year
        /// <summary>
        /// The key text is "NUM". The longer word in the constant's name is not a key, so "NUMBER"
        /// looks up as unknownTkn.
        /// </summary>
        public const string NUMBER_PHOLDER_TKN_STR = "NUM";
        public const string NUMBER_VAR_PH_TKN_STR = "NUM_VAR";
        public const string OCT_TKN_STR = "OCT"; // month of year
        public const string OMIT_TKN_STR = "OMIT";
        public const string OR_TKN_STR = "OR"; // binary operator
        public const string OTHER_TKN_STR = "OTHER";
        public const string PERS_INFO_PH_TKN_STR = "PERSONAL_INFO";
        public const string PLAY_TKN_STR = "PLAY";
        /// <summary>
        /// PN1 through PN9 map to paraNum1Tkn through paraNum9Tkn. Their digits 1 to 9 are the only
        /// digits any keyword contains, so IsKeywordChar('0') returns false.
        /// </summary>
        public const string PARA_NUM_1_STR = "PN1";
        public const string PARA_NUM_2_STR = "PN2";
        public const string PARA_NUM_3_STR = "PN3";
        public const string PARA_NUM_4_STR = "PN4";
        public const string PARA_NUM_5_STR = "PN5";
        public const string PARA_NUM_6_STR = "PN6";
        public const string PARA_NUM_7_STR = "PN7";
        public const string PARA_NUM_8_STR = "PN8";
        public const string PARA_NUM_9_STR = "PN9";

        /// <summary>
        /// Math and rounding keywords each map to their own token. Multi-word ones such as SQUARE
        /// ROOT follow the single-space rule.
        /// </summary>
        public const string POSITION_TKN_STR = "POSITION";
        public const string POWER_TKN_STR = "POWER";
        /// <summary>
        /// The key is the full word EXPONENTIAL. The short form in the constant's name is not
        /// registered.
        /// </summary>
        public const string EXP_TKN_STR = "EXPONENTIAL";
        /// <summary>
        /// NATURAL LOGARITHM ends with the separate key LOGARITHM. Exact matching keeps lnTkn and
        /// logTkn apart only if the caller passes the whole phrase.
        /// </summary>
        public const string LN_TKN_STR = "NATURAL LOGARITHM";
        public const string LOG_TKN_STR = "LOGARITHM";
        public const string SQRT_TKN_STR = "SQUARE ROOT";

        public const string FLOOR_TKN_STR = "FLOOR";
        public const string CEILING_TKN_STR = "CEILING";

        /// <summary>
        /// These are one-character keys above code point 255. AddKeyword skips their characters,
        /// which is why IsKeywordChar checks CH_PI and CH_TAU explicitly.
        /// </summary>
        public const string PI_TKN_STR = "π";
        public const string TAU_TKN_STR = "τ";

        /// <summary>
        /// The five calculation keywords each map to their own token. GetTokenName groups them
        /// under calculation and amortization functions.
        /// </summary>
        public const string FUTURE_VALUE_TKN_STR = "FUTURE VALUE";
        public const string PRESENT_VALUE_TKN_STR = "PRESENT VALUE";
        public const string RATE_TKN_STR = "RATE";
        public const string TERM_TKN_STR = "TERM";
        public const string PAYMENT_TKN_STR = "PAYMENT";

        /// <summary>
        /// Registered with endOfSrcTkn, the same token the tokenizer uses for reaching the end of
        /// the source. GetTokenString(Token.endOfSrcTkn) therefore returns "QUIT".
        /// </summary>
        public const string QUIT_TKN_STR = "QUIT"; // old name E_O_F; used for backward compat
        public const string RECORD_PHOLDER_TKN_STR = "RECORD";
        public const string RECORD_VAR_PH_TKN_STR = "RECORD_VAR";
        public const string REMAINDER_TKN_STR = "REMAINDER"; // binary operator
        public const string REPEAT_TKN_STR = "REPEAT";
        public const string REPLACE_TKN_STR = "REPLACE";
        public const string REQUIRE_TKN_STR = "REQUIRE";
        public const string RESTART_TKN_STR = "RESTART";
        public const string RESULT_TKN_STR = "RESULT";
        /// <summary>
        /// ERRORTEXT is one word with no space. It maps to errorTextTkn, separate from RESULT's
        /// resultTkn.
        /// </summary>
        public const string ERRORTEXT_TKN_STR = "ERRORTEXT";
        public const string ROUND_TKN_STR = "ROUND";
        public const string SELECTION_TKN_STR = "SELECTION";
        public const string SEP_TKN_STR = "SEP"; // month of year
        public const string SET_TKN_STR = "SET";
        public const string SHOW_TKN_STR = "SHOW";
        public const string SPACE_TKN_STR = "SPACE";
        public const string SPAN_TKN_STR = "SPAN";

        // Spellcheck attributes
        public const string SPELLCHECKMULTI_TKN_STR = "SPELLCHECKMULTI";
        public const string SPELLCHECKSINGLE_TKN_STR = "SPELLCHECKSINGLE";

        public const string STEP_TKN_STR = "STEP";
        /// <summary>
        /// STRIP and TRIM are separate keys with separate tokens, stripTkn and trimTkn.
        /// </summary>
        public const string STRIP_TKN_STR = "STRIP";
        public const string TRIM_TKN_STR = "TRIM";
        public const string SUM_TKN_STR = "SUM";
        public const string TEMPLATE_TKN_STR = "TEMPLATE";
        /// <summary>
        /// TEXT and TEXT_VAR are separate keys. "TEXT_VAR" is found as one whole key, not as TEXT
        /// followed by a suffix.
        /// </summary>
        public const string TEXT_PHOLDER_TKN_STR = "TEXT";
        public const string TEXT_VAR_PH_TKN_STR = "TEXT_VAR";
        public const string TO_TKN_STR = "TO"; // complement of FROM
        public const string TODAY_TKN_STR = "TODAY";
        public const string TRUE_TKN_STR = "TRUE";
        /// <summary>
        /// The true/false placeholder pair mirrors the other placeholder pairs. These tokens are
        /// distinct from trueTkn and falseTkn.
        /// </summary>
        public const string TF_PHOLDER_TKN_STR = "TRUE_FALSE";
        public const string TF_VAR_PH_TKN_STR = "TRUE_FALSE_VAR";
        public const string TRUNCATE_TKN_STR = "TRUNCATE";
        public const string UNANSWERED_TKN_STR = "UNANSWERED";
        public const string UNGRAY_TKN_STR = "UNGRAY";
        public const string UNION_TKN_STR = "UNION";
        public const string UNOMIT_TKN_STR = "UNOMIT";
        public const string VALUE_TKN_STR = "VALUE";
        /// <summary>
        /// VAR is a whole key of its own. The "_VAR" endings on typed placeholders belong to their
        /// longer keys, so they never resolve to varPHolderTkn.
        /// </summary>
        public const string VAR_PHOLDER_TKN_STR = "VAR";
        /// <summary>
        /// The text DIALOG maps to varListPHolderTkn. The constant's name and its key text differ,
        /// so lookups must use "DIALOG".
        /// </summary>
        public const string VARLIST_PHOLDER_TKN_STR = "DIALOG";
        public const string WHILE_TKN_STR = "WHILE";

        /// <summary>
        /// YEAR shares yearsTkn with YEARS, in the same way DAY and MONTH share their plural
        /// tokens.
        /// </summary>
        public const string YEAR_TKN_STR = "YEAR"; // also attribute
        public const string YEAR_OF_TKN_STR = "YEAR OF";
        public const string YEARS_TKN_STR = "YEARS"; // unit of time
        public const string YEARS_FROM_TKN_STR = "YEARS FROM";
        public const string YES_TKN_STR = "YES";
        public const string ZERO_TKN_STR = "ZERO";

        public const string LIST_PHOLDER_TKN_STR = "LIST";

        /// <summary>
        /// Formatting dot commands are lower case and begin with a period, so the period and the
        /// lower-case letters they use are marked in the character table. Lookup still matches case
        /// exactly, so ".B" is unknownTkn while ".b" is boldBeginDotCmdTkn.
        /// </summary>
        public const string PUNCT_BEGIN_DOT_CMD_TKN_STR = ".p";
        /// <summary>
        /// Most begin commands pair with an end command formed by appending "e". Each is its own
        /// exact key, so ".p" and ".pe" never match each other.
        /// </summary>
        public const string PUNCT_END_DOT_CMD_TKN_STR = ".pe";

        public const string ALL_CAPS_BEGIN_DOT_CMD_TKN_STR = ".a";
        public const string ALL_CAPS_END_DOT_CMD_TKN_STR = ".ae";

        public const string BOLD_BEGIN_DOT_CMD_TKN_STR = ".b";
        public const string BOLD_END_DOT_CMD_TKN_STR = ".be";

        public const string FONT_BEGIN_DOT_CMD_TKN_STR = ".f";
        public const string FONT_END_DOT_CMD_TKN_STR = ".fe";

        public const string HIDDEN_BEGIN_DOT_CMD_TKN_STR = ".h";
        public const string HIDDEN_END_DOT_CMD_TKN_STR = ".he";

        /// <summary>
        /// The image command has no end partner. It is a standalone key, like ".c" and the
        /// single-character commands further down.
        /// </summary>
        public const string IMAGE_DOT_CMD_TKN_STR = ".img";

        public const string ITALICS_BEGIN_DOT_CMD_TKN_STR = ".i";
        public const string ITALICS_END_DOT_CMD_TKN_STR = ".ie";

        public const string SMALL_CAPS_BEGIN_DOT_CMD_TKN_STR = ".s";
        public const string SMALL_CAPS_END_DOT_CMD_TKN_STR = ".se";

        public const string UNDERLINE_BEGIN_DOT_CMD_TKN_STR = ".u";
        public const string UNDERLINE_END_DOT_CMD_TKN_STR = ".ue";

        public const string WEBLINK_BEGIN_DOT_CMD_TKN_STR = ".w";
        public const string WEBLINK_END_DOT_CMD_TKN_STR = ".we";

        public const string STRIKE_BEGIN_DOT_CMD_TKN_STR = ".x";
        public const string STRIKE_END_DOT_CMD_TKN_STR = ".xe";

        public const string FONT_SIZE_BEGIN_DOT_CMD_TKN_STR = ".z";
        public const string FONT_SIZE_END_DOT_CMD_TKN_STR = ".ze";

        public const string FIRST_CAP_DOT_CMD_TKN_STR = ".c";
        /// <summary>
        /// Several keys share the ".l" prefix: ".l", ".le", ".la", ".lq" and ".lb". Exact lookup
        /// tells them apart only when the caller passes the complete command text.
        /// </summary>
        public const string LEAD_CAP_BEGIN_DOT_CMD_TKN_STR = ".l";
        public const string LEAD_CAP_END_DOT_CMD_TKN_STR = ".le";
        public const string TITLE_CAP_BEGIN_DOT_CMD_TKN_STR = ".t";
        public const string TITLE_CAP_END_DOT_CMD_TKN_STR = ".te";

        public const string LEFT_APOSTROPHE_DOT_CMD_TKN_STR = ".la";
        public const string RIGHT_APOSTROPHE_DOT_CMD_TKN_STR = ".ra";

        public const string LEFT_QUOTE_DOT_CMD_TKN_STR = ".lq";
        public const string RIGHT_QUOTE_DOT_CMD_TKN_STR = ".rq";

        /// <summary>
        /// These commands stand alone and have no begin/end pairing. Each maps to its own token.
        /// </summary>
        public const string LINE_BREAK_DOT_CMD_TKN_STR = ".lb";
        public const string NON_BREAK_HYPHEN_DOT_CMD_TKN_STR = ".nh";
        public const string NON_BREAK_SPACE_DOT_CMD_TKN_STR = ".ns";
        public const string PAGE_BREAK_DOT_CMD_TKN_STR = ".pb";
        public const string OPTIONAL_HYPHEN_DOT_CMD_TKN_STR = ".oh";
        public const string PARAGRAPH_CHAR_DOT_CMD_TKN_STR = ".ps";
        public const string PARAGRAPH_MARK_DOT_CMD_TKN_STR = ".pm";
        public const string SECTION_CHAR_DOT_CMD_TKN_STR = ".ss";
        public const string TAB_CHAR_DOT_CMD_TKN_STR = ".tc";

        /// <summary>
        /// Along with the merge-paragraph pair, this command has no end form. ".mp" and ".mr" are
        /// separate keys.
        /// </summary>
        public const string AN_DOT_CMD_TKN_STR = ".an";
        public const string MERGE_PARAGRAPH_DOT_CMD_TKN_STR = ".mp";
        public const string MERGE_PARAGRAPH_REVERSE_DOT_CMD_TKN_STR = ".mr";

        #endregion Keyword constants

        // Hash table of keywords 
        private static Dictionary<string, Token> s_keywords;

        // used by the IsKeywordChar method
        private static bool[] s_isKeywordChar;

        /// <summary>
        /// Stores the keyword through the indexer, so registering the same text twice keeps the
        /// later token instead of throwing as Dictionary.Add would. It then marks each character of
        /// the text that is below 256 in s_isKeywordChar. For example, adding "END IF" marks 'E',
        /// 'N', 'D', ' ', 'I' and 'F'.
        /// </summary>
        private static void AddKeyword(string keyword, Token token)
        {
            // s_keywords uses the default string comparer, which is ordinal and case-sensitive.
            // This key therefore matches only its exact spelling.
            s_keywords[keyword] = token;
            // Characters are marked but never cleared. Re-registering a keyword with different
            // text would leave its old characters marked.
            foreach (char ch in keyword)
            {
                // Guards the 256-slot array. Without it, a character such as π would index past
                // the end and throw IndexOutOfRangeException.
                if (ch < 256)
                    s_isKeywordChar[ch] = true;
            }
        }

        /// <summary>
        /// Runs once, before the first call to any of the static methods, so both tables are
        /// complete before LookupKeyword, IsKeywordChar or GetTokenString read them. Constants are
        /// compile-time values and can be read without running it.
        /// </summary>
        static Keyword()
        {
            // Both collections must exist before the first AddKeyword call, because that call
            // writes to each of them.
            s_keywords = new Dictionary<string, Token>();
            s_isKeywordChar = new bool[256];

            //--- Language keywords: ---
            AddKeyword(Keyword.ARA_TKN_STR, Token.firstLanguageTkn);
            // The ARA entry just above is stored under firstLanguageTkn, which GetTokenName
            // reports as "araTkn". Each of the remaining language codes gets a token named after
            // its code.
            AddKeyword(Keyword.ARE_TKN_STR, Token.areTkn);
            AddKeyword(Keyword.BEL_TKN_STR, Token.belTkn);
            AddKeyword(Keyword.CHS_TKN_STR, Token.chsTkn);
            AddKeyword(Keyword.CSY_TKN_STR, Token.csyTkn);
            AddKeyword(Keyword.DAN_TKN_STR, Token.danTkn);
            AddKeyword(Keyword.DEA_TKN_STR, Token.deaTkn);
            AddKeyword(Keyword.DES_TKN_STR, Token.desTkn);
            AddKeyword(Keyword.DEU_TKN_STR, Token.deuTkn);
            AddKeyword(Keyword.ENG_TKN_STR, Token.engTkn);
            AddKeyword(Keyword.ESN_TKN_STR, Token.esnTkn);
            AddKeyword(Keyword.ETI_TKN_STR, Token.etiTkn);
            AddKeyword(Keyword.FRA_TKN_STR, Token.fraTkn);
            AddKeyword(Keyword.ITA_TKN_STR, Token.itaTkn);
            AddKeyword(Keyword.JPN_TKN_STR, Token.jpnTkn);
            AddKeyword(Keyword.LTH_TKN_STR, Token.lthTkn);
            AddKeyword(Keyword.LVI_TKN_STR, Token.lviTkn);
            AddKeyword(Keyword.NLD_TKN_STR, Token.nldTkn);
            AddKeyword(Keyword.NOR_TKN_STR, Token.norTkn);
            AddKeyword(Keyword.PLK_TKN_STR, Token.plkTkn);
            AddKeyword(Keyword.PTB_TKN_STR, Token.ptbTkn);
            AddKeyword(Keyword.RUS_TKN_STR, Token.rusTkn);
            AddKeyword(Keyword.SVE_TKN_STR, Token.sveTkn);
            AddKeyword(Keyword.THA_TKN_STR, Token.thaTkn);
            AddKeyword(Keyword.ZHH_TKN_STR, Token.zhhTkn);

            //--- general keywords: ---
            AddKeyword(Keyword.ABSOLUTE_VALUE_TKN_STR, Token.absValueTkn);
            // The order of registration has no effect on lookup because the dictionary is keyed by
            // text. It can only affect which alias GetTokenString finds first.
            AddKeyword(Keyword.ADD_TKN_STR, Token.addTkn);  // binary operator
            AddKeyword(Keyword.AGE_TKN_STR, Token.ageTkn);
            AddKeyword(Keyword.ALL_TKN_STR, Token.allTkn);
            AddKeyword(Keyword.ALWAYS_TKN_STR, Token.alwaysTkn);
            AddKeyword(Keyword.AND_TKN_STR, Token.andTkn);  // binary operator
            AddKeyword(Keyword.ANSWER_FILE_TKN_STR, Token.answerFileTkn);
            AddKeyword(Keyword.ANSWER_FILE_NAME_TKN_STR, Token.answerFileNameTkn);
            AddKeyword(Keyword.ANSWERED_TKN_STR, Token.answeredTkn);
            AddKeyword(Keyword.APR_TKN_STR, Token.aprTkn);
            AddKeyword(Keyword.ASCEND_TKN_STR, Token.ascendTkn);
            AddKeyword(Keyword.ASK_TKN_STR, Token.askTkn);
            // LIST is registered once here. The placeholder constant with the same text is not
            // added separately, so the key "LIST" maps to listTkn.
            AddKeyword(Keyword.LIST_TKN_STR, Token.listTkn);
            AddKeyword(Keyword.ASSEMBLE_TKN_STR, Token.assembleTkn);
            AddKeyword(Keyword.AUG_TKN_STR, Token.augTkn);
            AddKeyword(Keyword.BEGINCLAUSES_TKN_STR, Token.beginClausesTkn);
            AddKeyword(Keyword.CLEAR_TKN_STR, Token.clearTkn);
            // The underscore in this key, and in the other placeholder keys, is what marks '_' as
            // a keyword character.
            AddKeyword(Keyword.COMPUTED_VAR_PH_TKN_STR, Token.computedVarPHolderTkn);
            AddKeyword(Keyword.CONCEAL_TKN_STR, Token.concealTkn);
            AddKeyword(Keyword.CONTAINS_TKN_STR, Token.containsTkn);
            AddKeyword(Keyword.STARTS_WITH_TKN_STR, Token.startsWithTkn);
            AddKeyword(Keyword.ENDS_WITH_TKN_STR, Token.endsWithTkn);
            AddKeyword(Keyword.COUNT_TKN_STR, Token.countTkn);
            AddKeyword(Keyword.COUNTER_TKN_STR, Token.counterTkn);
            AddKeyword(Keyword.DATE_PHOLDER_TKN_STR, Token.datePHolderTkn);
            AddKeyword(Keyword.DATE_OF_TKN_STR, Token.dateOfTkn);
            AddKeyword(Keyword.DATE_VAR_PH_TKN_STR, Token.dateVarPHolderTkn);
            // DAY and DAYS below are both stored with daysTkn. They are two keys sharing one
            // value, not one key overwritten.
            AddKeyword(Keyword.DAY_TKN_STR, Token.daysTkn);
            AddKeyword(Keyword.DAY_OF_TKN_STR, Token.dayOfTkn);
            AddKeyword(Keyword.DAY_OF_WEEK_TKN_STR, Token.dayOfWeekTkn);
            AddKeyword(Keyword.DAYS_TKN_STR, Token.daysTkn);
            AddKeyword(Keyword.DAYS_FROM_TKN_STR, Token.daysFromTkn);
            AddKeyword(Keyword.DEBUG_TKN_STR, Token.debugTkn);
            AddKeyword(Keyword.DEC_TKN_STR, Token.decTkn);
            AddKeyword(Keyword.DECREMENT_TKN_STR, Token.decrementTkn);
            AddKeyword(Keyword.DEFAULT_TKN_STR, Token.defaultTkn);
            AddKeyword(Keyword.DESCEND_TKN_STR, Token.descendTkn);
            // The key is "DIALOG", taken from VARLIST_PHOLDER_TKN_STR, and it maps to
            // varListPHolderTkn.
            AddKeyword(Keyword.VARLIST_PHOLDER_TKN_STR, Token.varListPHolderTkn);
            AddKeyword(Keyword.DLLCALL_TKN_STR, Token.dllcallTkn);
            AddKeyword(Keyword.ELSE_TKN_STR, Token.elseTkn);
            AddKeyword(Keyword.ELSEIF_TKN_STR, Token.elseIfTkn);
            AddKeyword(Keyword.END_TKN_STR, Token.endTkn);
            AddKeyword(Keyword.ENDCLAUSES_TKN_STR, Token.endClausesTkn);
            AddKeyword(Keyword.ENDIF_TKN_STR, Token.endIfTkn);
            AddKeyword(Keyword.ENDINSERT_TKN_STR, Token.endInsertTkn);
            AddKeyword(Keyword.ENDREPEAT_TKN_STR, Token.endRepeatTkn);
            AddKeyword(Keyword.ENDSPAN_TKN_STR, Token.endSpanTkn);
            AddKeyword(Keyword.ENDWHILE_TKN_STR, Token.endWhileTkn);
            AddKeyword(Keyword.ERASE_TKN_STR, Token.eraseTkn);
            AddKeyword(Keyword.EXEC_TKN_STR, Token.execTkn);
            AddKeyword(Keyword.EXPOSE_TKN_STR, Token.exposeTkn);
            AddKeyword(Keyword.EXPRESSION_PH_TKN_STR, Token.expressionPHolderTkn);
            AddKeyword(Keyword.FALSE_TKN_STR, Token.falseTkn);
            AddKeyword(Keyword.FEB_TKN_STR, Token.febTkn);
            AddKeyword(Keyword.FILTER_TKN_STR, Token.filterTkn);
            AddKeyword(Keyword.FIRST_TKN_STR, Token.firstTkn);
            AddKeyword(Keyword.FOOTER_TKN_STR, Token.footerTkn);
            AddKeyword(Keyword.FORMAT_TKN_STR, Token.formatTkn);
            AddKeyword(Keyword.FROM_TKN_STR, Token.fromTkn);
            AddKeyword(Keyword.GRAY_TKN_STR, Token.grayTkn);
            AddKeyword(Keyword.HEADER_TKN_STR, Token.headerTkn);
            AddKeyword(Keyword.HIDE_TKN_STR, Token.hideTkn);
            AddKeyword(Keyword.IF_TKN_STR, Token.ifTkn);
            AddKeyword(Keyword.IMAGE_TKN_STR, Token.imageTkn);
            AddKeyword(Keyword.INCREMENT_TKN_STR, Token.incrementTkn);
            AddKeyword(Keyword.INIKEY_TKN_STR, Token.iniKeyTkn);
            AddKeyword(Keyword.INSERT_TKN_STR, Token.insertTkn);
            // INTEGER maps to the function token integerFuncTkn rather than integerTkn, which is
            // reserved for integer literals.
            AddKeyword(Keyword.INTEGER_TKN_STR, Token.integerFuncTkn);
            AddKeyword(Keyword.JAN_TKN_STR, Token.janTkn);
            AddKeyword(Keyword.JUL_TKN_STR, Token.julTkn);
            AddKeyword(Keyword.JUN_TKN_STR, Token.junTkn);
            AddKeyword(Keyword.KEEP_TKN_STR, Token.keepTkn);
            AddKeyword(Keyword.LANGUAGE_TKN_STR, Token.languageTkn);
            AddKeyword(Keyword.LAST_TKN_STR, Token.lastTkn);
            AddKeyword(Keyword.LENGTH_TKN_STR, Token.lengthTkn);
            AddKeyword(Keyword.LIMIT_TKN_STR, Token.limitTkn);
            AddKeyword(Keyword.MAR_TKN_STR, Token.marTkn);
            AddKeyword(Keyword.MAX_TKN_STR, Token.maxTkn);
            AddKeyword(Keyword.MAY_TKN_STR, Token.mayTkn);
            AddKeyword(Keyword.MID_TKN_STR, Token.midTkn);
            AddKeyword(Keyword.MIN_TKN_STR, Token.minTkn);
            AddKeyword(Keyword.MONTH_TKN_STR, Token.monthsTkn);                 //MONTH of DATE is deprecated but we'll leave it as an alias for MONTH so existing templates still work as expected.  
            AddKeyword(Keyword.MONTH_OF_TKN_STR, Token.monthOfTkn);
            // With the MONTH entry above, two keys now resolve to monthsTkn.
            AddKeyword(Keyword.MONTHS_TKN_STR, Token.monthsTkn);
            AddKeyword(Keyword.MONTHS_FROM_TKN_STR, Token.monthsFromTkn);
            AddKeyword(Keyword.MC_PHOLDER_TKN_STR, Token.multChoicePHolderTkn);
            AddKeyword(Keyword.MC_VAR_PH_TKN_STR, Token.multChoiceVarPHolderTkn);
            AddKeyword(Keyword.MY_TKN_STR, Token.myTkn);
            AddKeyword(Keyword.NEXT_TKN_STR, Token.nextTkn);
            // A second key for falseTkn. GetTokenString(Token.falseTkn) returns whichever of
            // "FALSE" and "NO" the dictionary enumeration reaches first.
            AddKeyword(Keyword.NO_TKN_STR, Token.falseTkn);
            AddKeyword(Keyword.NONE_TKN_STR, Token.noneTkn);
            AddKeyword(Keyword.NOT_TKN_STR, Token.notTkn);
            AddKeyword(Keyword.NOV_TKN_STR, Token.novTkn);
            AddKeyword(Keyword.NUMBER_PHOLDER_TKN_STR, Token.numberPHolderTkn);
            AddKeyword(Keyword.NUMBER_VAR_PH_TKN_STR, Token.numberVarPHolderTkn);
            AddKeyword(Keyword.OCT_TKN_STR, Token.octTkn);
            AddKeyword(Keyword.OMIT_TKN_STR, Token.omitTkn);
            AddKeyword(Keyword.OR_TKN_STR, Token.orTkn); // binary operator
            AddKeyword(Keyword.OTHER_TKN_STR, Token.otherTkn);
            AddKeyword(Keyword.PERS_INFO_PH_TKN_STR, Token.personalInfoPHolderTkn);
            AddKeyword(Keyword.PLAY_TKN_STR, Token.playTkn);
            // Registering PN1 through PN9 is what marks the digits 1 to 9 as keyword characters.
            AddKeyword(Keyword.PARA_NUM_1_STR, Token.paraNum1Tkn);
            AddKeyword(Keyword.PARA_NUM_2_STR, Token.paraNum2Tkn);
            AddKeyword(Keyword.PARA_NUM_3_STR, Token.paraNum3Tkn);
            AddKeyword(Keyword.PARA_NUM_4_STR, Token.paraNum4Tkn);
            AddKeyword(Keyword.PARA_NUM_5_STR, Token.paraNum5Tkn);
            AddKeyword(Keyword.PARA_NUM_6_STR, Token.paraNum6Tkn);
            AddKeyword(Keyword.PARA_NUM_7_STR, Token.paraNum7Tkn);
            AddKeyword(Keyword.PARA_NUM_8_STR, Token.paraNum8Tkn);
            AddKeyword(Keyword.PARA_NUM_9_STR, Token.paraNum9Tkn);

            AddKeyword(Keyword.POSITION_TKN_STR, Token.positionTkn);
            AddKeyword(Keyword.POWER_TKN_STR, Token.powerTkn);
            AddKeyword(Keyword.EXP_TKN_STR, Token.expTkn);
            AddKeyword(Keyword.LN_TKN_STR, Token.lnTkn);
            AddKeyword(Keyword.LOG_TKN_STR, Token.logTkn);
            AddKeyword(Keyword.SQRT_TKN_STR, Token.sqrtTkn);

            AddKeyword(Keyword.FLOOR_TKN_STR, Token.floorTkn);
            AddKeyword(Keyword.CEILING_TKN_STR, Token.ceilingTkn);

            // These two keys are single characters above 255, so this pair of registrations is the
            // only one that leaves s_isKeywordChar unchanged.
            AddKeyword(Keyword.PI_TKN_STR, Token.piTkn);
            AddKeyword(Keyword.TAU_TKN_STR, Token.tauTkn);

            AddKeyword(Keyword.FUTURE_VALUE_TKN_STR, Token.futureValueTkn);
            AddKeyword(Keyword.PRESENT_VALUE_TKN_STR, Token.presentValueTkn);
            AddKeyword(Keyword.RATE_TKN_STR, Token.rateTkn);
            AddKeyword(Keyword.TERM_TKN_STR, Token.termTkn);
            AddKeyword(Keyword.PAYMENT_TKN_STR, Token.paymentTkn);

            // QUIT maps to endOfSrcTkn, so looking up this word yields the same token as reaching
            // the end of the source text.
            AddKeyword(Keyword.QUIT_TKN_STR, Token.endOfSrcTkn);
            AddKeyword(Keyword.REMAINDER_TKN_STR, Token.remainderTkn);
            AddKeyword(Keyword.REPEAT_TKN_STR, Token.repeatTkn);
            AddKeyword(Keyword.REPLACE_TKN_STR, Token.replaceTkn);
            AddKeyword(Keyword.REQUIRE_TKN_STR, Token.requireTkn);
            AddKeyword(Keyword.RESTART_TKN_STR, Token.restartTkn);
            AddKeyword(Keyword.RESULT_TKN_STR, Token.resultTkn);
            AddKeyword(Keyword.ERRORTEXT_TKN_STR, Token.errorTextTkn);
            AddKeyword(Keyword.ROUND_TKN_STR, Token.roundTkn);
            AddKeyword(Keyword.SELECTION_TKN_STR, Token.selectionTkn);
            AddKeyword(Keyword.SEP_TKN_STR, Token.sepTkn);
            AddKeyword(Keyword.SET_TKN_STR, Token.setTkn);
            AddKeyword(Keyword.SHOW_TKN_STR, Token.showTkn);
            AddKeyword(Keyword.SPACE_TKN_STR, Token.spaceTkn);
            AddKeyword(Keyword.SPAN_TKN_STR, Token.spanTkn);

            // Spellcheck attributes
            AddKeyword(Keyword.SPELLCHECKMULTI_TKN_STR, Token.spellcheckMultiTkn);
            AddKeyword(Keyword.SPELLCHECKSINGLE_TKN_STR, Token.spellcheckSingleTkn);

            AddKeyword(Keyword.STEP_TKN_STR, Token.stepTkn);
            AddKeyword(Keyword.STRIP_TKN_STR, Token.stripTkn);
            AddKeyword(Keyword.TRIM_TKN_STR, Token.trimTkn);
            AddKeyword(Keyword.SUM_TKN_STR, Token.sumTkn);
            AddKeyword(Keyword.TEMPLATE_TKN_STR, Token.templateTkn);
            AddKeyword(Keyword.TEXT_PHOLDER_TKN_STR, Token.textPHolderTkn);
            AddKeyword(Keyword.TEXT_VAR_PH_TKN_STR, Token.textVarPHolderTkn);
            AddKeyword(Keyword.TO_TKN_STR, Token.toTkn);
            AddKeyword(Keyword.TODAY_TKN_STR, Token.todayTkn);
            AddKeyword(Keyword.TRUE_TKN_STR, Token.trueTkn);
            AddKeyword(Keyword.TF_PHOLDER_TKN_STR, Token.trueFalsePHolderTkn);
            AddKeyword(Keyword.TF_VAR_PH_TKN_STR, Token.trueFalseVarPHolderTkn);
            AddKeyword(Keyword.TRUNCATE_TKN_STR, Token.truncateTkn);
            AddKeyword(Keyword.UNANSWERED_TKN_STR, Token.unansweredTkn);
            AddKeyword(Keyword.UNGRAY_TKN_STR, Token.ungrayTkn);
            AddKeyword(Keyword.UNION_TKN_STR, Token.unionTkn);
            AddKeyword(Keyword.UNOMIT_TKN_STR, Token.unomitTkn);
            AddKeyword(Keyword.VALUE_TKN_STR, Token.valueTkn);
            AddKeyword(Keyword.VAR_PHOLDER_TKN_STR, Token.varPHolderTkn);
            AddKeyword(Keyword.WHILE_TKN_STR, Token.whileTkn);
            // YEAR and YEARS below both map to yearsTkn, following the DAY and MONTH pattern.
            AddKeyword(Keyword.YEAR_TKN_STR, Token.yearsTkn);
            AddKeyword(Keyword.YEAR_OF_TKN_STR, Token.yearOfTkn);
            AddKeyword(Keyword.YEARS_TKN_STR, Token.yearsTkn);
            AddKeyword(Keyword.YEARS_FROM_TKN_STR, Token.yearsFromTkn);
            // A second key for trueTkn, alongside TRUE. The same enumeration-order rule as NO
            // applies to GetTokenString.
            AddKeyword(Keyword.YES_TKN_STR, Token.trueTkn);
            AddKeyword(Keyword.ZERO_TKN_STR, Token.zeroTkn);

            //--- formatting keywords: ---
            AddKeyword(Keyword.PUNCT_BEGIN_DOT_CMD_TKN_STR, Token.punctBeginDotCmdTkn);
            // Dot-command keys add '.' and their lower-case letters to the character table.
            // Letters found in no command, such as 'd', 'j', 'k', 'v' and 'y', stay unmarked, so
            // IsKeywordChar('d') returns false.
            AddKeyword(Keyword.PUNCT_END_DOT_CMD_TKN_STR, Token.punctEndDotCmdTkn);

            AddKeyword(Keyword.ALL_CAPS_BEGIN_DOT_CMD_TKN_STR, Token.allCapsBeginDotCmdTkn);
            AddKeyword(Keyword.ALL_CAPS_END_DOT_CMD_TKN_STR, Token.allCapsEndDotCmdTkn);

            AddKeyword(Keyword.BOLD_BEGIN_DOT_CMD_TKN_STR, Token.boldBeginDotCmdTkn);
            AddKeyword(Keyword.BOLD_END_DOT_CMD_TKN_STR, Token.boldEndDotCmdTkn);

            AddKeyword(Keyword.FONT_BEGIN_DOT_CMD_TKN_STR, Token.fontBeginDotCmdTkn);
            AddKeyword(Keyword.FONT_END_DOT_CMD_TKN_STR, Token.fontEndDotCmdTkn);

            AddKeyword(Keyword.HIDDEN_BEGIN_DOT_CMD_TKN_STR, Token.hiddenBeginDotCmdTkn);
            AddKeyword(Keyword.HIDDEN_END_DOT_CMD_TKN_STR, Token.hiddenEndDotCmdTkn);

            // The image command is registered without an end counterpart.
            AddKeyword(Keyword.IMAGE_DOT_CMD_TKN_STR, Token.imageDotCmdTkn);

            AddKeyword(Keyword.ITALICS_BEGIN_DOT_CMD_TKN_STR, Token.italicsBeginDotCmdTkn);
            AddKeyword(Keyword.ITALICS_END_DOT_CMD_TKN_STR, Token.italicsEndDotCmdTkn);

            AddKeyword(Keyword.SMALL_CAPS_BEGIN_DOT_CMD_TKN_STR, Token.smallCapsBeginDotCmdTkn);
            AddKeyword(Keyword.SMALL_CAPS_END_DOT_CMD_TKN_STR, Token.smallCapsEndDotCmdTkn);

            AddKeyword(Keyword.UNDERLINE_BEGIN_DOT_CMD_TKN_STR, Token.underlineBeginDotCmdTkn);
            AddKeyword(Keyword.UNDERLINE_END_DOT_CMD_TKN_STR, Token.underlineEndDotCmdTkn);

            AddKeyword(Keyword.WEBLINK_BEGIN_DOT_CMD_TKN_STR, Token.webLinkBeginDotCmdTkn);
            AddKeyword(Keyword.WEBLINK_END_DOT_CMD_TKN_STR, Token.webLinkEndDotCmdTkn);

            AddKeyword(Keyword.STRIKE_BEGIN_DOT_CMD_TKN_STR, Token.strikeBeginDotCmdTkn);
            AddKeyword(Keyword.STRIKE_END_DOT_CMD_TKN_STR, Token.strikeEndDotCmdTkn);

            AddKeyword(Keyword.FONT_SIZE_BEGIN_DOT_CMD_TKN_STR, Token.fontSizeBeginDotCmdTkn);
            AddKeyword(Keyword.FONT_SIZE_END_DOT_CMD_TKN_STR, Token.fontSizeEndDotCmdTkn);

            // ".c" has no ".ce" partner, while the lead-cap and title-cap commands that follow
            // come in begin/end pairs.
            AddKeyword(Keyword.FIRST_CAP_DOT_CMD_TKN_STR, Token.firstCapDotCmdTkn);
            AddKeyword(Keyword.LEAD_CAP_BEGIN_DOT_CMD_TKN_STR, Token.leadCapBeginDotCmdTkn);
            AddKeyword(Keyword.LEAD_CAP_END_DOT_CMD_TKN_STR, Token.leadCapEndDotCmdTkn);
            AddKeyword(Keyword.TITLE_CAP_BEGIN_DOT_CMD_TKN_STR, Token.titleCapBeginDotCmdTkn);
            AddKeyword(Keyword.TITLE_CAP_END_DOT_CMD_TKN_STR, Token.titleCapEndDotCmdTkn);

            AddKeyword(Keyword.LEFT_APOSTROPHE_DOT_CMD_TKN_STR, Token.leftApostropheDotCmdTkn);
            AddKeyword(Keyword.RIGHT_APOSTROPHE_DOT_CMD_TKN_STR, Token.rightApostropheDotCmdTkn);

            AddKeyword(Keyword.LEFT_QUOTE_DOT_CMD_TKN_STR, Token.leftQuoteDotCmdTkn);
            AddKeyword(Keyword.RIGHT_QUOTE_DOT_CMD_TKN_STR, Token.rightQuoteDotCmdTkn);

            AddKeyword(Keyword.LINE_BREAK_DOT_CMD_TKN_STR, Token.lineBreakDotCmdTkn);
            AddKeyword(Keyword.NON_BREAK_HYPHEN_DOT_CMD_TKN_STR, Token.nonBreakHyphenDotCmdTkn);
            AddKeyword(Keyword.NON_BREAK_SPACE_DOT_CMD_TKN_STR, Token.nonBreakSpaceDotCmdTkn);
            AddKeyword(Keyword.PAGE_BREAK_DOT_CMD_TKN_STR, Token.pageBreakDotCmdTkn);
            AddKeyword(Keyword.OPTIONAL_HYPHEN_DOT_CMD_TKN_STR, Token.optionalHyphenDotCmdTkn);
            AddKeyword(Keyword.PARAGRAPH_CHAR_DOT_CMD_TKN_STR, Token.paragraphCharDotCmdTkn);
            AddKeyword(Keyword.PARAGRAPH_MARK_DOT_CMD_TKN_STR, Token.paragraphMarkDotCmdTkn);
            AddKeyword(Keyword.SECTION_CHAR_DOT_CMD_TKN_STR, Token.sectionCharDotCmdTkn);
            AddKeyword(Keyword.TAB_CHAR_DOT_CMD_TKN_STR, Token.tabCharDotCmdTkn);

            // ".an", ".mp" and ".mr" are the last keys added. After this line, both tables are
            // final for the life of the process.
            AddKeyword(Keyword.AN_DOT_CMD_TKN_STR, Token.anDotCmdTkn);
            AddKeyword(Keyword.MERGE_PARAGRAPH_DOT_CMD_TKN_STR, Token.mergeParagraphDotCmdTkn);
            AddKeyword(Keyword.MERGE_PARAGRAPH_REVERSE_DOT_CMD_TKN_STR, Token.mergeParagraphReverseDotCmdTkn);
        }

        /// <summary>
        /// Returns the token registered under exactly matchText, or unknownTkn when there is none.
        /// For example, "IF" gives ifTkn, "if" gives unknownTkn, "END IF" gives endIfTkn, and "END
        /// IF" with two spaces gives unknownTkn. Dictionary.TryGetValue throws
        /// ArgumentNullException for a null key, so callers must pass a string.
        /// </summary>
        public static Token LookupKeyword(string matchText)
        {
            // EvmeDex keywords are case-sensitive, so caller should call ToUpper() or ToLower()
            // on string before calling this method if they do not want to match case

            Token token;
            // TryGetValue does one hash lookup and reports a miss through its return value, so an
            // unregistered word returns unknownTkn instead of throwing KeyNotFoundException as the
            // indexer would.
            if(!s_keywords.TryGetValue(matchText, out token))
                return Token.unknownTkn;

            return token;
        }

        /// <summary>
        /// Answers whether a character occurs in any registered keyword. For example, 'A' is true,
        /// '.' is true from the dot commands, ' ' is true from the multi-word keys, '0' and 'd' are
        /// false, and π is true through CH_PI.
        /// </summary>
        public static bool IsKeywordChar(char ch)
        {
            // Characters below 256 come from the table AddKeyword filled. Every other character is
            // false except π and τ, whose keys AddKeyword could not record. For example, ⟦ returns
            // false.
            if (ch < 256)
                return s_isKeywordChar[ch];
            else
                return ((ch == Keyword.CH_PI) || (ch == Keyword.CH_TAU));
        }

        /// <summary>
        /// Gives a readable name for any token, used for display and diagnostics. It does not read
        /// the dictionary, so its result does not depend on registration, and a token such as
        /// literalPHolderTkn has a name here even though it has no keyword text.
        /// </summary>
        public static string GetTokenName(Token token)
        {
            // Each case returns the enum member's own name, with one exception: firstLanguageTkn
            // is reported as "araTkn", matching the ARA keyword it is stored under.
            switch (token)
            {
                // Special tokens
                case Token.noTkn:
                    return "noTkn"; // start state for tokenizer
                case Token.endOfSrcTkn:
                    return "endOfSrcTkn"; // end of source text reached
                case Token.errTkn:
                    return "errTkn"; // new "unknown" token; used internally
                case Token.unknownTkn:
                    return "unknownTkn"; // else this is unknown token
                // Tokens that may appear internally, but that the tokenizer does not directly produce
                case Token.varTkn:
                    return "varTkn"; // constant tkn used internally to represent tkn found inside variable
                case Token.identTkn:
                    return "identTkn"; // constant tkn used internally for identifiers
                case Token.textTkn:
                    return "textTkn"; // constant tkn used internally to represent tkn found inside text
                // constant tokens
                case Token.integerTkn:
                    return "integerTkn"; // encountered integer literal
                case Token.decimalTkn:
                    return "decimalTkn"; // encountered decimal literal
                // There is one name per token, so text read as YES or TRUE both print as
                // "trueTkn", and NO or FALSE both print as "falseTkn".
                case Token.trueTkn:
                    return "trueTkn";
                case Token.falseTkn:
                    return "falseTkn";
                // unary operators
                case Token.notTkn:
                    return "notTkn"; // unary->boolean
                // binary operators
                case Token.dollarTkn:
                    return "dollarTkn"; // currency
                case Token.percentTkn:
                    return "percentTkn"; // percentage
                // daysTkn is also the token for DAY, so this name cannot show which spelling was
                // read. The same holds for monthsTkn and yearsTkn.
                case Token.daysTkn:
                    return "daysTkn"; // unit of time
                case Token.monthsTkn:
                    return "monthsTkn"; // unit of time
                case Token.yearsTkn:
                    return "yearsTkn"; // unit of time
                case Token.plusTkn:
                    return "plusTkn";
                case Token.minusTkn:
                    return "minusTkn";
                case Token.multiplyTkn:
                    return "multiplyTkn";
                case Token.divideTkn:
                    return "divideTkn";
                case Token.andTkn:
                    return "andTkn";
                case Token.orTkn:
                    return "orTkn";
                case Token.lessThanTkn:
                    return "lessThanTkn";
                case Token.lessThanEquTkn:
                    return "lessThanEquTkn";
                case Token.greaterThanTkn:
                    return "greaterThanTkn";
                case Token.greaterThanEquTkn:
                    return "greaterThanEquTkn";
                case Token.equalTkn:
                    return "equalTkn";
                case Token.notEqualTkn:
                    return "notEqualTkn";
                // The string-matching operators are named here next to the comparison tokens.
                // Their texts come from the keyword table in GetTokenString.
                case Token.containsTkn:
                    return "containsTkn";
                case Token.startsWithTkn:
                    return "startsWithTkn";
                case Token.endsWithTkn:
                    return "endsWithTkn";
                // keywords
                case Token.leftParenTkn:
                    // The parentheses have names here, and their symbols come from the fallback
                    // switch in GetTokenString rather than from the dictionary.
                    return "leftParenTkn";
                case Token.rightParenTkn:
                    return "rightParenTkn";
                // months
                case Token.janTkn:
                    return "janTkn";
                case Token.febTkn:
                    return "febTkn";
                case Token.marTkn:
                    return "marTkn";
                case Token.aprTkn:
                    return "aprTkn";
                case Token.mayTkn:
                    return "mayTkn";
                case Token.junTkn:
                    return "junTkn";
                case Token.julTkn:
                    return "julTkn";
                case Token.augTkn:
                    return "augTkn";
                case Token.sepTkn:
                    return "sepTkn";
                case Token.octTkn:
                    return "octTkn";
                case Token.novTkn:
                    return "novTkn";
                case Token.decTkn:
                    return "decTkn";
                // Placeholders
                case Token.datePHolderTkn:
                    // Placeholder tokens each have a distinct name, so the plain and _VAR forms
                    // stay distinguishable in output.
                    return "datePHolderTkn";
                case Token.numberPHolderTkn:
                    return "numberPHolderTkn";
                case Token.textPHolderTkn:
                    return "textPHolderTkn";
                case Token.multChoicePHolderTkn:
                    return "multChoicePHolderTkn";
                case Token.trueFalsePHolderTkn:
                    return "trueFalsePHolderTkn";
                case Token.varPHolderTkn:
                    return "varPHolderTkn";
                case Token.dateVarPHolderTkn:
                    return "dateVarPHolderTkn";
                case Token.numberVarPHolderTkn:
                    return "numberVarPHolderTkn";
                case Token.textVarPHolderTkn:
                    return "textVarPHolderTkn";
                case Token.multChoiceVarPHolderTkn:
                    return "multChoiceVarPHolderTkn";
                case Token.trueFalseVarPHolderTkn:
                    return "trueFalseVarPHolderTkn";
                case Token.computedVarPHolderTkn:
                    return "computedVarPHolderTkn";
                case Token.personalInfoPHolderTkn:
                    return "personalInfoPHolderTkn";
                case Token.varListPHolderTkn:
                    return "varListPHolderTkn";
                case Token.expressionPHolderTkn:
                    return "expressionPHolderTkn";
                // literalPHolderTkn has no entry in the dictionary and no symbol case, so
                // GetTokenString returns an empty string for it.
                case Token.literalPHolderTkn:
                    return "literalPHolderTkn";
                // logical operator tokens
                case Token.ifTkn:
                    return "ifTkn";
                case Token.elseIfTkn:
                    return "elseIfTkn";
                case Token.elseTkn:
                    return "elseTkn";
                case Token.endTkn:
                    return "endTkn";
                case Token.endIfTkn:
                    return "endIfTkn";
                case Token.repeatTkn:
                    return "repeatTkn";
                case Token.limitTkn:
                    return "limitTkn";
                case Token.ascendTkn:
                    return "ascendTkn";
                case Token.descendTkn:
                    return "descendTkn";
                case Token.filterTkn:
                    return "filterTkn";
                case Token.nextTkn:
                    return "nextTkn";
                case Token.endRepeatTkn:
                    return "endRepeatTkn";
                case Token.insertTkn:
                    return "insertTkn";
                case Token.endInsertTkn:
                    return "endInsertTkn";
                // miscellaneous keywords
                case Token.askTkn:
                    return "askTkn";
                case Token.listTkn:
                    return "listTkn";
                // selectTkn is not the token for SELECTION, which is selectionTkn further down. No
                // keyword maps to selectTkn, so GetTokenString returns an empty string for it.
                case Token.selectTkn:
                    return "selectTkn";
                case Token.fromTkn:
                    return "fromTkn";
                case Token.alwaysTkn:
                    return "alwaysTkn";
                case Token.playTkn:
                    return "playTkn";
                case Token.execTkn:
                    return "execTkn";
                case Token.stepTkn:
                    return "stepTkn";
                case Token.hideTkn:
                    return "hideTkn";
                case Token.showTkn:
                    return "showTkn";
                case Token.grayTkn:
                    return "grayTkn";
                case Token.ungrayTkn:
                    return "ungrayTkn";
                case Token.requireTkn:
                    return "requireTkn";
                case Token.concealTkn:
                    return "concealTkn";
                case Token.omitTkn:
                    return "omitTkn";
                case Token.unomitTkn:
                    return "unomitTkn";
                case Token.exposeTkn:
                    return "exposeTkn";
                case Token.assembleTkn:
                    return "assembleTkn";
                case Token.beginClausesTkn:
                    return "beginClausesTkn";
                case Token.endClausesTkn:
                    return "endClausesTkn";
                case Token.spellcheckSingleTkn:
                    return "spellcheckSingleTkn";
                case Token.spellcheckMultiTkn:
                    return "spellcheckMultiTkn";
                case Token.whileTkn:
                    return "whileTkn";
                case Token.endWhileTkn:
                    return "endWhileTkn";
                case Token.incrementTkn:
                    return "incrementTkn";
                case Token.decrementTkn:
                    return "decrementTkn";
                case Token.spanTkn:
                    return "spanTkn";
                case Token.endSpanTkn:
                    return "endSpanTkn";
                case Token.eraseTkn:
                    return "eraseTkn";
                case Token.templateTkn:
                    return "templateTkn";
                // miscellaneous tokens
                case Token.commaTkn:
                    return "commaTkn";
                case Token.colonTkn:
                    return "colonTkn";
                case Token.periodTkn:
                    return "periodTkn";
                case Token.leftSqrBrktTkn:
                    return "leftSqrBrktTkn";
                case Token.rightSqrBrktTkn:
                    return "rightSqrBrktTkn";
                case Token.leftBraceTkn:
                    return "leftBraceTkn";
                case Token.rightBraceTkn:
                    return "rightBraceTkn";
                case Token.commentTkn:
                    return "commentTkn";
                // new miscellaneous keywords
                case Token.myTkn:
                    return "myTkn";
                case Token.noneTkn:
                    return "noneTkn";
                // tableTkn is named here, but no keyword in the table maps to it, so
                // GetTokenString gives an empty string for tableTkn.
                case Token.tableTkn:
                    return "tableTkn";
                case Token.unansweredTkn:
                    return "unansweredTkn";
                case Token.allTkn:
                    return "allTkn";
                case Token.defaultTkn:
                    return "defaultTkn";
                case Token.restartTkn:
                    return "restartTkn";
                case Token.debugTkn:
                    return "debugTkn";
                case Token.keepTkn:
                    return "keepTkn";
                case Token.headerTkn:
                    return "headerTkn";
                case Token.footerTkn:
                    return "footerTkn";
                case Token.semiColonTkn:
                    return "semiColonTkn";
                case Token.questionMarkTkn:
                    return "questionMarkTkn";
                case Token.imageTkn:
                    return "imageTkn";
                case Token.languageTkn:
                    return "languageTkn";
                // language keywords 
                case Token.firstLanguageTkn:
                    // The string reported here follows the language code, not the enum member name
                    // firstLanguageTkn.
                    return "araTkn";
                case Token.areTkn:
                    return "areTkn";
                case Token.belTkn:
                    return "belTkn";
                case Token.chsTkn:
                    return "chsTkn";
                case Token.csyTkn:
                    return "csyTkn";
                case Token.danTkn:
                    return "danTkn";
                case Token.deaTkn:
                    return "deaTkn";
                case Token.desTkn:
                    return "desTkn";
                case Token.deuTkn:
                    return "deuTkn";
                case Token.engTkn:
                    return "engTkn";
                case Token.esnTkn:
                    return "esnTkn";
                case Token.etiTkn:
                    return "etiTkn";
                case Token.fraTkn:
                    return "fraTkn";
                case Token.itaTkn:
                    return "itaTkn";
                case Token.jpnTkn:
                    return "jpnTkn";
                case Token.lthTkn:
                    return "lthTkn";
                case Token.lviTkn:
                    return "lviTkn";
                case Token.nldTkn:
                    return "nldTkn";
                case Token.norTkn:
                    return "norTkn";
                case Token.plkTkn:
                    return "plkTkn";
                case Token.ptbTkn:
                    return "ptbTkn";
                case Token.rusTkn:
                    return "rusTkn";
                case Token.sveTkn:
                    return "sveTkn";
                case Token.thaTkn:
                    return "thaTkn";
                case Token.zhhTkn:
                    return "zhhTkn";
                // miscellaneous keywords
                case Token.absValueTkn:
                    return "absValueTkn";
                case Token.ageTkn:
                    return "ageTkn";
                case Token.answeredTkn:
                    return "answeredTkn";
                case Token.answerFileTkn:
                    return "answerFileTkn";
                case Token.countTkn:
                    return "countTkn";
                case Token.counterTkn:
                    return "counterTkn";
                case Token.dateOfTkn:
                    return "dateOfTkn";
                case Token.dayOfTkn:
                    return "dayOfTkn";
                case Token.dayOfWeekTkn:
                    return "dayOfWeekTkn";
                case Token.daysFromTkn:
                    return "daysFromTkn";
                case Token.firstTkn:
                    return "firstTkn";
                case Token.formatTkn:
                    return "formatTkn";
                case Token.iniKeyTkn:
                    return "iniKeyTkn";
                case Token.lastTkn:
                    return "lastTkn";
                case Token.lengthTkn:
                    return "lengthTkn";
                case Token.maxTkn:
                    return "maxTkn";
                case Token.midTkn:
                    return "midTkn";
                case Token.minTkn:
                    return "minTkn";
                case Token.monthOfTkn:
                    return "monthOfTkn";
                case Token.monthsFromTkn:
                    return "monthsFromTkn";
                case Token.otherTkn:
                    return "otherTkn";
                case Token.powerTkn:
                    return "powerTkn";
                case Token.paraNum1Tkn:
                    return "paraNum1Tkn";
                case Token.paraNum2Tkn:
                    return "paraNum2Tkn";
                case Token.paraNum3Tkn:
                    return "paraNum3Tkn";
                case Token.paraNum4Tkn:
                    return "paraNum4Tkn";
                case Token.paraNum5Tkn:
                    return "paraNum5Tkn";
                case Token.paraNum6Tkn:
                    return "paraNum6Tkn";
                case Token.paraNum7Tkn:
                    return "paraNum7Tkn";
                case Token.paraNum8Tkn:
                    return "paraNum8Tkn";
                case Token.paraNum9Tkn:
                    return "paraNum9Tkn";
                case Token.roundTkn:
                    return "roundTkn";
                case Token.todayTkn:
                    return "todayTkn";
                case Token.truncateTkn:
                    return "truncateTkn";
                case Token.yearOfTkn:
                    return "yearOfTkn";
                case Token.yearsFromTkn:
                    return "yearsFromTkn";
                case Token.zeroTkn:
                    return "zeroTkn";
                case Token.addTkn:
                    return "addTkn";
                case Token.clearTkn:
                    return "clearTkn";
                case Token.sumTkn:
                    return "sumTkn";
                case Token.setTkn:
                    return "setTkn";
                case Token.toTkn:
                    return "toTkn";
                case Token.resultTkn:
                    return "resultTkn";
                case Token.errorTextTkn:
                    return "errorTextTkn";
                case Token.remainderTkn:
                    return "remainderTkn";
                case Token.positionTkn:
                    return "positionTkn";
                case Token.integerFuncTkn:
                    return "integerFuncTkn";
                case Token.dllcallTkn:
                    return "dllcallTkn";
                case Token.replaceTkn:
                    return "replaceTkn";
                case Token.spaceTkn:
                    return "spaceTkn";
                case Token.stripTkn:
                    return "stripTkn";
                case Token.valueTkn:
                    return "valueTkn";
                case Token.answerFileNameTkn:
                    return "answerFileNameTkn";
                case Token.selectionTkn:
                    return "selectionTkn";
                case Token.unionTkn:
                    return "unionTkn";
                // Math Functions
                case Token.expTkn:
                    return "expTkn";
                case Token.lnTkn:
                    return "lnTkn";
                case Token.logTkn:
                    return "logTkn";
                case Token.sqrtTkn:
                    return "sqrtTkn";
                // Rounding Functions
                case Token.floorTkn:
                    return "floorTkn";
                case Token.ceilingTkn:
                    return "ceilingTkn";
                // Variables
                case Token.piTkn:
                    // piTkn and tauTkn keep ASCII names here, although their keyword texts are the
                    // single Greek letters.
                    return "piTkn";
                case Token.tauTkn:
                    return "tauTkn";
                // Calculation/Amortization Functions
                case Token.futureValueTkn:
                    return "futureValueTkn";
                case Token.presentValueTkn:
                    return "presentValueTkn";
                case Token.rateTkn:
                    return "rateTkn";
                case Token.termTkn:
                    return "termTkn";
                case Token.paymentTkn:
                    return "paymentTkn";

                case Token.trimTkn:
                    return "trimTkn";
                case Token.punctBeginDotCmdTkn:
                    return "punctBeginDotCmdTkn";
                case Token.punctEndDotCmdTkn:
                    return "punctEndDotCmdTkn";
                case Token.allCapsBeginDotCmdTkn:
                    return "allCapsBeginDotCmdTkn";
                case Token.allCapsEndDotCmdTkn:
                    return "allCapsEndDotCmdTkn";
                case Token.boldBeginDotCmdTkn:
                    return "boldBeginDotCmdTkn";
                case Token.boldEndDotCmdTkn:
                    return "boldEndDotCmdTkn";
                case Token.fontBeginDotCmdTkn:
                    return "fontBeginDotCmdTkn";
                case Token.fontEndDotCmdTkn:
                    return "fontEndDotCmdTkn";
                case Token.hiddenBeginDotCmdTkn:
                    return "hiddenBeginDotCmdTkn";
                case Token.hiddenEndDotCmdTkn:
                    return "hiddenEndDotCmdTkn";
                case Token.imageDotCmdTkn:
                    return "imageDotCmdTkn";
                case Token.italicsBeginDotCmdTkn:
                    return "italicsBeginDotCmdTkn";
                case Token.italicsEndDotCmdTkn:
                    return "italicsEndDotCmdTkn";
                case Token.smallCapsBeginDotCmdTkn:
                    return "smallCapsBeginDotCmdTkn";
                case Token.smallCapsEndDotCmdTkn:
                    return "smallCapsEndDotCmdTkn";
                case Token.underlineBeginDotCmdTkn:
                    return "underlineBeginDotCmdTkn";
                case Token.underlineEndDotCmdTkn:
                    return "underlineEndDotCmdTkn";
                case Token.webLinkBeginDotCmdTkn:
                    return "webLinkBeginDotCmdTkn";
                case Token.webLinkEndDotCmdTkn:
                    return "webLinkEndDotCmdTkn";
                case Token.strikeBeginDotCmdTkn:
                    return "strikeBeginDotCmdTkn";
                case Token.strikeEndDotCmdTkn:
                    return "strikeEndDotCmdTkn";
                case Token.fontSizeBeginDotCmdTkn:
                    return "fontSizeBeginDotCmdTkn";
                case Token.fontSizeEndDotCmdTkn:
                    return "fontSizeEndDotCmdTkn";
                case Token.firstCapDotCmdTkn:
                    return "firstCapDotCmdTkn";
                case Token.leadCapBeginDotCmdTkn:
                    return "leadCapBeginDotCmdTkn";
                case Token.leadCapEndDotCmdTkn:
                    return "leadCapEndDotCmdTkn";
                case Token.titleCapBeginDotCmdTkn:
                    return "titleCapBeginDotCmdTkn";
                case Token.titleCapEndDotCmdTkn:
                    return "titleCapEndDotCmdTkn";
                case Token.leftApostropheDotCmdTkn:
                    return "leftApostropheDotCmdTkn";
                case Token.rightApostropheDotCmdTkn:
                    return "rightApostropheDotCmdTkn";
                case Token.leftQuoteDotCmdTkn:
                    return "leftQuoteDotCmdTkn";
                case Token.rightQuoteDotCmdTkn:
                    return "rightQuoteDotCmdTkn";
                case Token.lineBreakDotCmdTkn:
                    return "lineBreakDotCmdTkn";
                case Token.nonBreakHyphenDotCmdTkn:
                    return "nonBreakHyphenDotCmdTkn";
                case Token.nonBreakSpaceDotCmdTkn:
                    return "nonBreakSpaceDotCmdTkn";
                case Token.pageBreakDotCmdTkn:
                    return "pageBreakDotCmdTkn";
                case Token.optionalHyphenDotCmdTkn:
                    return "optionalHyphenDotCmdTkn";
                case Token.paragraphCharDotCmdTkn:
                    return "paragraphCharDotCmdTkn";
                case Token.paragraphMarkDotCmdTkn:
                    return "paragraphMarkDotCmdTkn";
                case Token.sectionCharDotCmdTkn:
                    return "sectionCharDotCmdTkn";
                case Token.tabCharDotCmdTkn:
                    return "tabCharDotCmdTkn";
                case Token.anDotCmdTkn:
                    return "anDotCmdTkn";
                case Token.mergeParagraphDotCmdTkn:
                    return "mergeParagraphDotCmdTkn";
                case Token.mergeParagraphReverseDotCmdTkn:
                    return "mergeParagraphReverseDotCmdTkn";
                // Any token not listed above falls through to this fixed name rather than throwing
                // an exception.
                default:
                    return "undefinedTkn";
            }
        }

        /// <summary>
        /// Converts a token back to source text. It first searches the keyword dictionary entry by
        /// entry, then falls back to a fixed table of punctuation, and returns an empty string if
        /// neither has the token. The search visits entries until one matches, so cost grows with
        /// the keyword count. For aliases such as DAY and DAYS, the key returned is whichever the
        /// enumeration reaches first.
        /// </summary>
        public static string GetTokenString(Token token)
        {
            // First check our keyword lookup.
            foreach (var value in s_keywords)
            {
                // Compares entries by value, the reverse of LookupKeyword. For example,
                // Token.endOfSrcTkn finds the QUIT entry and returns "QUIT".
                if (value.Value == token)
                {
                    // Returns the first matching key. Later keys for the same token, such as a
                    // second alias, are never reached.
                    return value.Key;
                }
            }

            // This switch is reached only when no keyword maps to the token. These symbols are not
            // in s_keywords, because the constructor registers only word, placeholder and
            // dot-command keys.
            switch (token)
            {
                // Let's convert non-word symbols.
                case Token.dollarTkn:
                    return "$";
                case Token.percentTkn:
                    return "%";
                case Token.plusTkn:
                    return "+";
                case Token.minusTkn:
                    return "-";
                case Token.multiplyTkn:
                    return "*";
                case Token.divideTkn:
                    return "/";
                case Token.lessThanTkn:
                    return "<";
                case Token.lessThanEquTkn:
                    return "<=";
                case Token.greaterThanTkn:
                    return ">";
                case Token.greaterThanEquTkn:
                    return ">=";
                case Token.equalTkn:
                    return "=";
                case Token.notEqualTkn:
                    // Not-equal is written here as "!=".
                    return "!=";
                case Token.leftParenTkn:
                    return "(";
                case Token.rightParenTkn:
                    return ")";
                case Token.commaTkn:
                    return ",";
                case Token.colonTkn:
                    return ":";
                case Token.periodTkn:
                    return ".";
                case Token.leftSqrBrktTkn:
                    return "[";
                case Token.rightSqrBrktTkn:
                    return "]";
                case Token.leftBraceTkn:
                    return "{";
                case Token.rightBraceTkn:
                    return "}";
                // commentTkn is rendered as the two-character "//" marker.
                case Token.commentTkn:
                    return "//";
                case Token.semiColonTkn:
                    return ";";
                case Token.questionMarkTkn:
                    return "?";

                // Tokens with neither a keyword nor a symbol, such as integerTkn, decimalTkn,
                // identTkn, errTkn and unknownTkn, all give an empty string, so this result does
                // not tell them apart.
                default:
                    return string.Empty;
            }
        }
    }
}
