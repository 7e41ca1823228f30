/*
 * Loads EvmeDex.Platform.Native.FormView.dll from the executing assembly's directory and finds the
 * HotFormsWrap type in it. It then calls that type's methods by reflection to create and destroy
 * sessions, fetch field location text and answer PDF capability queries. The assembly and type are
 * cached in static fields only on success, so a failed load is tried again on the next call. Each
 * forwarding method resolves the type itself and returns null or false on failure, so Load is not
 * a precondition, only an early way to get the error text. Command and message ids and
 * switch-based enum converters sit alongside.
 */
using System;
using System.Reflection;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Wrapper for the HotFormsWrap class in the native form view assembly.
    /// </summary>
    public static class HotForms
    {
        /// <summary>
        /// Four consecutive notification codes, 1793 through 1796. They lie above every HF_IDM id
        /// declared here, including HF_IDM_FIRSTCHILD at 1000.
        /// </summary>
        public const int HFN_UPDATE_STATUS_TEXT = 1793;
        public const int HFN_UPDATE_TOOLBAR = 1794;
        public const int HFN_INVALIDATE_INTERVIEW = 1795;
        public const int HFN_UPDATE_FIELDINFO = 1796;

        /// <summary>
        /// Command ids are grouped by hundreds per menu: 100s file, 200s edit, 300s view with tab
        /// keys at 350-358, 400s zoom, 500s field, 600s form, 700s tools, 800s window and 900s
        /// help. HF_IDM_FIRST shares 100 with HF_IDM_FILE_MENU. The numbering has gaps such as 111
        /// and 216-217, so not every value in a range names a command.
        /// </summary>
        public const int HF_IDM_FIRST = 100;
        public const int HF_IDM_FILE_MENU = 100;
        public const int HF_IDM_FILE_NEW = 101;
        public const int HF_IDM_FILE_OPEN = 102;
        public const int HF_IDM_FILE_OPENDOC = 103;
        public const int HF_IDM_FILE_OPEN_SUBMENU = 104;
        public const int HF_IDM_FILE_OPEN_BUTTON = 105;
        public const int HF_IDM_FILE_CLOSE = 106;
        public const int HF_IDM_FILE_CLOSEALL = 107;
        public const int HF_IDM_FILE_SAVE = 108;
        public const int HF_IDM_FILE_SAVEAS = 109;
        public const int HF_IDM_FILE_LIBRARY = 110;
        public const int HF_IDM_FILE_PRINT_DUPLEX = 112;
        public const int HF_IDM_FILE_PRINT = 113;
        public const int HF_IDM_FILE_PRINT_SETUP = 114;
        public const int HF_IDM_FILE_SENDTO = 115;
        public const int HF_IDM_FILE_PREF = 116;
        public const int HF_IDM_FILE_PREFERENCES = 117;
        public const int HF_IDM_FILE_PREF_REGFIELDS_PROP = 118;
        public const int HF_IDM_FILE_PREF_REGFIELDS_OVFL = 119;
        public const int HF_IDM_FILE_PREF_CHECKBOXES_PROP = 120;
        public const int HF_IDM_FILE_PREF_COLORS = 121;
        public const int HF_IDM_FILE_PREF_NEWFORMS_PROP = 122;
        public const int HF_IDM_FILE_PREF_NEWFORMS_ADDM = 123;
        public const int HF_IDM_FILE_EXIT = 124;
        public const int HF_IDM_FILE_FILE1 = 125;
        public const int HF_IDM_FILE_FILE2 = 126;
        public const int HF_IDM_FILE_FILE3 = 127;
        public const int HF_IDM_FILE_FILE4 = 128;
        public const int HF_IDM_FILE_FILE5 = 129;
        public const int HF_IDM_FILE_FILE6 = 130;
        public const int HF_IDM_FILE_FILE7 = 131;
        public const int HF_IDM_FILE_FILE8 = 132;
        public const int HF_IDM_FILE_FILE9 = 133;
        public const int HF_IDM_EDIT_MENU = 200;
        public const int HF_IDM_EDIT_UNDO = 201;
        public const int HF_IDM_EDIT_REDO = 202;
        public const int HF_IDM_EDIT_CUT = 203;
        public const int HF_IDM_EDIT_COPY = 204;
        public const int HF_IDM_EDIT_COPY_ADDENDUM = 205;
        public const int HF_IDM_EDIT_PASTE = 206;
        public const int HF_IDM_EDIT_DELETE = 207;
        public const int HF_IDM_EDIT_SELECT_ALL = 208;
        public const int HF_IDM_EDIT_REPLACECONTENT = 209;
        public const int HF_IDM_EDIT_DELETEPAGES = 210;
        public const int HF_IDM_EDIT_INSERTPAGES = 211;
        public const int HF_IDM_EDIT_GLOBALCHANGE = 212;
        public const int HF_IDM_EDIT_FIND = 213;
        public const int HF_IDM_EDIT_FIND_NEXT = 214;
        public const int HF_IDM_EDIT_FIND_PREVIOUS = 215;
        public const int HF_IDM_EDIT_INSERT_REPETITION = 218;
        public const int HF_IDM_EDIT_DELETE_REPETITION = 219;
        public const int HF_IDM_EDIT_MOVE_REPETITION_UP = 220;
        public const int HF_IDM_EDIT_MOVE_REPETITION_DOWN = 221;
        public const int HF_IDM_VIEW_MENU = 300;
        public const int HF_IDM_VIEW_FIRST_PAGE = 301;
        public const int HF_IDM_VIEW_PREVIOUS_PAGE = 302;
        public const int HF_IDM_VIEW_NEXT_PAGE = 303;
        public const int HF_IDM_VIEW_LAST_PAGE = 304;
        public const int HF_IDM_VIEW_GOTO_PAGE = 305;
        public const int HF_IDM_VIEW_FIELD_BACKGROUNDS = 307;
        public const int HF_IDM_VIEW_FIELD_VARIABLES = 308;
        public const int HF_IDM_VIEW_THUMBNAILS = 309;
        public const int HF_IDM_VIEW_TOOLBAR = 310;
        public const int HF_IDM_VIEW_STATUSBAR = 311;
        public const int HF_IDM_VIEW_GOTO_ANSWER_IN_INTERVIEW = 312;
        public const int HF_IDM_VIEW_ERASE_ANSWER = 313;
        public const int HF_IDM_VIEW_REDRAW = 320;
        public const int HF_IDM_VIEW_PGUP = 321;
        public const int HF_IDM_VIEW_PGDN = 322;
        public const int HF_IDM_VIEW_HOME = 323;
        public const int HF_IDM_VIEW_END = 324;
        public const int HF_IDM_VIEW_SHOW_PDF_FIELDS = 325;
        public const int HF_IDM_TAB_KEY = 350;
        public const int HF_IDM_BACKTAB_KEY = 351;
        public const int HF_IDM_ENTER_KEY = 352;
        public const int HF_IDM_TAB_UNANS_KEY = 353;
        public const int HF_IDM_BACKTAB_UNANS_KEY = 354;
        public const int HF_IDM_TAB_END_KEY = 355;
        public const int HF_IDM_BACKTAB_END_KEY = 356;
        public const int HF_IDM_TAB_MATCH_KEY = 357;
        public const int HF_IDM_BACKTAB_MATCH_KEY = 358;
        public const int HF_IDM_ZOOM_MENU = 400;
        public const int HF_IDM_ZOOM_FIT_WINDOW = 401;
        public const int HF_IDM_ZOOM_FIT_WIDTH = 402;
        public const int HF_IDM_ZOOM_FIT_HEIGHT = 403;
        public const int HF_IDM_ZOOM_IN = 410;
        public const int HF_IDM_ZOOM_OUT = 411;
        public const int HF_IDM_ZOOM_25 = 420;
        public const int HF_IDM_ZOOM_50 = 421;
        public const int HF_IDM_ZOOM_75 = 422;
        public const int HF_IDM_ZOOM_100 = 425;
        public const int HF_IDM_ZOOM_200 = 427;
        public const int HF_IDM_ZOOM_400 = 428;
        public const int HF_IDM_ZOOM_SPECIFY = 429;
        public const int HF_IDM_FIELD_MENU = 500;
        public const int HF_IDM_FIELD_VARIABLE = 501;
        public const int HF_IDM_FIELD_EDITCOMPONENT	=502;
        public const int HF_IDM_FIELD_ASK = 503;
        public const int HF_IDM_FIELD_INSERT = 504;
        public const int HF_IDM_FIELD_REPEAT = 505;
        public const int HF_IDM_FIELD_FILL = 506;
        public const int HF_IDM_FIELD_EXAMPLE = 507;
        public const int HF_IDM_FIELD_RESIZEMOVE = 508;
        public const int HF_IDM_FIELD_OVERRIDE = 509;
        public const int HF_IDM_FIELD_INACTIVE = 510;
        public const int HF_IDM_FIELD_CHECKOVERFLOW = 511;
        public const int HF_IDM_FIELD_FONT = 512;
        public const int HF_IDM_FIELD_PROPERTIES = 513;
        public const int HF_IDM_FIELD_LAYOUT = 514;
        public const int HF_IDM_FIELD_OVERFLOW = 515;
        public const int HF_IDM_FIELD_ORDER = 516;
        public const int HF_IDM_FIELD_POSITION = 517;
        public const int HF_IDM_FIELD_CLEAR_VARIABLE = 518;
        public const int HF_IDM_FIELD_DETECT = 519;
        public const int HF_IDM_FIELD_ALIGN = 520;
        public const int HF_IDM_FIELD_GROUP_AS_TABLE = 521;
        public const int HF_IDM_FIELD_GROUP = 522;
        public const int HF_IDM_FIELD_UNGROUP = 523;
        public const int HF_IDM_FIELD_CALENDARBUTTON = 524;
        public const int HF_IDM_FIELD_WIZARDBUTTON = 525;
        public const int HF_IDM_FIELD_SPREADBUTTON = 526;
        public const int HF_IDM_FIELD_HELPBUTTON = 527;
        public const int HF_IDM_FORM_MENU = 600;
        public const int HF_IDM_FORM_SPELLCHECK = 602;
        public const int HF_IDM_FORM_COMPONENT_STUDIO = 603;
        public const int HF_IDM_FORM_ASK = 604;
        public const int HF_IDM_FORM_PROPERTIES = 605;
        public const int HF_IDM_FORM_ADDENDUM = 606;
        public const int HF_IDM_FORM_CHECKOVERFLOW = 607;
        public const int HF_IDM_FORM_PDFPRINT = 608;
        public const int HF_IDM_FORM_OVFLDECISION = 609;
        public const int HF_IDM_FORM_INTERVIEW = 610;
        public const int HF_IDM_FORM_ACROBATFIELDS = 611;
        public const int HF_IDM_FORM_CHECKFILLABLEFIELDS = 612;
        public const int HF_IDM_FORM_CREATEVARIABLES = 613;
        public const int HF_IDM_FORM_TEMPLATE_PROPERTIES = 614;
	    public const int HF_IDM_TOOLS_MENU = 700;
        public const int HF_IDM_TOOLS_FILL = 701;
        public const int HF_IDM_TOOLS_SELECT = 702;
        public const int HF_IDM_TOOLS_TEXT = 703;
        public const int HF_IDM_TOOLS_HAND = 704;
        public const int HF_IDM_TOOLS_ZOOM_IN = 705;
        public const int HF_IDM_TOOLS_ZOOM_OUT = 706;
        public const int HF_IDM_WINDOW_MENU = 800;
        public const int HF_IDM_WINDOW_NEW_WINDOW = 801;
        public const int HF_IDM_WINDOW_TILE_VERTICAL = 802;
        public const int HF_IDM_WINDOW_TILE_HORIZONTAL = 803;
        public const int HF_IDM_WINDOW_CASCADE = 804;
        public const int HF_IDM_WINDOW_FILELIST = 806;		
        public const int HF_IDM_HELP_MENU = 900;
        public const int HF_IDM_HELP_CONTENTS = 901;
        public const int HF_IDM_HELP_WHATSTHIS = 902;
        public const int HF_IDM_HELP_ONLINESUPPORT = 903;
        public const int HF_IDM_HELP_SEARCH = 904;
        public const int HF_IDM_HELP_GLOSSARY = 905;
        public const int HF_IDM_HELP_ABOUT = 909;
        public const int HF_IDM_HELP_CONTEXTHELP = 910;
        public const int HF_IDM_HELP_F1KEY = 911;
        public const int HF_IDM_SYSTEM_MENU = 912;
        /// <summary>
        /// HF_IDM_LAST equals HF_IDM_SYSTEM_MENU at 912, so the inclusive range 100 to 912 covers
        /// every HF_IDM id except HF_IDM_FIRSTCHILD, which sits above it at 1000.
        /// </summary>
        public const int HF_IDM_LAST = 912;
        public const int HF_IDM_FIRSTCHILD = 1000;

        /// <summary>
        /// WM_USER is the Windows base for private window messages, and the ids below are offsets
        /// from it. For example, WM_USER_CMDLINE 0x0464 is WM_USER + 100, and WM_USER_TBBUTTON is
        /// 0x0400 + 500 = 1524.
        /// </summary>
        public const int WM_USER = 0x0400;
        public const int WM_USER_CMDLINE = 0x0464;
        public const int WM_USER_CMDLINE_ATOM = 0x0466;
        /// <summary>
        /// This value lies between WM_USER_CMDLINE and WM_USER_CMDLINE_ATOM even though it is
        /// declared after them, so the five values run from 0x0464 to 0x0468 without gaps.
        /// </summary>
        public const int WM_USER_ADDVARIABLE = 0x0465;
        public const int WM_USER_CHECKFOCUS = 0x0467;
        public const int WM_USER_THUMBUPDATE = 0x0468;
        public const int WM_USER_TBBUTTON = WM_USER + 500;

        /// <summary>
        /// Assigned only after Assembly.LoadFrom succeeds and never cleared; once set, later calls
        /// return it directly.
        /// </summary>
        static Assembly s_nativeFormViewAssembly = null;
        /// <summary>
        /// Assigned only after the HotFormsWrap lookup succeeds; every reflection call in this
        /// class resolves its method through this type.
        /// </summary>
        static Type s_nativeHotFormsType = null;

        /// <summary>
        /// Maps the four shared members by name; any value not matching one of those cases exactly
        /// becomes UNKNOWN. Example: ToFldTypes(HF_FLDTYPE.UNKNOWN) gives NONE, and ToFldType(NONE)
        /// falls to the default and gives UNKNOWN again, while EDIT maps to EDIT both ways.
        /// </summary>
        public static HF_FLDTYPE ToFldType(HF_FLDTYPES t)
        {
            switch (t)
            {
                case HF_FLDTYPES.EDIT:
                    return HF_FLDTYPE.EDIT;
                case HF_FLDTYPES.CHECKBOX:
                    return HF_FLDTYPE.CHECKBOX;
                case HF_FLDTYPES.CONTROL:
                    return HF_FLDTYPE.CONTROL;
                case HF_FLDTYPES.RESOURCE:
                    return HF_FLDTYPE.RESOURCE;
                default:
                    return HF_FLDTYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// Reverses ToFldType for the same four members; anything else, UNKNOWN included, becomes
        /// NONE and raises no error.
        /// </summary>
        public static HF_FLDTYPES ToFldTypes(HF_FLDTYPE t)
        {
            switch(t)
            {
                case HF_FLDTYPE.EDIT:
                    return HF_FLDTYPES.EDIT;
                case HF_FLDTYPE.CHECKBOX:
                    return HF_FLDTYPES.CHECKBOX;
                case HF_FLDTYPE.CONTROL:
                    return HF_FLDTYPES.CONTROL;
                case HF_FLDTYPE.RESOURCE:
                    return HF_FLDTYPES.RESOURCE;
                default:
                    return HF_FLDTYPES.NONE;
            }
        }

        /// <summary>
        /// Uses the same scheme for display types, with five shared members; unmatched values
        /// become HF_DSPTYPE.UNKNOWN.
        /// </summary>
        public static HF_DSPTYPE ToDspType(HF_DSPTYPES t)
        {
            switch (t)
            {
                case HF_DSPTYPES.TEXT:
                    return HF_DSPTYPE.TEXT;
                case HF_DSPTYPES.IMAGE:
                    return HF_DSPTYPE.IMAGE;
                case HF_DSPTYPES.BARCODE:
                    return HF_DSPTYPE.BARCODE;
                case HF_DSPTYPES.STRIKETHROUGH:
                    return HF_DSPTYPE.STRIKETHROUGH;
                case HF_DSPTYPES.CIRCLED:
                    return HF_DSPTYPE.CIRCLED;
                default:
                    return HF_DSPTYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// Unmatched display types, UNKNOWN among them, map to NONE, as in ToFldTypes.
        /// </summary>
        public static HF_DSPTYPES ToDspTypes(HF_DSPTYPE t)
        {
            switch(t)
            {
                case HF_DSPTYPE.TEXT:
                    return HF_DSPTYPES.TEXT;
                case HF_DSPTYPE.IMAGE:
                    return HF_DSPTYPES.IMAGE;
                case HF_DSPTYPE.BARCODE:
                    return HF_DSPTYPES.BARCODE;
                case HF_DSPTYPE.STRIKETHROUGH:
                    return HF_DSPTYPES.STRIKETHROUGH;
                case HF_DSPTYPE.CIRCLED:
                    return HF_DSPTYPES.CIRCLED;
                default:
                    return HF_DSPTYPES.NONE;
            }
        }

        /// <summary>
        /// Forces the assembly and type to be resolved and cached. When either step fails, it
        /// returns false with the loader's message in errMsg, for example in a 64-bit process.
        /// </summary>
        public static bool Load(out string errMsg)
        {
            if (GetNativeHotFormsType(out errMsg) != null)
                return true;
            else
                return false;
        }

        public static IHotFormsSession CreateSession(HF_STYPE stype, out string errmsg)
        {
            // errmsg is assigned first so it is set even on the early return;
            // GetNativeHotFormsType assigns it again right after.
            errmsg = string.Empty;
            Type type = GetNativeHotFormsType(out errmsg);
            if (type == null)
                return null;
            MethodInfo mi = type.GetMethod("CreateSession");
            // args[1] starts as null for the out parameter; Invoke writes the callee's value back
            // into the array, which is why errmsg is read from args[1] afterwards.
            object[] args = new object[] { stype, null };
            // The null first argument makes Invoke call a static method. The as cast yields null
            // rather than throwing if the returned object is not an IHotFormsSession.
            IHotFormsSession session = mi.Invoke(null, args) as IHotFormsSession;
            errmsg = args[1] as string;
            return session;
        }

        public static bool DestroySession(IHotFormsSession session)
        {
            // The resolution error text is discarded here, so callers see only false when the
            // assembly or type cannot be found.
            Type type = GetNativeHotFormsType(out string errMsg);
            if (type == null)
                return false;

            MethodInfo mi = type.GetMethod("DestroySession");
            object[] args = new object[] { session };
            return (bool)mi.Invoke(null, args);
        }

        public static bool GetFieldLocationText(out string text, string location, bool relpnr)
        {
            // text is set to null first so the out parameter is assigned on the early return path.
            text = null;
            Type type = GetNativeHotFormsType(out string errMsg);
            if (type == null)
                return false;

            MethodInfo mi = type.GetMethod("GetFieldLocationText");
            // Invoke needs the arguments in the callee's order, with the out text first. After the
            // call, args[0] holds the returned text, and the bool result is unboxed separately.
            object[] args = new object[] { null, location, relpnr };
            bool b = (bool) mi.Invoke(null, args);
            text = args[0] as string;
            return b;
        }

        /// <summary>
        /// Each capability query below forwards through GetBool to a method of the same name, so
        /// false can mean either that the feature is absent or that the assembly could not be
        /// loaded.
        /// </summary>
        public static bool HasBasicPDFSupport()
        {
            return GetBool("HasBasicPDFSupport");
        }

        public static bool HasExtendedPDFSupport()
        {
            return GetBool("HasExtendedPDFSupport");
        }

        public static bool HasPDFAdvantage()
        {
            return GetBool("HasPDFAdvantage");
        }

        public static bool BasicPDFSupportExists()
        {
            return GetBool("BasicPDFSupportExists");
        }

        public static bool ExtendedPDFSupportExists()
        {
            return GetBool("ExtendedPDFSupportExists");
        }

        public static bool PDFAdvantageExists()
        {
            return GetBool("PDFAdvantageExists");
        }

        public static bool HasPDFSecuritySupport()
        {
            return GetBool("HasPDFSecuritySupport");
        }

        public static bool HasPDFPageRotationSupport()
        {
            return GetBool("HasPDFPageRotationSupport");
        }

        private static Assembly GetNativeFormViewAssembly(out string errMsg)
        {
            errMsg = string.Empty;

            if (s_nativeFormViewAssembly != null)
                return s_nativeFormViewAssembly;

            // This check runs before any load attempt and caches nothing, so in a 64-bit process
            // every call returns null with this message.
            if (System.Environment.Is64BitProcess)
            {
                errMsg = "Unmanaged form view assembly is not supported in 64bit processes.";
                return null;
            }
            // Load the native form view assembly.
            string assyName = "EvmeDex.Platform.Native.FormView.dll";
            string assyFilePath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Util.GetExecutingAssemblyFilePath()), assyName);
            Assembly assy;
            try
            {
                assy = Assembly.LoadFrom(assyFilePath);
                s_nativeFormViewAssembly = assy;
            }
            catch (System.Exception e)
            {
                // Any exception from LoadFrom is reported through errMsg and leaves the cache
                // empty, so the next call tries the load again.
                errMsg = e.Message;
                assy = null;
            }
            return assy;
        }

        private static Type GetNativeHotFormsType(out string errMsg)
        {
            errMsg = string.Empty;

            // First, see if we've already cached a reference to the type.
            if (s_nativeHotFormsType != null)
                return s_nativeHotFormsType;

            // Reuses the cached assembly when present; when loading fails, its errMsg is passed
            // straight back.
            Assembly assy = GetNativeFormViewAssembly(out errMsg);
            if (assy == null)
                return null;

            // Get the HotForms type.
            Type type = assy.GetType("EvmeDex.Platform.Native.FormView.HotFormsWrap");
            // A missing type is not cached, so each later call repeats GetType on the already
            // loaded assembly.
            if (type == null)
            {
                errMsg = "Type HotFormsWrap not found in native form view assembly";
                return null;
            }
            s_nativeHotFormsType = type;
            return type;
        }

        /// <summary>
        /// Resolves the type, looks up funcName as a public method, invokes it with a null target
        /// and no arguments, and unboxes the bool it returns; the resolution error text is dropped.
        /// </summary>
        private static bool GetBool(string funcName)
        {
            Type type = GetNativeHotFormsType(out string errMsg);
            if (type == null)
                return false;

            MethodInfo mi = type.GetMethod(funcName);
            object[] args = new object[] { };
            return (bool)mi.Invoke(null, args);
        }

    }
}
