/*
 * Defines a named component that holds one string setting, along with the catalogue of well-known
 * preference names, which are mostly parenthesized strings. Writes to Setting go through the base
 * SetValue. When SetValue returns true, the owning library, if there is one, is told the
 * preference's Name. Explicit conversions read the stored text as a string, as an unsigned
 * invariant-culture integer, or as a case-insensitive "True" flag, and a null preference gets a
 * default in each case. Two static helpers add or strip the surrounding parentheses so a name can
 * move between its imported and exported forms.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
	public class Preference : Component
	{
		#region Constant member variables

        /// <summary>
        /// Each constant's string value, not its identifier, is the key. Most values are a plain
        /// name wrapped in parentheses, which is the same form GetImportedPreferenceName builds.
        /// </summary>
        public const string TPL_TITLE = "(TEMPLATE TITLE)";
		public const string TPL_DESC = "(TEMPLATE DESCRIPTION)";

        // common
        public const string POINTED_TO_CMP = "(POINTED TO CMP)";
        public const string SHARED_CMP = "(SHARED CMP)";
        public const string AUXILIARY_TEMPLATE_ONLY = "(AUXILIARY_TEMPLATE_ONLY)";
        public const string REPEAT_CONTEXT = "(REPEAT_CONTEXT)";

        // interview
        public const string USE_SHARED_INTERVIEW_PROPS = "(USE_SHARED_INTERVIEW_PROPS)";
        public const string USE_INTERVIEW_COMPUTATION = "(USE_INTERVIEW_COMPUTATION)";
        public const string GENERATE_DEFAULT_INTERVIEW = "(GENERATE_DEFAULT_INTERVIEW)";
        public const string HIDE_INTERVIEW_OUTLINE = "(HIDE_INTERVIEW_OUTLINE)";
        public const string DISABLE_IRRELEVANT_ANSWERS = "(DISABLE_IRRELEVANT_ANSWERS)";
        public const string HIDE_END_OF_INTERVIEW = "(HIDE_END_OF_INTERVIEW)";
        public const string USE_DEFAULT_DLG_TITLE_ALWAYS = "(USE DEFAULT DLG TITLE ALWAYS)";
        public const string HELP_BUTTON_TEXT = "(HELP BUTTON TEXT)";
		public const string CUSTOM_INTERVIEW = "(CUSTOM_INTERVIEW)";
		/// <summary>
		/// Unlike its neighbours this value has no parentheses, so GetExportedPreferenceName
		/// returns it unchanged.
		/// </summary>
		public const string INTERVIEW_COMP_DEF_NAME = "INTERVIEW";

        // dialog
        public const string ASKED_IRREL_VAR_ARCHIVE = "(ASKED_IRREL_VAR_ARCHIVE)";
        public const string UNASKED_REL_VAR_ARCHIVE = "(UNASKED_REL_VAR_ARCHIVE)";
        public const string IRREL_VAR_DEFAULT = "(IRREL_VAR_DEFAULT)";
        public const string USE_RAGGED_PROMPTS = "(USE_RAGGED_PROMPTS)";
        public const string COMBINE_DEF_DLGS = "(COMBINE_DEF_DLGS)";
        public const string NEXT_FOLLOWS_OUTLINE = "(NEXT_FOLLOWS_OUTLINE)";
		public const string ENABLE_NAVIGATION_PAST_REQUIRED_VARIABLES = "(ENABLE_NAVIGATION_PAST_REQUIRED_VARIABLES)";

        // interview and dialog
        public const string INTERVIEW_LOCALE = "(INTERVIEW LOCALE)";
        public const string TARGET_INTERVIEW_VERSION = "(TARGET INTERVIEW VERSION)";

        // assembly
        public const string USE_SHARED_ASSEMBLY_PROPS = "(USE_SHARED_ASSEMBLY_PROPS)";
        public const string MOVE_TO_TYPE_HERE = "(MOVE TO TYPE HERE)";
        public const string NO_ANSWER_FILE = "(NO ANSWER FILE)";
        public const string DEFAULT_DLG_TITLE = "(DEFAULT DLG TITLE)";
        public const string USE_NAMES = "(USE NAMES)";
        public const string UNANSWERED_VAR_PLACEHOLDER = "(UNANSWERED VAR PLACEHOLDER)";
        public const string MAX_REPEAT_COUNT = "(MAX_REPEAT_COUNT)";
        /// <summary>
        /// Numeric default kept beside the MAX_REPEAT_COUNT name. A setting stored under that name
        /// is digit text that the explicit int conversion can parse.
        /// </summary>
        public const int DEF_MAX_REPEAT_COUNT = 500;
        public const string MAX_STACK_DEPTH = "(MAX_STACK_DEPTH)";
        public const int DEF_MAX_STACK_DEPTH = 500;
        public const string PROCESS_DLGS_WHILE_ASM_DOCS = "(PROCESS_DLGS_WHILE_ASM_DOCS)";
        public const string MARK_ANSWER_FIELDS = "(MARK_ANSWER_FIELDS)";
        public const string ENABLE_EDIT_ANSWER = "(ENABLE_EDIT_ANSWER)";
        public const string UPDATE_TOC = "(UPDATE_TOC)";
        public const string UPDATE_TOC_DESKTOP = "(UPDATE_TOC_DESKTOP)";
        public const string UPDATE_TOC_SERVER = "(UPDATE_TOC_SERVER)";

        // package
        public const string MACRO_TEMPLATE_FILE = "(MACRO_TEMPLATE_FILE)";
        public const string COMMON_COMPONENT_FILE = "(COMMON_COMPONENT_FILE)";
        public const string TEMPLATE_ID = "(TEMPLATE_ID)";
        public const string ADDITIONAL_TEMPLATES = "(ADDITIONAL_TEMPLATES)";
        public const string OTHER_ADDITIONAL_FILES = "(OTHER_ADDITIONAL_FILES)";
        public const string OUTPUT_AS_PDF = "(OUTPUT_AS_PDF)";
        public const string OUTPUT_AS_PDF_CONDITION = "(OUTPUT_AS_PDF_CONDITION)";

        // miscellaneous assembly and dialog
        public const string ASSEMBLY_LOCALE = "(ASSEMBLY_LOCALE)";
        public const string ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR = "(ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR)";
        public const string ASSEMBLY_LOCALE_DECIMAL_SEPARATOR = "(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)";
        public const string USE_DOCUMENT_TITLE_COMPUTATION = "(USE_DOCUMENT_TITLE_COMPUTATION)";
        public const string DOCUMENT_TITLE_COMPUTATION = "(DOCUMENT_TITLE_COMPUTATION)";

        // hidden data
        public const string USE_SHARED_HIDDENDATA_PROPS = "(USE_SHARED_HIDDENDATA_PROPS)";
        public const string REMOVE_REVISION_IDS = "(REMOVE_REVISION_IDS)";
        public const string REMOVE_PROPERTY_CODES = "(REMOVE_PROPERTY_CODES)";
        public const string REMOVE_STYLES = "(REMOVE_STYLES)";
        public const string REMOVE_METAFILES = "(REMOVE_METAFILES)";
        public const string REMOVE_HD_ANSWER_MARKS = "(REMOVE_HD_ANSWER_MARKS)";
        public const string REMOVE_ANNOTATIONS = "(REMOVE_ANNOTATIONS)";
        public const string REMOVE_TRACKED_CHANGES = "(REMOVE_TRACKED_CHANGES)";
        public const string REMOVE_CHANGE_TRACKING = "(REMOVE_CHANGE_TRACKING)";
        public const string REMOVE_TITLE = "(REMOVE_TITLE)";
        public const string REMOVE_SUBJECT = "(REMOVE_SUBJECT)";
        public const string REMOVE_AUTHOR = "(REMOVE_AUTHOR)";
        public const string REMOVE_MANAGER = "(REMOVE_MANAGER)";
        public const string REMOVE_COMPANY = "(REMOVE_COMPANY)";
        public const string REMOVE_CATEGORY = "(REMOVE_CATEGORY)";
        public const string REMOVE_KEYWORDS = "(REMOVE_KEYWORDS)";
        public const string REMOVE_COMMENTS = "(REMOVE_COMMENTS)";
        public const string REMOVE_HYPERLINK_BASE = "(REMOVE_HYPERLINK_BASE)";
        public const string REMOVE_STATISTICS = "(REMOVE_STATISTICS)";
        public const string REMOVE_CUSTOM_PROPERTIES = "(REMOVE_CUSTOM_PROPERTIES)";
        public const string REMOVE_EDITABLE_TEXT_BOOKMARKS = "(REMOVE_EDITABLE_TEXT_BOOKMARKS)";
        public const string REMOVE_HTML_INFO = "(REMOVE_HTML_INFO)";
		public const string REMOVE_UNUSED_HEADERS_AND_FOOTERS = "(REMOVE_UNUSED_HEADERS_AND_FOOTERS)";
        public const string REMOVE_PROOFING = "(REMOVE_PROOFING)";
        public const string REMOVE_GO_BACK_BKMK = "(REMOVE_GO_BACK_BKMK)";

        // server
        public const string USE_SHARED_SERVER_PROPS = "(USE_SHARED_SERVER_PROPS)";
        /// <summary>
        /// The identifier and the key text differ here. Code that matches on the key must use
        /// "(ONLINE COMPATIBILITY MODE)".
        /// </summary>
        public const string ONLINE_COMPAT_MODE = "(ONLINE COMPATIBILITY MODE)";
        public const string SERVER_INITIAL_INTERVIEW_OUTLINE = "(SERVER_INITIAL_INTERVIEW_OUTLINE)";
        public const string SERVER_INITIAL_RESOURCE_PANE = "(SERVER_INITIAL_RESOURCE_PANE)";
        public const string SERVER_INITIAL_INSTANT_UPDATE = "(SERVER_INITIAL_INSTANT_UPDATE)";
        public const string SERVER_CAN_CHANGE_INTERVIEW_OUTLINE = "(SERVER_CAN_CHANGE_INTERVIEW_OUTLINE)";
        public const string SERVER_CAN_CHANGE_RESOURCE_PANE = "(SERVER_CAN_CHANGE_RESOURCE_PANE)";
        public const string SERVER_CAN_CHANGE_INSTANT_UPDATE = "(SERVER_CAN_CHANGE_INSTANT_UPDATE)";
        public const string DISALLOW_DOCUMENT_PREVIEW = "(DISALLOW_DOCUMENT_PREVIEW)";
        public const string SERVER_SINGLE_PAGE_INTERVIEW = "(SERVER_SINGLE_PAGE_INTERVIEW)";
        public const string SERVER_CAN_CHANGE_SINGLE_PAGE_INTERVIEW = "(SERVER_CAN_CHANGE_SINGLE_PAGE_INTERVIEW)";

        // Answer upload
        public const string USE_SHARED_ANSWERUPLOAD_PROPS = "(USE_SHARED_ANSWERUPLOAD_PROPS)";
        public const string UPLOAD_URL = "(UPLOAD URL)";
        public const string UPLOAD_URL_DESCRIPTION = "(UPLOAD URL DESCRIPTION)";
        public const string UPLOAD_ALWAYS = "(UPLOAD ALWAYS)";
        public const string EXPIRATION = "(EXPIRATION)";
        public const string CONTROL_FILE = "(CONTROL FILE)";
        public const string REGISTER = "(REGISTER)";
        public const string EXPIRE_MESSAGE = "(EXPIRE MESSAGE)";

        // Views
        public const string VIEWS_INI = "(VIEWS_INI)";
        public const string VIEWS_COMMON_SWITCHES = "(VIEWS COMMON SWITCHES)";

        // logging
        public const string WARN_SET_AND_SAVED = "(WARN_SET_AND_SAVED)";
        public const string WARN_SET_AND_ASKED = "(WARN_SET_AND_ASKED)";
        public const string WARN_ASKED_TWICE = "(WARN_ASKED_TWICE)";
        public const string WARN_USED_THEN_SET = "(WARN_USED_THEN_SET)";
        public const string WARN_USED_THEN_ASKED = "(WARN_USED_THEN_ASKED)";
        public const string WATCH_VARIABLES = "(WATCH_VARIABLES)";

        // variable archive
        public const string LIST_USED_IN_COMPONENTS = "(LIST_USED_IN_COMPONENTS)";
        /// <summary>
        /// The stored key spells out REPEAT_COUNT even though the identifier abbreviates it.
        /// </summary>
        public const string INCLUDE_SET_VARS_IN_RPT_CNT = "(INCLUDE_SET_VARS_IN_REPEAT_COUNT)";

        #endregion

        #region Member variables

        /// <summary>
        /// Raw setting text. The parameterless and name-only constructors start it as empty, but
        /// the (name, setting) constructor stores its argument as given, which may be null.
        /// </summary>
        private string _setting;

		#endregion

		#region Constructors

		public Preference()
		{
            // Starts empty rather than null, so the string conversion yields "" and the bool
            // conversion yields false.
            _setting = string.Empty;
		}

		public Preference(string name)
            : base(name)
		{
            _setting = string.Empty;
        }

		public Preference(string name, string setting)
            : base(name)
		{
			// Assigns the field directly rather than through Setting, so no SetValue call or
			// library notification happens during construction.
			_setting = setting;
		}

		/// <summary>
		/// Copies the setting text. The name and the read-only state are handled by the base copy
		/// constructor.
		/// </summary>
		public Preference(Preference other, bool readOnly = false)
            : base(other, readOnly)
		{
            // Strings are immutable, so sharing the reference gives the copy an independent value.
            _setting = other._setting;
        }

        public override Component DeepCopy(bool readOnly = false)
        {
            // Deep copies go through the copy constructor, so the result has the same setting and
            // the requested read-only state.
            return new Preference(this, readOnly);
        }

		#endregion Constructors

		#region Public properties
	
		public string Setting
		{
			get { return _setting; }
			set
			{
				// The library is notified only when SetValue returns true. The null-conditional
				// call skips notification for a preference that has no CompLib.
				if (SetValue(ref _setting, value, nameof(Setting)))
				{
					CompLib?.OnPreferenceChanged(Name);
				}
			}
		}

		public override CompType CompType { get { return CompType.preferenceType; } }

		#endregion Public properties

		#region Public methods

		/// <summary>
		/// A null preference converts to an empty string rather than null. A preference whose field
		/// holds null still returns null.
		/// </summary>
		public static explicit operator string(Preference p)
		{
            return p != null 
                ? p._setting
                : string.Empty;
        }

		/// <summary>
		/// NumberStyles.None accepts only digits. "500" gives 500, but " 500", "-1", "+1" and
		/// "1,000" throw FormatException, and so does an empty setting. Values above int.MaxValue
		/// throw OverflowException, and a null field throws ArgumentNullException. Only a null
		/// preference falls back to 0.
		/// </summary>
		public static explicit operator int(Preference p)
		{
            return p != null 
                ? int.Parse(p._setting, NumberStyles.None, NumberFormatInfo.InvariantInfo)
                : 0;
        }

		public static explicit operator bool(Preference p)
		{
            // Only the text "True", in any letter case, gives true. Values such as "1", "yes", ""
            // or a null field all give false, and so does a null preference.
            return p != null && string.Equals(p._setting, "True", StringComparison.OrdinalIgnoreCase);
        }

		#endregion

        #region Public static methods

        /// <summary>
        /// Wraps without checking, so "USE NAMES" becomes "(USE NAMES)" but "(X)" becomes "((X))".
        /// Callers must pass the bare name.
        /// </summary>
        internal static string GetImportedPreferenceName(string name)
        {
            return "(" + name + ")";
        }

        internal static string GetExportedPreferenceName(string name)
        {
            // The leading and trailing parentheses are stripped independently and at most one of
            // each. "(USE NAMES)" gives "USE NAMES", "((X))" gives "(X)", and "X)" gives "X". A
            // null name throws, because StartsWith is called on it.
            if (name.StartsWith("("))
                name = name.Substring(1);
            if (name.EndsWith(")"))
                name = name.Substring(0, name.Length - 1);
            // For a bare name without parentheses, this reverses GetImportedPreferenceName:
            // exporting "(" + name + ")" returns the original name.
            return name;
        }

        #endregion
    }
}
