// Strings class of the parser: its text lives in Resources.resx (embedded as
// EvmeDex.Platform.Parser.Properties.Resources.resources).
namespace EvmeDex.Platform.Parser.Properties {
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvmeDex.Platform.Parser.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional file: {0}, {1}.
        /// </summary>
        public static string ADDITIONAL_FILE {
            get {
                return ResourceManager.GetString("ADDITIONAL_FILE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional file cannot access: {0}.
        /// </summary>
        public static string ADDITIONAL_FILE_CANNOT_ACCESS {
            get {
                return ResourceManager.GetString("ADDITIONAL_FILE_CANNOT_ACCESS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional file invalid type: {0}.
        /// </summary>
        public static string ADDITIONAL_FILE_INVALID_TYPE {
            get {
                return ResourceManager.GetString("ADDITIONAL_FILE_INVALID_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional template: {0}, {1}.
        /// </summary>
        public static string ADDITIONAL_TPL {
            get {
                return ResourceManager.GetString("ADDITIONAL_TPL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional template cannot access: {0}.
        /// </summary>
        public static string ADDITIONAL_TPL_CANNOT_ACCESS {
            get {
                return ResourceManager.GetString("ADDITIONAL_TPL_CANNOT_ACCESS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional template invalid type: {0}.
        /// </summary>
        public static string ADDITIONAL_TPL_INVALID_TYPE {
            get {
                return ResourceManager.GetString("ADDITIONAL_TPL_INVALID_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bad lang code..
        /// </summary>
        public static string AD_BAD_LANG_CODE {
            get {
                return ResourceManager.GetString("AD_BAD_LANG_CODE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Missing lang code..
        /// </summary>
        public static string AD_MISSING_LANG_CODE {
            get {
                return ResourceManager.GetString("AD_MISSING_LANG_CODE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No such lang dll..
        /// </summary>
        public static string AD_NO_SUCH_LANG_DLL {
            get {
                return ResourceManager.GetString("AD_NO_SUCH_LANG_DLL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Old lang code expected..
        /// </summary>
        public static string AD_OLD_LANG_CODE_EXPECTED {
            get {
                return ResourceManager.GetString("AD_OLD_LANG_CODE_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unknown lang code: {0}.
        /// </summary>
        public static string AD_UNKNOWN_LANG_CODE {
            get {
                return ResourceManager.GetString("AD_UNKNOWN_LANG_CODE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion column invalid type: {0}, {1}, {2}.
        /// </summary>
        public static string ANSWER_SUGGESTION_COLUMN_INVALID_TYPE {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_COLUMN_INVALID_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion column missing: {0}, {1}.
        /// </summary>
        public static string ANSWER_SUGGESTION_COLUMN_MISSING {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_COLUMN_MISSING", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion component required..
        /// </summary>
        public static string ANSWER_SUGGESTION_COMPONENT_REQUIRED {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_COMPONENT_REQUIRED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion not repeated dialog option source: {0}.
        /// </summary>
        public static string ANSWER_SUGGESTION_NOT_REPEATED_DIALOG_OPTION_SOURCE {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_NOT_REPEATED_DIALOG_OPTION_SOURCE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion no key in option source dialog..
        /// </summary>
        public static string ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_DIALOG {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_DIALOG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer suggestion no key in option source table..
        /// </summary>
        public static string ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_TABLE {
            get {
                return ResourceManager.GetString("ANSWER_SUGGESTION_NO_KEY_IN_OPTION_SOURCE_TABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Answer source key missing: {0}, {1}.
        /// </summary>
        public static string ANWSER_SOUCE_KEY_MISSING {
            get {
                return ResourceManager.GetString("ANWSER_SOUCE_KEY_MISSING", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ASK from..
        /// </summary>
        public static string ASK_FROM {
            get {
                return ResourceManager.GetString("ASK_FROM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to INSERT file not exist..
        /// </summary>
        public static string ASM_INSERT_FILE_NOT_EXIST {
            get {
                return ResourceManager.GetString("ASM_INSERT_FILE_NOT_EXIST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to INSERT file no permission..
        /// </summary>
        public static string ASM_INSERT_FILE_NO_PERMISSION {
            get {
                return ResourceManager.GetString("ASM_INSERT_FILE_NO_PERMISSION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot convert multiple choice to text variable: {0}, {1}.
        /// </summary>
        public static string CANNOT_CONVERT_MC_TO_TEXT_VARIABLE {
            get {
                return ResourceManager.GetString("CANNOT_CONVERT_MC_TO_TEXT_VARIABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot INSERT into: {0}, {1}.
        /// </summary>
        public static string CANNOT_INSERT_INTO {
            get {
                return ResourceManager.GetString("CANNOT_INSERT_INTO", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge image variable: {0}.
        /// </summary>
        public static string CANNOT_MERGE_IMAGE_VAR {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_IMAGE_VAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge image variable in non picture field: {0}, {1}.
        /// </summary>
        public static string CANNOT_MERGE_IMAGE_VAR_IN_NON_PICTURE_FIELD {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_IMAGE_VAR_IN_NON_PICTURE_FIELD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge list value without list keyword: {0}, {1}.
        /// </summary>
        public static string CANNOT_MERGE_LIST_VALUE_WITHOUT_LIST_KEYWORD {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_LIST_VALUE_WITHOUT_LIST_KEYWORD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge non image variable in picture field: {0}, {1}.
        /// </summary>
        public static string CANNOT_MERGE_NON_IMAGE_VAR_IN_PICTURE_FIELD {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_NON_IMAGE_VAR_IN_PICTURE_FIELD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge record list value..
        /// </summary>
        public static string CANNOT_MERGE_RECORD_LIST_VALUE {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_RECORD_LIST_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge record value..
        /// </summary>
        public static string CANNOT_MERGE_RECORD_VALUE {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_RECORD_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge record variable..
        /// </summary>
        public static string CANNOT_MERGE_RECORD_VARIABLE {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_RECORD_VARIABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge scalar value with list keyword: {0}, {1}.
        /// </summary>
        public static string CANNOT_MERGE_SCALAR_VALUE_WITH_LIST_KEYWORD {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_SCALAR_VALUE_WITH_LIST_KEYWORD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot merge table variable..
        /// </summary>
        public static string CANNOT_MERGE_TABLE_VARIABLE {
            get {
                return ResourceManager.GetString("CANNOT_MERGE_TABLE_VARIABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clauses and libraries..
        /// </summary>
        public static string CLAUSES_AND_LIBRARIES {
            get {
                return ResourceManager.GetString("CLAUSES_AND_LIBRARIES", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Column key missing: {0}, {1}.
        /// </summary>
        public static string COLUMN_KEY_MISSING {
            get {
                return ResourceManager.GetString("COLUMN_KEY_MISSING", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Column key unanswered: {0}, {1}.
        /// </summary>
        public static string COLUMN_KEY_UNANSWERED {
            get {
                return ResourceManager.GetString("COLUMN_KEY_UNANSWERED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Column not supported..
        /// </summary>
        public static string COLUMN_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("COLUMN_NOT_SUPPORTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Column wrong type: {0}, {1}, {2}, {3}.
        /// </summary>
        public static string COLUMN_WRONG_TYPE {
            get {
                return ResourceManager.GetString("COLUMN_WRONG_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Comma expected..
        /// </summary>
        public static string COMMA_EXPECTED {
            get {
                return ResourceManager.GetString("COMMA_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component not found: {0}.
        /// </summary>
        public static string COMPONENT_NOT_FOUND {
            get {
                return ResourceManager.GetString("COMPONENT_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component not found: {0}.
        /// </summary>
        public static string COMP_NOT_FOUND {
            get {
                return ResourceManager.GetString("COMP_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component INSERT not allowed in server: {0}.
        /// </summary>
        public static string CPT_COMP_INSERT_NOT_ALLOWED_IN_SERVER {
            get {
                return ResourceManager.GetString("CPT_COMP_INSERT_NOT_ALLOWED_IN_SERVER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Modify contents only: {0}.
        /// </summary>
        public static string CPT_MODIFY_CONTENTS_ONLY {
            get {
                return ResourceManager.GetString("CPT_MODIFY_CONTENTS_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not allowed in server: {0}.
        /// </summary>
        public static string CPT_NOT_ALLOWED_IN_SERVER {
            get {
                return ResourceManager.GetString("CPT_NOT_ALLOWED_IN_SERVER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database components..
        /// </summary>
        public static string DATABASE_COMPONENTS {
            get {
                return ResourceManager.GetString("DATABASE_COMPONENTS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bad FILTER..
        /// </summary>
        public static string DA_BAD_FILTER {
            get {
                return ResourceManager.GetString("DA_BAD_FILTER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bad FILTER variable..
        /// </summary>
        public static string DA_BAD_FILTER_VAR {
            get {
                return ResourceManager.GetString("DA_BAD_FILTER_VAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Column not found: {0}.
        /// </summary>
        public static string DA_COLUMN_NOT_FOUND {
            get {
                return ResourceManager.GetString("DA_COLUMN_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component not found: {0}.
        /// </summary>
        public static string DA_COMP_NOT_FOUND {
            get {
                return ResourceManager.GetString("DA_COMP_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component no parameters expected: {0}.
        /// </summary>
        public static string DA_COMP_NO_PARAMS_EXPECTED {
            get {
                return ResourceManager.GetString("DA_COMP_NO_PARAMS_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component PDF conversion..
        /// </summary>
        public static string DA_COMP_PDF_CONVERSION {
            get {
                return ResourceManager.GetString("DA_COMP_PDF_CONVERSION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component result type text expected: {0}.
        /// </summary>
        public static string DA_COMP_RESULT_TYPE_TEXT_EXPECTED {
            get {
                return ResourceManager.GetString("DA_COMP_RESULT_TYPE_TEXT_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Component result type true/false expected: {0}.
        /// </summary>
        public static string DA_COMP_RESULT_TYPE_TF_EXPECTED {
            get {
                return ResourceManager.GetString("DA_COMP_RESULT_TYPE_TF_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ELSE after ELSE..
        /// </summary>
        public static string DA_ELSE_AFTER_ELSE {
            get {
                return ResourceManager.GetString("DA_ELSE_AFTER_ELSE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ELSE without IF..
        /// </summary>
        public static string DA_ELSE_WO_IF {
            get {
                return ResourceManager.GetString("DA_ELSE_WO_IF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ELSE IF after ELSE..
        /// </summary>
        public static string DA_ELSIF_AFTER_ELSE {
            get {
                return ResourceManager.GetString("DA_ELSIF_AFTER_ELSE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ELSE IF without IF..
        /// </summary>
        public static string DA_ELSIF_WO_IF {
            get {
                return ResourceManager.GetString("DA_ELSIF_WO_IF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to END IF without IF..
        /// </summary>
        public static string DA_ENDIF_WO_IF {
            get {
                return ResourceManager.GetString("DA_ENDIF_WO_IF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to END INSERT without INSERT..
        /// </summary>
        public static string DA_ENDINSERT_WO_INSERT {
            get {
                return ResourceManager.GetString("DA_ENDINSERT_WO_INSERT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to END REPEAT without REPEAT..
        /// </summary>
        public static string DA_ENDREPEAT_WO_REPEAT {
            get {
                return ResourceManager.GetString("DA_ENDREPEAT_WO_REPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to END SPAN without SPAN..
        /// </summary>
        public static string DA_ENDSPAN_WO_SPAN {
            get {
                return ResourceManager.GetString("DA_ENDSPAN_WO_SPAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to END WHILE without WHILE..
        /// </summary>
        public static string DA_ENDWHILE_WO_WHILE {
            get {
                return ResourceManager.GetString("DA_ENDWHILE_WO_WHILE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected END IF..
        /// </summary>
        public static string DA_EOF_EXPECT_ENDIF {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_ENDIF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected END INSERT..
        /// </summary>
        public static string DA_EOF_EXPECT_ENDINSERT {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_ENDINSERT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected END REPEAT..
        /// </summary>
        public static string DA_EOF_EXPECT_ENDREPEAT {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_ENDREPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected END SPAN..
        /// </summary>
        public static string DA_EOF_EXPECT_ENDSPAN {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_ENDSPAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected END WHILE..
        /// </summary>
        public static string DA_EOF_EXPECT_ENDWHILE {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_ENDWHILE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to End of file; expected result type..
        /// </summary>
        public static string DA_EOF_EXPECT_RESULT_TYPE {
            get {
                return ResourceManager.GetString("DA_EOF_EXPECT_RESULT_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected column name..
        /// </summary>
        public static string DA_EXPECT_COLUMN_NAME {
            get {
                return ResourceManager.GetString("DA_EXPECT_COLUMN_NAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected END IF..
        /// </summary>
        public static string DA_EXPECT_ENDIF {
            get {
                return ResourceManager.GetString("DA_EXPECT_ENDIF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected END REPEAT..
        /// </summary>
        public static string DA_EXPECT_ENDREPEAT {
            get {
                return ResourceManager.GetString("DA_EXPECT_ENDREPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected END SPAN..
        /// </summary>
        public static string DA_EXPECT_ENDSPAN {
            get {
                return ResourceManager.GetString("DA_EXPECT_ENDSPAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected END WHILE..
        /// </summary>
        public static string DA_EXPECT_ENDWHILE {
            get {
                return ResourceManager.GetString("DA_EXPECT_ENDWHILE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected field end..
        /// </summary>
        public static string DA_EXPECT_FIELD_END {
            get {
                return ResourceManager.GetString("DA_EXPECT_FIELD_END", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected FILTER..
        /// </summary>
        public static string DA_EXPECT_FILTER {
            get {
                return ResourceManager.GetString("DA_EXPECT_FILTER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected format example..
        /// </summary>
        public static string DA_EXPECT_FORMAT_EXAMPLE {
            get {
                return ResourceManager.GetString("DA_EXPECT_FORMAT_EXAMPLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected list entry format..
        /// </summary>
        public static string DA_EXPECT_LIST_ENTRY_FORMAT {
            get {
                return ResourceManager.GetString("DA_EXPECT_LIST_ENTRY_FORMAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected list format..
        /// </summary>
        public static string DA_EXPECT_LIST_FORMAT {
            get {
                return ResourceManager.GetString("DA_EXPECT_LIST_FORMAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected list sort key..
        /// </summary>
        public static string DA_EXPECT_LIST_SORT_KEY {
            get {
                return ResourceManager.GetString("DA_EXPECT_LIST_SORT_KEY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected macro name..
        /// </summary>
        public static string DA_EXPECT_MACRONAME {
            get {
                return ResourceManager.GetString("DA_EXPECT_MACRONAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected merge text..
        /// </summary>
        public static string DA_EXPECT_MERGE_TEXT {
            get {
                return ResourceManager.GetString("DA_EXPECT_MERGE_TEXT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected number..
        /// </summary>
        public static string DA_EXPECT_NUMBER {
            get {
                return ResourceManager.GetString("DA_EXPECT_NUMBER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected number, + or -..
        /// </summary>
        public static string DA_EXPECT_NUMBERPLUSMINUS {
            get {
                return ResourceManager.GetString("DA_EXPECT_NUMBERPLUSMINUS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected file name..
        /// </summary>
        public static string DA_EXPECT_PATHNAME {
            get {
                return ResourceManager.GetString("DA_EXPECT_PATHNAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected record field name..
        /// </summary>
        public static string DA_EXPECT_RECORD_FIELD_NAME {
            get {
                return ResourceManager.GetString("DA_EXPECT_RECORD_FIELD_NAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected script end..
        /// </summary>
        public static string DA_EXPECT_SCRIPT_END {
            get {
                return ResourceManager.GetString("DA_EXPECT_SCRIPT_END", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected sort first..
        /// </summary>
        public static string DA_EXPECT_SORT_FIRST {
            get {
                return ResourceManager.GetString("DA_EXPECT_SORT_FIRST", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected text value..
        /// </summary>
        public static string DA_EXPECT_TEXT_VALUE {
            get {
                return ResourceManager.GetString("DA_EXPECT_TEXT_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected the {0}..
        /// </summary>
        public static string DA_EXPECT_TO {
            get {
                return ResourceManager.GetString("DA_EXPECT_TO", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expected variable or dialog: {0}.
        /// </summary>
        public static string DA_EXPECT_VAR_OR_DIALOG {
            get {
                return ResourceManager.GetString("DA_EXPECT_VAR_OR_DIALOG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid INSERT location: {0}.
        /// </summary>
        public static string DA_INVALID_INSERT_LOCATION {
            get {
                return ResourceManager.GetString("DA_INVALID_INSERT_LOCATION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No column expected..
        /// </summary>
        public static string DA_NO_COLUMN_EXPECTED {
            get {
                return ResourceManager.GetString("DA_NO_COLUMN_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No local variables expected..
        /// </summary>
        public static string DA_NO_LOCALVARS_EXPECTED {
            get {
                return ResourceManager.GetString("DA_NO_LOCALVARS_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No matching END IF..
        /// </summary>
        public static string DA_NO_MATCHING_ENDIF {
            get {
                return ResourceManager.GetString("DA_NO_MATCHING_ENDIF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No matching END REPEAT..
        /// </summary>
        public static string DA_NO_MATCHING_ENDREPEAT {
            get {
                return ResourceManager.GetString("DA_NO_MATCHING_ENDREPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No matching END WHILE..
        /// </summary>
        public static string DA_NO_MATCHING_ENDWHILE {
            get {
                return ResourceManager.GetString("DA_NO_MATCHING_ENDWHILE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No nested repeats: {0}.
        /// </summary>
        public static string DA_NO_NESTED_REPEATS {
            get {
                return ResourceManager.GetString("DA_NO_NESTED_REPEATS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No nested repeats in dialog..
        /// </summary>
        public static string DA_NO_NESTED_REPEATS_IN_DLG {
            get {
                return ResourceManager.GetString("DA_NO_NESTED_REPEATS_IN_DLG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No nested REPEAT within itself: {0}.
        /// </summary>
        public static string DA_NO_NESTED_REPEAT_WITHIN_ITSELF {
            get {
                return ResourceManager.GetString("DA_NO_NESTED_REPEAT_WITHIN_ITSELF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No parameters expected..
        /// </summary>
        public static string DA_NO_PARAMS_EXPECTED {
            get {
                return ResourceManager.GetString("DA_NO_PARAMS_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record field not found: {0}.
        /// </summary>
        public static string DA_RECORD_FIELD_NOT_FOUND {
            get {
                return ResourceManager.GetString("DA_RECORD_FIELD_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to REPEAT copy out of bounds..
        /// </summary>
        public static string DA_REPEAT_COPY_OUT_OF_BOUNDS {
            get {
                return ResourceManager.GetString("DA_REPEAT_COPY_OUT_OF_BOUNDS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SPAN nested in SPAN..
        /// </summary>
        public static string DA_SPAN_NESTED_IN_SPAN {
            get {
                return ResourceManager.GetString("DA_SPAN_NESTED_IN_SPAN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SPAN not supported..
        /// </summary>
        public static string DA_SPAN_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("DA_SPAN_NOT_SUPPORTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Too many inserts..
        /// </summary>
        public static string DA_TOO_MANY_INSERTS {
            get {
                return ResourceManager.GetString("DA_TOO_MANY_INSERTS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Too many INSERT levs..
        /// </summary>
        public static string DA_TOO_MANY_INSERT_LEVS {
            get {
                return ResourceManager.GetString("DA_TOO_MANY_INSERT_LEVS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog not repeated: {0}.
        /// </summary>
        public static string DA_VARLIST_NOT_REPEATED {
            get {
                return ResourceManager.GetString("DA_VARLIST_NOT_REPEATED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog no match repeat: {0}, {1}.
        /// </summary>
        public static string DA_VARLIST_NO_MATCH_REP {
            get {
                return ResourceManager.GetString("DA_VARLIST_NO_MATCH_REP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog item circle: {0}, {1}.
        /// </summary>
        public static string DLG_ITEM_CIRCLE {
            get {
                return ResourceManager.GetString("DLG_ITEM_CIRCLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog item linked to other dialog: {0}, {1}, {2}.
        /// </summary>
        public static string DLG_ITEM_LINKED_TO_OTHER_DIALOG {
            get {
                return ResourceManager.GetString("DLG_ITEM_LINKED_TO_OTHER_DIALOG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog item not found: {0}, {1}.
        /// </summary>
        public static string DLG_ITEM_NOT_FOUND {
            get {
                return ResourceManager.GetString("DLG_ITEM_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog item unsupported type: {0}, {1}.
        /// </summary>
        public static string DLG_ITEM_UNSUPPORTED_TYPE {
            get {
                return ResourceManager.GetString("DLG_ITEM_UNSUPPORTED_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog item unsupported type on spreadsheet: {0}, {1}.
        /// </summary>
        public static string DLG_ITEM_UNSUPPORTED_TYPE_ON_SPREADSHEET {
            get {
                return ResourceManager.GetString("DLG_ITEM_UNSUPPORTED_TYPE_ON_SPREADSHEET", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dialog not repeated dialog REPEAT context: {0}.
        /// </summary>
        public static string DLG_NOT_REPEATED_DIALOG_REPEAT_CONTEXT {
            get {
                return ResourceManager.GetString("DLG_NOT_REPEATED_DIALOG_REPEAT_CONTEXT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dot code error..
        /// </summary>
        public static string DOT_CODE_ERROR {
            get {
                return ResourceManager.GetString("DOT_CODE_ERROR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate answer source map: {0}, {1}.
        /// </summary>
        public static string DUPLICATE_ANSWER_SOURCE_MAP {
            get {
                return ResourceManager.GetString("DUPLICATE_ANSWER_SOURCE_MAP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate record field name..
        /// </summary>
        public static string DUPLICATE_RECORD_FIELD_NAME {
            get {
                return ResourceManager.GetString("DUPLICATE_RECORD_FIELD_NAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting colon..
        /// </summary>
        public static string EXPECTING_COLON {
            get {
                return ResourceManager.GetString("EXPECTING_COLON", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting comma or right brace..
        /// </summary>
        public static string EXPECTING_COMMA_OR_RIGHT_BRACE {
            get {
                return ResourceManager.GetString("EXPECTING_COMMA_OR_RIGHT_BRACE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting comma or right bracket..
        /// </summary>
        public static string EXPECTING_COMMA_OR_RIGHT_BRACKET {
            get {
                return ResourceManager.GetString("EXPECTING_COMMA_OR_RIGHT_BRACKET", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting expression..
        /// </summary>
        public static string EXPECTING_EXPRESSION {
            get {
                return ResourceManager.GetString("EXPECTING_EXPRESSION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting number value..
        /// </summary>
        public static string EXPECTING_NUM_VAL {
            get {
                return ResourceManager.GetString("EXPECTING_NUM_VAL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting record field name..
        /// </summary>
        public static string EXPECTING_RECORD_FIELD_NAME {
            get {
                return ResourceManager.GetString("EXPECTING_RECORD_FIELD_NAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting right bracket..
        /// </summary>
        public static string EXPECTING_RIGHT_BRACKET {
            get {
                return ResourceManager.GetString("EXPECTING_RIGHT_BRACKET", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting value: {0}.
        /// </summary>
        public static string EXPECTING_VALUE {
            get {
                return ResourceManager.GetString("EXPECTING_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting variable..
        /// </summary>
        public static string EXPECTING_VARIABLE {
            get {
                return ResourceManager.GetString("EXPECTING_VARIABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Floating point zero divide..
        /// </summary>
        public static string FP_ZERO_DIVIDE {
            get {
                return ResourceManager.GetString("FP_ZERO_DIVIDE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate name: {0}, {1}.
        /// </summary>
        public static string IDS_DUPLICATE_NAME {
            get {
                return ResourceManager.GetString("IDS_DUPLICATE_NAME", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert expected file name or component..
        /// </summary>
        public static string INS_EXPECT_PATHNAME_OR_COMPONENT {
            get {
                return ResourceManager.GetString("INS_EXPECT_PATHNAME_OR_COMPONENT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert IF w template clauses only..
        /// </summary>
        public static string INS_IF_W_TPL_CLAUSES_ONLY {
            get {
                return ResourceManager.GetString("INS_IF_W_TPL_CLAUSES_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert non text computed variable..
        /// </summary>
        public static string INS_NON_TEXT_COMPUTED_VARIABLE {
            get {
                return ResourceManager.GetString("INS_NON_TEXT_COMPUTED_VARIABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template configuration not found: {0}, {1}.
        /// </summary>
        public static string INS_TPL_CONFIG_NOT_FOUND {
            get {
                return ResourceManager.GetString("INS_TPL_CONFIG_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template invalid type: {0}.
        /// </summary>
        public static string INS_TPL_INVALID_TYPE {
            get {
                return ResourceManager.GetString("INS_TPL_INVALID_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template REPEAT context invalid location: {0}, {1}.
        /// </summary>
        public static string INS_TPL_REPEAT_CONTEXT_INVALID_LOCATION {
            get {
                return ResourceManager.GetString("INS_TPL_REPEAT_CONTEXT_INVALID_LOCATION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template REPEAT context in template only: {0}.
        /// </summary>
        public static string INS_TPL_REPEAT_CONTEXT_IN_TEMPLATE_ONLY {
            get {
                return ResourceManager.GetString("INS_TPL_REPEAT_CONTEXT_IN_TEMPLATE_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template REPEAT context not found: {0}, {1}.
        /// </summary>
        public static string INS_TPL_REPEAT_CONTEXT_NOT_FOUND {
            get {
                return ResourceManager.GetString("INS_TPL_REPEAT_CONTEXT_NOT_FOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template REPEAT context not repeated dialog: {0}, {1}.
        /// </summary>
        public static string INS_TPL_REPEAT_CONTEXT_NOT_REPEATED_DIALOG {
            get {
                return ResourceManager.GetString("INS_TPL_REPEAT_CONTEXT_NOT_REPEATED_DIALOG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert template REPEAT context unequal component: {0}, {1}.
        /// </summary>
        public static string INS_TPL_REPEAT_CONTEXT_UNEQUAL_CMP {
            get {
                return ResourceManager.GetString("INS_TPL_REPEAT_CONTEXT_UNEQUAL_CMP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid template ID..
        /// </summary>
        public static string INVALID_TEMPLATE_ID {
            get {
                return ResourceManager.GetString("INVALID_TEMPLATE_ID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keyword in computation only: {0}.
        /// </summary>
        public static string KEYWORD_IN_COMPVAR_ONLY {
            get {
                return ResourceManager.GetString("KEYWORD_IN_COMPVAR_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keyword in computation with result type only: {0}.
        /// </summary>
        public static string KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY {
            get {
                return ResourceManager.GetString("KEYWORD_IN_COMPVAR_WITH_RESULTTYPE_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keyword in dialog only: {0}.
        /// </summary>
        public static string KEYWORD_IN_DIALOG_ONLY {
            get {
                return ResourceManager.GetString("KEYWORD_IN_DIALOG_ONLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keyword no longer supported: {0}.
        /// </summary>
        public static string KEYWORD_NO_LONGER_SUPPORTED {
            get {
                return ResourceManager.GetString("KEYWORD_NO_LONGER_SUPPORTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keyword preceded by: {0}.
        /// </summary>
        public static string KEYWORD_PRECEDED_BY {
            get {
                return ResourceManager.GetString("KEYWORD_PRECEDED_BY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Key duplicate..
        /// </summary>
        public static string KEY_DUPLICATE {
            get {
                return ResourceManager.GetString("KEY_DUPLICATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Key empty..
        /// </summary>
        public static string KEY_EMPTY {
            get {
                return ResourceManager.GetString("KEY_EMPTY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left of operator..
        /// </summary>
        public static string LEFT_OF_OPERATOR {
            get {
                return ResourceManager.GetString("LEFT_OF_OPERATOR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Literal date expected..
        /// </summary>
        public static string LITERAL_DATE_EXPECTED {
            get {
                return ResourceManager.GetString("LITERAL_DATE_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Literal number expected..
        /// </summary>
        public static string LITERAL_NUMBER_EXPECTED {
            get {
                return ResourceManager.GetString("LITERAL_NUMBER_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Literal single expected..
        /// </summary>
        public static string LITERAL_SINGLE_EXPECTED {
            get {
                return ResourceManager.GetString("LITERAL_SINGLE_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Literal truefalse expected..
        /// </summary>
        public static string LITERAL_TRUEFALSE_EXPECTED {
            get {
                return ResourceManager.GetString("LITERAL_TRUEFALSE_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Left parenthesis expected..
        /// </summary>
        public static string L_PAREN_EXPECTED {
            get {
                return ResourceManager.GetString("L_PAREN_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max explicit index exceeded: {0}.
        /// </summary>
        public static string MAX_EXPLICIT_INDEX_EXCEEDED1 {
            get {
                return ResourceManager.GetString("MAX_EXPLICIT_INDEX_EXCEEDED1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max explicit index exceeded..
        /// </summary>
        public static string MAX_EXPLICIT_INDEX_EXCEEDED2 {
            get {
                return ResourceManager.GetString("MAX_EXPLICIT_INDEX_EXCEEDED2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max manual index setting exceeded: {0}.
        /// </summary>
        public static string MAX_MANUAL_NDX_SETTING_EXCEEDED {
            get {
                return ResourceManager.GetString("MAX_MANUAL_NDX_SETTING_EXCEEDED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max recursion depth exceeded: {0}.
        /// </summary>
        public static string MAX_RECURSION_DEPTH_EXCEEDED {
            get {
                return ResourceManager.GetString("MAX_RECURSION_DEPTH_EXCEEDED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max REPEAT count exceeded: {0}.
        /// </summary>
        public static string MAX_REPEAT_COUNT_EXCEEDED1 {
            get {
                return ResourceManager.GetString("MAX_REPEAT_COUNT_EXCEEDED1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max REPEAT count exceeded..
        /// </summary>
        public static string MAX_REPEAT_COUNT_EXCEEDED2 {
            get {
                return ResourceManager.GetString("MAX_REPEAT_COUNT_EXCEEDED2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Max WHILE count setting exceeded: {0}.
        /// </summary>
        public static string MAX_WHILE_COUNT_SETTING_EXCEEDED {
            get {
                return ResourceManager.GetString("MAX_WHILE_COUNT_SETTING_EXCEEDED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not allowed in dialog script: {0}.
        /// </summary>
        public static string NOT_ALLOWED_IN_DLG_SCRIPT {
            get {
                return ResourceManager.GetString("NOT_ALLOWED_IN_DLG_SCRIPT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not a valid date..
        /// </summary>
        public static string NOT_A_VALID_DATE {
            get {
                return ResourceManager.GetString("NOT_A_VALID_DATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No ASK in dialog..
        /// </summary>
        public static string NO_ASK_IN_DLG {
            get {
                return ResourceManager.GetString("NO_ASK_IN_DLG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No columns..
        /// </summary>
        public static string NO_COLUMNS {
            get {
                return ResourceManager.GetString("NO_COLUMNS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No data rows..
        /// </summary>
        public static string NO_DATA_ROWS {
            get {
                return ResourceManager.GetString("NO_DATA_ROWS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No explicit index sum..
        /// </summary>
        public static string NO_EXPL_INDEX_SUM {
            get {
                return ResourceManager.GetString("NO_EXPL_INDEX_SUM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No fields in key..
        /// </summary>
        public static string NO_FIELDS_IN_KEY {
            get {
                return ResourceManager.GetString("NO_FIELDS_IN_KEY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No key column table: {0}.
        /// </summary>
        public static string NO_KEY_COLUMN_TABLE {
            get {
                return ResourceManager.GetString("NO_KEY_COLUMN_TABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No nested table row REPEAT..
        /// </summary>
        public static string NO_NESTED_TABLE_ROW_REPEAT {
            get {
                return ResourceManager.GetString("NO_NESTED_TABLE_ROW_REPEAT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No record fields..
        /// </summary>
        public static string NO_RECORD_FIELDS {
            get {
                return ResourceManager.GetString("NO_RECORD_FIELDS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No switches..
        /// </summary>
        public static string NO_SWITCHES {
            get {
                return ResourceManager.GetString("NO_SWITCHES", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No switches in INSERT..
        /// </summary>
        public static string NO_SWITCHES_IN_INSERT {
            get {
                return ResourceManager.GetString("NO_SWITCHES_IN_INSERT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Old form interview: {0}.
        /// </summary>
        public static string OLD_FORM_INTERVIEW {
            get {
                return ResourceManager.GetString("OLD_FORM_INTERVIEW", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Operator preceded by: {0}, {1}.
        /// </summary>
        public static string OPER_PRECEDED_BY {
            get {
                return ResourceManager.GetString("OPER_PRECEDED_BY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Output text too long..
        /// </summary>
        public static string OUTPUT_TEXT_TOO_LONG {
            get {
                return ResourceManager.GetString("OUTPUT_TEXT_TOO_LONG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Out of memory..
        /// </summary>
        public static string OUT_OF_MEMORY {
            get {
                return ResourceManager.GetString("OUT_OF_MEMORY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Play fields..
        /// </summary>
        public static string PLAY_FIELDS {
            get {
                return ResourceManager.GetString("PLAY_FIELDS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Primary sort key bad..
        /// </summary>
        public static string PRIM_SORT_KEY_BAD {
            get {
                return ResourceManager.GetString("PRIM_SORT_KEY_BAD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reading file failed: {0}, {1}.
        /// </summary>
        public static string READING_FILE_FAILED {
            get {
                return ResourceManager.GetString("READING_FILE_FAILED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record fields incompatible types: {0}, {1}, {2}, {3}.
        /// </summary>
        public static string RECORD_FIELDS_INCOMPATIBLE_TYPES {
            get {
                return ResourceManager.GetString("RECORD_FIELDS_INCOMPATIBLE_TYPES", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record field not supported..
        /// </summary>
        public static string RECORD_FIELD_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("RECORD_FIELD_NOT_SUPPORTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record field wrong type: {0}, {1}, {2}, {3}.
        /// </summary>
        public static string RECORD_FIELD_WRONG_TYPE {
            get {
                return ResourceManager.GetString("RECORD_FIELD_WRONG_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record list fields incompatible types: {0}.
        /// </summary>
        public static string RECORD_LIST_FIELDS_INCOMPATIBLE_TYPES {
            get {
                return ResourceManager.GetString("RECORD_LIST_FIELDS_INCOMPATIBLE_TYPES", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record list inconsistent field: {0}, {1}, {2}.
        /// </summary>
        public static string RECORD_LIST_INCONSISTENT_FIELD {
            get {
                return ResourceManager.GetString("RECORD_LIST_INCONSISTENT_FIELD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Record list row: {0}.
        /// </summary>
        public static string RECORD_LIST_ROW {
            get {
                return ResourceManager.GetString("RECORD_LIST_ROW", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right of operator..
        /// </summary>
        public static string RIGHT_OF_OPERATOR {
            get {
                return ResourceManager.GetString("RIGHT_OF_OPERATOR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Right parenthesis expected..
        /// </summary>
        public static string R_PAREN_EXPECTED {
            get {
                return ResourceManager.GetString("R_PAREN_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting other type: {0}, {1}.
        /// </summary>
        public static string SCR_EXPECTING_OTHER_TYPE {
            get {
                return ResourceManager.GetString("SCR_EXPECTING_OTHER_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to comment.
        /// </summary>
        public static string SC_COMMENT {
            get {
                return ResourceManager.GetString("SC_COMMENT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to dot command {0}.
        /// </summary>
        public static string SC_DOT_COMMAND {
            get {
                return ResourceManager.GetString("SC_DOT_COMMAND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to end of script.
        /// </summary>
        public static string SC_END_OF_SCRIPT {
            get {
                return ResourceManager.GetString("SC_END_OF_SCRIPT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Found the {0}. .
        /// </summary>
        public static string SC_FOUND_THE {
            get {
                return ResourceManager.GetString("SC_FOUND_THE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to function {0}.
        /// </summary>
        public static string SC_FUNCTION {
            get {
                return ResourceManager.GetString("SC_FUNCTION", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to keyword {0}.
        /// </summary>
        public static string SC_KEYWORD {
            get {
                return ResourceManager.GetString("SC_KEYWORD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to logical value {0}.
        /// </summary>
        public static string SC_LOGICAL_VALUE {
            get {
                return ResourceManager.GetString("SC_LOGICAL_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to month {0}.
        /// </summary>
        public static string SC_MONTH {
            get {
                return ResourceManager.GetString("SC_MONTH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to number {0}.
        /// </summary>
        public static string SC_NUMBER {
            get {
                return ResourceManager.GetString("SC_NUMBER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to operator {0}.
        /// </summary>
        public static string SC_OPERATOR {
            get {
                return ResourceManager.GetString("SC_OPERATOR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to placeholder {0}.
        /// </summary>
        public static string SC_PLACEHOLDER {
            get {
                return ResourceManager.GetString("SC_PLACEHOLDER", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to symbol {0}.
        /// </summary>
        public static string SC_SYMBOL {
            get {
                return ResourceManager.GetString("SC_SYMBOL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to system variable {0}.
        /// </summary>
        public static string SC_SYS_VAR {
            get {
                return ResourceManager.GetString("SC_SYS_VAR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to text value {0}.
        /// </summary>
        public static string SC_TEXT_VALUE {
            get {
                return ResourceManager.GetString("SC_TEXT_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to unrecognized text {0}.
        /// </summary>
        public static string SC_UNRECOGNIZED_TEXT {
            get {
                return ResourceManager.GetString("SC_UNRECOGNIZED_TEXT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to variable {0}.
        /// </summary>
        public static string SC_VARIABLE_1 {
            get {
                return ResourceManager.GetString("SC_VARIABLE_1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Secondary sort key bad..
        /// </summary>
        public static string SEC_SORT_KEY_BAD {
            get {
                return ResourceManager.GetString("SEC_SORT_KEY_BAD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Shared component file in preferences is invalid: {0}.
        /// </summary>
        public static string SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_INVALID {
            get {
                return ResourceManager.GetString("SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_INVALID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Shared component file in preferences is not found: {0}.
        /// </summary>
        public static string SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_NOTFOUND {
            get {
                return ResourceManager.GetString("SHARED_COMPONENT_FILE_IN_PREFERENCES_IS_NOTFOUND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stack overflow..
        /// </summary>
        public static string STACK_OVERFLOW {
            get {
                return ResourceManager.GetString("STACK_OVERFLOW", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All keys optional..
        /// </summary>
        public static string SV_ALL_KEYS_OPTIONAL {
            get {
                return ResourceManager.GetString("SV_ALL_KEYS_OPTIONAL", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All keys optional dialog multiple: {0}, {1}.
        /// </summary>
        public static string SV_ALL_KEYS_OPTIONAL_DIALOG_MULTIPLE {
            get {
                return ResourceManager.GetString("SV_ALL_KEYS_OPTIONAL_DIALOG_MULTIPLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All keys optional dialog single: {0}, {1}.
        /// </summary>
        public static string SV_ALL_KEYS_OPTIONAL_DIALOG_SINGLE {
            get {
                return ResourceManager.GetString("SV_ALL_KEYS_OPTIONAL_DIALOG_SINGLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mismatched answer type: {0}, {1}, {2}.
        /// </summary>
        public static string SV_MISMATCHED_ANSWERTYPE {
            get {
                return ResourceManager.GetString("SV_MISMATCHED_ANSWERTYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not repeated dialog option source: {0}.
        /// </summary>
        public static string SV_NOT_REPEATED_DIALOG_OPTION_SOURCE {
            get {
                return ResourceManager.GetString("SV_NOT_REPEATED_DIALOG_OPTION_SOURCE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No key in option source dialog..
        /// </summary>
        public static string SV_NO_KEY_IN_OPTION_SOURCE_DIALOG {
            get {
                return ResourceManager.GetString("SV_NO_KEY_IN_OPTION_SOURCE_DIALOG", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No key in option source table..
        /// </summary>
        public static string SV_NO_KEY_IN_OPTION_SOURCE_TABLE {
            get {
                return ResourceManager.GetString("SV_NO_KEY_IN_OPTION_SOURCE_TABLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No option source..
        /// </summary>
        public static string SV_NO_OPTION_SOURCE {
            get {
                return ResourceManager.GetString("SV_NO_OPTION_SOURCE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Option source circle: {0}, {1}.
        /// </summary>
        public static string SV_OPTION_SOURCE_CIRCLE {
            get {
                return ResourceManager.GetString("SV_OPTION_SOURCE_CIRCLE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Option source circle: {0}, {1}, {2}.
        /// </summary>
        public static string SV_OPTION_SOURCE_CIRCLE2 {
            get {
                return ResourceManager.GetString("SV_OPTION_SOURCE_CIRCLE2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Symbol followed by: {0}, {1}.
        /// </summary>
        public static string SYMBOL_FOLLOWED_BY {
            get {
                return ResourceManager.GetString("SYMBOL_FOLLOWED_BY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Template manifest invalid schema..
        /// </summary>
        public static string TEMPLATE_MANIFEST_INVALID_XSD {
            get {
                return ResourceManager.GetString("TEMPLATE_MANIFEST_INVALID_XSD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Translation error fatal: {0}.
        /// </summary>
        public static string Translation_Error_Fatal {
            get {
                return ResourceManager.GetString("Translation_Error_Fatal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Translation error invalid template: {0}, {1}.
        /// </summary>
        public static string Translation_Error_Invalid_Template {
            get {
                return ResourceManager.GetString("Translation_Error_Invalid_Template", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Translation error unexpected: {0}.
        /// </summary>
        public static string Translation_Error_Unexpected {
            get {
                return ResourceManager.GetString("Translation_Error_Unexpected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undefined left-hand value type..
        /// </summary>
        public static string UNDEFINED_LVALUE_TYPE {
            get {
                return ResourceManager.GetString("UNDEFINED_LVALUE_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undefined value type: {0}.
        /// </summary>
        public static string UNDEFINED_VALUE_TYPE {
            get {
                return ResourceManager.GetString("UNDEFINED_VALUE_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad add..
        /// </summary>
        public static string VAL_BAD_ADD {
            get {
                return ResourceManager.GetString("VAL_BAD_ADD", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad and..
        /// </summary>
        public static string VAL_BAD_AND {
            get {
                return ResourceManager.GetString("VAL_BAD_AND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad compare..
        /// </summary>
        public static string VAL_BAD_COMPARE {
            get {
                return ResourceManager.GetString("VAL_BAD_COMPARE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad divide..
        /// </summary>
        public static string VAL_BAD_DIVIDE {
            get {
                return ResourceManager.GetString("VAL_BAD_DIVIDE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad list compare..
        /// </summary>
        public static string VAL_BAD_LIST_COMPARE {
            get {
                return ResourceManager.GetString("VAL_BAD_LIST_COMPARE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad multiply..
        /// </summary>
        public static string VAL_BAD_MULTIPLY {
            get {
                return ResourceManager.GetString("VAL_BAD_MULTIPLY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad negate..
        /// </summary>
        public static string VAL_BAD_NEGATE {
            get {
                return ResourceManager.GetString("VAL_BAD_NEGATE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad not..
        /// </summary>
        public static string VAL_BAD_NOT {
            get {
                return ResourceManager.GetString("VAL_BAD_NOT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad or..
        /// </summary>
        public static string VAL_BAD_OR {
            get {
                return ResourceManager.GetString("VAL_BAD_OR", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad positive..
        /// </summary>
        public static string VAL_BAD_POSITIVE {
            get {
                return ResourceManager.GetString("VAL_BAD_POSITIVE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value bad subtract..
        /// </summary>
        public static string VAL_BAD_SUBTRACT {
            get {
                return ResourceManager.GetString("VAL_BAD_SUBTRACT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Expecting.
        /// </summary>
        public static string WHEN_EXPECTING {
            get {
                return ResourceManager.GetString("WHEN_EXPECTING", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  or.
        /// </summary>
        public static string WHEN_EXPECTING2 {
            get {
                return ResourceManager.GetString("WHEN_EXPECTING2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  component..
        /// </summary>
        public static string WHEN_EXPECTING3 {
            get {
                return ResourceManager.GetString("WHEN_EXPECTING3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to  variable..
        /// </summary>
        public static string WHEN_EXPECTING4 {
            get {
                return ResourceManager.GetString("WHEN_EXPECTING4", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong column expr no ref..
        /// </summary>
        public static string WRONG_COLUMN_EXPR_NO_REF {
            get {
                return ResourceManager.GetString("WRONG_COLUMN_EXPR_NO_REF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong column expr type..
        /// </summary>
        public static string WRONG_COLUMN_EXPR_TYPE {
            get {
                return ResourceManager.GetString("WRONG_COLUMN_EXPR_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong column type: {0}, {1}.
        /// </summary>
        public static string WRONG_COLUMN_TYPE {
            get {
                return ResourceManager.GetString("WRONG_COLUMN_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong expr type: {0}, {1}.
        /// </summary>
        public static string WRONG_EXPR_TYPE1 {
            get {
                return ResourceManager.GetString("WRONG_EXPR_TYPE1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong list literal item type..
        /// </summary>
        public static string WRONG_LIST_LITERAL_ITEM_TYPE {
            get {
                return ResourceManager.GetString("WRONG_LIST_LITERAL_ITEM_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong list value..
        /// </summary>
        public static string WRONG_LIST_VALUE {
            get {
                return ResourceManager.GetString("WRONG_LIST_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong left-hand value type: {0}.
        /// </summary>
        public static string WRONG_LVALUE_TYPE {
            get {
                return ResourceManager.GetString("WRONG_LVALUE_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong record field type..
        /// </summary>
        public static string WRONG_RECORD_FIELD_TYPE {
            get {
                return ResourceManager.GetString("WRONG_RECORD_FIELD_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong record value..
        /// </summary>
        public static string WRONG_RECORD_VALUE {
            get {
                return ResourceManager.GetString("WRONG_RECORD_VALUE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong type..
        /// </summary>
        public static string WRONG_TYPE {
            get {
                return ResourceManager.GetString("WRONG_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wrong value type: {0}, {1}.
        /// </summary>
        public static string WRONG_VALUE_TYPE {
            get {
                return ResourceManager.GetString("WRONG_VALUE_TYPE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Year expected..
        /// </summary>
        public static string YEAR_EXPECTED {
            get {
                return ResourceManager.GetString("YEAR_EXPECTED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Year range..
        /// </summary>
        public static string YEAR_RANGE {
            get {
                return ResourceManager.GetString("YEAR_RANGE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unrecognized assemble switch: {0}.
        /// </summary>
        public static string NO_ASSEMBLE_SWITCH {
            get {
                return ResourceManager.GetString("NO_ASSEMBLE_SWITCH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The component file {0} has no INTERVIEW computation..
        /// </summary>
        public static string NO_INTERVIEW_COMPUTATION {
            get {
                return ResourceManager.GetString("NO_INTERVIEW_COMPUTATION", resourceCulture);
            }
        }
    }
}
