using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System.IO;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// Template settings kept as named text values, with typed properties over them. Every change
	/// goes through SetString or Remove, which record undo steps and raise change notifications.
	/// </summary>
	public class TemplateProperties : UndoableDocument, IEnumerable<KeyValuePair<string, string>>, IEquatable<TemplateProperties> {
		#region Fields

		/// <summary>
		/// Keys are parenthesised preference names, compared ordinally. Values are never null,
		/// because a null write removes the key.
		/// </summary>
		private Dictionary<string, string> _properties;
		/// <summary>
		/// The cached read-only copy returned by Snapshot. It is cleared in Invalidate.
		/// </summary>
		private TemplateProperties _snapshot;

		/// <summary>
		/// An empty, read-only TemplateProperties object.
		/// </summary>
		public static readonly TemplateProperties Empty = new TemplateProperties(true);

		#endregion

		#region Preference name constants

		/// <summary>
		/// "(TEMPLATE TITLE)" -- String -- User-specified <see cref="Component"/> title for interview
		/// </summary>
		public const string TemplateTitleName = "(TEMPLATE TITLE)";
		/// <summary>
		/// "(TEMPLATE DESCRIPTION)" -- String -- User-specified <see cref="Component"/> description
		/// </summary>
		public const string TemplateDescriptionName = "(TEMPLATE DESCRIPTION)";
		/// <summary>
		/// "(POINTED TO CMP)" -- String -- pointed to (original) <see cref="Component"/> name
		/// </summary>
		public const string PointedToCmpName = "(POINTED TO CMP)";
		/// <summary>
		/// "(AUXILIARY_TEMPLATE_ONLY)" -- Boolean -- true if <see cref="Template.AuxiliaryTemplateOnly"/>
		/// </summary>
		public const string AuxiliaryTemplateOnlyName = "(AUXILIARY_TEMPLATE_ONLY)";
		/// <summary>
		/// "(REPEAT_CONTEXT)" -- String -- user-defined Repeat Context
		/// </summary>
		public const string RepeatContextName = "(REPEAT_CONTEXT)";
		/// <summary>
		/// "(USE_INTERVIEW_COMPUTATION)" -- Boolean -- true if Template.UseInterviewComputation
		/// </summary>
		public const string UseInterviewComputationName = "(USE_INTERVIEW_COMPUTATION)";
		/// <summary>
		/// "(GENERATE_DEFAULT_INTERVIEW)" -- Boolean -- true if <see cref="Template.GenerateDefaultInterview"/>
		/// </summary>
		public const string GenerateDefaultInterviewName = "(GENERATE_DEFAULT_INTERVIEW)";
		/// <summary>
		/// "(HIDE_INTERVIEW_OUTLINE)" -- Boolean -- for Template.HideInterviewOutline
		/// </summary>
		public const string HideInterviewOutlineName = "(HIDE_INTERVIEW_OUTLINE)";
		/// <summary>
		/// "(DISABLE_IRRELEVANT_ANSWERS)" -- Boolean -- for Template.DisableIrrelevantAnswers
		/// </summary>
		public const string DisableIrrelevantAnswersName = "(DISABLE_IRRELEVANT_ANSWERS)";
		/// <summary>
		/// "(HIDE_END_OF_INTERVIEW)" -- Boolean -- for Template.HideEndOfInterview
		/// </summary>
		public const string HideEndOfInterviewName = "(HIDE_END_OF_INTERVIEW)";
		/// <summary>
		/// "(HELP BUTTON TEXT)" -- String -- for Template.HelpButtonText
		/// </summary>
		public const string HelpButtonTextName = "(HELP BUTTON TEXT)";
		/// <summary>
		/// "(CUSTOM_INTERVIEW)" -- String -- for custom <see cref="Component"/> name for run interview service
		/// </summary>
		public const string CustomInterviewName = "(CUSTOM_INTERVIEW)";
		/// <summary>
		/// "(ASKED_IRREL_VAR_ARCHIVE)" -- String -- for default archive enclosure for <see cref="EvmeDex.Platform.Answers.Variable"/> that are asked but irrelevant
		/// </summary>
		public const string AskedIrrelevantVariableArchiveName = "(ASKED_IRREL_VAR_ARCHIVE)";
		/// <summary>
		/// "(UNASKED_REL_VAR_ARCHIVE)" -- String -- for default archive enclosure for <see cref="EvmeDex.Platform.Answers.Variable"/> that are relevant but unasked
		/// </summary>
		public const string UnaskedRelevantVariableArchiveName = "(UNASKED_REL_VAR_ARCHIVE)";
		/// <summary>
		/// "(IRREL_VAR_DEFAULT)" -- String -- for default variable value substitution for <see cref="EvmeDex.Platform.Answers.Variable"/> that are asked but irrelevant
		/// </summary>
		public const string IrrelevantVariableDefaultName = "(IRREL_VAR_DEFAULT)";
		/// <summary>
		/// "(USE_RAGGED_PROMPTS)" -- Boolean -- true if <see cref="Template.UseRaggedPrompts"/>
		/// </summary>
		public const string UseRaggedPromptsName = "(USE_RAGGED_PROMPTS)";
		/// <summary>
		/// "(COMBINE_DEF_DLGS)" -- Boolean -- true if template properties dialog <b>"use only one dialog that has all")</b> bit TRUE; along with <see cref="TemplateProperties.ProcessDialogsWhileAssemblingDocuments"/>false, Template.UseSingleDialog.
		/// </summary>
		public const string CombineDefaultDialogsName = "(COMBINE_DEF_DLGS)";
		/// <summary>
		/// <b>DEPRECATED</b> "(NO ANSWER FILE)" -- Boolean -- no persistence of <see cref="Answers"/>
		/// </summary>
		public const string NoAnswerFileName = "(NO ANSWER FILE)"; // This preference is obsolete, and may be encountered only within old HD.cmp files.
		/// <summary>
		/// "(UNANSWERED VAR PLACEHOLDER)" -- String -- for Template.UnansweredVariablePlaceholder
		/// </summary>
		public const string UnansweredVariablePlaceholderName = "(UNANSWERED VAR PLACEHOLDER)";
		/// <summary>
		/// "(PROCESS_DLGS_WHILE_ASM_DOCS)" -- Boolean -- true if <see cref="Template.ProcessDialogsWhileAssemblingDocuments"/>
		/// </summary>
		public const string ProcessDialogsWhileAssemblingDocumentsName = "(PROCESS_DLGS_WHILE_ASM_DOCS)";
		/// <summary>
		/// "(MARK_ANSWER_FIELDS)" -- Boolean -- true if Template.MarkAnswerFields
		/// </summary>
		public const string MarkAnswerFieldsName = "(MARK_ANSWER_FIELDS)";
		/// <summary>
		/// "(ENABLE_EDIT_ANSWER)" -- Boolean -- true if Template.EnableEditAnswer
		/// </summary>
		public const string EnableEditAnswerName = "(ENABLE_EDIT_ANSWER)";
		/// <summary>
		/// "(UPDATE_TOC_DESKTOP)" -- Boolean -- true if Template.UpdateTableOfContentsDesktop
		/// </summary>
		public const string UpdateTableOfContentsDesktopName = "(UPDATE_TOC_DESKTOP)";
		/// <summary>
		/// "(UPDATE_TOC_SERVER)" -- Boolean -- true if Template.UpdateTableOfContentsServer
		/// </summary>
		public const string UpdateTableOfContentsServerName = "(UPDATE_TOC_SERVER)";
		/// <summary>
		/// "(OUTPUT_AS_PDF)" -- Boolean -- true if Template.OutputAsPDF
		/// </summary>
		public const string OutputAsPDFName = "(OUTPUT_AS_PDF)";
		/// <summary>
		/// "(OUTPUT_AS_PDF_CONDITION)" -- String -- Expression
		/// </summary>
		public const string OutputAsPDFConditionName = "(OUTPUT_AS_PDF_CONDITION)";
		/// <summary>
		/// "(USE_DOCUMENT_TITLE_COMPUTATION)" -- Boolean -- true if Template.UseDocumentTitleComputation
		/// </summary>
		public const string UseDocumentTitleComputationName = "(USE_DOCUMENT_TITLE_COMPUTATION)";
		/// <summary>
		/// "(DOCUMENT_TITLE_COMPUTATION)" -- String -- template variable name
		/// </summary>
		public const string DocumentTitleComputationName = "(DOCUMENT_TITLE_COMPUTATION)";
		/// <summary>
		/// "(ASSEMBLY_LOCALE)" -- String -- locale name for document assembly
		/// </summary>
		public const string AssemblyLocaleName = "(ASSEMBLY_LOCALE)";
		/// <summary>
		/// "(ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR)" -- Char -- single character for locale for document assembly
		/// </summary>
		public const string AssemblyLocaleThousandsSeparatorName = "(ASSEMBLY_LOCALE_THOUSANDS_SEPARATOR)";
		/// <summary>
		/// "(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)" -- Char -- single character for locale for document assembly
		/// </summary>
		public const string AssemblyLocaleDecimalSeparatorName = "(ASSEMBLY_LOCALE_DECIMAL_SEPARATOR)";
		/// <summary>
		/// "(INTERVIEW LOCALE)" -- String -- locale name for question and answer component
		/// </summary>
		public const string InterviewLocaleName = "(INTERVIEW LOCALE)";
		/// <summary>
		/// "(TARGET INTERVIEW VERSION)" -- String -- target interview version for question and answer component
		/// </summary>
		public const string TargetInterviewVersionName = "(TARGET INTERVIEW VERSION)";
		/// <summary>
		/// "(ENABLE_NAVIGATION_PAST_REQUIRED_VARIABLES)" -- Boolean -- true to allow Variable.IsRequired navigation
		/// </summary>
		public const string EnableNavigationPastRequiredVariablesName = "(ENABLE_NAVIGATION_PAST_REQUIRED_VARIABLES)";
		/// <summary>
		/// "(COMMON_COMPONENT_FILE)" -- String -- path to custom INI
		/// </summary>
		public const string CommonComponentFileName = "(COMMON_COMPONENT_FILE)";
		/// <summary>
		/// "(TEMPLATE_ID)" -- String -- Unique GUID id for Template
		/// </summary>
		public const string TemplateIdName = "(TEMPLATE_ID)";
		/// <summary>
		/// "(ADDITIONAL_TEMPLATES)" -- String -- separated by pipe '|' for additional templates for <see cref="Template.AdditionalTemplates"/>
		/// </summary>
		public const string AdditionalTemplatesName = "(ADDITIONAL_TEMPLATES)";
		/// <summary>
		/// "(OTHER_ADDITIONAL_FILES)" -- String -- separated by pipe '|' for other additional files <see cref="Template.OtherAdditionalFiles"/>
		/// </summary>
		public const string OtherAdditionalFilesName = "(OTHER_ADDITIONAL_FILES)";
		/// <summary>
		/// "(REMOVE_REVISION_IDS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveRevisionIdsName = "(REMOVE_REVISION_IDS)";
		/// <summary>
		/// "(REMOVE_PROPERTY_CODES)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemovePropertyCodesName = "(REMOVE_PROPERTY_CODES)";
		/// <summary>
		/// "(REMOVE_STYLES)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveStylesName = "(REMOVE_STYLES)";
		/// <summary>
		/// "(REMOVE_METAFILES)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveMetaFilesName = "(REMOVE_METAFILES)";
		/// <summary>
		/// "(REMOVE_HD_ANSWER_MARKS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveHdAnswerMarksName = "(REMOVE_HD_ANSWER_MARKS)";
		/// <summary>
		/// "(REMOVE_ANNOTATIONS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveAnnotationsName = "(REMOVE_ANNOTATIONS)";
		/// <summary>
		/// "(REMOVE_TRACKED_CHANGES)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveTrackedChangesName = "(REMOVE_TRACKED_CHANGES)";
		/// <summary>
		/// "(REMOVE_CHANGE_TRACKING)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveChangeTrackingName = "(REMOVE_CHANGE_TRACKING)";
		/// <summary>
		/// "(REMOVE_TITLE)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveTitleName = "(REMOVE_TITLE)";
		/// <summary>
		/// "(REMOVE_SUBJECT)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveSubjectName = "(REMOVE_SUBJECT)";
		/// <summary>
		/// "(REMOVE_AUTHOR)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveAuthorName = "(REMOVE_AUTHOR)";
		/// <summary>
		/// "(REMOVE_MANAGER)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveManagerName = "(REMOVE_MANAGER)";
		/// <summary>
		/// "(REMOVE_COMPANY)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveCompanyName = "(REMOVE_COMPANY)";
		/// <summary>
		/// "(REMOVE_CATEGORY)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveCategoryName = "(REMOVE_CATEGORY)";
		/// <summary>
		/// "(REMOVE_KEYWORDS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveKeywordsName = "(REMOVE_KEYWORDS)";
		/// <summary>
		/// "(REMOVE_COMMENTS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveCommentsName = "(REMOVE_COMMENTS)";
		/// <summary>
		/// "(REMOVE_HYPERLINK_BASE)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveHyperlinkBaseName = "(REMOVE_HYPERLINK_BASE)";
		/// <summary>
		/// "(REMOVE_STATISTICS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveStatisticsName = "(REMOVE_STATISTICS)";
		/// <summary>
		/// "(REMOVE_CUSTOM_PROPERTIES)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveCustomPropertiesName = "(REMOVE_CUSTOM_PROPERTIES)";
		/// <summary>
		/// "(REMOVE_EDITABLE_TEXT_BOOKMARKS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveEditableTextBookmarksName = "(REMOVE_EDITABLE_TEXT_BOOKMARKS)";
		/// <summary>
		/// "(REMOVE_HTML_INFO)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveHtmlInfoName = "(REMOVE_HTML_INFO)";
		/// <summary>
		/// "(REMOVE_UNUSED_HEADERS_AND_FOOTERS)" -- Boolean -- true if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveUnusedHeadersAndFootersName = "(REMOVE_UNUSED_HEADERS_AND_FOOTERS)";
		/// <summary>
		/// "(REMOVE_PROOFING)" -- Boolean -- TRUE if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveProofingName = "(REMOVE_PROOFING)";
		/// <summary>
		/// "(REMOVE_GO_BACK_BKMK)" -- Boolean -- TRUE if special fields are to be removed on <see cref="Component"/> save
		/// </summary>
		public const string RemoveGoBackBookmarkName = "(REMOVE_GO_BACK_BKMK)";
		/// <summary>
		/// "(SERVER_INITIAL_INTERVIEW_OUTLINE)" -- Boolean -- true if initial interview pane consists of outline, otherwise single question display
		/// </summary>
		public const string ServerInitialInterviewOutlineName = "(SERVER_INITIAL_INTERVIEW_OUTLINE)";
		/// <summary>
		/// "(SERVER_INITIAL_RESOURCE_PANE)" -- Boolean -- true if initial interview display of embedded resource pane
		/// </summary>
		public const string ServerInitialResourcePaneName = "(SERVER_INITIAL_RESOURCE_PANE)";
		/// <summary>
		/// "(SERVER_INITIAL_INSTANT_UPDATE)" -- Boolean -- true if initial interview display uses instant document update
		/// </summary>
		public const string ServerInitialInstantUpdateName = "(SERVER_INITIAL_INSTANT_UPDATE)";
		/// <summary>
		/// "(SERVER_CAN_CHANGE_INTERVIEW_OUTLINE)" -- Boolean -- true if interview display can change from outline
		/// </summary>
		public const string ServerCanChangeInterviewOutlineName = "(SERVER_CAN_CHANGE_INTERVIEW_OUTLINE)";
		/// <summary>
		/// "(SERVER_CAN_CHANGE_RESOURCE_PANE)" -- Boolean -- true if interview display embedded resource pane can change
		/// </summary>
		public const string ServerCanChangeResourcePaneName = "(SERVER_CAN_CHANGE_RESOURCE_PANE)";
		/// <summary>
		/// "(SERVER_CAN_CHANGE_INSTANT_UPDATE)" -- Boolean -- true if interview display instant document update can change
		/// </summary>
		public const string ServerCanChangeInstantUpdateName = "(SERVER_CAN_CHANGE_INSTANT_UPDATE)";
		/// <summary>
		/// "(DISALLOW_DOCUMENT_PREVIEW)" -- Boolean -- true if template being composed should NOT include Document Preview option enabled
		/// </summary>
		public const string DisallowDocumentPreviewName = "(DISALLOW_DOCUMENT_PREVIEW)";
		/// <summary>
		/// "(SERVER_SINGLE_PAGE_INTERVIEW)" -- Boolean -- true if interview display is single page
		/// </summary>
		public const string ServerSinglePageInterviewName = "(SERVER_SINGLE_PAGE_INTERVIEW)";
		/// <summary>
		/// "(NEXT_FOLLOWS_OUTLINE)" -- Boolean -- true if enabling Next button so it will take you to the next item according to the outline layout.
		/// </summary>
		public const string NextFollowsOutlineName = "(NEXT_FOLLOWS_OUTLINE)";
		/// <summary>
		/// "(SERVER_CAN_CHANGE_SINGLE_PAGE_INTERVIEW)" -- Boolean -- true if interview display single page can change
		/// </summary>
		public const string ServerCanChangeSinglePageInterviewName = "(SERVER_CAN_CHANGE_SINGLE_PAGE_INTERVIEW)";
		/// <summary>
		/// "(VIEWS_INI)" -- String -- path to custom INI filter
		/// </summary>
		public const string ViewsIniName = "(VIEWS_INI)";
		/// <summary>
		/// "(VIEWS COMMON SWITCHES)" -- String -- commands to view associated preview pane with <see cref="Component"/>
		/// </summary>
		public const string ViewsCommonSwitchesName = "(VIEWS COMMON SWITCHES)";
		/// <summary>
		/// "(WARN_SET_AND_SAVED)" -- Boolean -- display warnings for conflict between defaulted answers and predefined variables
		/// </summary>
		public const string WarnSetAndSavedName = "(WARN_SET_AND_SAVED)";
		/// <summary>
		/// "(WARN_SET_AND_ASKED)" -- Boolean -- display warnings for conflicts between defaulted answers and questions
		/// </summary>
		public const string WarnSetAndAskedName = "(WARN_SET_AND_ASKED)";
		/// <summary>
		/// "(WARN_ASKED_TWICE)" -- Boolean -- display warnings for variables asked two or more times
		/// </summary>
		public const string WarnAskedTwiceName = "(WARN_ASKED_TWICE)";
		/// <summary>
		/// "(WARN_USED_THEN_SET)" -- Boolean -- display warnings for variables used before they have been answered
		/// </summary>
		public const string WarnUsedThenSetName = "(WARN_USED_THEN_SET)";
		/// <summary>
		/// "(WARN_USED_THEN_ASKED)" -- Boolean -- display warnings for questions asked and subsequently marked irrelevant
		/// </summary>
		public const string WarnUsedThenAskedName = "(WARN_USED_THEN_ASKED)";
		/// <summary>
		/// "(WATCH_VARIABLES)" -- String -- delimited variables names by comma ','
		/// </summary>
		public const string WatchVariablesName = "(WATCH_VARIABLES)";
		/// <summary>
		/// "(LIST_USED_IN_COMPONENTS)" -- Boolean -- TRUE during composition if list components included/used in resulting answer set
		/// </summary>
		public const string ListUsedInComponentsName = "(LIST_USED_IN_COMPONENTS)";
		/// <summary>
		/// "(INCLUDE_SET_VARS_IN_REPEAT_COUNT)" -- Boolean -- TRUE during composition
		/// </summary>
		public const string IncludeSetVariablesInRepeatCountName = "(INCLUDE_SET_VARS_IN_REPEAT_COUNT)";

		#endregion

		#region Properties/Methods

		public event EventHandler<TemplatePropertiesUndoneEventArgs> TemplatePropertiesUndone;
		/// <summary>
		/// Passes the base undo notification on to subscribers of TemplatePropertiesUndone,
		/// wrapping the original arguments.
		/// </summary>
		protected override void OnUndone(UndoneEventArgs args) {
			var handler = TemplatePropertiesUndone;
			if (handler != null) {
				handler(this, new TemplatePropertiesUndoneEventArgs(args));
			}
		}

		/// <summary>Create a new TemplateProperties object.</summary>
		public TemplateProperties() {
			_properties = new Dictionary<string, string>();
		}
		/// <summary>Create a new TemplateProperties object.</summary>
		/// <param name="readOnly">true to create a read-only TemplateProperties object.</param>
		public TemplateProperties(bool readOnly) : base(readOnly) {
			_properties = new Dictionary<string, string>();
		}

		public TemplateProperties(TemplateProperties other, bool readOnly = false)
			: base(readOnly) {
			// The cast to object avoids the overloaded == operator, which would call Equals.
			if ((object)other == null) {
				throw new ArgumentNullException("other");
			}
			// The new object gets its own dictionary, so later changes to either side do not show
			// in the other. String values are immutable.
			_properties = new Dictionary<string, string>(other._properties);
		}

		/// <summary>
		/// Crates a copy of this object
		/// </summary>
		/// <param name="readOnly">
		/// Indicates whether this is a read-only copy of the current TemplateProperties object.
		/// </param>
		/// <returns>The newly-created copy of this object</returns>
		public TemplateProperties DeepCopy(bool readOnly = false) {
			return new TemplateProperties(this, readOnly);
		}

		/// <summary>
		/// Returns this object if it is read-only, or a read-only copy (snapshot) of this object if it is not read-only.
		/// </summary>
		/// <returns>A read-only copy of this object</returns>
		public TemplateProperties Snapshot() {
			// A read-only object cannot change, so it serves as its own snapshot.
			if (_isReadOnly) {
				return this;
			}
			// The cached copy is reused until Invalidate clears it. Repeated calls without changes
			// therefore return the same instance.
			if ((object)_snapshot == null) {
				_snapshot = DeepCopy(true);
			}
			return _snapshot;
		}

		private void InvalidateSnapshot() {
			_snapshot = null;
		}

		#region IUndoable, Etc.

		protected override string ReadOnlyMsg { get { return "This template properties object is read-only."; } }

		/// <summary>
		/// Gets the number of properties in this object
		/// </summary>
		public int Count { get { return _properties.Count; } }

		/// <summary>
		/// Assigns the "other" TemplateProperties to this TemplateProperties.  It's basically the
		/// same as calling SetString() to assign a specific preference value, deleting any prefs
		/// that aren't in the "other" TemplateProperties, and adding any prefs from the "other"
		/// TemplateProperties to this TemplateProperties, all at once.
		/// </summary>
		/// <param name="other">The other TemplateProperties from which to copy preferences.</param>
		/// <returns>bool indicating whether anything changed.</returns>
		public bool Assign(TemplateProperties other) {
			if ((object)other == null) {
				// Null is treated as the empty set, so Assign(null) removes every preference.
				other = Empty;
			}
			// The equality test comes before the read-only check. Assigning equal contents to a
			// read-only object therefore succeeds, returns false and records no undo.
			if (!Equals(other)) {
				ThrowIfReadOnly();
				using (UndoGroup()) {
					// Names to drop are collected first, because removing from the dictionary
					// while enumerating it throws InvalidOperationException.
					List<string> toBeRemoved = new List<string>();
					foreach (var kvp in _properties) {
						if (!other._properties.ContainsKey(kvp.Key)) {
							toBeRemoved.Add(kvp.Key);
						}
					}
					// SetString skips values that are already equal, so only keys that are added
					// or changed get undo entries.
					foreach (KeyValuePair<string, string> kvp in other._properties) {
						SetString(kvp.Key, kvp.Value);
					}
					// Removals run inside the same undo group as the sets, so one undo restores
					// the whole previous set of preferences.
					foreach (string name in toBeRemoved) {
						Remove(name);
					}
				}
				return true;
			}
			return false;
		}

		#endregion // IUndoable

		#region Get/Set Preference Value

		/// <summary>
		/// Gets a string pref from this TemplateProperties object.
		/// </summary>
		/// <param name="name">The name of the pref</param>
		/// <param name="dfltVal">Default value to return, if the pref isn't found</param>
		/// <returns>The pref's value, or dfltVal for a non-existent pref.</returns>
		public string GetString(string name, string dfltVal = "") {
			// An empty value counts as missing. A key stored as "" is reported by Contains but
			// reads as dfltVal here.
			if (!_properties.TryGetValue(name, out string value) || string.IsNullOrEmpty(value)) {
				return dfltVal;
			}
			return value;
		}

		/// <summary>
		/// Gets a character pref from this TemplateProperties object.
		/// </summary>
		/// <param name="name">The name of the pref</param>
		/// <param name="dfltVal">Default value to return, if the pref isn't found</param>
		/// <returns>The pref's value, or dfltVal for a non-existent pref.</returns>
		public char GetChar(string name, char dfltVal = '\0') {
			// Only the first character is returned, so a stored value of "ab" reads as 'a'. Empty
			// or missing gives dfltVal.
			if (!_properties.TryGetValue(name, out string value) || string.IsNullOrEmpty(value)) {
				return dfltVal;
			}
			return value[0];
		}

		private bool GetBool(string name, bool dfltVal = false) {
			// The default is passed on as text, so a missing or empty key parses to dfltVal.
			// Values written by SetBool are "True" or "False".
			return Util.StrToBool(GetString(name, dfltVal ? "true" : "false"), dfltVal);
		}

		private int GetInt(string name, int dfltVal = 0) {
			// Text that does not parse as an int, such as "12a", yields dfltVal. Missing or empty
			// keys go through the default's own text.
			if (!int.TryParse(GetString(name, dfltVal.ToString()), out var val)) {
				return dfltVal;
			}
			return val;
		}

		/// <summary>
		/// Every key must be non-empty and start with '(' and end with ')', as in "(TEMPLATE_ID)".
		/// A single "(" is rejected, while "()" is accepted. A null value removes the key instead
		/// of storing null, so stored values are never null.
		/// </summary>
		public void SetString(string name, string val) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}
			if (name[0] != '(' || name[name.Length - 1] != ')') {
				throw new ArgumentException("template property names must be enclosed in parenthesis");
			}
			if (val == null) {
				Remove(name);
				return;
			}
			// Writing the value already stored records no undo step and raises no change events.
			if (_properties.TryGetValue(name, out string oldVal)) {
				if (oldVal != val) {
					// Undo puts the old value back through SetString, so undoing also raises
					// change notifications.
					this.StoreUndo(v => SetString(v.Key, v.Value), new KeyValuePair<string, string>(name, oldVal), 0);
					_properties[name] = val;
					OnPropertyChanged(name);
					SetModified();
				}
			} else {
				// For a new key, undo removes it again. Count changes as well, so that is notified
				// too.
				this.StoreUndo<string>(s => Remove(s), name, 0);
				_properties[name] = val;
				OnPropertyChanged(name);
				OnPropertyChanged(nameof(Count));
				SetModified();
			}
		}

		/// <summary>
		/// Sets a char pref.
		/// </summary>
		/// <param name="val">A value</param>
		/// <remarks>If val is '\0', the pref is removed.</remarks>
		public void SetChar(string name, char val) {
			// '\0' cannot be stored and removes the key instead, so reading it back gives
			// GetChar's default.
			SetString(name, val != '\0' ? val.ToString() : null);
		}

		private void SetBool(string name, bool val) {
			SetString(name, val ? "True" : "False");
		}

		private void SetInt(string name, int val) {
			SetString(name, val.ToString());
		}

		private string[] GetStrings(string name, char separator = '|') {
			// A missing or empty value gives an empty array. Otherwise empty items are kept, so
			// "a||b" gives "a", "", "b".
			string val = GetString(name, null);
			return val != null ? val.Split(separator) : new string[0];
		}

		/// <summary>
		/// Sets a delimited-char pref.
		/// </summary>
		/// <param name="val">A value</param>
		/// <remarks>If val is null, the pref is removed.</remarks>
		private void SetStrings(string name, string[] val, char separator = '|') {
			// An array such as { "a", "b" } is stored as "a|b". An empty array is stored as "",
			// which reads back as an empty array; null removes the key. Items that contain the
			// separator come back split.
			SetString(name, val != null ? string.Join(separator.ToString(), val) : null);
		}

		#endregion // Get/Set Pref Values

		/// <summary>
		/// Determines whether a preference by the specified name exists in
		/// this TemplateProperties object.
		/// </summary>
		/// <param name="name">The name of the pref.</param>
		/// <returns>true if pref found; false if not found.</returns>
		public bool Contains(string name) {
			// Null or empty names throw rather than returning false.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}
			return _properties.ContainsKey(name);
		}

		/// <summary>
		/// Removes a pref from this TemplateProperties object.
		/// </summary>
		/// <param name="name">The name of the pref to be removed.</param>
		/// <returns>true if pref was found and removed; false if not found.</returns>
		public bool Remove(string name) {
			// Null or empty names throw. A missing name returns false and records nothing.
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}
			if (_properties.TryGetValue(name, out string val)) {
				// Undo re-adds the removed key with its old value through SetString.
				this.StoreUndo(v => SetString(v.Key, v.Value), new KeyValuePair<string, string>(name, val), 1);
				_properties.Remove(name);
				OnPropertyChanged(name);
				OnPropertyChanged(nameof(Count));
				SetModified();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes all prefs from this TemplateProperties object.
		/// </summary>
		public void Clear() {
			// Read-only is checked once up front. Keys are copied to a list first because Remove
			// changes the dictionary while it would otherwise be enumerated.
			ThrowIfReadOnly();
			using (UndoGroup()) {
				List<string> keys = new List<string>();
				foreach (var kvp in _properties) {
					keys.Add(kvp.Key);
				}
				foreach (string key in keys) {
					Remove(key);
				}
			}
		}

		/// <summary>
		/// CustomInterviewOrINTERVIEW is derived from the custom interview key, so a change to that
		/// key must also notify the derived property.
		/// </summary>
		protected override void OnPropertyChanged(string propName) {
			base.OnPropertyChanged(propName);
			if (propName == TemplateProperties.CustomInterviewName) {
				// Raised through base, so this override is not re-entered for the derived name.
				base.OnPropertyChanged(nameof(CustomInterviewOrINTERVIEW));
			}
		}
		/// <summary>
		/// Only keys present in the collection are copied. Absent ones stay absent and read through
		/// the defaults of the typed properties.
		/// </summary>
		private static void CopyPreference(TemplateProperties properties, ComponentCollection collection, string name) {
			if (collection.ContainsPref(name)) {
				properties.SetString(name, collection.GetPrefString(name, ""));
			}
		}

		/// <summary>
		/// Gets a collection of preferences that were stored in .hd11 components for 
		/// use by earlier versions.  Now that the preference system has changed, 
		/// there's no place (not even a deprecated place) to show these preferences in
		/// the UI.
		/// </summary>
		/// <returns>A collection of obsolete HD11 preference names.</returns>
		public static IEnumerable<string> GetObsoleteHD11PreferenceNames() {
			return s_obsoleteHD11Prefs;
		}
		/// <summary>
		/// Besides the named constants, the list holds the legacy sharing flags and other old keys
		/// that no longer have a constant. It is the full set of names FromHD11 may encounter.
		/// </summary>
		private static string[] s_obsoleteHD11Prefs = new string[] {
			TemplateProperties.TemplateTitleName,
			TemplateProperties.TemplateDescriptionName,
			TemplateProperties.PointedToCmpName,
			TemplateProperties.TemplateIdName,
			TemplateProperties.AdditionalTemplatesName,
			TemplateProperties.OtherAdditionalFilesName,

			"(USE_SHARED_INTERVIEW_PROPS)",

			TemplateProperties.UseInterviewComputationName,
			TemplateProperties.GenerateDefaultInterviewName,
			TemplateProperties.HideInterviewOutlineName,
			TemplateProperties.DisableIrrelevantAnswersName,
			TemplateProperties.HideEndOfInterviewName,
			"(USE DEFAULT DLG TITLE ALWAYS)",
			TemplateProperties.HelpButtonTextName,
			TemplateProperties.CustomInterviewName,
			TemplateProperties.AskedIrrelevantVariableArchiveName,
			TemplateProperties.UnaskedRelevantVariableArchiveName,
			TemplateProperties.IrrelevantVariableDefaultName,
			TemplateProperties.UseRaggedPromptsName,
			TemplateProperties.CombineDefaultDialogsName,

			"(USE_SHARED_ASSEMBLY_PROPS)",

			"(MOVE TO TYPE HERE)",
			"(NO ANSWER FILE)",
			"(DEFAULT DLG TITLE)",
			"(USE NAMES)",
			TemplateProperties.UnansweredVariablePlaceholderName,
			TemplateProperties.ProcessDialogsWhileAssemblingDocumentsName,
			TemplateProperties.MarkAnswerFieldsName,
			TemplateProperties.EnableEditAnswerName,
			"(UPDATE_TOC)",
			TemplateProperties.UpdateTableOfContentsDesktopName,
			TemplateProperties.UpdateTableOfContentsServerName,
			"(MACRO_TEMPLATE_FILE)",
			TemplateProperties.CommonComponentFileName,

			"(USE_SHARED_HIDDENDATA_PROPS)",

			TemplateProperties.RemoveRevisionIdsName,
			TemplateProperties.RemovePropertyCodesName,
			TemplateProperties.RemoveStylesName,
			TemplateProperties.RemoveMetaFilesName,
			TemplateProperties.RemoveHdAnswerMarksName,
			TemplateProperties.RemoveAnnotationsName,
			TemplateProperties.RemoveTrackedChangesName,
			TemplateProperties.RemoveChangeTrackingName,
			TemplateProperties.RemoveTitleName,
			TemplateProperties.RemoveSubjectName,
			TemplateProperties.RemoveAuthorName,
			TemplateProperties.RemoveManagerName,
			TemplateProperties.RemoveCompanyName,
			TemplateProperties.RemoveCategoryName,
			TemplateProperties.RemoveKeywordsName,
			TemplateProperties.RemoveCommentsName,
			TemplateProperties.RemoveHyperlinkBaseName,
			TemplateProperties.RemoveStatisticsName,
			TemplateProperties.RemoveCustomPropertiesName,
			TemplateProperties.RemoveEditableTextBookmarksName,
			TemplateProperties.RemoveHtmlInfoName,
			TemplateProperties.RemoveUnusedHeadersAndFootersName,
			TemplateProperties.RemoveProofingName,
			TemplateProperties.RemoveGoBackBookmarkName,

			"(USE_SHARED_SERVER_PROPS)",

			"(ONLINE COMPATIBILITY MODE)",
			TemplateProperties.ServerInitialInterviewOutlineName,
			TemplateProperties.ServerInitialResourcePaneName,
			TemplateProperties.ServerInitialInstantUpdateName,
			TemplateProperties.ServerCanChangeInterviewOutlineName,
			TemplateProperties.ServerCanChangeResourcePaneName,
			TemplateProperties.ServerCanChangeInstantUpdateName,
			TemplateProperties.DisallowDocumentPreviewName,
			TemplateProperties.ServerSinglePageInterviewName,
			TemplateProperties.ServerCanChangeSinglePageInterviewName,

			"(USE_SHARED_ANSWERUPLOAD_PROPS)",

			"(UPLOAD URL)",
			"(UPLOAD URL DESCRIPTION)",
			"(UPLOAD ALWAYS)",
			TemplateProperties.ViewsIniName,
			TemplateProperties.ViewsCommonSwitchesName,
			TemplateProperties.WarnSetAndSavedName,
			TemplateProperties.WarnSetAndAskedName,
			TemplateProperties.WarnAskedTwiceName,
			TemplateProperties.WarnUsedThenSetName,
			TemplateProperties.WarnUsedThenAskedName,
			TemplateProperties.WatchVariablesName,
			TemplateProperties.ListUsedInComponentsName,
			TemplateProperties.IncludeSetVariablesInRepeatCountName
			};

		/// <summary>
		/// Builds properties from old component collections group by group. Identity keys and the
		/// views, warnings and composition keys always come from primary. Each shared group comes
		/// from pointedTo when one is given and primary's matching "(USE_SHARED_..._PROPS)" flag
		/// allows it. Every key is written once, so the order of groups does not matter.
		/// </summary>
		public static TemplateProperties FromHD11(ComponentCollection primary, ComponentCollection pointedTo) {
			TemplateProperties ret = new TemplateProperties();
			ComponentCollection cc;

			cc = primary;
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.TemplateTitleName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.TemplateDescriptionName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.PointedToCmpName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.TemplateIdName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.AdditionalTemplatesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.OtherAdditionalFilesName);

			// The sharing flag defaults to true, so a primary without the flag takes this group
			// from pointedTo. A null pointedTo always falls back to primary.
			cc = pointedTo != null && primary.GetPrefBool("(USE_SHARED_INTERVIEW_PROPS)", true) ? pointedTo : primary;
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UseInterviewComputationName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.GenerateDefaultInterviewName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.HideInterviewOutlineName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.DisableIrrelevantAnswersName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.HideEndOfInterviewName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.HelpButtonTextName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.CustomInterviewName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.AskedIrrelevantVariableArchiveName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UnaskedRelevantVariableArchiveName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.IrrelevantVariableDefaultName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UseRaggedPromptsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.CombineDefaultDialogsName);

			cc = pointedTo != null && primary.GetPrefBool("(USE_SHARED_ASSEMBLY_PROPS)", true) ? pointedTo : primary;
			// The obsolete no-answer-file key is still copied so that its value survives import.
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.NoAnswerFileName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UnansweredVariablePlaceholderName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ProcessDialogsWhileAssemblingDocumentsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.MarkAnswerFieldsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.EnableEditAnswerName);
			// The shared "(UPDATE_TOC)" key is carried over because the table-of-contents getters
			// still read it.
			TemplateProperties.CopyPreference(ret, cc, "(UPDATE_TOC)");
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UpdateTableOfContentsDesktopName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.UpdateTableOfContentsServerName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.CommonComponentFileName);

			cc = pointedTo != null && primary.GetPrefBool("(USE_SHARED_HIDDENDATA_PROPS)", true) ? pointedTo : primary;
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveRevisionIdsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemovePropertyCodesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveStylesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveMetaFilesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveHdAnswerMarksName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveAnnotationsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveTrackedChangesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveChangeTrackingName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveTitleName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveSubjectName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveAuthorName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveManagerName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveCompanyName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveCategoryName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveKeywordsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveCommentsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveHyperlinkBaseName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveStatisticsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveCustomPropertiesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveEditableTextBookmarksName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveHtmlInfoName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveUnusedHeadersAndFootersName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveProofingName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.RemoveGoBackBookmarkName);

			cc = pointedTo != null && primary.GetPrefBool("(USE_SHARED_SERVER_PROPS)", true) ? pointedTo : primary;
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerInitialInterviewOutlineName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerInitialResourcePaneName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerInitialInstantUpdateName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerCanChangeInterviewOutlineName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerCanChangeResourcePaneName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerCanChangeInstantUpdateName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.DisallowDocumentPreviewName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerSinglePageInterviewName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ServerCanChangeSinglePageInterviewName);

			cc = primary;
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ViewsIniName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ViewsCommonSwitchesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WarnSetAndSavedName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WarnSetAndAskedName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WarnAskedTwiceName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WarnUsedThenSetName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WarnUsedThenAskedName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.WatchVariablesName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.ListUsedInComponentsName);
			TemplateProperties.CopyPreference(ret, cc, TemplateProperties.IncludeSetVariablesInRepeatCountName);

			return ret;
		}

		/// <summary>
		/// fileName must be non-empty. The title and pointed-to name are the file name without
		/// folder or extension, so "C:\t\Lease.docx" gives "Lease". Each call receives a new
		/// template id.
		/// </summary>
		public static TemplateProperties CreateDummyTemplateProperties(string fileName) {
			FileType tmpType;
			TemplateProperties tp;

			if (string.IsNullOrEmpty(fileName)) {
				throw new ArgumentNullException("fileName");
			}

			tmpType = Util.GetFileType(fileName);
			tp = new TemplateProperties() {
				AuxiliaryTemplateOnly = false,
				CombineDefaultDialogs = true,
				EnableEditAnswer = true,
				MarkAnswerFields = true,
				PointedToCmp = Path.GetFileNameWithoutExtension(fileName),
				TemplateTitle = Path.GetFileNameWithoutExtension(fileName),
			};
			// Graphical form templates set only GenerateDefaultInterview. UseInterviewComputation
			// stays absent and reads as false.
			if (Util.IsGraphicalFormTemplateType(tmpType)) {
				tp.GenerateDefaultInterview = false;
			} else if (tmpType == FileType.IntakeTemplate || tmpType == FileType.IntakeTemplate) {
				tp.GenerateDefaultInterview = false;
				tp.UseInterviewComputation = true;
			} else {
				tp.GenerateDefaultInterview = true;
				tp.UseInterviewComputation = false;
			}
			tp.GenerateNewTemplateId();
			return tp;
		}

		/// <summary>
		/// Uses the pro variant outside clause libraries.
		/// </summary>
		public void SetInitialTemplateProps(FileType tmplType = FileType.UnknownFileType) {
			SetInitialTemplateProps(true, false, tmplType);
		}

		public void SetInitialTemplateProps(bool bIsPro, bool bIsForClauseLib, FileType tmplType = FileType.UnknownFileType)
		{
			// Online compatibility is switched on only for the pro variant outside clause
			// libraries, and only when the "Online Compatible" setting is true.
			if (bIsPro && !bIsForClauseLib && Util.GetHDRegBool("Development", "Online Compatible", false)) {
				SetBool("(ONLINE COMPATIBILITY MODE)", true);
			}

			// Marking and editing answers default to true when the "Development" settings are
			// absent.
			bool markAnswers = Util.GetHDRegBool("Development", "Mark Answers", true);
			SetBool(MarkAnswerFieldsName, markAnswers);

			bool editAnswers = Util.GetHDRegBool("Development", "Enable Edit Answers", true);
			SetBool(EnableEditAnswerName, editAnswers);

			// Any existing template id is overwritten with a new one.
			GenerateNewTemplateId();

			// Form specific properties
			if (Util.IsGraphicalFormTemplateType(tmplType)) {
				SetBool(GenerateDefaultInterviewName, Util.GetHDRegBool("Form", "Default Interview", false));
			} else if (tmplType == FileType.IntakeTemplate || tmplType == FileType.IntakeTemplate) {
				SetBool(GenerateDefaultInterviewName, false);
				SetBool(UseInterviewComputationName, true);
			}

			SetBool(CombineDefaultDialogsName, true);
			// An empty placeholder is added only when the key is absent, so an existing name or
			// title is kept. The stored "" is reported by Contains but reads as empty.
			if (!this.Contains(PointedToCmpName)) {
				SetString(PointedToCmpName, string.Empty);
			}
			if (!Contains(TemplateTitleName)) {
				SetString(TemplateTitleName, string.Empty);
			}
			SetBool(AuxiliaryTemplateOnlyName, false);

			// The locale comes from the "New Template Locale" setting, then the user's default
			// locale, then "en-US". The same value is used for assembly and the interview.
			string locale = Util.GetHDRegString("Defaults", "New Template Locale", NLS.GetUserDefaultLocaleName() ?? "en-US");

			SetString(AssemblyLocaleName, locale);
			SetString(TemplateProperties.InterviewLocaleName, locale);
		}

		#endregion // Properties/Methods

		#region Preference value convenience properties

		#region Properties

		/// <summary>
		/// Gets or sets the user-specified <see cref="Component"/> title for interview
		/// </summary>
		public string TemplateTitle {
			get {
				return GetString(TemplateProperties.TemplateTitleName, "");
			}
			set {
				SetString(TemplateProperties.TemplateTitleName, value);
			}
		}

		/// <summary>
		/// Gets or sets the user-specified <see cref="Component"/> description
		/// </summary>
		public string TemplateDescription {
			get {
				return GetString(TemplateProperties.TemplateDescriptionName, "");
			}
			set {
				SetString(TemplateProperties.TemplateDescriptionName, value);
			}
		}

		/// <summary>
		/// Gets or sets the pointed to (original) <see cref="Component"/>name
		/// </summary>
		public string PointedToCmp {
			get {
				return GetString(TemplateProperties.PointedToCmpName, "");
			}
			set {
				SetString(TemplateProperties.PointedToCmpName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether or not the containing <see cref="Component"/> is auxiliary, otherwise false (not auxiliary)
		/// </summary>
		public bool AuxiliaryTemplateOnly {
			get {
				return GetBool(TemplateProperties.AuxiliaryTemplateOnlyName, false);
			}
			set {
				SetBool(TemplateProperties.AuxiliaryTemplateOnlyName, value);
			}
		}

		/// <summary>
		/// Gets or sets the user-defined Repeat Context
		/// </summary>
		public string RepeatContext {
			get {
				return GetString(TemplateProperties.RepeatContextName, "");
			}
			set {
				SetString(TemplateProperties.RepeatContextName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to use Computation
		/// </summary>
		public bool UseInterviewComputation {
			get {
				return GetBool(TemplateProperties.UseInterviewComputationName, false);
			}
			set {
				SetBool(TemplateProperties.UseInterviewComputationName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to generate the default interview
		/// </summary>
		public bool GenerateDefaultInterview {
			// When the key is absent, the default is the opposite of UseInterviewComputation. For
			// example, computation true with no key stored reads false.
			get {
				return GetBool(TemplateProperties.GenerateDefaultInterviewName, !UseInterviewComputation);
			}
			set {
				SetBool(TemplateProperties.GenerateDefaultInterviewName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether or not generated interview should display outline.
		/// </summary>
		public bool HideInterviewOutline {
			get {
				return GetBool(TemplateProperties.HideInterviewOutlineName, false);
			}
			set {
				SetBool(TemplateProperties.HideInterviewOutlineName, value);
			}
		}

		/// <summary>
		/// Get or sets whether or not generated interview should disable irrelevant answers.
		/// </summary>
		public bool DisableIrrelevantAnswers {
			get {
				return GetBool(TemplateProperties.DisableIrrelevantAnswersName, false);
			}
			set {
				SetBool(TemplateProperties.DisableIrrelevantAnswersName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether should hide end of interview
		/// </summary>
		public bool HideEndOfInterview {
			get {
				return GetBool(TemplateProperties.HideEndOfInterviewName, false);
			}
			set {
				SetBool(TemplateProperties.HideEndOfInterviewName, value);
			}
		}

		/// <summary>
		/// Get or sets the text used for help button
		/// </summary>
		public string HelpButtonText {
			get {
				return GetString(TemplateProperties.HelpButtonTextName, "");
			}
			set {
				SetString(TemplateProperties.HelpButtonTextName, value);
			}
		}

		/// <summary>
		/// Gets or sets the custom <see cref="Component"/> name for run interview service
		/// </summary>
		/// <remarks>
		/// If <see cref="TemplateProperties.CustomInterview"/> is empty (0-length), then the interview form is "INTERVIEW".
		/// </remarks>
		public string CustomInterview {
			get {
				return GetString(TemplateProperties.CustomInterviewName, "");
			}
			set {
				SetString(TemplateProperties.CustomInterviewName, value);
			}
		}

		/// <summary>
		/// Gets value of the <see cref="CustomInterview"/>, if not empty/null, otherwise "INTERVIEW"
		/// </summary>
		public string CustomInterviewOrINTERVIEW {
			get {
				var s = this.CustomInterview;
				// An absent or empty custom interview name both give "INTERVIEW".
				return string.IsNullOrEmpty(s) ? "INTERVIEW" : s;
			}
		}

		/// <summary>
		/// Gets or sets the default archive enclosure for <see cref="Variable"/> that are asked but irrelevant
		/// </summary>
		public string AskedIrrelevantVariableArchive {
			get {
				return GetString(TemplateProperties.AskedIrrelevantVariableArchiveName, "");
			}
			set {
				SetString(TemplateProperties.AskedIrrelevantVariableArchiveName, value);
			}
		}

		/// <summary>
		/// Gets or sets the default archive enclosure for <see cref="Variable"/> that are relevant but unasked
		/// </summary>
		public string UnaskedRelevantVariableArchive {
			get {
				return GetString(TemplateProperties.UnaskedRelevantVariableArchiveName, "");
			}
			set {
				SetString(TemplateProperties.UnaskedRelevantVariableArchiveName, value);
			}
		}

		/// <summary>
		/// Gets or sets the default variable value substitution for
		/// <see cref="Variable"/> that are asked but irrelevant
		/// </summary>
		public string IrrelevantVariableDefault {
			get {
				return GetString(TemplateProperties.IrrelevantVariableDefaultName, "");
			}
			set {
				SetString(TemplateProperties.IrrelevantVariableDefaultName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether should use Ragged prompts
		/// </summary>
		public bool UseRaggedPrompts {
			get {
				return GetBool(TemplateProperties.UseRaggedPromptsName, false);
			}
			set {
				SetBool(TemplateProperties.UseRaggedPromptsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to allow the use of only one dialog that has all parts
		/// </summary>
		public bool CombineDefaultDialogs {
			get {
				// A missing key reads false, although CreateDummyTemplateProperties and
				// SetInitialTemplateProps both store true.
				return GetBool(TemplateProperties.CombineDefaultDialogsName, false);
			}
			set {
				SetBool(TemplateProperties.CombineDefaultDialogsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether no <see cref="Answers"/> persistence
		/// </summary>
		/// <remarks>This preference is obsolete, and may be encountered only within old HD.cmp files.</remarks>
		public bool NoAnswerFile {
			get {
				return GetBool(TemplateProperties.NoAnswerFileName, false);
			}
			set {
				SetBool(TemplateProperties.NoAnswerFileName, value);
			}
		}

		/// <summary>
		/// Gets or sets the value to use in a computation to place the value of an unanswered variable in a computation.
		/// </summary>
		public string UnansweredVariablePlaceholder {
			get {
				return GetString(TemplateProperties.UnansweredVariablePlaceholderName, "");
			}
			set {
				SetString(TemplateProperties.UnansweredVariablePlaceholderName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to process dialogs while assembling documents
		/// </summary>
		public bool ProcessDialogsWhileAssemblingDocuments  {
			get {
				return GetBool(TemplateProperties.ProcessDialogsWhileAssemblingDocumentsName, false);
			}
			set {
				SetBool(TemplateProperties.ProcessDialogsWhileAssemblingDocumentsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether should make answers in the document each with their own individual field
		/// </summary>
		public bool MarkAnswerFields {
			get {
				// A missing key reads true, which matches the default SetInitialTemplateProps
				// reads from the "Mark Answers" setting.
				return GetBool(TemplateProperties.MarkAnswerFieldsName, true);
			}
			set {
				SetBool(TemplateProperties.MarkAnswerFieldsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether resultant answer set can have their answers edited
		/// </summary>
		public bool EnableEditAnswer {
			get {
				return GetBool(TemplateProperties.EnableEditAnswerName, true);
			}
			set {
				SetBool(TemplateProperties.EnableEditAnswerName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether the table of contents will update on Desktop-hosted assembly.
		/// </summary>
		public bool UpdateTableOfContentsDesktop {
			get {
				// The shared "(UPDATE_TOC)" key is read as well, so a component carrying only that
				// key reports true for both desktop and server updates.
				return GetBool(TemplateProperties.UpdateTableOfContentsDesktopName, false) || GetBool("(UPDATE_TOC)", false);
			}
			set {
				using (this.UndoGroup()) {
					// Setting one side rewrites the shared "(UPDATE_TOC)" key to true only when
					// both the desktop and server keys are true. The other side is read from its
					// own key alone. So a server value that came only from "(UPDATE_TOC)" reads
					// false afterwards. Both writes share one undo group, so a single undo
					// restores both keys.
					SetBool(TemplateProperties.UpdateTableOfContentsDesktopName, value);
					SetBool("(UPDATE_TOC)", value && GetBool(TemplateProperties.UpdateTableOfContentsServerName, false));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the table of contents will update on Server-hosted assembly.
		/// </summary>
		public bool UpdateTableOfContentsServer {
			get {
				return GetBool(TemplateProperties.UpdateTableOfContentsServerName, false) || GetBool("(UPDATE_TOC)", false);
			}
			set {
				using (this.UndoGroup()) {
					// Mirrors the desktop setter. The shared key stays true only while both sides
					// are true, for example server true with desktop true; setting server false
					// writes the shared key as False too.
					SetBool(TemplateProperties.UpdateTableOfContentsServerName, value);
					SetBool("(UPDATE_TOC)", value && GetBool(TemplateProperties.UpdateTableOfContentsDesktopName, false));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to output as PDF regardless of condition
		/// </summary>
		/// <remarks>When true, signifies without condition that assemble is to output files formatted as PDF.</remarks>
		public bool OutputAsPDF {
			get {
				return GetBool(TemplateProperties.OutputAsPDFName, false);
			}
			set {
				SetBool(TemplateProperties.OutputAsPDFName, value);
			}
		}

		/// <summary>
		/// Gets or sets condition for convert to PDF
		/// </summary>
		/// <remarks>
		/// Assembles PDF per expression <see cref="TemplateProperties.OutputAsPDFCondition"/> result; a condition
		/// to be in effect the component must not have OutputAsPDF set, and the associated property OutputAsPDF_Condition
		/// must exist.</remarks>
		public ConvertToPDFDecision OutputAsPDFDecision {
			get {
				// The mere presence of the condition key selects Condition, even when its value is
				// empty. OutputAsPDF is consulted only when that key is absent.
				return Contains(OutputAsPDFConditionName)
					? ConvertToPDFDecision.Condition
					: OutputAsPDF
						? ConvertToPDFDecision.Convert
						: ConvertToPDFDecision.DoNotConvert;
			}
			set {
				// Assigning the current decision changes nothing and raises no event.
				if (OutputAsPDFDecision != value) {
					using (this.UndoGroup()) {
						if (value == ConvertToPDFDecision.Condition) {
							if (!Contains(OutputAsPDFConditionName)) {
								// Stores an empty string so that Contains reports the key, which
								// is what marks Condition mode. GetString still reads it back as
								// "".
								OutputAsPDFCondition = string.Empty;
							}
							OutputAsPDF = false;
						} else {
							// Null removes the condition key, so the decision falls back to
							// OutputAsPDF.
							OutputAsPDFCondition = null;
							OutputAsPDF = value == ConvertToPDFDecision.Convert;
						}
					}
					// Raised after the undo group has closed. The individual key changes inside
					// the group have already raised their own notifications.
					OnPropertyChanged(nameof(OutputAsPDFDecision));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to output as PDF per expression when OutputAsPDF is not true
		/// </summary>
		public string OutputAsPDFCondition {
			get {
				// A missing key reads as "" through GetString's default.
				return GetString(TemplateProperties.OutputAsPDFConditionName);
			}
			set {
				SetString(TemplateProperties.OutputAsPDFConditionName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to compute document title
		/// </summary>
		/// <remarks>If true, <see cref="DocumentTitleComputation"/> is used to compute name of assembled documents</remarks>
		public bool UseDocumentTitleComputation {
			get {
				return GetBool(TemplateProperties.UseDocumentTitleComputationName, false);
			}
			set {
				SetBool(TemplateProperties.UseDocumentTitleComputationName, value);
			}
		}

		/// <summary>
		/// Gets or sets the raw (source code) computation/exression for <see cref="Template.DocumentTitleComputation"/>
		/// </summary>
		public string DocumentTitleComputation {
			get {
				return GetString(TemplateProperties.DocumentTitleComputationName, "");
			}
			set {
				SetString(TemplateProperties.DocumentTitleComputationName, value);
			}
		}

		/// <summary>
		/// Gets or sets locale name for the <see cref="AssemblyLocale"/> variables' numeric-type formatting
		/// </summary>
		public string AssemblyLocale {
			get {
				return GetString(TemplateProperties.AssemblyLocaleName, "");
			}
			set {
				SetString(TemplateProperties.AssemblyLocaleName, value);
			}
		}

		/// <summary>
		/// Gets or sets the locale variables thousands separator
		/// </summary>
		/// <remarks>
		/// Non-existence denotes we operate on culture of <see cref="AssemblyLocale"/>
		/// </remarks>
		public char AssemblyLocaleThousandsSeparator {
			get {
				// '\0' means no separator is stored. Setting '\0' removes the key.
				return GetChar(TemplateProperties.AssemblyLocaleThousandsSeparatorName);
			}
			set {
				SetChar(TemplateProperties.AssemblyLocaleThousandsSeparatorName, value);
			}
		}

		/// <summary>
		/// Gets or sets the locale variables decimal separator
		/// </summary>
		/// <remarks>
		/// Non-existence denotes we operate on culture of <see cref="AssemblyLocale"/>
		/// </remarks>
		public char AssemblyLocaleDecimalSeparator {
			get {
				return GetChar(TemplateProperties.AssemblyLocaleDecimalSeparatorName, '\0');
			}
			set {
				SetChar(TemplateProperties.AssemblyLocaleDecimalSeparatorName, value);
			}
		}

		/// <summary>
		/// Gets or sets Interview locale, denotes locale that the interview and it's <see cref="CustomInterview"/> is formed for
		/// </summary>
		public string InterviewLocale {
			get {
				return GetString(TemplateProperties.InterviewLocaleName);
			}
			set {
				SetString(TemplateProperties.InterviewLocaleName, value);
			}
		}

		/// <summary>
		/// Gets or sets the target Interview version, denotes the version of the interview the component question and answer was composed for
		/// </summary>
		public string TargetInterviewVersion {
			get {
				return GetString(TemplateProperties.TargetInterviewVersionName);
			}
			set {
				SetString(TemplateProperties.TargetInterviewVersionName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether navigation past required variables is enabled, which allows navigation back to questions already answered without
		/// an intervening question going unanswered somewhere in the repository.  If true, then <see cref="Variable.IsRequired"/> will not force
		/// a halting Next/Previous navigation past variables already having an answer.
		/// </summary>
		public bool EnableNavigationPastRequiredVariables {
			get {
				return GetBool(TemplateProperties.EnableNavigationPastRequiredVariablesName, false);
			}
			set {
				SetBool(TemplateProperties.EnableNavigationPastRequiredVariablesName, value);
			}
		}

		/// <summary>
		/// Gets or sets the path to custom INI
		/// </summary>
		public string CommonComponentFile {
			get {
				return GetString(TemplateProperties.CommonComponentFileName);
			}
			set {
				SetString(TemplateProperties.CommonComponentFileName, value);
			}
		}

		/// <summary>
		/// Gets or sets the unique identifier template id assigned for the associated <see cref="Template"/>
		/// </summary>
		/// <example>May take the form of a <see cref="Guid"/>.</example>
		public string TemplateId {
			get {
				return GetString(TemplateProperties.TemplateIdName);
			}
			set {
				SetString(TemplateProperties.TemplateIdName, value);
			}
		}

		/// <summary>
		/// Generate new template id.
		/// </summary>
		public void GenerateNewTemplateId() {
			// The id is the Guid's default text form: 32 hex digits in five hyphen-separated
			// groups, 36 characters in all.
			Guid g = Guid.NewGuid();
			this.TemplateId = g.ToString();
		}

		/// <summary>
		/// Gets or sets listing of additional templates that get appended to the <see cref="Template"/> upon assemble
		/// </summary>
		public string[] AdditionalTemplates {
			get {
				// Names are stored joined by '|'.
				return GetStrings(TemplateProperties.AdditionalTemplatesName);
			}
			set {
				SetStrings(TemplateProperties.AdditionalTemplatesName, value);
			}
		}

		/// <summary>
		/// Gets or sets other additional files included with the component.
		/// </summary>
		public string[] OtherAdditionalFiles {
			get {
				return GetStrings(TemplateProperties.OtherAdditionalFilesName);
			}
			set {
				SetStrings(TemplateProperties.OtherAdditionalFilesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove revision IDs on <see cref="Component"/> save
		/// </summary>
		public bool RemoveRevisionIds {
			get {
				// The removal flags have differing defaults for a missing key: some default to
				// true and others to false. These defaults decide behaviour for any component
				// without the key, including ones imported by FromHD11.
				return GetBool(TemplateProperties.RemoveRevisionIdsName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveRevisionIdsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove properties
		/// </summary>
		/// <remarks>Special fields are to be removed on <see cref="Component"/> save</remarks>
		public bool RemovePropertyCodes {
			get {
				return GetBool(TemplateProperties.RemovePropertyCodesName, true);
			}
			set {
				SetBool(TemplateProperties.RemovePropertyCodesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove styles
		/// </summary>
		public bool RemoveStyles {
			get {
				return GetBool(TemplateProperties.RemoveStylesName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveStylesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove metafiles
		/// </summary>
		public bool RemoveMetaFiles {
			get {
				return GetBool(TemplateProperties.RemoveMetaFilesName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveMetaFilesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove answer marks
		/// </summary>
		public bool RemoveHdAnswerMarks {
			get {
				return GetBool(TemplateProperties.RemoveHdAnswerMarksName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveHdAnswerMarksName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove annotations
		/// </summary>
		public bool RemoveAnnotations {
			get {
				return GetBool(TemplateProperties.RemoveAnnotationsName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveAnnotationsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove tracked changes
		/// </summary>
		public bool RemoveTrackedChanges {
			get {
				return GetBool(TemplateProperties.RemoveTrackedChangesName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveTrackedChangesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove change tracking
		/// </summary>
		public bool RemoveChangeTracking {
			get {
				return GetBool(TemplateProperties.RemoveChangeTrackingName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveChangeTrackingName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove title
		/// </summary>
		public bool RemoveTitle {
			get {
				return GetBool(TemplateProperties.RemoveTitleName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveTitleName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove subject
		/// </summary>
		public bool RemoveSubject {
			get {
				return GetBool(TemplateProperties.RemoveSubjectName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveSubjectName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove author
		/// </summary>
		public bool RemoveAuthor {
			get {
				return GetBool(TemplateProperties.RemoveAuthorName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveAuthorName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove manager
		/// </summary>
		public bool RemoveManager {
			get {
				return GetBool(TemplateProperties.RemoveManagerName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveManagerName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove company
		/// </summary>
		public bool RemoveCompany {
			get {
				return GetBool(TemplateProperties.RemoveCompanyName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveCompanyName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove category
		/// </summary>
		public bool RemoveCategory {
			get {
				return GetBool(TemplateProperties.RemoveCategoryName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveCategoryName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove keywords
		/// </summary>
		public bool RemoveKeywords {
			get {
				return GetBool(TemplateProperties.RemoveKeywordsName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveKeywordsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove comments
		/// </summary>
		public bool RemoveComments {
			get {
				return GetBool(TemplateProperties.RemoveCommentsName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveCommentsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove hyperlink base
		/// </summary>
		public bool RemoveHyperlinkBase {
			get {
				return GetBool(TemplateProperties.RemoveHyperlinkBaseName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveHyperlinkBaseName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove statistics
		/// </summary>
		public bool RemoveStatistics {
			get {
				return GetBool(TemplateProperties.RemoveStatisticsName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveStatisticsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove custom properties
		/// </summary>
		public bool RemoveCustomProperties {
			get {
				return GetBool(TemplateProperties.RemoveCustomPropertiesName, false);
			}
			set {
				SetBool(TemplateProperties.RemoveCustomPropertiesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove editable text bookmarks
		/// </summary>
		public bool RemoveEditableTextBookmarks {
			get {
				return GetBool(TemplateProperties.RemoveEditableTextBookmarksName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveEditableTextBookmarksName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove HTML meta info
		/// </summary>
		public bool RemoveHtmlInfo {
			get {
				return GetBool(TemplateProperties.RemoveHtmlInfoName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveHtmlInfoName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove headers and footers that are not referenced from the sectPr
		/// </summary>
		public bool RemoveUnusedHeadersAndFooters {
			get {
				return GetBool(TemplateProperties.RemoveUnusedHeadersAndFootersName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveUnusedHeadersAndFootersName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove proofing info
		/// </summary>
		public bool RemoveProofing {
			get {
				return GetBool(TemplateProperties.RemoveProofingName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveProofingName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to remove go back bookmark
		/// </summary>
		public bool RemoveGoBackBookmark {
			get {
				return GetBool(TemplateProperties.RemoveGoBackBookmarkName, true);
			}
			set {
				SetBool(TemplateProperties.RemoveGoBackBookmarkName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether initial interview pane will display an outline or a single question at a time
		/// </summary>
		public bool ServerInitialInterviewOutline {
			get {
				// Most server display flags default to true when missing. The resource-pane change
				// and the single-page flags default to false.
				return GetBool(TemplateProperties.ServerInitialInterviewOutlineName, true);
			}
			set {
				SetBool(TemplateProperties.ServerInitialInterviewOutlineName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether initial interview display uses an embedded resource pane
		/// </summary>
		public bool ServerInitialResourcePane {
			get {
				return GetBool(TemplateProperties.ServerInitialResourcePaneName, true);
			}
			set {
				SetBool(TemplateProperties.ServerInitialResourcePaneName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether initial interview display uses Instant Document Update
		/// </summary>
		public bool ServerInitialInstantUpdate {
			get {
				return GetBool(TemplateProperties.ServerInitialInstantUpdateName, true);
			}
			set {
				SetBool(TemplateProperties.ServerInitialInstantUpdateName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether interview display can change from outline
		/// </summary>
		public bool ServerCanChangeInterviewOutline {
			get {
				return GetBool(TemplateProperties.ServerCanChangeInterviewOutlineName, true);
			}
			set {
				SetBool(TemplateProperties.ServerCanChangeInterviewOutlineName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether interview display embedded resource pane can change
		/// </summary>
		public bool ServerCanChangeResourcePane {
			get {
				return GetBool(TemplateProperties.ServerCanChangeResourcePaneName, false);
			}
			set {
				SetBool(TemplateProperties.ServerCanChangeResourcePaneName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether interview display instant document update can change
		/// </summary>
		public bool ServerCanChangeInstantUpdate {
			get {
				return GetBool(TemplateProperties.ServerCanChangeInstantUpdateName, true);
			}
			set {
				SetBool(TemplateProperties.ServerCanChangeInstantUpdateName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether the template being composed should NOT include Document Preview options
		/// </summary>
		public bool DisallowDocumentPreview {
			get {
				return GetBool(TemplateProperties.DisallowDocumentPreviewName, false);
			}
			set {
				SetBool(TemplateProperties.DisallowDocumentPreviewName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether interview display is single page
		/// </summary>
		public bool ServerSinglePageInterview {
			get {
				return GetBool(TemplateProperties.ServerSinglePageInterviewName, false);
			}
			set {
				SetBool(TemplateProperties.ServerSinglePageInterviewName, value);
			}
		}

		/// <summary>
		/// Gets or sets true if enabling Next button so it will take you to the next item according to the outline layout.
		/// </summary>
		public bool NextFollowsOutline {
			get {
				return GetBool(TemplateProperties.NextFollowsOutlineName, true);
			}
			set {
				SetBool(TemplateProperties.NextFollowsOutlineName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether interview display single page can change
		/// </summary>
		public bool ServerCanChangeSinglePageInterview {
			get {
				return GetBool(TemplateProperties.ServerCanChangeSinglePageInterviewName, false);
			}
			set {
				SetBool(TemplateProperties.ServerCanChangeSinglePageInterviewName, value);
			}
		}

		/// <summary>
		/// Gets or sets path to custom INI filter
		/// </summary>
		public string ViewsIni {
			get {
				return GetString(TemplateProperties.ViewsIniName);
			}
			set {
				SetString(TemplateProperties.ViewsIniName, value);
			}
		}

		/// <summary>
		/// Gets or sets commands to view associated preview pane with <see cref="Component"/>
		/// </summary>
		public string ViewsCommonSwitches {
			get {
				return GetString(TemplateProperties.ViewsCommonSwitchesName);
			}
			set {
				SetString(TemplateProperties.ViewsCommonSwitchesName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether displaying warnings for variables that have been both set and saved in the answer set when asked
		/// </summary>
		public bool WarnSetAndSaved {
			get {
				return GetBool(TemplateProperties.WarnSetAndSavedName, true);
			}
			set {
				SetBool(TemplateProperties.WarnSetAndSavedName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether displaying adding warnings for variables that exist as set/computed and require question during Instant Update or Interview
		/// </summary>
		public bool WarnSetAndAsked {
			get {
				return GetBool(TemplateProperties.WarnSetAndAskedName, true);
			}
			set {
				SetBool(TemplateProperties.WarnSetAndAskedName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether displaying warnings for variables asked two or more times
		/// </summary>
		public bool WarnAskedTwice {
			get {
				return GetBool(TemplateProperties.WarnAskedTwiceName, true);
			}
			set {
				SetBool(TemplateProperties.WarnAskedTwiceName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether displaying warnings for variables used before having been set
		/// </summary>
		public bool WarnUsedThenSet {
			get {
				return GetBool(TemplateProperties.WarnUsedThenSetName, true);
			}
			set {
				SetBool(TemplateProperties.WarnUsedThenSetName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether displaying warnings for questions asked and subsequently marked irrelevant
		/// </summary>
		public bool WarnUsedThenAsked {
			get {
				return GetBool(TemplateProperties.WarnUsedThenAskedName, true);
			}
			set {
				SetBool(TemplateProperties.WarnUsedThenAskedName, value);
			}
		}

		/// <summary>
		/// Gets or sets watch variables names as delimited by a comma ','
		/// </summary>
		public string[] WatchVariables {
			get {
				// Names are stored joined by ',' rather than '|'.
				return GetStrings(TemplateProperties.WatchVariablesName, ',');
			}
			set {
				SetStrings(TemplateProperties.WatchVariablesName, value, ',');
			}
		}

		/// <summary>
		/// Gets or sets whether during composition, list components included/used in resulting answer set
		/// </summary>
		public bool ListUsedInComponents {
			get {
				return GetBool(TemplateProperties.ListUsedInComponentsName, false);
			}
			set {
				SetBool(TemplateProperties.ListUsedInComponentsName, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to include set variables in the repeat count during composition.
		/// </summary>
		public bool IncludeSetVariablesInRepeatCount {
			get {
				return GetBool(TemplateProperties.IncludeSetVariablesInRepeatCountName, false);
			}
			set {
				SetBool(TemplateProperties.IncludeSetVariablesInRepeatCountName, value);
			}
		}

		#endregion // Properties

		#endregion // Preference value convenience properties

		#region IEnummerable for KVP, plus some overrides from Object

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
			return _properties.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Base-typed copy requests return a TemplateProperties copy.
		/// </summary>
		public override IUndoable DeepCopyIUndoable(bool readOnly = false) {
			return DeepCopy(readOnly);
		}

		/// <summary>
		/// Base-typed snapshot requests share the cached snapshot.
		/// </summary>
		public override IUndoable SnapshotIUndoable() {
			return Snapshot();
		}

		public override void SetModified() {
			base.SetModified();
		}

		public override void Invalidate(object obj, bool isPropChange) {
			// The cached snapshot is dropped before the base runs. Any listener that asks for
			// Snapshot during base.Invalidate then gets a fresh copy.
			InvalidateSnapshot();
			base.Invalidate(obj, isPropChange);
		}

		public override bool Equals(object obj) {
			// Anything that is not a TemplateProperties, including null, compares unequal.
			return Equals(obj as TemplateProperties);
		}

		public bool Equals(TemplateProperties other) {
			if ((object)other == null) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			// Equal counts plus every key matching with an ordinal, case-sensitive value compare
			// means the two sets are identical. Key order is ignored.
			if (_properties.Count != other._properties.Count) {
				return false;
			}
			foreach (KeyValuePair<string, string> kvp in _properties) {
				string v;
				if (!other._properties.TryGetValue(kvp.Key, out v) || v != kvp.Value) {
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode() {
			// A mutable object returns 0 so that its hash cannot change while it sits in a
			// hash-based collection. Only read-only objects hash their contents.
			if (!_isReadOnly) {
				// Mutable objects are not interchangeable, so return a constant hashcode
				return 0;
			}
			int hash = 0;
			foreach (KeyValuePair<string, string> kvp in _properties) {
				// XOR makes the hash independent of enumeration order, matching Equals, which
				// ignores order. Multiplying the value by 31 keeps { A: B } and { B: A } from
				// cancelling to the same result.
				hash ^= kvp.Key.GetHashCode() ^ ((kvp.Value != null ? kvp.Value.GetHashCode() : 0) * 31);
			}
			return hash;
		}

		public static bool Equals(TemplateProperties a, TemplateProperties b) {
			// Two nulls are equal; null and a non-null instance are not.
			return ((object)a != null) ? a.Equals(b) : ((object)b == null);
		}

		public static bool operator ==(TemplateProperties a, TemplateProperties b) {
			// == compares contents, not references. Internal null checks therefore cast to object
			// first.
			return TemplateProperties.Equals(a, b);
		}

		public static bool operator !=(TemplateProperties a, TemplateProperties b) {
			return !TemplateProperties.Equals(a, b);
		}

		#endregion // IEnummerable for KVP
	}

}
