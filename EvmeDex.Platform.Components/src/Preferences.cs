/*
 * An abstract preference store that reads and writes string, bool and int values by name, where a
 * subclass supplies the storage, Contains, Remove and UndoGroup. On top of those primitives it
 * offers typed properties, packs string lists into one '|'-separated string, and forwards change
 * notifications through OnPropertyChanged. A static table assigns every known preference name to a
 * PreferenceClass. Protected helpers let a subclass look up that class and the name of the class's
 * "use shared" flag, which is itself one of the General preferences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvmeDex.Platform.Components {
	public abstract class Preferences : INotifyPropertyChanged {

		/// <summary>
		/// Getters are public and setters protected, so outside code writes values only through
		/// properties such as SharedCmp or through members a subclass adds.
		/// </summary>
		public abstract string GetString(string name, string dfltVal = "");
		protected abstract void SetString(string name, string val);
		public abstract bool GetBool(string name, bool dfltVal = false);
		protected abstract void SetBool(string name, bool val);
		public abstract int GetInt(string name, int dfltVal = 0);
		protected abstract void SetInt(string name, int val);

		/// <summary>
		/// Reads and writes a list through GetStrings and SetStrings. For example, setting { "a",
		/// "b" } stores "a|b", and reading it back gives two elements.
		/// </summary>
		public string[] SharedCmp { 
			get { return GetStrings(SharedCmpName, '|'); }
			set { SetStrings(SharedCmpName, value, '|'); }
		}

		/// <summary>
		/// Each name constant is both the storage key and a key in s_preferenceClassDict, so
		/// changing its text changes both the stored value and the class lookup.
		/// </summary>
		public const string SharedCmpName = "(SHARED CMP)";

		public int MaximumRepeatCount {
			// The Preference constant is only the fallback passed to GetInt; whether it is used
			// when the name is absent depends on the subclass's GetInt.
			get { return GetInt(MaximumRepeatCountName, Preference.DEF_MAX_REPEAT_COUNT); }
			set { SetInt(MaximumRepeatCountName, value); }
		}

		public const string MaximumRepeatCountName = "(MAX_REPEAT_COUNT)";

		public int MaximumStackDepth {
			get { return GetInt(MaximumStackDepthName, Preference.DEF_MAX_STACK_DEPTH); }
			set { SetInt(MaximumStackDepthName, value); }
		}

		public const string MaximumStackDepthName = "(MAX_STACK_DEPTH)";
		
		public abstract bool Contains(string name);

		public abstract bool Remove(string name);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The null-conditional call reads the event once, so raising it with no subscribers does
		/// nothing. It is protected internal so code elsewhere in the assembly can raise it for
		/// this store.
		/// </summary>
		protected internal void OnPropertyChanged(string propName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// Returns an IDisposable meant for a using block; msg is optional and is passed to the
		/// subclass unchanged.
		/// </summary>
		public abstract System.IDisposable UndoGroup(string msg = null);

		protected Preferences() {
		}

		/// <summary>
		/// Builds the name-to-class table once per type. A duplicate key in the initializer makes
		/// Add throw, which fails type initialization and every later use of Preferences. Lookups
		/// use the default string comparer, so names must match exactly, including case,
		/// parentheses and spaces.
		/// </summary>
		static Preferences() {
			s_preferenceClassDict = new Dictionary<string, PreferenceClass> { 
				// General
				{ "(TEMPLATE TITLE)", PreferenceClass.General },
				{ "(TEMPLATE DESCRIPTION)", PreferenceClass.General },
				{ "(POINTED TO CMP)", PreferenceClass.General },
				{ SharedCmpName, PreferenceClass.General },
				{ "(TEMPLATE_ID)", PreferenceClass.General },
				{ "(ADDITIONAL_TEMPLATES)", PreferenceClass.General },
				{ "(OTHER_ADDITIONAL_FILES)", PreferenceClass.General },
				{ "(USE_SHARED_INTERVIEW_PROPS)", PreferenceClass.General },
				{ "(USE_SHARED_ASSEMBLY_PROPS)", PreferenceClass.General },
				{ "(USE_SHARED_HIDDENDATA_PROPS)", PreferenceClass.General },
				{ "(USE_SHARED_SERVER_PROPS)", PreferenceClass.General },
				{ "(USE_SHARED_ANSWERUPLOAD_PROPS)", PreferenceClass.General },
				{ "(AUXILIARY_TEMPLATE_ONLY)", PreferenceClass.General },

				// Interview
				{ "(USE_INTERVIEW_COMPUTATION)", PreferenceClass.Interview },
				{ "(GENERATE_DEFAULT_INTERVIEW)", PreferenceClass.Interview },
				{ "(HIDE_INTERVIEW_OUTLINE)", PreferenceClass.Interview },
				{ "(DISABLE_IRRELEVANT_ANSWERS)", PreferenceClass.Interview },
				{ "(HIDE_END_OF_INTERVIEW)", PreferenceClass.Interview },
				{ "(USE DEFAULT DLG TITLE ALWAYS)", PreferenceClass.Interview },
				{ "(HELP BUTTON TEXT)", PreferenceClass.Interview },
				{ "(CUSTOM_INTERVIEW)", PreferenceClass.Interview },
				{ "(ASKED_IRREL_VAR_ARCHIVE)", PreferenceClass.Interview },
				{ "(UNASKED_REL_VAR_ARCHIVE)", PreferenceClass.Interview },
				{ "(IRREL_VAR_DEFAULT)", PreferenceClass.Interview },
				{ "(USE_RAGGED_PROMPTS)", PreferenceClass.Interview },
				{ "(COMBINE_DEF_DLGS)", PreferenceClass.Interview },

				// Assembly
				{ "(MOVE TO TYPE HERE)", PreferenceClass.Assembly },
				{ "(NO ANSWER FILE)", PreferenceClass.Assembly },
				{ "(DEFAULT DLG TITLE)", PreferenceClass.Assembly },
				{ "(USE NAMES)", PreferenceClass.Assembly },
				{ "(UNANSWERED VAR PLACEHOLDER)", PreferenceClass.Assembly },
				{ MaximumRepeatCountName, PreferenceClass.Assembly },
				{ MaximumStackDepthName, PreferenceClass.Assembly },
				{ "(PROCESS_DLGS_WHILE_ASM_DOCS)", PreferenceClass.Assembly },
				{ "(MARK_ANSWER_FIELDS)", PreferenceClass.Assembly },
				{ "(ENABLE_EDIT_ANSWER)", PreferenceClass.Assembly },
				{ "(UPDATE_TOC)", PreferenceClass.Assembly },
				{ "(UPDATE_TOC_DESKTOP)", PreferenceClass.Assembly },
				{ "(UPDATE_TOC_SERVER)", PreferenceClass.Assembly },
				{ "(OUTPUT_AS_PDF)", PreferenceClass.Assembly },
				{ "(OUTPUT_AS_PDF_CONDITION)", PreferenceClass.Assembly },
				{ "(MACRO_TEMPLATE_FILE)", PreferenceClass.Assembly },
				{ "(COMMON_COMPONENT_FILE)", PreferenceClass.Assembly },
				{ "(USE_DOCUMENT_TITLE_COMPUTATION)", PreferenceClass.Assembly },
				{ "(DOCUMENT_TITLE_COMPUTATION)", PreferenceClass.Assembly },

				// Hidden Data
				{ "(REMOVE_REVISION_IDS)", PreferenceClass.HiddenData },
				{ "(REMOVE_PROPERTY_CODES)", PreferenceClass.HiddenData },
				{ "(REMOVE_STYLES)", PreferenceClass.HiddenData },
				{ "(REMOVE_METAFILES)", PreferenceClass.HiddenData },
				{ "(REMOVE_HD_ANSWER_MARKS)", PreferenceClass.HiddenData },
				{ "(REMOVE_ANNOTATIONS)", PreferenceClass.HiddenData },
				{ "(REMOVE_TRACKED_CHANGES)", PreferenceClass.HiddenData },
				{ "(REMOVE_CHANGE_TRACKING)", PreferenceClass.HiddenData },
				{ "(REMOVE_TITLE)", PreferenceClass.HiddenData },
				{ "(REMOVE_SUBJECT)", PreferenceClass.HiddenData },
				{ "(REMOVE_AUTHOR)", PreferenceClass.HiddenData },
				{ "(REMOVE_MANAGER)", PreferenceClass.HiddenData },
				{ "(REMOVE_COMPANY)", PreferenceClass.HiddenData },
				{ "(REMOVE_CATEGORY)", PreferenceClass.HiddenData },
				{ "(REMOVE_KEYWORDS)", PreferenceClass.HiddenData },
				{ "(REMOVE_COMMENTS)", PreferenceClass.HiddenData },
				{ "(REMOVE_HYPERLINK_BASE)", PreferenceClass.HiddenData },
				{ "(REMOVE_STATISTICS)", PreferenceClass.HiddenData },
				{ "(REMOVE_CUSTOM_PROPERTIES)", PreferenceClass.HiddenData },
				{ "(REMOVE_EDITABLE_TEXT_BOOKMARKS)", PreferenceClass.HiddenData },
				{ "(REMOVE_HTML_INFO)", PreferenceClass.HiddenData },
				{ "(REMOVE_UNUSED_HEADERS_AND_FOOTERS)", PreferenceClass.HiddenData },
				{ "(REMOVE_PROOFING)", PreferenceClass.HiddenData },
				{ "(REMOVE_GO_BACK_BKMK)", PreferenceClass.HiddenData },

				// Server
				{ "(ONLINE COMPATIBILITY MODE)", PreferenceClass.Server },
				{ "(SERVER_INITIAL_INTERVIEW_OUTLINE)", PreferenceClass.Server },
				{ "(SERVER_INITIAL_RESOURCE_PANE)", PreferenceClass.Server },
				{ "(SERVER_INITIAL_INSTANT_UPDATE)", PreferenceClass.Server },
				{ "(SERVER_CAN_CHANGE_INTERVIEW_OUTLINE)", PreferenceClass.Server },
				{ "(SERVER_CAN_CHANGE_RESOURCE_PANE)", PreferenceClass.Server },
				{ "(SERVER_CAN_CHANGE_INSTANT_UPDATE)", PreferenceClass.Server },
				{ "(DISALLOW_DOCUMENT_PREVIEW)", PreferenceClass.Server },
				{ "(SERVER_SINGLE_PAGE_INTERVIEW)", PreferenceClass.Server },
				{ "(SERVER_CAN_CHANGE_SINGLE_PAGE_INTERVIEW)", PreferenceClass.Server },

				// Answer Upload
				{ "(UPLOAD URL)", PreferenceClass.AnswerUpload },
				{ "(UPLOAD URL DESCRIPTION)", PreferenceClass.AnswerUpload },
				{ "(UPLOAD ALWAYS)", PreferenceClass.AnswerUpload },

				// Miscellaneous
				{ "(EXPIRATION)", PreferenceClass.Miscellaneous },
				{ "(CONTROL FILE)", PreferenceClass.Miscellaneous },
				{ "(REGISTER)", PreferenceClass.Miscellaneous },
				{ "(EXPIRE MESSAGE)", PreferenceClass.Miscellaneous },
				{ "(VIEWS_INI)", PreferenceClass.Miscellaneous },
				{ "(VIEWS COMMON SWITCHES)", PreferenceClass.Miscellaneous },
				{ "(WARN_SET_AND_SAVED)", PreferenceClass.Miscellaneous },
				{ "(WARN_SET_AND_ASKED)", PreferenceClass.Miscellaneous },
				{ "(WARN_ASKED_TWICE)", PreferenceClass.Miscellaneous },
				{ "(WARN_USED_THEN_SET)", PreferenceClass.Miscellaneous },
				{ "(WARN_USED_THEN_ASKED)", PreferenceClass.Miscellaneous },
				{ "(WATCH_VARIABLES)", PreferenceClass.Miscellaneous },
				{ "(LIST_USED_IN_COMPONENTS)", PreferenceClass.Miscellaneous },
				{ "(INCLUDE_SET_VARS_IN_REPEAT_COUNT)", PreferenceClass.Miscellaneous },
			};
		}

		/// <summary>
		/// Throws instead of guessing for any name missing from the table. For example,
		/// "(TEMPLATE_ID)" gives General, while an unlisted name throws InvalidOperationException.
		/// </summary>
		protected PreferenceClass GetPreferenceClass(string name) {
			if (!s_preferenceClassDict.TryGetValue(name, out PreferenceClass pc))
				throw new InvalidOperationException(string.Format("The preference '{0}' does not have a preference class defined for it.", name));
			return pc;
		}

		/// <summary>
		/// Maps a class to the name of its opt-in flag, for example Assembly to
		/// "(USE_SHARED_ASSEMBLY_PROPS)". General and Miscellaneous reach the default branch and
		/// throw. Because every flag is registered as General, asking for the flag's own class and
		/// passing the result back here throws as well.
		/// </summary>
		protected string GetUseSharedPreferenceName(PreferenceClass preferenceClass) {
			switch (preferenceClass) {
				case PreferenceClass.Interview: return "(USE_SHARED_INTERVIEW_PROPS)";
				case PreferenceClass.Assembly: return "(USE_SHARED_ASSEMBLY_PROPS)";
				case PreferenceClass.HiddenData: return "(USE_SHARED_HIDDENDATA_PROPS)";
				case PreferenceClass.Server: return "(USE_SHARED_SERVER_PROPS)";
				case PreferenceClass.AnswerUpload: return "(USE_SHARED_ANSWERUPLOAD_PROPS)";
				default: throw new InvalidOperationException(string.Format("Undefined preference class '{0}'.", preferenceClass.ToString()));
			}
		}

		/// <summary>
		/// Filled only by the static constructor; the shown code never changes it afterwards.
		/// </summary>
		static readonly Dictionary<string, PreferenceClass> s_preferenceClassDict;

		/// <summary>
		/// Asks GetString with a null default so that a missing value yields an empty array. A
		/// stored empty string splits to one empty element, and "x|y|" splits to three elements,
		/// the last of them empty.
		/// </summary>
		protected string[] GetStrings(string name, char separator = '|') {
			string s = GetString(name, null);
			return s == null ? new string[0] : s.Split(separator);
		}

		/// <summary>
		/// A null array passes null on to SetString. An empty array joins to "", which GetStrings
		/// later reads back as { "" }, not as an empty array.
		/// </summary>
		protected void SetStrings(string name, string[] val, char separator = '|') {
			SetString(name, val == null ? null : string.Join(separator.ToString(), val));
		}
	}
}
