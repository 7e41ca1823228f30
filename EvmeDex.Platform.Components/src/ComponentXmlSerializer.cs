/*
 * Provides the private helpers behind reading and writing component library XML: converting
 * preference values between file versions, ordering components the same way on every write,
 * mapping between enums and XML names, and escaping or Base64-encoding text. EncryptAndEncodeXml
 * writes protected data by running RC4.Encrypt over the bytes, Base64-encoding the result, taking
 * a SHA-1 hash of that Base64 text and wrapping it with line breaks. DecryptAndDecodeXml reverses
 * this: it strips whitespace, checks the hash, decodes and decrypts. The hash and data strings
 * from the writer must be stored together, because the reader rejects data whose hash does not
 * match. The (POINTED TO CMP) and (REGISTER) preferences are read from and set on the
 * ComponentCollection passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Cryptography;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Components
{
	public static partial class ComponentXmlSerializer
	{
		#region private constants

		// Element names
		private const string CMPX_CMP_LIB							= "componentLibrary";
		/// <summary>
		/// Element and attribute names for the component library XML. Several constants share one
		/// string; for example, "text" is the value of CMPX_TEXT, CMPX_TEXTVAL, CMPX_CO_TE,
		/// CMPX_DB_TEXT and CMPX_DLG_MAPTEXT. A test against any one of them therefore also matches
		/// the others, and the choice of constant only documents the context.
		/// </summary>
		private const string CMPX_METADATA							= "metadata";
		private const string CMPX_ENCODEDDATA						= "data";
		private const string CMPX_DATAHASH							= "hash";
		private const string CMPX_PREF								= "preference";
		private const string CMPX_PREFS								= "preferences";
		private const string CMPX_SECURITY							= "security";
		private const string CMPX_EXPIRATION						= "expiration";
		private const string CMPX_EXPIRATIONDATE					= "date";
		private const string CMPX_EXTENSIONDAYS						= "extensionDays";
		private const string CMPX_WARNINGDAYS						= "warningDays";
		private const string CMPX_DOCPASSWORD						= "documentPassword";
		private const string CMPX_LOCKFILE							= "locked";
		private const string CMPX_COMPONENTS						= "components";
		private const string CMPX_VERSION        					= "version";
		private const string CMPX_POINTED_CMP						= "pointedToFile";
		private const string CMPX_SAVEASVERSION						= "saveAsVersion";
		private const string CMPX_NAME								= "name";
		private const string CMPX_TYPE								= "type";
		private const string CMPX_VALUE								= "value";
		private const string CMPX_DESCRIPTION						= "description";
		private const string CMPX_TITLE								= "title";
		private const string CMPX_AUTO								= "auto";
		private const string CMPX_SCRIPT							= "script";
		private const string CMPX_RESOURCE							= "resource";
		private const string CMPX_PROMPT							= "prompt";
		private const string CMPX_PARAMS							= "parameters";
		private const string CMPX_PARAM								= "parameter";
		private const string CMPX_LOCALVARS							= "localVariables";
		private const string CMPX_LOCALVAR							= "localVariable";
		private const string CMPX_TEXT								= "text";
		private const string CMPX_DATE								= "date";
		private const string CMPX_IMAGE								= "image";
		private const string CMPX_NUM								= "number";
		private const string CMPX_TF								= "trueFalse";
		private const string CMPX_MC								= "multipleChoice";
		private const string CMPX_CO								= "computation";
		private const string CMPX_DE								= "dialogElement";
		private const string CMPX_DIALOG							= "dialog";
		private const string CMPX_SPAN                              = "span";
		private const string CMPX_CLAUSE                            = "clause";
		private const string CMPX_DB                                = "database";
		private const string CMPX_MCFMT								= "multipleChoiceFormat";
		private const string CMPX_TXFMT								= "textFormat";
		private const string CMPX_NUFMT                             = "numberFormat";
		private const string CMPX_DAFMT                             = "dateFormat";
		private const string CMPX_TFFMT								= "trueFalseFormat";
		private const string CMPX_LIFMT								= "listFormat";
		private const string CMPX_PATTERN							= "textPattern";
		private const string CMPX_TEXTVAL							= "text";
		private const string CMPX_DATEVAL							= "date";
		private const string CMPX_NUMVAL							= "number";
		private const string CMPX_TFVAL								= "trueFalse";
		private const string CMPX_CL_IDENTIFIER						= "identifier";
		private const string CMPX_CL_YESNOSAME						= "yesNoOnSameLine";
		private const string CMPX_CMP_CREATEDATE					= "creationDate";
		private const string CMPX_CMP_CREATEDBY						= "createdBy";
		private const string CMPX_CMP_MODDATE						= "modificationDate";
		private const string CMPX_CMP_MODBY							= "modifiedBy";
		private const string CMPX_CMP_ANNOTATION					= "annotation";
		private const string CMPX_CMP_AUTO							= "auto";	
		private const string CMPX_LIB_SECURITYKEY					= "securityKey";
		private const string CMPX_LIB_COMPSKEY						= "componentsKey";
		private const string CMPX_LIB_SECURITYFLAGS					= "securityFlags";
		private const string CMPX_CO_TE								= "text";
		private const string CMPX_CO_NU								= "number";
		private const string CMPX_CO_DA								= "date";
		private const string CMPX_CO_TF								= "trueFalse";
		private const string CMPX_CO_TYPE							= "resultType";
		private const string CMPX_DB_FILTER							= "filter";
		private const string CMPX_DB_FIELD							= "field";
		private const string CMPX_DB_LOGOP							= "logicalOperator";
		private const string CMPX_DB_OR								= "or";
		private const string CMPX_DB_CONSTANT						= "constant";
		private const string CMPX_DB_VARIABLE						= "variable";
		private const string CMPX_DB_COMPARETEXT					= "compareToText";
		private const string CMPX_DB_COMPARENUM						= "compareToNumber";
		private const string CMPX_DB_COMPAREDATE					= "compareToDate";
		private const string CMPX_DB_COMPARETF						= "compareToTrueFalse";
		private const string CMPX_DB_COMPARENULL					= "compareToNull";
		private const string CMPX_DB_NOOP							= "noOp";
		private const string CMPX_DB_EQUAL                          = "equal";
		private const string CMPX_DB_NOTEQUAL                       = "notEqual";
		private const string CMPX_DB_LESSTHAN                       = "lessThan";
		private const string CMPX_DB_LESSTHANOREQUAL                = "lessThanOrEqual";
		private const string CMPX_DB_GREATERTHAN                    = "greaterThan";
		private const string CMPX_DB_GREATERTHANOREQUAL             = "greaterThanOrEqual";
		private const string CMPX_DB_ISEMPTY                        = "isEmpty";
		private const string CMPX_DB_ISNOTEMPTY                     = "isNotEmpty";
		private const string CMPX_DB_LIKE                           = "like";
		private const string CMPX_DB_NOTLIKE                        = "notLike";		
		private const string CMPX_DB_ADOCONN						= "adoConnectionString";
		private const string CMPX_DB_UDL							= "udlFile";
		private const string CMPX_DB_ODBCDSN						= "odbcDSN";
		private const string CMPX_DB_OTHERODBC						= "otherOdbcOptions";
		private const string CMPX_DB_USERDEFINED					= "userDefinedCommand";
		private const string CMPX_DB_SIMPLE							= "simpleCommand";
		private const string CMPX_DB_TABLE							= "tableName";
		private const string CMPX_DB_SORT							= "sort";
		private const string CMPX_DB_ORDER							= "order";
		private const string CMPX_DB_DESC							= "descending";
		private const string CMPX_DB_FIELDTYPE						= "fieldType";
		private const string CMPX_DB_COLUMN							= "column";
		private const string CMPX_DB_WIDTH							= "width";
		private const string CMPX_DB_LINKEDVAR						= "linkedVariable";
		private const string CMPX_DB_KEY							= "key";
		private const string CMPX_DB_ALLOWWRITEBACK					= "allowWriteBack";
		private const string CMPX_DB_WRITEBACK						= "writeBack";
		private const string CMPX_DB_ALLOWMULT						= "allowMultipleSelect";
		private const string CMPX_DB_SELFILTERED					= "selectFilteredRecords";
		private const string CMPX_DB_REFRESHLINKED					= "refreshLinkedAnswers";
		private const string CMPX_DB_USEDISCONN						= "useDisconnectedRecordSet";
		private const string CMPX_DB_ALLOWSORT						= "allowEndUserSorting";
		private const string CMPX_DB_ALLOWFILTER					= "allowEndUserFiltering";
		private const string CMPX_DB_IFANSWERED						= "ifAnsweredFromDatabase";
		private const string CMPX_DB_NEVER							= "never";
		private const string CMPX_DB_ALWAYS							= "always";
		private const string CMPX_DB_ASK							= "ask";
		private const string CMPX_DB_DISPLORDER						= "displayOrder";
		private const string CMPX_DB_LINKEDASASKED					= "treatLinkedVariablesAsAsked";
		private const string CMPX_DB_USERNAME						= "userName";
		private const string CMPX_DB_PWD							= "password";
		private const string CMPX_DB_DATE							= "date";
		private const string CMPX_DB_NUM							= "number";
		private const string CMPX_DB_TEXT							= "text";
		private const string CMPX_DB_TF								= "trueFalse";
		private const string CMPX_DB_MC								= "multipleChoice";
		private const string CMPX_DB_COMPARISON						= "comparison";
		private const string CMPX_DB_VALUE							= "value";
		private const string CMPX_DB_TYPE							= "type";
		private const string CMPX_FMT_CHOICE						= "choice";
		private const string CMPX_HLP_PLAIN							= "plainText";
		private const string CMPX_HLP_POPUP							= "popup";
		private const string CMPX_HLP_AUTO							= "auto";
		private const string CMPX_HLP_RESOURCE						= "resourcePane";
		private const string CMPX_HLP_HTML							= "htmlHelp";
		private const string CMPX_HLP_HELPFILE						= "helpFile";
		private const string CMPX_HLP_TOPIC							= "topic";
		private const string CMPX_HLP_CUSTOM						= "customView";
		private const string CMPX_HLP_WINHELP						= "winHelp";
		private const string CMPX_HLP_FOLIO							= "folio";
		private const string CMPX_HLP_INFOBASE						= "infobase";
		private const string CMPX_HLP_JUMPLINK						= "jumpLink";
		private const string CMPX_HLP_PROGRAM						= "program";
		private const string CMPX_HLP_EXE							= "executable";
		private const string CMPX_HLP_PARAMS						= "parameters";
		private const string CMPX_HLP_URL							= "url";
		private const string CMPX_HLP_ADDRESS						= "address";
		private const string CMPX_HLP_ANCHOR						= "anchorTag";
		private const string CMPX_MC_DEFMERGE						= "defMergeText";
		private const string CMPX_MC_AUTOPROMPTS					= "autoPrompts";
		private const string CMPX_MC_OPTION							= "option";
		private const string CMPX_MC_OPTIONS						= "options";
		private const string CMPX_MC_SINGLE							= "singleSelection";
		private const string CMPX_MC_STYLE							= "style";
		private const string CMPX_MC_BUTGRID						= "buttonGrid";
		private const string CMPX_MC_LIST							= "list";
		private const string CMPX_MC_DROPLIST						= "dropDownList";
		private const string CMPX_MC_OTHER							= "other";
		private const string CMPX_MC_MULTIPLE						= "multipleSelection";
		private const string CMPX_MC_CHKGRID						= "checkBoxGrid";
		private const string CMPX_MC_NOTA							= "noneOfTheAbove";
		private const string CMPX_MC_AUTOSELECT						= "autoSelect";
		private const string CMPX_NUM_DECIMAL						= "decimalPlaces";
		private const string CMPX_NUM_CURRENCY						= "currencySymbol";
		private const string CMPX_NUM_MIN							= "minimum";
		private const string CMPX_NUM_MAX							= "maximum";
		private const string CMPX_DE_TEXT							= "caption";
		private const string CMPX_DE_DISPLAYIN						= "displayIn";
		private const string CMPX_DE_SS 							= "spreadsheet";
		private const string CMPX_DE_EDITROW						= "editRow";
		private const string CMPX_DE_ALL							= "all";
		private const string CMPX_DE_DIVIDER						= "horizontalDivider";
		private const string CMPX_DE_FONTSIZE						= "fontSize";
		private const string CMPX_DE_JUSTIFICATION					= "justification";
		private const string CMPX_DE_CENTER							= "center";
		private const string CMPX_DE_RIGHT							= "right";
		private const string CMPX_DE_LEFT							= "left";
		private const string CMPX_DE_VERTSPACE						= "verticalSpacing";
		private const string CMPX_DE_SPACING						= "spacing";
		private const string CMPX_DE_SCRIPTLINK						= "scriptLink";
		private const string CMPX_DE_INTERVIEWEVENT					= "interviewEvent";
		private const string CMPX_DE_APPLINK						= "applicationLink";
		private const string CMPX_DE_WEBLINK						= "webLink";
		private const string CMPX_DE_DISPLAYAS						= "displayAs";
		private const string CMPX_DE_HYPERLINK						= "hyperlink";
		private const string CMPX_DE_DISPASTEXT						= "displayAsText";
		private const string CMPX_DE_DISPASIMAGE					= "displayAsImage";
		private const string CMPX_DE_DISPINDESKTOP					= "displayInDesktop";
		private const string CMPX_DE_DISPINSERVER					= "displayInServer";
		private const string CMPX_DE_BUTWIDTH						= "buttonWidth";
		private const string CMPX_DE_BUTHEIGHT						= "buttonHeight";
		private const string CMPX_DE_IMAGEFILE						= "imageFile";
		private const string CMPX_DE_COMPUTATION					= "computation";
		private const string CMPX_DE_LINKEDVARIABLE					= "linkedVariable";
		private const string CMPX_DE_EXE							= "executable";
		private const string CMPX_DE_URL							= "url";
		private const string CMPX_DE_WINOPEN						= "window.open";
		private const string CMPX_DE_IMAGE							= "image";
		private const string CMPX_DE_FILE							= "file";
		private const string CMPX_DE_POSITION						= "position";
		private const string CMPX_DE_AUTONAME						= "autoName";
		private const string CMPX_TX_SINGLE							= "singleLine";
		private const string CMPX_TX_PATTERN						= "pattern";
		private const string CMPX_TX_MULTI							= "multiLine";
		private const string CMPX_TX_HEIGHT							= "height";
		private const string CMPX_TX_PARA							= "enterInsertsParagraph";
		private const string CMPX_TX_MAX							= "maxChars";
		private const string CMPX_TF_YESNOSAME						= "yesNoOnSameLine";
		private const string CMPX_VAR_DEFFORMAT						= "defFormat";
		private const string CMPX_VAR_NONBREAK						= "nonBreaking";
		private const string CMPX_VAR_DEFMERGE						= "defMergeProps";
		private const string CMPX_VAR_WIDTH							= "width";
		private const string CMPX_VAR_ALIGN							= "alignment";
		private const string CMPX_VAR_RIGHT							= "right";
		private const string CMPX_VAR_FILL							= "fillChar";
		private const string CMPX_VAR_UNANS							= "unansweredText";
		private const string CMPX_VAR_AUTO							= "auto";
		private const string CMPX_VAR_FIELDWIDTH					= "fieldWidth";
		private const string CMPX_VAR_WIDTHTYPE						= "widthType";
		private const string CMPX_VAR_DEFAULT						= "default";
		private const string CMPX_VAR_FULL							= "full";
		private const string CMPX_VAR_CALCULATED					= "calculated";
		private const string CMPX_VAR_EXACT							= "exact";
		private const string CMPX_VAR_EXACTWIDTH					= "exactWidth";
		private const string CMPX_VAR_COLWIDTH						= "columnWidth";
		private const string CMPX_VAR_MINIMUM						= "minimum";
		private const string CMPX_VAR_MINWIDTH						= "minWidth";
		private const string CMPX_VAR_ASKAUTO						= "askAutomatically";
		private const string CMPX_VAR_SAVEANS						= "saveAnswer";
		private const string CMPX_VAR_WARNIFUNANS					= "warnIfUnanswered";
		private const string CMPX_VAR_AUTOINTVW						= "autoInterviewAction";
		private const string CMPX_VAR_HIDE							= "hide";
		private const string CMPX_VAR_SHOW							= "show";
		private const string CMPX_VAR_GRAY							= "gray";
		private const string CMPX_DLG_MAPPING						= "mapping";
		private const string CMPX_DLG_MAPTO							= "mapTo";
		private const string CMPX_DLG_ENCODEMAPTO					= "encodedMapName";
		private const string CMPX_DLG_TYPE							= "type";
		private const string CMPX_DLG_MAPTEXT						= "text";
		private const string CMPX_DLG_MAPNUM						= "number";
		private const string CMPX_DLG_MAPDATE						= "date";
		private const string CMPX_DLG_MAPTF							= "trueFalse";
		private const string CMPX_DLG_MAPMC							= "multipleChoice";
		private const string CMPX_DLG_BACKFILL						= "backFill";
		private const string CMPX_DLG_ALWAYS						= "always";
		private const string CMPX_DLG_PROMPT						= "prompt";
		private const string CMPX_DLG_DONOTALLOW					= "doNotAllow";
		private const string CMPX_DLG_WIDE							= "wide";
		private const string CMPX_DLG_PREVLINE						= "onPreviousLine";
		private const string CMPX_DLG_CHILDPROMPT					= "childDialogPrompt";
		private const string CMPX_DLG_CHILDBTNS						= "showChildButtons";
		private const string CMPX_DLG_HIDEAUTO						= "hideAutomatically";
		private const string CMPX_DLG_HIDEDISABLEDITER				= "hideDisabledIter";
		private const string CMPX_DLG_ALWAYSSTOP					= "alwaysStop";
		private const string CMPX_DLG_ASKAUTO						= "askAutomatically";
		private const string CMPX_DLG_LINKVARS						= "linkVariables";
		private const string CMPX_DLG_HIDE_SPREAD_BTNS				= "hideButtons";
		private const string CMPX_DLG_ADD_BUTTON_TEXT				= "addBtnText";
		private const string CMPX_DLG_ANSSRC						= "answerSource";
		private const string CMPX_DLG_STYLE							= "style";
		private const string CMPX_DLG_REPEATED						= "repeated";
		private const string CMPX_DLG_REGULAR						= "regular";
		private const string CMPX_DLG_LABEL							= "label";
		private const string CMPX_DLG_SS							= "spreadsheet";
		private const string CMPX_DLG_SSROWS						= "rowsToDisplay";
		private const string CMPX_DLG_SSONP							= "spreadsheetOnParent";
		private const string CMPX_DLG_CONTENTS						= "contents";
		private const string CMPX_DLG_DIALOGITEM					= "item";
		private const string CMPX_DLG_SELGROUP						= "selectionGrouping";
		private const string CMPX_DLG_ONE							= "one";
		private const string CMPX_DLG_ALL							= "all";
		private const string CMPX_DLG_NOTA							= "noneOfTheAbove";
		private const string CMPX_DLG_LEFT							= "left";
		private const string CMPX_DLG_AUTO							= "auto";
		private const string CMPX_DLG_AUTOMATIC						= "automatic";
		private const string CMPX_DLG_PROMPTPOS						= "promptPosition";
		private const string CMPX_DLG_ALIGNLEFT						= "alignLeftEdges";
		private const string CMPX_DLG_MAXUNITS						= "maxUnits";
		private const string CMPX_DLG_SCRIPT						= "script";
		private const string CMPX_CMP_LIB_EXT						= "componentLibraryExtensions";
		private const string CMPX_EXT_VAR_ANS_SUGG_SOURCE			= "answerSuggestionSource";
		private const string CMPX_EXT_VAR_ANS_SUGG_COL              = "answerSuggestionColumn";
		private const string CMPX_EXT_VAR_ANS_SUGG_STYLE            = "answerSuggestionStyle";
		/// <summary>
		/// Prefix and namespace URI for the main component library schema, and ResourceName for its
		/// XSD resource; the hdx prefix and URI below name a second, extensions namespace.
		/// </summary>
		private const string NsPrefix                               = "hd";
		private const string CompLibNamespaceUri                    = "http://www.docassembly.example/schemas/component_library/2009";
		private const string ResourceName                           = "EvmeDex.Platform.Components.ComponentLibrary_2009.xsd";
		private const string ExtensionNsPrefix						= "hdx";
		private const string ExtensionNamespaceUri					= "http://www.docassembly.example/schemas/component_library_extensions/2018";

		#endregion constants
		#region static fields
		/// <summary>
		/// Cached schema set and reader/writer settings held in static fields, so one object of
		/// each kind is shared by every caller of this static class; all start null, and the
		/// Async-suffixed pair is kept apart from the plain pair.
		/// </summary>
		static XmlSchemaSet s_schemaSet = null;
		static XmlReaderSettings s_readerSettings = null;
		static XmlReaderSettings s_readerSettingsAsync = null;
		static XmlWriterSettings s_writerSettings = null;
		static XmlWriterSettings s_writerSettingsAsync = null;
		#endregion static fields
		#region private constants
		private const string TEMP_FIXEDTABLE				= "_OptionTable";
		private const string TEMP_FIXEDTABLE_SCRIPTPREFIX 	= "QUIT\r\n";
		private const string TEMP_SINGLE_SELVAR				= "_SelectionVariable";
		private const string TEMP_MULTI_SELVAR				= "_MultiSelectVariable";
		private const string TEMP_OPTIONSOURCE				= "_AnswerSource";
		private const string TEMP_DISPLAYCOLUMN				= "_DisplayColumn";
		private const string TEMP_ANSWERTYPE				= "_AnswerType";
		private const string TEMP_RECVAR					= "_RecordVariable";
		private const string TEMP_TBLVAR					= "_TableVariable";
		private const string TEMP_ISKEY						= "_IsKey";
		private const string TEMP_ISOPT						= "_IsOptional";
		private const string TEMP_PROMPT 					= "Prompt_";
		private const string TEMP_NOTES_SEPARATOR			= "ιιιι Variable Properties ιιιι";
		#endregion constants
		#region private utility methods
    
		// imported preference value can be updated depending on the specific file version and preference name
		private static string GetImportedPreference(string name, string value, int fileVersion)
		{
			// Example: at version 11, name (ADDITIONAL_TEMPLATES) and value "a.docx;b.docx" come
			// back as "a.docx|b.docx". At version 12 or later, for any other name, or for a null
			// or empty value, the input is returned unchanged.
			if (fileVersion < 12 && !string.IsNullOrEmpty(value))
			{
				if (name == "(ADDITIONAL_TEMPLATES)" || name == "(OTHER_ADDITIONAL_FILES)") { // with file format prior to 12 a ';' was used to separate file names
					return value.Replace(';', '|'); // replace ';' with '|'
				}
			}
			return value;
		}

		// exported preference value can be updated depending on the specific file version and preference name
		private static string GetExportedPreference(string name, string value, int fileVersion)
		{
			// Mirror of GetImportedPreference, so a value read from a pre-12 file and written back
			// at the same version round-trips. Example: version 11 and value "a.docx|b.docx" are
			// written as "a.docx;b.docx"; a value with no '|' passes through untouched.
			if (fileVersion < 12 && !string.IsNullOrEmpty(value))
			{	
				if (name == "(ADDITIONAL_TEMPLATES)" || name == "(OTHER_ADDITIONAL_FILES)") { // with file format prior to 12 a ';' should be used to separate file names
					return value.Replace('|', ';'); // replace '|' with ';'
				}
			}
			return value;
		}

		// Encrypt or decrypt a byte array with RC4
		private static void EncryptString(byte[] szData, int szDataLen, bool bEncrypt, out byte[] outStr)
		{
			// Runs RC4.Encrypt or RC4.Decrypt over the bytes with a 16-byte key and returns the
			// result in outStr. When szDataLen exceeds the array, the data is copied into a new
			// zero-filled array of that length, so the extra zero bytes are transformed too. When
			// szDataLen is equal or smaller, the array is used whole and not shortened. The growth
			// step never changes the caller's array.
			if (szDataLen > szData.Length)
			{
				// Grow the data to the requested length
				byte[] newData = new byte[szDataLen];
				Buffer.BlockCopy(szData, 0, newData, 0, szData.Length);
				szData = newData;
			}

			// The key text is built as 16 groups of two hex digits, each followed by a space, 48
			// characters in all; the loop below reads it in 3-character strides.
			string str = string.Empty;
			byte[] key = new byte[16];

			str += "00 00 00 00 ";
			str += "00 00 00 00 ";
			str += "00 00 00 00 ";
			str += "00 00 00 00 ";

			for (int i = 0; i < 16; i++)
			{
				// Key byte i combines the character at 3*i as the high nibble (shifted left 4)
				// with the character at 3*i+1 as the low nibble, skipping the space at 3*i+2; for
				// i = 2 that reads characters 6 and 7.
				key[i] = (byte)(((Json.HexValue(str[3 * i]))<<4) | Json.HexValue(str[3 * i + 1]));
			}

			if (bEncrypt)
			{
				byte[] encryptedData = RC4.Encrypt(key, szData);
                outStr = encryptedData;
			}
			else
			{
				byte[] decryptedData = RC4.Decrypt(key, szData);
				outStr = decryptedData;
			}
		}

		// Encrypt the xml data and encode it in Base64 format
		private static void EncryptAndEncodeXml(byte[] szData, int szDataLen, out string sHash, out string sBase64)
		{
			byte[] encryptedData;

			// The order is encrypt, then Base64-encode, then hash the ASCII bytes of the Base64
			// text with SHA-1. The hash therefore covers the encoded text rather than the raw
			// bytes, and DecryptAndDecodeXml checks it the same way.
			EncryptString(szData, szDataLen, true, out encryptedData);

			string b64 = Convert.ToBase64String(encryptedData);
			byte[] b64Data = Encoding.ASCII.GetBytes(b64);

			SHA1 csp = SHA1.Create();
			byte[] hash = csp.ComputeHash(b64Data);

			// The hash is taken over the unbroken Base64 text. The reader removes the CR, LF and
			// tab characters added below before hashing, so both sides hash identical characters.
			sHash = Convert.ToBase64String(hash);

			// insert a newline and two tabs every 125 characters
			for (int i = 0; i < b64.Length; i += 125)
			{
				// Each pass inserts "\r\n\t\t" at index i, so a break also lands before the first
				// character. The string grows by four characters per insert while i advances by
				// 125 across the grown string. Where the breaks fall does not matter for reading,
				// because RemoveWhitespace strips every inserted character.
				b64 = b64.Substring(0, i) + "\r\n\t\t" + b64.Substring(i, b64.Length - i);
			}

			sBase64 = b64;
		}

		/// <summary>
		/// Returns a copy with the tab, line-feed, carriage-return and space characters matched
		/// below removed, and every other character kept in order; it undoes the line wrapping of
		/// the encoded data. Example: "ab\r\n\t\tcd" becomes "abcd", and an empty string stays
		/// empty.
		/// </summary>
		private static string RemoveWhitespace(string s)
		{
			int length = s.Length;
			StringBuilder sb = new StringBuilder(length);
			for (int i = 0; i < length; i++)
			{
				char ch = s[i];
				switch(ch)
				{
					case (char) 9:		// TAB
					case Util.LF:		// LF
					case Util.CR:		// CR
					case ' ':
					{
						break;
					}
					default:
					{
						sb.Append(ch);
						break;
					}
				}
			}
			return sb.ToString();
		}

		// Decode conversion from Base64 and decrypt the XML data into a string
		private static bool DecryptAndDecodeXml(string sData, string sHash, out string sRet)
		{
			// Remove all whitespace from the data string
			sData = RemoveWhitespace(sData);

			// Compare the hash of the original data string with the hash of the xml string - if they don't match, the XML data has been tampered with
			byte[] toHash = Encoding.ASCII.GetBytes(sData);
			// The hash is recomputed from the ASCII bytes of the whitespace-free Base64 text and
			// compared, as a Base64 string, with the stored one. This matches EncryptAndEncodeXml,
			// which hashed the Base64 text before wrapping it.
			SHA1 csp = SHA1.Create();
			byte[] computedHash = csp.ComputeHash(toHash);      // Compute the hash of the b64 data
			string b64Comp = Convert.ToBase64String(computedHash); // Convert the hash to a base 64 string

			// On a mismatch the method returns false with an empty string before any Base64
			// decoding. A null sHash also fails here, because Convert.ToBase64String never returns
			// null.
			if (sHash != b64Comp)
			{
				sRet = string.Empty;
				return false;
			}

			byte[] encryptedValue = Convert.FromBase64String(sData);
			byte[] decryptedValue;

			// The decoded length is passed as the requested length, so no zero padding is added on
			// this path.
			EncryptString(encryptedValue, encryptedValue.Length, false, out decryptedValue);

			int len = decryptedValue.Length;
			// Drops one trailing zero byte, if present, before UTF-8 decoding so that a single
			// trailing NUL does not end up in the string. Only the last byte is checked, so two
			// trailing zeros leave one in the result.
			if ((len > 0) && (decryptedValue[len - 1] == 0))
				--len;

			sRet = Encoding.UTF8.GetString(decryptedValue, 0, len);
			return true;
		}

		// Returns the .cmp file that this collection was loaded from in the results of an interview (for use in Reinterview). Not a generally-useful function.
		private static string GetPointedToCmp(ComponentCollection collection)
		{
			// Returns null for a null collection; otherwise returns the (POINTED TO CMP)
			// preference, adding .cmp only when the stored name has no extension. Example:
			// "Library" becomes "Library.cmp", "Library.xml" is returned as is, and an empty
			// preference comes back as given.
			string ret = null;
			if (collection != null)
			{
				ret = collection.GetPrefString("(POINTED TO CMP)", string.Empty);
				if (!string.IsNullOrEmpty(ret))
				{
					// Older answers files holding this preference do not have an extension - set it to .cmp if it doesn't have an extension
					if (!Path.HasExtension(ret))
						ret = Path.ChangeExtension(ret, ".cmp");
				}
			}
			return ret;
		}

		// save the .cmp file that this collection was loaded from in the results of an interview (for use in Reinterview). Not a generally-useful function.
		private static void SetPointedToCmp(ComponentCollection collection, string fn)
		{
			// Does nothing for a null collection. A non-empty name without an extension gets .cmp,
			// so "Library" is stored as "Library.cmp"; null or empty names are stored unchanged.
			if (collection != null)
			{
				if (!string.IsNullOrEmpty(fn))
				{
					// Older answers files holding this preference do not have an extension, so if saving an extension-less value in the preference,
					// add .cmp to it. We have to do this because we don't know what version of answers files might be calling ComponentXmlSerializer.Save.
					if (!Path.HasExtension(fn))
						fn = Path.ChangeExtension(fn, ".cmp");
				}
				collection.SetPrefString("(POINTED TO CMP)", fn);
			}
		}

		/// <summary>
		/// Builds the preference block for output: preference components are keyed by name in
		/// ordinal order, (PASSWORD) is left out, and a later component replaces an earlier one
		/// with the same name. A (REGISTER) entry is then set from the collection's template key if
		/// one exists; for pre-12 formats only, an empty one is added when none is present.
		/// Returning the sorted values keeps the output order the same between saves.
		/// </summary>
		private static IEnumerable<Component> GetSortedActualPreferenceComponents(ComponentCollection collection, IEnumerable<Component> components, int fileVersion)
		{
			// Ordinal comparison sorts by character code, so names in parentheses come before
			// letters and "Zeta" comes before "alpha".
			SortedDictionary<string, Component> dictionary = new SortedDictionary<string, Component>(StringComparer.Ordinal);
			uint seed = 0;
			string pkey = null;

            foreach (var component in components)
			{
				if (component.CompType == CompType.preferenceType)
				{
					if (!(component.Name == "(PASSWORD)"))
					{
						dictionary[component.Name] = component;
					}
				}
			}

			// With a null collection, seed and pkey keep their defaults of 0 and null, so the
			// branch below that dereferences collection is never taken.
			if (collection != null)
			{
				collection.GetRegisterTemplateKey(out seed, out pkey);
			}

			if (!string.IsNullOrEmpty(pkey))
			{
				// The value is pkey, an underscore, then the decimal text of the uint from
				// GetEncryptKey(seed). For pkey "K" and key 42 that gives "K_42", which
				// Component.EncryptString transforms before it is stored.
				string value = pkey + "_";
				uint encryptKey = collection.GetEncryptKey(seed);
				value += encryptKey.ToString();
				string enc;
				enc = Component.EncryptString(value, true);
				// Overwrites any (REGISTER) component copied from the input, so when a template
				// key exists the collection's value is the one written.
				dictionary["(REGISTER)"] = new Preference("(REGISTER)", enc);
			}
			else if (!dictionary.ContainsKey("(REGISTER)") && fileVersion < 12) // since format version 12, there is no "(REGISTER)" preference
			{
				// Only runs when there is no template key. At version 12 or later, a (REGISTER)
				// component already in the input is still kept; it is just not created.
				dictionary["(REGISTER)"] = new Preference("(REGISTER)");
			}
			return dictionary.Values;
		}

		// Returns the non-preference components grouped by component type and sorted by name within each type
		private static IEnumerable<Component> GetSortedNonPreferenceComponents(IEnumerable<Component> components)
		{
			// Sort the components by ordinal CompType and name
			Dictionary<CompType, SortedDictionary<string, Component>> sortedComponents = new Dictionary<CompType, SortedDictionary<string, Component>>();

			// Note that we deliberately leave out Preference components, because they are output in a separate block.
			CompType[] variables = { CompType.textVarType, CompType.numberVarType, CompType.dateVarType, CompType.trueFalseVarType,
									   CompType.imageVarType, CompType.multChoiceVarType, CompType.compVarType, CompType.staticTextType,
									   CompType.clauseVarType, CompType.spanType, CompType.variableListType, CompType.dataBaseType };

			// Groups components by CompType into name maps sorted ordinally, skipping preferences;
			// within a type, a later component with an existing name replaces the earlier one.
			// Types in the variables array are emitted first, in that array's order, and each is
			// removed from the map once written. Example: text variables "b" and "A" plus a number
			// variable come out as "A", "b", then the number variable.
			List<Component> sortedList = new List<Component>();

			foreach (Component component in components)
			{
				if (component.CompType != CompType.preferenceType)
				{
					if (!sortedComponents.ContainsKey(component.CompType))
					{
						sortedComponents[component.CompType] = new SortedDictionary<string, Component>(StringComparer.Ordinal);
					}
					sortedComponents[component.CompType][component.Name] = component;
				}
			}

			// Put the listed types first, in the order given above
			foreach (CompType compType in variables.Where(ct => sortedComponents.ContainsKey(ct)).ToList())
			{
				foreach (Component component in sortedComponents[compType].Values)
				{
					sortedList.Add(component);
				}
				sortedComponents.Remove(compType); // remove this after we've added it to the sorted list, so we don't output it twice
			}

			// Now add any remaining types in type order so that the results are consistent each time we write
			for (CompType ct = CompType.textVarType; ct <= CompType.dataBaseType; ct++)
			{
				// Types already written by the loop above were removed, so this adds only unlisted
				// types in the textVarType to dataBaseType range, in ascending enum order. A type
				// whose value lies outside that range is not returned.
				if (sortedComponents.ContainsKey(ct))
				{
					foreach (var component in sortedComponents[ct].Values)
					{
						sortedList.Add(component);
					}
				}
			}
			return sortedList;
		}

		/// <summary>
		/// Maps the four local value types to their XML names, and writes any other ValType as
		/// text. XmlStringToLocalValType below is the inverse, so these four round-trip.
		/// </summary>
		private static string LocalValTypeToXmlString(ValType valType)
		{
			switch (valType)
			{
				case ValType.Text: 		return CMPX_TEXT;
				case ValType.Number: 		return CMPX_NUM;
				case ValType.Date: 		return CMPX_DATE;
				case ValType.TrueFalse: return CMPX_TF;
				default: 					return CMPX_TEXT;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive; any unrecognised string, including null, empty or
		/// "Text", reads as ValType.Text, the same fallback the writer uses.
		/// </summary>
		private static ValType XmlStringToLocalValType(string s)
		{
			if (s == CMPX_TEXT) 	return ValType.Text;
			if (s == CMPX_NUM) 		return ValType.Number;
			if (s == CMPX_DATE) 	return ValType.Date;
			if (s == CMPX_TF) 		return ValType.TrueFalse;
			return ValType.Text;
		}

		/// <summary>
		/// Escapes text for use in an attribute value, and the return value reports whether every
		/// character could be kept. The five XML special characters become entity references. Tab,
		/// LF and CR become numeric character references so they survive XML attribute-value
		/// normalization, which would otherwise turn them into spaces. Example: "a&lt;b\tc" gives
		/// "a&amp;lt;b&amp;#x09;c" and true.
		/// </summary>
		private static bool EncodeAttribute(string text, out string sOut)
		// This method assumes all text is iso-8859-1 encoded
		{
			// Contents of metadata preference can not be Base64 encoded as these need to be searchable text
			bool result = true;
			// Null and empty input both give an empty string and true.
			if (string.IsNullOrEmpty(text))
			{
				sOut = string.Empty;
				return true;
			}

			StringBuilder sb;
			int len = text.Length;
			sb = new StringBuilder(len);
			for (int i = 0; i < len; ++i)
			{
				char ch;
				ch = text[i];
				switch(ch)
				{
					case '&':		sb.Append("&amp;");	break;
					case '<':		sb.Append("&lt;");	break;
					case '>':		sb.Append("&gt;");	break;
					case '\'':		sb.Append("&apos;");	break;
					case '\"':		sb.Append("&quot;");	break;
					case '\0':
					{
						sOut = sb.ToString();	// Have to dump out the sb result. If I don't, it'll be empty
						return result;
					}
					default:
					{
						if (ch < ' ') 
						{
							if (ch == '\n') sb.Append("&#x0A;"); else
							if (ch == '\r') sb.Append("&#x0D;"); else
							if (ch == '\t') sb.Append("&#x09;"); else
							{
								// The character is left out rather than encoded, because XML 1.0
								// cannot carry these control characters even as character
								// references; encoding continues with the next character.
								result = false;
							}
						}
						else 
							sb.Append(ch);
						break;
					}
				} // end switch
			} // end loop

			sOut = sb.ToString();
			return result;
		}

		/// <summary>
		/// Encodes the UTF-16 little-endian bytes from Encoding.Unicode, not UTF-8, so "A" (bytes
		/// 41 00) becomes "QQA=". Null or empty input gives an empty string, and only Base64Decode
		/// reads the result back correctly.
		/// </summary>
		private static string Base64Encode(string s)
		{
			if (!string.IsNullOrEmpty(s))
				return Convert.ToBase64String(Encoding.Unicode.GetBytes(s));
			return string.Empty;
		}

		/// <summary>
		/// Reverses Base64Encode by reading the decoded bytes as UTF-16. Null or empty input gives
		/// an empty string, and text that is not valid Base64 makes Convert.FromBase64String throw
		/// FormatException.
		/// </summary>
		private static string Base64Decode(string s)
		{
			if (!string.IsNullOrEmpty(s))
				return Encoding.Unicode.GetString(Convert.FromBase64String(s));
			return string.Empty;
		}

		/// <summary>
		/// Maps each database comparison operator to its XML name. A value not listed in the switch
		/// leaves s empty, so the method returns an empty string rather than throwing.
		/// </summary>
		private static string ComparisonOpToXmlString(DBComparisonOps op)
		{
			string s = string.Empty;
			switch (op)
			{
				case DBComparisonOps.NO_OP: 						s = CMPX_DB_NOOP;				break;
				case DBComparisonOps.EQUAL: 						s = CMPX_DB_EQUAL;				break;
				case DBComparisonOps.NOT_EQUAL: 					s = CMPX_DB_NOTEQUAL;			break;
				case DBComparisonOps.LESS_THAN: 					s = CMPX_DB_LESSTHAN;			break;
				case DBComparisonOps.LESS_THAN_OR_EQUAL: 			s = CMPX_DB_LESSTHANOREQUAL;	break;
				case DBComparisonOps.GREATER_THAN: 					s = CMPX_DB_GREATERTHAN;		break;
				case DBComparisonOps.GREATER_THAN_OR_EQUAL: 		s = CMPX_DB_GREATERTHANOREQUAL;	break;
				case DBComparisonOps.IS_EMPTY: 						s = CMPX_DB_ISEMPTY;			break;
				case DBComparisonOps.IS_NOT_EMPTY: 					s = CMPX_DB_ISNOTEMPTY;			break;
				case DBComparisonOps.LIKE: 							s = CMPX_DB_LIKE;				break;
				case DBComparisonOps.NOT_LIKE: 						s = CMPX_DB_NOTLIKE;			break;
			}
			return s;
		}
		#endregion
	}
}
