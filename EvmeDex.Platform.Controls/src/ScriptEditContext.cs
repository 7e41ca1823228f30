/*
 * Keeps the settings of one script editor and turns script text into colored token ranges. The
 * constructor copies the static default palette into this instance's 12-entry color array and
 * subscribes to the InvokeScriptValidation event, which is passed on as the ValidateScript event.
 * InitOptions reloads the font, colors, tab width and flags from the "Development" settings
 * through the Update methods, and each of those reports whether anything changed.
 * OnGetScriptTextAttributes runs the shared scanner over the text and classifies each token. It
 * maps each token's attribute to a color index and records the range with that index's current
 * color. GetParseItem builds an expression parse item only when a required result type was given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Mvvm;
using System.Windows.Media;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// A ScriptEditContext maintains the editor settings (font, tab width and syntax colors) for a
    /// script editor, classifies script tokens for syntax highlighting and raises script validation requests.
    /// </summary>

    [System.CLSCompliant(false)]
    public class ScriptEditContext : BindableBase, IScriptEditContext
    {
        /// <summary>
        /// Aggregator passed to the constructor; the constructor uses it to subscribe to
        /// InvokeScriptValidation.
        /// </summary>
        protected internal IEventAggregator EventAggregator { get; }

        /// <summary>
        /// Token returned by the InvokeScriptValidation subscription made in the constructor, kept
        /// so the subscription can be identified later.
        /// </summary>
        protected SubscriptionToken OnScriptValidationSubscriptionToken { get; }

        /// <summary>
        /// Order matters here: the context is null-checked before anything else. SetupContext then
        /// fills _gColors, which already exists because field initializers run before the
        /// constructor body. The validation subscription is made last.
        /// </summary>
        public ScriptEditContext(IEditorComponentContext context, IEventAggregator eventAggregator)
        {
            // A null context throws before any state is set up, because
            // ComponentRepositoryContext, Undo, Redo and GetParseItem all read through it.
            _context = context ?? throw new ArgumentNullException("context");

            // Copies the default palette into this instance's array, so colors are usable before
            // InitOptions or UpdateColorDefs runs.
            SetupContext();

            this.EventAggregator = eventAggregator;
            // From here on, every publish of InvokeScriptValidation raises ValidateScript on this
            // instance through OnInvokeScriptValidation.
            this.OnScriptValidationSubscriptionToken = EventAggregator.GetEvent<InvokeScriptValidation>().Subscribe(OnInvokeScriptValidation);
        }
        #region public bool UpdateColorDefs ()
        /// <summary>
        /// Returns a copy of the struct, so changing the result does not change the palette. The
        /// index must be 0..HH_COLOR_MAX-1 (0..11); any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal HHSYMBOLCLR GetColorDef(int colorIndex) => _gColors[colorIndex];

        #region public UpdateColorDefs Supporting
        /// <summary>
        /// Per-instance palette indexed by color index. It is filled from G_gDefColors, updated by
        /// UpdateColorDefs, and read when each token range is recorded.
        /// </summary>
        internal HHSYMBOLCLR[] _gColors = new HHSYMBOLCLR[HH_COLOR_MAX];
        #endregion
        #endregion

        /// <summary>
        /// Expression-editor constructor: it runs the main constructor first, then limits the item
        /// list to expressions and stores the required result type. That stored type is what makes
        /// GetParseItem return an ExpressionParseItem instead of null.
        /// </summary>
        public ScriptEditContext(IEditorComponentContext context, ValType resultValueType, IEventAggregator eventAggregator) : this(context, eventAggregator)
        {
            this.ScriptItemRestriction = ScriptEditorListRestriction.Expression;
            this._requiredValueType = resultValueType;
        }

        #region public UpdateFromRegistry Support

        /// <summary>
        /// Set by InitOptions from the "Script Seldom-Used Keywords" setting; its default there is
        /// true.
        /// </summary>
        private bool _bIncludeSeldomKeywords = false;
        #endregion

        /// <summary>
        /// A single scanner shared by OnGetScriptTextAttributes, GetScriptTokenAttribute and the
        /// NameDetector. Token text, positions and the lookahead character all come from its
        /// current position, so these calls must run in step with its GetToken calls. It starts on
        /// empty text and is given new source on each highlighting pass.
        /// </summary>
        protected EvmeDex.Platform.Utility.IScanner _scanner = EvmeDex.Platform.Utility.ScannerFactory.CreateTextScanner("");

        /// <summary>
        /// Backing value of Error; it is kept non-null, and the empty string means no error.
        /// </summary>
        private string _error = "";
        private readonly IEditorComponentContext _context;
        /// <summary>
        /// Null means no result type is required, and then GetParseItem returns null.
        /// </summary>
        private ValType? _requiredValueType;

        /// <summary>
        /// Virtual so a derived context can supply the type some other way; the base version simply
        /// reads and writes the field.
        /// </summary>
        public virtual ValType? RequiredValueType
        {
            get { return _requiredValueType; }
            set { _requiredValueType = value; }
        }

        public ScriptEditorListRestriction ScriptItemRestriction { get; set; }

        #region public string FontName (IDL: BSTR)
        /// <value>FontName - see FontSize</value>
        public string FontName { get; set; }

        #endregion
        #region public int FontSize (IDL: long)
        /// <value>FontSize gets or sets the font size of the script editor.  It is updated
        /// from the "Script Font" development setting by UpdateFontDefs.</value>
        public int FontSize { get; set; }
        #endregion
        #region public int TabWidth (IDL: long)
        /// <value>TabWidth gets or sets the tab size of the script editor.  It is updated
        /// from the "Script Tab Width" development setting by UpdateTabWidth (default 3).</value>
        public int TabWidth { get; set; }

        #endregion
        #region public bool AutoIndent (IDL: VARIANT_BOOL)
        /// <value>AutoIndent gets or sets the indenting option for the script editor.  When
        /// AutoIndent is set to true, each new line is indented one tab from the line above.</value>
        public bool AutoIndent { get; set; }
        #endregion
        #region public HDWantTabKeyMode WantTabKey (IDL: enum ...)
        /// <value>
        /// Gets whether pressing the TAB key in the editor window inserts a tab in the script.
        /// It can only be modified on ComponentScriptEditorContext.</value>
        public virtual bool WantTabKey
        {
            // The base context never consumes the TAB key, and any attempt to set the value
            // throws.
            get => false;
            set => throw new InvalidOperationException("WantTabKey can only be modified on ComponentScriptEditorContext");
        }
        #endregion
        #region public string Error {get ; set}
        /// <summary>
        /// The Error property indicates whether the validation was successful.</summary>
        public string Error
        {
            get { return _error; }
            // Null is stored as the empty string, so HasError sees null and "" the same way.
            // ErrorChanged is raised only when the stored text really changes; for example,
            // setting null while Error is already "" raises nothing. The local variable shadows
            // the field, which is why the field is written through this.
            set
            {
                string _error = value ?? string.Empty;
                if (_error != this._error)
                {
                    this._error = _error;
                    ErrorChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        #endregion
        #region public bool HasError {get, set, and notify}
        /// <summary>
        /// Gets if the last script text is valid or not.  This will be a Read-Only value.</summary>
        public bool HasError => Error != "";
        /// <summary>
        /// Raised by the Error setter after the new text is stored, so handlers read the updated
        /// Error and HasError.
        /// </summary>
        public event EventHandler<EventArgs> ErrorChanged;
        #endregion

        #region Support for scriptedit.cpp

        #region protected void SetupContext (utility)
        /// <summary>
        /// HHSYMBOLCLR is a struct, so each assignment copies the value. Later changes to _gColors
        /// do not touch the shared G_gDefColors entries.
        /// </summary>
        private void SetupContext()
        {
            for (int nIndex = 0; nIndex < HH_COLOR_MAX; nIndex++)
                _gColors[nIndex] = G_gDefColors[nIndex];
        }
        #endregion
        #endregion


        #region Private shared state
        #region colors
        /// <summary>
        /// Attribute bit flags, one bit per kind of token. GetColorForAttr tests them with bitwise
        /// AND. The HD_ attribute values below reuse these same bits.
        /// </summary>
        public const ushort HH_SOURCETEXT_ATTR_KEYWORD = 0x0001;
        public const ushort HH_SOURCETEXT_ATTR_COMMENT = 0x0002;
        public const ushort HH_SOURCETEXT_ATTR_NONSOURCE = 0x0004;
        public const ushort HH_SOURCETEXT_ATTR_OPERATOR = 0x0008;
        public const ushort HH_SOURCETEXT_ATTR_NUMBER = 0x0010;
        public const ushort HH_SOURCETEXT_ATTR_STRING = 0x0020;
        public const ushort HH_SOURCETEXT_ATTR_FUNCTION_START = 0x0040;
        public const ushort HH_SOURCETEXT_ATTR_CONSTANT = 0x0100;
        public const ushort HH_SOURCETEXT_ATTR_FUNCTION = 0x0200;
        public const ushort HH_SOURCETEXT_ATTR_PREPROCESSOR = 0x0400;
        public const ushort HH_SOURCETEXT_ATTR_USER1 = 0x0800;
        public const ushort HH_SOURCETEXT_ATTR_USER2 = 0x1000;
        public const ushort HH_SOURCETEXT_ATTR_USER3 = 0x2000;
        public const ushort HH_SOURCETEXT_ATTR_CHANGECASE = 0x3F09;
        /// <summary>
        /// Color slot indexes, 0..11. HH_COLOR_MAX (12) is the length of both G_gDefColors and
        /// _gColors.
        /// </summary>
        public const int HH_COLOR_DEFAULT = 0;
        public const int HH_COLOR_KEYWORD = 1;
        public const int HH_COLOR_COMMENT = 2;
        public const int HH_COLOR_STRING = 3;
        public const int HH_COLOR_NUMBER = 4;
        public const int HH_COLOR_OPERATOR = 5;
        public const int HH_COLOR_CONSTANT = 6;
        public const int HH_COLOR_FUNCTION = 7;
        public const int HH_COLOR_PREPROCESSOR = 8;
        public const int HH_COLOR_USER1 = 9;
        public const int HH_COLOR_USER2 = 10;
        public const int HH_COLOR_USER3 = 11;
        public const int HH_COLOR_MAX = 12;

        /// <summary>
        /// Script-specific attributes that reuse the HH_ bits. INSTRUCTION equals KEYWORD,
        /// EXPRESSION equals FUNCTION, COMPONENT equals USER1, PLACEHOLDER equals USER2, LOCAL
        /// equals USER3, TEXT_VALUE equals STRING and OTHER_VALUE equals CONSTANT. UNRECOGNIZED is
        /// zero, so it is tested by equality rather than as a bit.
        /// </summary>
        public const ushort HD_SOURCETEXT_ATTR_INSTRUCTION = 0x0001;
        public const ushort HD_SOURCETEXT_ATTR_EXPRESSION = 0x0200;
        public const ushort HD_SOURCETEXT_ATTR_COMPONENT = 0x0800;
        public const ushort HD_SOURCETEXT_ATTR_LOCAL = 0x2000;
        public const ushort HD_SOURCETEXT_ATTR_TEXT_VALUE = 0x0020;
        public const ushort HD_SOURCETEXT_ATTR_OTHER_VALUE = 0x0100;
        public const ushort HD_SOURCETEXT_ATTR_PLACEHOLDER = 0x1000;
        public const ushort HD_SOURCETEXT_ATTR_OPERATOR = 0x0008;
        public const ushort HD_SOURCETEXT_ATTR_COMMENT = 0x0002;
        public const ushort HD_SOURCETEXT_ATTR_UNRECOGNIZED = 0x0000;
        /// <summary>
        /// Script-specific color slots placed in the same 12-entry palette. Slots 4
        /// (HH_COLOR_NUMBER) and 8 (HH_COLOR_PREPROCESSOR) have no HD_ name, so UpdateColorDefs
        /// never loads them from settings.
        /// </summary>
        public const int HD_COLOR_INSTRUCTION = 1;
        public const int HD_COLOR_EXPRESSION = 7;
        public const int HD_COLOR_COMPONENT = 9;
        public const int HD_COLOR_LOCAL = 11;
        public const int HD_COLOR_TEXT_VALUE = 3;
        public const int HD_COLOR_OTHER_VALUE = 6;
        public const int HD_COLOR_PLACEHOLDER = 10;
        public const int HD_COLOR_OPERATOR = 5;
        public const int HD_COLOR_COMMENT = 2;
        public const int HD_COLOR_UNRECOGNIZED = 0;
        #endregion
        #endregion

        /// <summary>
        /// Default palette, one entry per color index in index order. SetupContext copies it into
        /// each new instance.
        /// </summary>
        internal static HHSYMBOLCLR[] G_gDefColors = new HHSYMBOLCLR[]
        {
            new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x00), _bBold = false, _bItalic = false }, // COLOR_DEFAULT
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0xFF), _bBold = false, _bItalic =  false }, // COLOR_KEYWORD
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x80, 0x00), _bBold = false,  _bItalic = false }, // COLOR_COMMENT
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0xFF, 0x00, 0xFF), _bBold = false, _bItalic = false }, // COLOR_STRING
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0xFF, 0x00, 0xFF), _bBold = false, _bItalic = false }, // COLOR_NUMBER
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x00), _bBold = false, _bItalic = false }, // COLOR_OPERATOR
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x00), _bBold = true, _bItalic = false }, // COLOR_CONSTANT
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x80), _bBold = false,  _bItalic = false }, // COLOR_FUNCTION
	        new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0xFF), _bBold = false,  _bItalic = false }, // COLOR_PREPROCESSOR
            new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x80), _bBold = false, _bItalic = false }, // COLOR_USER1
            new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x80), _bBold = false, _bItalic = false }, // COLOR_USER2
            new HHSYMBOLCLR { _clrColor = Color.FromRgb(0x00, 0x00, 0x80), _bBold = false, _bItalic = false }, // COLOR_USER3
        };


        #region P/Invoke Structs

        /// <summary>
        /// Color and font style of one syntax color index.
        /// </summary>
        internal struct HHSYMBOLCLR
        {
            /// <summary>
            /// Foreground color of the slot; ToString writes only its R, G and B values.
            /// </summary>
            public Color _clrColor;
            public bool _bBold;            // bold font
            public bool _bItalic;          // italic font

            /// <summary>
            /// Compares all three fields. UpdateColorDef and UpdateColorDefs use it to report a
            /// change only when some value really differs.
            /// </summary>
            public static bool Equal(HHSYMBOLCLR color1, HHSYMBOLCLR color2) =>
                color1._clrColor == color2._clrColor &&
                color1._bBold == color2._bBold &&
                color1._bItalic == color2._bItalic;

            /// <summary>
            /// Writes the "R,G,B:bold:italic" form that ParseScriptEditorItemColorString reads. For
            /// example, blue bold gives "0,0,255:true:false", and parsing that string gives back
            /// the same values.
            /// </summary>
            public override string ToString()
            {
                return $"{_clrColor.R},{_clrColor.G},{_clrColor.B}:{(_bBold?"true":"false")}:{(_bItalic?"true":"false")}";
            }
        }

        /// <summary>
        /// Syntax highlighting attributes of one token range in the script text.
        /// </summary>
        internal struct HDTextRangeAttr
        {
            /// <summary>
            /// Start and end offsets come straight from the scanner's GetTokenStart and GetTokenEnd
            /// for this token.
            /// </summary>
            public int _startPos;			// character start of this range
            public int _endPos;				// character end of this range
            public ushort _attr;				// attributes of this range
            public Token _token;			// token returned by the scanner
            public string _tokenText;			// text of this token
            public int _colorIndex;			// 0..HH_COLOR_MAX-1
            /// <summary>
            /// A copy of the palette entry taken when the range was built, so a later
            /// UpdateColorDefs does not change ranges already in a list.
            /// </summary>
            internal HHSYMBOLCLR _colorDef;	// color values for colorType

            internal HDTextRangeAttr(int startPos, int endPos, ushort attr, Token token, string tokenText, int colorIndex, HHSYMBOLCLR colorDef)
            {
                _startPos = startPos;
                _endPos = endPos;
                _attr = attr;
                _token = token;
                _tokenText = tokenText;
                _colorIndex = colorIndex;
                _colorDef = colorDef;
            }

            public override string ToString()
            {
                // Debug text built from the token name, the token text and the attribute and color
                // names from the two helpers below.
                return $"\tstart={_startPos}, end={_endPos}, {Keyword.GetTokenName(_token)}, \"{_tokenText}\", attr={_attr} ({ScriptEditContext.HDSourceTextAttrToString(_attr)}), color={_colorIndex} ({ScriptEditContext.HDColorIndexToString(_colorIndex)}), def=\"{_colorDef}\"";
            }
        }

        /// <summary>
        /// Matches the exact value, not single bits. A combined value such as 0x0201, or an HH-only
        /// value such as 0x0010, falls through to "UNRECOGNIZED".
        /// </summary>
        private static string HDSourceTextAttrToString(ushort attr)
        {
            switch (attr)
            {
                case HD_SOURCETEXT_ATTR_INSTRUCTION: return "INSTRUCTION";
                case HD_SOURCETEXT_ATTR_EXPRESSION: return "EXPRESSION";
                case HD_SOURCETEXT_ATTR_COMPONENT: return "COMPONENT";
                case HD_SOURCETEXT_ATTR_LOCAL: return "LOCAL";
                case HD_SOURCETEXT_ATTR_TEXT_VALUE: return "TEXT_VALUE";
                case HD_SOURCETEXT_ATTR_OTHER_VALUE: return "OTHER_VALUE";
                case HD_SOURCETEXT_ATTR_PLACEHOLDER: return "PLACEHOLDER";
                case HD_SOURCETEXT_ATTR_OPERATOR: return "OPERATOR";
                case HD_SOURCETEXT_ATTR_COMMENT: return "COMMENT";
                default: return "UNRECOGNIZED";
            }
        }

        /// <summary>
        /// Only the HD_ slots have names here. Slots 4 and 8, and anything out of range, come back
        /// as "UNRECOGNIZED".
        /// </summary>
        private static string HDColorIndexToString(int colorIndex)
        {
            switch (colorIndex)
            {
                case HD_COLOR_INSTRUCTION: return "INSTRUCTION";
                case HD_COLOR_EXPRESSION: return "EXPRESSION";
                case HD_COLOR_COMPONENT: return "COMPONENT";
                case HD_COLOR_LOCAL: return "LOCAL";
                case HD_COLOR_TEXT_VALUE: return "TEXT_VALUE";
                case HD_COLOR_OTHER_VALUE: return "OTHER_VALUE";
                case HD_COLOR_PLACEHOLDER: return "PLACEHOLDER";
                case HD_COLOR_OPERATOR: return "OPERATOR";
                case HD_COLOR_COMMENT: return "COMMENT";
                case HD_COLOR_UNRECOGNIZED: return "UNRECOGNIZED";
                default: return "UNRECOGNIZED";
            }
        }
        #endregion P/Invoke Structs
        
        /// <summary>
        /// Parses "R,G,B:bold:italic". Each part that is missing or bad falls back to black, not
        /// bold and not italic. Trace for "0,128,255:true:false": r="0", g="128", b="255", leaving
        /// "true:false", so bold is true and italic is false. For "300,0,0:true:false", 300 does
        /// not fit in a byte, so the color stays black but bold is still read. For "1,2,3" there is
        /// no ':' after the blue value, so b stays null, the color stays black, and italic compares
        /// "3" with "true", which is false.
        /// </summary>
        public static void ParseScriptEditorItemColorString(string colorSetting, out Color color, out bool bBold, out bool bItalic)
        {
            string s = colorSetting;
            string r = null;
            string g = null;
            string b = null;

            // Set the fallback values first, because out parameters must be assigned on every
            // path, including null or empty input.
            color = Color.FromRgb(0, 0, 0);
            bBold = false;
            bItalic = false;

            if (!string.IsNullOrEmpty(s))
            {
                int pos = s.IndexOf(',');
                if (pos >= 0)
                {
                    r = s.Substring(0, pos).Trim();
                    s = s.Substring(pos + 1);
                }

                pos = s.IndexOf(',');
                if (pos >= 0)
                {
                    g = s.Substring(0, pos).Trim();
                    s = s.Substring(pos + 1);
                }

                pos = s.IndexOf(':');
                if (pos >= 0)
                {
                    b = s.Substring(0, pos).Trim();
                    s = s.Substring(pos + 1);
                }

                // All three parts must be present and each must parse as a byte (0..255);
                // otherwise the whole color stays black.
                if (!string.IsNullOrEmpty(r) && !string.IsNullOrEmpty(g) && !string.IsNullOrEmpty(b))
                {
                    if (byte.TryParse(r, out byte red) && byte.TryParse(g, out byte green) && byte.TryParse(b, out byte blue))
                    {
                        color = Color.FromRgb(red, green, blue);
                    }
                }

                // Bold is read only when another ':' follows. What is left after it, or the whole
                // remainder when there is no ':', is the italic flag, compared with "true"
                // ignoring case.
                pos = s.IndexOf(':');
                if (pos >= 0)
                {
                    string nextSegment = s.Substring(0, pos).Trim();
                    s = s.Substring(pos+1).Trim();

                    bBold = string.Equals(nextSegment, "true", StringComparison.OrdinalIgnoreCase);
                }

                bItalic = string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Parses "name:size", starting from the values parsed out of the built-in default string,
        /// which are name plus size 10. Example: "MyFont:12" gives MyFont at 12. ":0" keeps both
        /// defaults, because the name is empty and 0 is not positive. A value with no ':' keeps the
        /// default name, and the whole text is then tried as the size.
        /// </summary>
        public static void ParseScriptEditorFontString(string fontSetting, out string fontName, out int fontSize)
        {
            const string defaultFont = "Consolas:10";

            string s = defaultFont;

            // The built-in default always contains ':', so pos is never -1 here.
            int pos = s.IndexOf(':');
            fontName = s.Substring(0, pos).Trim();
            s = s.Substring(pos + 1).Trim();
            fontSize = int.TryParse(s, out int parseNum) ? parseNum : 10;

            s = fontSetting;

            // Null or empty input leaves the defaults unchanged.
            if (!string.IsNullOrEmpty(s))
            {
                // Find the delimiter between the font name and the default size
                pos = s.IndexOf(':');
                if (pos >= 0)
                {
                    string name = s.Substring(0, pos).Trim();
                    if (!string.IsNullOrEmpty(name))
                    {
                        fontName = name;
                    }

                    s = s.Substring(pos+1).Trim();
                }

                // Only a positive whole number replaces the size; text such as "abc", "0" or "-3"
                // keeps the current size.
                if (!string.IsNullOrEmpty(s) && int.TryParse(s, out parseNum) && parseNum > 0)
                {
                    fontSize = parseNum;
                }
            }
        }

        /// <summary>
        /// Reads one color string from the "Development" settings group, using dfltVal when the key
        /// has no value. A malformed string parses to black, not bold and not italic.
        /// </summary>
        private HHSYMBOLCLR GetHDRegColorDef(string key, string dfltVal)
        {
            ParseScriptEditorItemColorString(
                Util.GetHDRegString(@"Development", key, dfltVal),
                out var color,
                out var bold,
                out var italic);

            return new HHSYMBOLCLR
            {
                _clrColor = color,
                _bBold = bold,
                _bItalic = italic,
            };
        }

        /// <summary>
        /// Returns true only when the value read from settings differs from the current palette
        /// entry, and only then replaces it.
        /// </summary>
        private bool UpdateColorDef(int colorIndex, string key, string dfltVal)
        {
            bool bRet = false;
            HHSYMBOLCLR clrDef = GetHDRegColorDef(key, dfltVal);

            if (!HHSYMBOLCLR.Equal(_gColors[colorIndex], clrDef))
            {
                _gColors[colorIndex] = clrDef;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// With syntax coloring on, each HD_ slot is reloaded from its own setting and default.
        /// Slots 4 and 8 keep their current values. With coloring off, every one of the 12 slots
        /// becomes plain black. The result is true when at least one slot changed, so callers can
        /// tell whether a repaint is needed.
        /// </summary>
        public bool UpdateColorDefs()
        {
            bool bColorsChanged = false;

            if (Util.GetHDRegBool(@"Development", @"Script Syntax Color", true))
            {
                // Every call runs even after an earlier one reports a change, so all slots are
                // refreshed; the flag only collects the results.
                if (UpdateColorDef(HD_COLOR_INSTRUCTION, @"Script Instruction Keywords", @"0,0,0:true:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_EXPRESSION, @"Script Expression Keywords", @"0,0,0:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_COMPONENT, @"Script Components", @"0,0,255:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_LOCAL, @"Script Locals", @"0,0,255:true:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_TEXT_VALUE, @"Script Text Values", @"128,0,0:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_OTHER_VALUE, @"Script Other Values", @"0,0,128:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_PLACEHOLDER, @"Script Placeholders", @"255,0,0:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_OPERATOR, @"Script Operators", @"0,0,0:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_COMMENT, @"Script Comments", @"0,128,0:false:false")) bColorsChanged = true;
                if (UpdateColorDef(HD_COLOR_UNRECOGNIZED, @"Script Unrecognized", @"0,0,0:false:false")) bColorsChanged = true;
            }
            else
            {
                HHSYMBOLCLR black = new HHSYMBOLCLR { _clrColor = Color.FromRgb(0, 0, 0), _bBold = false, _bItalic = false };
                for (int i = 0; i < HH_COLOR_MAX; ++i)
                {
                    if (!HHSYMBOLCLR.Equal(_gColors[i], black))
                    {
                        _gColors[i] = black;
                        bColorsChanged = true;
                    }
                }
            }

            return bColorsChanged;
        }

        /// <summary>
        /// Reads "Script Font", parses it with the built-in defaults, and updates both properties
        /// together when either value differs. The result is true only on such a change.
        /// </summary>
        public bool UpdateFontDefs()
        {
            bool bUpdated = false;

            string fontName;
            int fontSize;

            ParseScriptEditorFontString(
                Util.GetHDRegString("Development", "Script Font", "Consolas:10"),
                out fontName,
                out fontSize);

            if (fontName != FontName || fontSize != FontSize)
            {
                FontName = fontName;
                FontSize = fontSize;
                bUpdated = true;
            }

            return bUpdated;
        }

        public bool UpdateTabWidth()
        {
            bool bUpdated = false;
            // The value comes back as some other numeric type and is cast to int. It is stored
            // only when it differs, and the result reports whether it did.
            int tabWidth = (int)Util.GetHDRegInt("Development", "Script Tab Width", Util.HDIE_SCRIPT_EDITOR_TAB_WIDTH_DEFREGINT);
            if (tabWidth != TabWidth)
            {
                TabWidth = tabWidth;
                bUpdated = true;
            }

            return bUpdated;
        }

        /// <summary>
        /// The base context has no auto-indent setting to load, so it reports no change. Derived
        /// contexts may override this.
        /// </summary>
        public virtual bool UpdateAutoIndent() => false;

        /// <summary>
        /// Same as UpdateAutoIndent: no setting in the base context, so it always reports no
        /// change.
        /// </summary>
        public virtual bool UpdateWantTabKey() => false;

        /// <summary>
        /// Loads every option in a fixed order and ignores the change flags; callers that need to
        /// know about changes call the Update methods themselves.
        /// </summary>
        public void InitOptions()
        {
            UpdateFontDefs();
            UpdateColorDefs();
            UpdateTabWidth();
            UpdateAutoIndent();
            UpdateWantTabKey();

            _bIncludeSeldomKeywords = Util.GetHDRegBool(@"Development", @"Script Seldom-Used Keywords", true);
        }

        /// <summary>
        /// The first matching test wins, so a value with several bits set gets the earliest color
        /// in this chain. Examples: 0 gives slot 0, 0x0001 (instruction or keyword) gives slot 1,
        /// 0x0800 gives the component slot 9, 0x2000 gives the local slot 11, and 0x0003 gives slot
        /// 1 because the instruction test comes before the comment test. Number and preprocessor
        /// bits select slots 4 and 8 directly.
        /// </summary>
        protected static int GetColorForAttr(uint attr)
        {
            if (attr == HD_SOURCETEXT_ATTR_UNRECOGNIZED)
                return HD_COLOR_UNRECOGNIZED;
            else if ((attr & HD_SOURCETEXT_ATTR_INSTRUCTION) != 0)
                return HD_COLOR_INSTRUCTION;
            else if ((attr & HD_SOURCETEXT_ATTR_COMMENT) != 0)
                return HD_COLOR_COMMENT;
            else if ((attr & HD_SOURCETEXT_ATTR_OPERATOR) != 0)
                return HD_COLOR_OPERATOR;
            else if ((attr & HH_SOURCETEXT_ATTR_NUMBER) != 0)
                return HH_COLOR_NUMBER;
            else if ((attr & HH_SOURCETEXT_ATTR_STRING) != 0)
                return HD_COLOR_TEXT_VALUE;
            else if ((attr & HD_SOURCETEXT_ATTR_OTHER_VALUE) != 0)
                return HD_COLOR_OTHER_VALUE;
            else if ((attr & HD_SOURCETEXT_ATTR_EXPRESSION) != 0)
                return HD_COLOR_EXPRESSION;
            else if ((attr & HH_SOURCETEXT_ATTR_PREPROCESSOR) != 0)
                return HH_COLOR_PREPROCESSOR;
            else if ((attr & HH_SOURCETEXT_ATTR_USER1) != 0)
                return HD_COLOR_COMPONENT;
            else if ((attr & HH_SOURCETEXT_ATTR_USER2) != 0)
                return HD_COLOR_PLACEHOLDER;
            else if ((attr & HH_SOURCETEXT_ATTR_USER3) != 0)
                return HD_COLOR_LOCAL;

            return HD_COLOR_UNRECOGNIZED;
        }

        /// <summary>
        /// Read through the editor context on every access, so it always reflects that context's
        /// current repository.
        /// </summary>
        public IComponentRepositoryContext ComponentRepositoryContext => _context.ComponentRepositoryContext;

        /// <summary>
        /// Undo and Redo act on the shared component repository, not on the editor text held here.
        /// </summary>
        public void Undo() => ComponentRepositoryContext.Repository.Undo();

        public void Redo() => ComponentRepositoryContext.Repository.Redo();

        // Did this as a function with a switch instead of updating an array created using `for i in range` with an array initializer in case
        // we need to make specific decisions on specific tokens gotten from the scanner.
        // This was already something we have to do in the case statement for HD_SOURCETEXT_ATTR_COMPONENT anyway.
        public ushort GetScriptTokenAttribute(IComponentCollection collection, IScriptComponent scriptComp, Token token)
        {
            // Keyword tokens get HH_SOURCETEXT_ATTR_KEYWORD, which has the same bit as
            // HD_SOURCETEXT_ATTR_INSTRUCTION, so GetColorForAttr colors them with the instruction
            // slot.
            ushort attr = 0;
            switch (token)
            {
                case Token.askTkn:
                case Token.setTkn:
                case Token.ifTkn:
                case Token.elseIfTkn:
                case Token.elseTkn:
                case Token.endIfTkn:
                case Token.repeatTkn:
                case Token.endRepeatTkn:
                case Token.whileTkn:
                case Token.endWhileTkn:
                case Token.insertTkn:
                case Token.assembleTkn:
                case Token.limitTkn:
                case Token.defaultTkn:
                case Token.eraseTkn:
                case Token.grayTkn:
                case Token.ungrayTkn:
                case Token.hideTkn:
                case Token.showTkn:
                case Token.requireTkn:
                case Token.clearTkn:
                case Token.addTkn:
                case Token.ascendTkn:
                case Token.descendTkn:
                case Token.filterTkn:
                case Token.concealTkn:
                case Token.endOfSrcTkn:
                case Token.resultTkn:
                case Token.languageTkn:
                case Token.incrementTkn:
                case Token.decrementTkn:
                case Token.spanTkn:
                case Token.endSpanTkn:
                case Token.varListPHolderTkn:
                case Token.debugTkn:
                case Token.formatTkn:
                    attr = HH_SOURCETEXT_ATTR_KEYWORD;
                    break;

                case Token.absValueTkn:
                case Token.ageTkn:
                case Token.answeredTkn:
                case Token.countTkn:
                case Token.counterTkn:
                case Token.dateOfTkn:
                case Token.dayOfTkn:
                case Token.dayOfWeekTkn:
                case Token.decimalTkn:
                case Token.firstTkn:
                case Token.integerFuncTkn:
                case Token.lastTkn:
                case Token.lengthTkn:
                case Token.maxTkn:
                case Token.minTkn:
                case Token.midTkn:
                case Token.monthOfTkn:
                case Token.monthsFromTkn:
                case Token.daysFromTkn:
                case Token.yearsFromTkn:
                case Token.positionTkn:
                case Token.powerTkn:
                case Token.remainderTkn:
                case Token.replaceTkn:
                case Token.roundTkn:
                case Token.selectionTkn:
                case Token.sqrtTkn:
                case Token.stripTkn:
                case Token.sumTkn:
                case Token.truncateTkn:
                case Token.unansweredTkn:
                case Token.yearOfTkn:
                case Token.zeroTkn:
                case Token.containsTkn:
                case Token.startsWithTkn:
                case Token.endsWithTkn:
                case Token.trimTkn:
                case Token.datePHolderTkn:
                case Token.trueFalsePHolderTkn:
                    attr = HD_SOURCETEXT_ATTR_EXPRESSION;
                    break;

                case Token.identTkn:
                    // Takes the text of the token the scanner just returned, so this method must
                    // run before the next GetToken call.
                    string aname = _scanner.GetTokenText();
                    // Local names are checked first, so a local with the same name as a component
                    // is colored as a local. When both the script component and the collection are
                    // null, every identifier is unrecognized.
                    if (scriptComp != null && scriptComp.IsLocalName(aname, out _, out _))
                        attr = HD_SOURCETEXT_ATTR_LOCAL;
                    else if (collection != null && collection.FindComponent(aname) != null)
                        attr = HD_SOURCETEXT_ATTR_COMPONENT;
                    else
                        attr = HD_SOURCETEXT_ATTR_UNRECOGNIZED;
                    break;

                case Token.textTkn:
                    attr = HD_SOURCETEXT_ATTR_TEXT_VALUE;
                    break;

                case Token.trueTkn:
                case Token.falseTkn:
                case Token.yearsTkn:
                case Token.monthsTkn:
                case Token.todayTkn:
                    attr = HD_SOURCETEXT_ATTR_OTHER_VALUE;
                    break;

                case Token.textPHolderTkn:
                case Token.numberPHolderTkn:
                case Token.multChoicePHolderTkn:
                case Token.varPHolderTkn:
                case Token.computedVarPHolderTkn:
                case Token.expressionPHolderTkn:
                    attr = HD_SOURCETEXT_ATTR_PLACEHOLDER;
                    break;

                case Token.plusTkn:
                case Token.minusTkn:
                case Token.multiplyTkn:
                case Token.divideTkn:
                case Token.equalTkn:
                case Token.notEqualTkn:
                case Token.lessThanTkn:
                case Token.greaterThanTkn:
                case Token.lessThanEquTkn:
                case Token.greaterThanEquTkn:
                case Token.andTkn:
                case Token.orTkn:
                case Token.notTkn:
                case Token.leftParenTkn:
                case Token.rightParenTkn:
                case Token.commaTkn:
                case Token.leftSqrBrktTkn:
                case Token.rightSqrBrktTkn:
                case Token.colonTkn:
                case Token.daysTkn:
                    attr = HD_SOURCETEXT_ATTR_OPERATOR;
                    break;

                case Token.commentTkn:
                    attr = HD_SOURCETEXT_ATTR_COMMENT;
                    break;

                case Token.dllcallTkn:
                    // The add-on token (DLLCALL) followed directly by '(' is treated as a function
                    // in an expression. Otherwise it is treated as an instruction.
                    if (_scanner.GetCurrentChar() == '(')
                        attr = HD_SOURCETEXT_ATTR_EXPRESSION;
                    else
                        attr = HD_SOURCETEXT_ATTR_INSTRUCTION;
                    break;

                default:
                    attr = HD_SOURCETEXT_ATTR_UNRECOGNIZED;
                    break;
            }

            return attr;
        }

        /// <summary>
        /// The base context has no script component and returns null, so identifiers are resolved
        /// only against the component collection. Derived contexts override this to supply one.
        /// </summary>
        protected virtual IScriptComponent GetScriptComp()
        {
            IScriptComponent result = null;

            return result;
        }

        /// <summary>
        /// Only LocalVariable maps to the local attribute; every other NameKind is colored as a
        /// component.
        /// </summary>
        private static ushort NameKindToAttr(NameKind nameKind)
        {
            return (nameKind == NameKind.LocalVariable ? HD_SOURCETEXT_ATTR_LOCAL : HD_SOURCETEXT_ATTR_COMPONENT);
        }

        /// <summary>
        /// Fills the list with one range per scanned token, up to but not including the
        /// end-of-source token. The list is cleared first, so null or empty text leaves it empty.
        /// Every path shown returns true. Example: for "set X" where X is a component, "set" gets
        /// 0x0001 and color 1, and "X" gets 0x0800 and color 9.
        /// </summary>
        internal bool OnGetScriptTextAttributes(string scriptText, List<HDTextRangeAttr> list)
        {
            list.Clear();
            if (string.IsNullOrEmpty(scriptText))
                return true;

            ushort attr = HD_SOURCETEXT_ATTR_UNRECOGNIZED;

            // Resets the shared scanner to the start of the new text. Any earlier scanning state
            // is lost.
            _scanner.SetSourceText(scriptText);
            // One snapshot is used for the whole pass, so every token is resolved against the same
            // set of components.
            var collection = ComponentRepositoryContext.Snapshot();

            // Cache these locally so that we don't end up retrieving them repeatedly.
            IScriptComponent scriptComp = null;

            // We do a snapshot here to prevent the possibility of getting a new comp and
            // operating on the old script text
            scriptComp = GetScriptComp();

            if (scriptComp != null)
            {
                // Find the corresponding IScriptComponent from our private snapshot, so we get a corresponding script component
                var comp = collection.FindComponent(scriptComp.Name, CompMask.M_COMPUTED_VAR | CompMask.M_VARIABLE_LIST) as IScriptComponent;
                scriptComp = comp; // Potential problem: if it IS null, nothing will be detected!
            }

            var detector = new NameDetector(collection, _scanner, scriptComp);

            var token = _scanner.GetToken();
            while (token != Token.endOfSrcTkn)
            {
                // The attribute must be taken before the detector runs, because both read the same
                // scanner position. The detector's result replaces this attribute when it
                // recognizes a name.
                attr = GetScriptTokenAttribute(collection, scriptComp, token);

                if (detector.TryDetectName(token, out var nameKind, out var result))
                {
                    // Detected names are reported as identTkn unless they were already textTkn, so
                    // the token kept shows how the name was written. A detected name that does not
                    // resolve is marked UNRECOGNIZED.
                    if (token != Token.textTkn) // for outputting if it's a string rather than an actual variable name
                        token = Token.identTkn;
                    attr = (result ? NameKindToAttr(nameKind) : HD_SOURCETEXT_ATTR_UNRECOGNIZED);
                }

                int endPos = _scanner.GetTokenEnd();
                int startPos = _scanner.GetTokenStart();
                int colorIndex = GetColorForAttr(attr);
                // Stores a copy of the current palette entry for the chosen slot together with the
                // range.
                list.Add(new HDTextRangeAttr(startPos, endPos, attr, token, _scanner.GetTokenText(), colorIndex, _gColors[colorIndex]));

                // Moving the scanner forward here is what ends the loop once it returns
                // endOfSrcTkn.
                token = _scanner.GetToken();
            }

            return true;
        }

        #region Script Validation
        /// <summary>
        /// Raised for every InvokeScriptValidation publish and every InvokeValidation call. Nothing
        /// is raised when there are no handlers.
        /// </summary>
        public event Action ValidateScript;

        /// <summary>
        /// Event handler that is called when the InvokeScriptValidation event is published.</summary>
        /// <param name="obj">unused</param>
        protected virtual void OnInvokeScriptValidation(ComponentCollectionChangedEventArgs obj) => InvokeValidation();

        /// <summary>
        /// Plain storage for the validation task; this class only holds the value and never sets it
        /// itself.
        /// </summary>
        public Task<HDScriptValidationResult> ValidationTask { get; set; }

        internal void InvokeValidation() => ValidateScript?.Invoke();

        #endregion

        /// <summary>
        /// Returns null unless a required value type is set, for example through the expression
        /// constructor. Otherwise it builds an expression parse item from the repository file path,
        /// a fresh snapshot and the given text.
        /// </summary>
        public virtual CompLibParseItem GetParseItem(string text)
        {
            string filePath = ComponentRepositoryContext.FilePath;

            if (RequiredValueType.HasValue)
                return new ExpressionParseItem(filePath, ComponentRepositoryContext.Snapshot(), text, RequiredValueType.Value);

            return null;
        }
    }
}
