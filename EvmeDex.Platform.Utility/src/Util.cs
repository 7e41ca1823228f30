/*
 * Holds the shared settings of a static partial class as named values. These cover display names
 * and extensions for template, document and answer file types, executable and library file names,
 * window class and DDE names, numeric limits and ids, and the section and entry names and default
 * values used to store options. No logic runs in this part, and its only non-constant member is
 * one static field. Many entries are text keys, and several constants in different groups hold
 * identical strings, so such constants compare equal and reach the same stored entry. Every other
 * member is a const, so its value is copied into each assembly compiled against it and stays there
 * until that assembly is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Utility
{
public static partial class Util
{
	/// <summary>
	/// Being a const false, any block guarded by this value is unreachable at compile time, and the
	/// compiler warns about it there. Switching it takes effect in another assembly only after that
	/// assembly is rebuilt, because consts are copied into the caller.
	/// </summary>
	public const bool IsDebug = false;

	/// <summary>
	/// It has no initializer in this part, so it holds null until some code assigns it. As static
	/// state it is shared by every caller and every thread in the process.
	/// </summary>
	private static char[] s_invalidFilenameCharacters;

	/// <summary>
	/// Display names for file types, most pairing by name stem with an extension in the next group,
	/// e.g. RTF_TMPL_NAME with RTF_TMPL_EXT. Each is an independent literal, so changing one
	/// changes no extension.
	/// </summary>
	public const string WORDPERFECT52_TMPL_NAME = "WordPerfect 5.2 Template";
	public const string WORDPERFECT_TMPL_NAME = "WordPerfect Template";
	public const string MSWORD_TMPL_NAME = "Word Document Template";
	public const string MSWORD_TMPLX_NAME = "Word DOCX Template";
	public const string MSWORD_TMPLM_NAME = "Word DOCM Template";
	public const string RTF_TMPL_NAME = "Word RTF Template";
	public const string INTAKE_TMPL_NAME = "EvmeDex Intake Template";
	public const string WML_TMPL_NAME = "WordprocessingML Template";
	public const string TEXT_TMPL_NAME = "Text Template";
	public const string AUTOMATOR_TMPL_NAME = "EvmeDex Form Template";
	public const string AUTOMATOR_PDF_TMPL_NAME = "EvmeDex PDF Template";
	public const string LIBRARY_FILE_NAME = "EvmeDex Clause Library";
	public const string COMPONENT_FILE_NAME = "EvmeDex Interview Template";
	public const string BINARY_ANSWER_FILE_NAME = "EvmeDex Binary Answer File";
	public const string XML_ANSWER_FILE_NAME = "EvmeDex Answer File";
	public const string TEXT_ANSWER_FILE_NAME = "EvmeDex Text Answer File";
	public const string AUTO_INSTALL_FILE_NAME = "EvmeDex Auto-Install File";
	public const string AUTO_ASSEMBLE_FILE_NAME = "EvmeDex Auto-Assemble File";
	public const string CLAUSE_FILE_NAME = "EvmeDex Clause File";
	public const string JAVASCRIPT_INTERVIEW_FILE_NAME = "EvmeDex Interview File";
	public const string VAR_COLL_FILE_NAME = "EvmeDex Variable Collection File";
	public const string WORDPERFECT_DOC_NAME = "WordPerfect Document";
	public const string MSWORD_DOC_NAME = "Microsoft Word Document";
	/// <summary>
	/// MSWORD_DOC_NAME, MSWORD_DOCX_NAME and MSWORD_DOCM_NAME hold the same text, so mapping a
	/// display name back to a type cannot tell these three apart; only the extension separates
	/// them.
	/// </summary>
	public const string MSWORD_DOCX_NAME = "Microsoft Word Document";
	public const string MSWORD_DOCM_NAME = "Microsoft Word Document";
	public const string RTF_DOC_NAME = "Rich Text File";
	public const string WML_DOC_NAME = "WordprocessingML File";
	public const string TEXT_DOC_NAME = "Text File";
	public const string AUTOMATOR_DOC_NAME = "EvmeDex Form Document";
	public const string AUTOMATOR_PDF_DOC_NAME = "EvmeDex PDF Document";
	public const string PDF_DOC_NAME = "PDF File";
	public const string FILLABLE_PDF_DOC_NAME = "Fillable PDF Form";
	public const string ENVOY_DOC_NAME = "Envoy File";
	public const string PUBLISH_SETTINGS_NAME = "Upload Settings File";
	public const string PUBLISHER_MAP_FILE_NAME = "Uploader Answer Mapping File";
	public const string USER_MAP_FILE_NAME = "User Answer Mapping File";
	public const string CONFIG_FILE_NAME = "Configuration File";
	public const string HTML_FILE_NAME = "HTML File";

	// The three-character file-extensions used by EvmeDex.
	public const string WORDPERFECT52_TMPL_EXT = ".tpl";
	/// <summary>
	/// Every extension here includes its leading dot and is lower case. Lengths vary from ".js"
	/// (three characters with the dot) to ".manifest.xml" (thirteen), so comparisons have to use
	/// the whole string, and must ignore case if names on disk may differ in case.
	/// </summary>
	public const string WORDPERFECT_TMPL_EXT = ".wpt";
	public const string MSWORD_TMPL_EXT = ".dot";
	public const string MSWORD_TMPLX_EXT = ".docx";
	public const string MSWORD_TMPLM_EXT = ".dotm";
	/// <summary>
	/// RTF_TMPL_EXT and RTF_DOC_EXT are both ".rtf", so the extension alone cannot say whether a
	/// file is a template or a finished document of that kind.
	/// </summary>
	public const string RTF_TMPL_EXT = ".rtf";
	/// <summary>
	/// ".xml" serves both WML_TMPL_EXT and WML_DOC_EXT. It is also the last part of
	/// TEMPLATE_MANIFEST_EXT, so a name such as "a.manifest.xml" matches this value when only its
	/// final extension is taken.
	/// </summary>
	public const string WML_TMPL_EXT = ".xml";
	public const string TEXT_TMPL_EXT = ".ttx";
	public const string AUTOMATOR_TMPL_EXT = ".hft";
	public const string AUTOMATOR_PDF_TMPL_EXT = ".hpt";
	public const string INTAKE_TMPL_EXT = ".hdint";
	public const string LIBRARY_FILE_EXT = ".hdl";
	public const string COMPONENT_FILE_EXT = ".cmp";
	public const string BINARY_ANSWER_FILE_EXT = ".ans";
	public const string XML_ANSWER_FILE_EXT = ".anx";
	public const string TEXT_ANSWER_FILE_EXT = ".ant";
	/// <summary>
	/// ".zip" is a general archive extension, so the extension alone does not show that a file is
	/// an answer package.
	/// </summary>
	public const string ANSWER_PACKAGE_EXT = ".zip";
	public const string AUTO_INSTALL_FILE_EXT = ".hdi";
	public const string AUTO_ASSEMBLE_FILE_EXT = ".hda";
	public const string CLAUSE_FILE_EXT = ".hcl";
	public const string JAVASCRIPT_INTERVIEW_FILE_EXT = ".js";
	public const string STYLESHEET_EXT = ".css";
	public const string VAR_COLL_FILE_EXT = ".hvc";
	public const string WORDPERFECT_DOC_EXT = ".wpd";
	public const string MSWORD_DOC_EXT = ".doc";
	public const string MSWORD_DOCX_EXT = ".docx";
	public const string MSWORD_DOCM_EXT = ".docm";
	public const string RTF_DOC_EXT = ".rtf";
	public const string WML_DOC_EXT = ".xml";
	public const string TEXT_DOC_EXT = ".txt";
	public const string AUTOMATOR_DOC_EXT = ".hfd";
	public const string AUTOMATOR_PDF_DOC_EXT = ".hpd";
	public const string PDF_DOC_EXT = ".pdf";
	public const string ENVOY_DOC_EXT = ".evy";
	public const string PUBLISH_SETTINGS_EXT = ".hdp";
	public const string UPDATE_CATALOG_EXT = ".hcat";
	/// <summary>
	/// Both ".html" and ".htm" belong to the one display name HTML_FILE_NAME, so a check for that
	/// type has to accept both values.
	/// </summary>
	public const string HTML_DOC_EXT = ".html";
	public const string HTM_DOC_EXT = ".htm";
	public const string PUBLISHER_MAP_FILE_EXT = ".hdpmx";
	public const string USER_MAP_FILE_EXT = ".hdumx";
	public const string CSHARP_FILE_EXT = ".cs";
	public const string JPG_FILE_EXT = ".jpg";
	public const string PNG_FILE_EXT = ".png";
	public const string GIF_FILE_EXT = ".gif";
	public const string PDB_FILE_EXT = ".pdb";
	public const string DLL_FILE_EXT = ".dll";
	public const string CONFIG_FILE_EXT = ".config";
	public const string REPO_CONFIG_EXT = ".hdrepoconfig";
	/// <summary>
	/// Path.GetExtension returns only the text from the last dot, so for "x.manifest.xml" it yields
	/// ".xml" and never this value. Recognizing a manifest needs an ends-with test on the whole
	/// name. Where both tests are made, the manifest test has to come first, or the file is taken
	/// for a WML_TMPL_EXT one.
	/// </summary>
	public const string TEMPLATE_MANIFEST_EXT = ".manifest.xml";

	// Names used to identify versions of Word and Word Perfect in EvmeDex Options and REG keys
	public const string WORDPERFECT13_NAME = "WordPerfect 13";
	/// <summary>
	/// These texts are also held by HD_WP130_NAME through HD_WP170_NAME and HD_MSW2003_NAME through
	/// HD_MSW2013_NAME further down. Keys compare by text, so either constant of a pair reaches the
	/// same stored value, and editing only one of them splits the pair.
	/// </summary>
	public const string WORDPERFECT14_NAME = "WordPerfect 14";
	public const string WORDPERFECT15_NAME = "WordPerfect 15";
	public const string WORDPERFECT16_NAME = "WordPerfect 16";
	public const string WORDPERFECT17_NAME = "WordPerfect 17";
	public const string MSWORD2003_NAME = "Word 2003";
	public const string MSWORD2007_NAME = "Word 2007";
	public const string MSWORD2010_NAME = "Word 2010";
	public const string MSWORD2013_NAME = "Word 2013";
	/// <summary>
	/// AUTOMATOR_NAME and FILLER_NAME hold the same text as HD_AUTOMATOR_NAME, HD_FILLER_NAME,
	/// AUTOMATOR_PROD_NAME_STR and FILLER_PROD_NAME_STR. Each is a separate literal, so changing
	/// one leaves the others as they are.
	/// </summary>
	public const string AUTOMATOR_NAME = "EvmeDex Automator";
	public const string FILLER_NAME = "EvmeDex Filler";

	// Windows class names of the WordPerfect and Word Proccessors
	public const string WORDPERFECT13_CLASS = "WordPerfect.13.00";
	/// <summary>
	/// These class strings are repeated in the _WND_CLASS group below: WORDPERFECT13_CLASS equals
	/// WORDPERFECT130_WND_CLASS, MSWORD_CLASS equals MSWORD_WND_CLASS, and likewise for the rest.
	/// Both copies have to change together, or lookups made with the two names stop finding the
	/// same window.
	/// </summary>
	public const string WORDPERFECT14_CLASS = "WordPerfect.14.00";
	public const string WORDPERFECT15_CLASS = "WordPerfect.15.00";
	public const string WORDPERFECT16_CLASS = "WordPerfect.16.00";
	public const string WORDPERFECT17_CLASS = "WordPerfect.17.00";
	public const string MSWORD_CLASS = "OpusApp";
	public const string AUTOMATOR_CLASS = "EvmeDex6AutomatorWnd32";
	public const string FILLER_CLASS = "EvmeDex6FillerWnd32";

	// EXE names of the WordPerfect and Word Processors
	public const string WORDPERFECT13_EXE = "wpwin13.exe";
	/// <summary>
	/// AUTOMATOR_EXE and FILLER_EXE repeat HDAUTO_EXE and HDFILL_EXE. The numbered executables
	/// differ only in the two digits before ".exe", in step with the 13 to 17 used by the _NAME and
	/// _CLASS groups above.
	/// </summary>
	public const string WORDPERFECT14_EXE = "wpwin14.exe";
	public const string WORDPERFECT15_EXE = "wpwin15.exe";
	public const string WORDPERFECT16_EXE = "wpwin16.exe";
	public const string WORDPERFECT17_EXE = "wpwin17.exe";
	public const string MSWORD_EXE = "winword.exe";
	public const string AUTOMATOR_EXE = "hdauto.exe";
	public const string FILLER_EXE = "hdfill.exe";
	public const string PLAINTEXT_EXE = "";

	//ProgID names for Word Proc command line switches
	public const string WORDPERFECT13_SERVICE = "WPWin13_Macros";
	/// <summary>
	/// A DDE conversation is opened with a service name and a topic together. The topic constants
	/// below share these prefixes, and WORDPERFECT_TOPIC is one value for all five numbered
	/// services.
	/// </summary>
	public const string WORDPERFECT14_SERVICE = "WPWin14_Macros";
	public const string WORDPERFECT15_SERVICE = "WPWin15_Macros";
	public const string WORDPERFECT16_SERVICE = "WPWin16_Macros";
	public const string WORDPERFECT17_SERVICE = "WPWin17_Macros";
	public const string MSWORD_SERVICE = "WinWord";
	public const string HOTFORMS_SERVICE = "HotFormsServer";

	//DDE Topics
	public const string WORDPERFECT_TOPIC = "Commands";
	/// <summary>
	/// A server accepts only the topics it supports, so a changed value here fails to connect to a
	/// program that still answers only to the old topic.
	/// </summary>
	public const string MSWORD_TOPIC = "System";
	public const string HOTFORMS_TOPIC = "HotFormsCommand";

	// Text Block Characters
	public const char TEXT_LEFT_CHEV = '\xab'; // Unicode character 0x00AB (171): «
	public const char TEXT_RIGHT_CHEV = '\xbb'; // Unicode character 0x00BB (187): »

	// Character sent by WP 5.2 macro to indicate start of table
	public const char START_TABLE = '\u0017'; // Unicode character 0x0017: End of Trans. Block

	// Character sent by WP 5.2 macro to indicate end of table
	public const char END_TABLE = '\u001b'; // Unicode character 0x001b: Escape

	// Word Opening Smart Quote
	public const char WORD_OPENING_SMART_QUOTE = '\u201c'; // Left Double Quotation Mark

	// Word Closing Smart Quote
	public const char WORD_CLOSING_SMART_QUOTE = '\u201d'; // Right Double Quotation Mark

	// Numbers used to identify versions of Word and Word Perfect in EvmeDex
	public const int WORDPERFECT8 = 1;
	/// <summary>
	/// The ids fall in separate bands: 1 to 10 for the WORDPERFECT family, 20 to 26 for MSWORD,
	/// then 40, 50 and 200. A range test therefore tells the family; for example, 24 falls in 20 to
	/// 26. The id is not the product number: WORDPERFECT13 is 6 and WORDPERFECT8 is 1.
	/// </summary>
	public const int WORDPERFECT9 = 2;
	public const int WORDPERFECT10 = 3;
	public const int WORDPERFECT11 = 4;
	public const int WORDPERFECT12 = 5;
	public const int WORDPERFECT13 = 6;
	public const int WORDPERFECT14 = 7;
	public const int WORDPERFECT15 = 8;
	public const int WORDPERFECT16 = 9;
	public const int WORDPERFECT17 = 10;
	/// <summary>
	/// MSWORD97 starts the second band at 20, which leaves 11 to 19 free above WORDPERFECT17 = 10.
	/// A new id for either family stays inside its own band only while such gaps remain.
	/// </summary>
	public const int MSWORD97 = 20;
	public const int MSWORD2000 = 21;
	public const int MSWORD2002 = 22;
	public const int MSWORD2003 = 23;
	public const int MSWORD2007 = 24;
	public const int MSWORD2010 = 25;
	public const int MSWORD2013 = 26;
	/// <summary>
	/// HDAUTOMATOR6, HDFILLER6 and PLAINTEXT stand alone at 40, 50 and 200, outside both
	/// word-processor bands. A test such as id &lt; 20 or id &lt;= 26 catches none of them.
	/// </summary>
	public const int HDAUTOMATOR6 = 40;
	public const int HDFILLER6 = 50;
	public const int PLAINTEXT = 200;

	/// <summary>
	/// Since the 255 counts the terminator, at most 254 characters of text fit. A 255-character
	/// string would leave no room for the NULL.
	/// </summary>
	public const int HD_MAX_PWCHARS = 255;    // max. chars in pwcstring plus NULL terminator

	/// <summary>
	/// 15000 is the same number as MAX_ANSWER, but the two are separate literals, so raising one
	/// does not raise the other.
	/// </summary>
	public const int MAX_RET_BUF_LEN = 15000;
	public const int MAX_FIELD_LENGTH = 512;
	public const int MAX_DATE_TEXT_LEN = 30;
	public const int MAX_REPEAT_LEVELS = 4;
	/// <summary>
	/// The DEF_ pair holds 500 each and the NEW_CMP_ pair 100 each. Neither pair is derived from
	/// the other, so both need checking when a limit changes.
	/// </summary>
	public const int DEF_MAX_REPEAT_COUNT = 500;
	public const int DEF_MAX_STACK_DEPTH = 500;
	public const int NEW_CMP_MAX_REPEAT_COUNT = 100;
	public const int NEW_CMP_MAX_STACK_DEPTH = 100;
	/// <summary>
	/// With the NULL counted, a name may hold at most 99 characters.
	/// </summary>
	public const int MAX_VARNAME = 100; // including terminating NULL!
	/// <summary>
	/// 300 is its own literal, not computed from MAX_VARNAME, so raising MAX_VARNAME leaves this
	/// bound where it is.
	/// </summary>
	public const int MAX_ENCODED_VARNAME = 300;
	public const int MAX_ANSWER = 15000;
	public const string ASM_SYNC_OBJECT = "HDAssemblyFinished";
	public const string SETUP_SYNC_OBJECT = "HDSetupComplete";

	/// <summary>
	/// Both bounds lie within System.DateTime, whose range ends at year 9999, so any year from
	/// MIN_YEAR to MAX_YEAR can be built into a DateTime with a valid month and day.
	/// </summary>
	public const int MIN_YEAR = 1582;
	public const int MAX_YEAR = 9999;

	//
	// Version Info
	//

	public const string EVMEDEX_DATE_STR = "20180129";

	public const string PDF_PROD_NAME_STR = "EvmeDex PDF Advantage";
	public const string HD_CLRUTILITY_DESC = "EvmeDex CLR Helper utility library";
	/// <summary>
	/// Some file names here are upper case (DEPPARSER.DLL) and others lower case (hd_api.dll).
	/// Windows file lookup ignores case, but a default .NET string comparison is ordinal and
	/// case-sensitive, so "DEPPARSER.DLL" and "depparser.dll" compare unequal as strings.
	/// </summary>
	public const string DEPPARSER_DLL = "DEPPARSER.DLL";
	public const string DEPPARSER_DESC = "EvmeDex 12 InterConnect Dependency Parser DLL";
	public const string DMDEPTREE_DLL = "DMDEPTREE.DLL";
	public const string DMDEPTREE_DESC = "EvmeDex 12 InterConnect Dependency Tree DLL";
	public const string HDSCLIENTSTUB_DESC = "EvmeDex 12 InterConnect Client Stub";
	public const string HDSCLIENTSTUB_EXE = "HDSClientStub.exe";
	public const string HDSMFCCONTAINER_DLL = "HDSMFCContainer.dll";
	public const string HDSMFCCONTAINER_DESC = "HDS 11 InterConnect ActiveX dll";
	public const string HDDMSSOAPWRAPPER_DLL = "HDSDMSSOAPWrapper.dll";
	public const string HDDMSSOAPWRAPPER_DESC = "DMS SOAP Communication dll";
	public const string SERVERFILEMANAGER_DLL = "ServerFileManager.dll";
	public const string SERVERFILEMANAGER_DESC = "Server cache manager dll";
	public const string IC_PROD_NAME_STR = "EvmeDex InterConnect";
	public const string ICS_PROD_NAME_STR = "EvmeDex Server InterConnect";
	/// <summary>
	/// FILE_VERSION_STR and PROD_VERSION_STR have four numeric parts, so Version.Parse accepts them
	/// and yields Major 12, Minor 0, Build 0 and Revision 0. Assemblies built against these consts
	/// keep the old text until they are rebuilt.
	/// </summary>
	public const string FILE_VERSION_STR = "12.0.0.0";
	public const string PROD_VERSION_STR = "12.0.0.0";
	public const string PROD_NAME_STR = "EvmeDex";
	public const string FILLER_PROD_NAME_STR = "EvmeDex Filler";
	public const string AUTOMATOR_PROD_NAME_STR = "EvmeDex Automator";
	public const string HDCOMPARE_PROD_NAME_STR = "EvmeDex Compare";
	public const string HDDBCON_PROD_NAME_STR = "EvmeDex Database Connection";
	/// <summary>
	/// Unlike PROD_VERSION_STR, this text carries a word after the numbers. Version.Parse throws on
	/// it and Version.TryParse returns false, so numeric comparisons have to rely on the four-part
	/// strings.
	/// </summary>
	public const string EVMEDEX_VERSION_STR = "12.0 alpha";
	public const string EVMEDEX_DESC = "EvmeDex 12";
	public const string HDAUTO_DESC = "EvmeDex 12 Automator";
	public const string HDFILL_DESC = "EvmeDex 12 Filler";
	public const string HDDISPATCH_DESC = "EvmeDex 12 Dispatcher";
	public const string HDAPI_DLL = "hd_api.dll";
	/// <summary>
	/// Each _DESC text pairs by name stem with a _DLL or _EXE constant, e.g. HDAPI_DESC with
	/// HDAPI_DLL. Several partners sit further down, such as HDANS_DESC with HDANS_DLL, and a stem
	/// shared this way is the only link between the two.
	/// </summary>
	public const string HDAPI_DESC = "EvmeDex 12 API DLL";
	public const string HDPROFESSIONAL_DESC = "EvmeDex 12 Developer DLL";
	public const string HDSTANDARD_DESC = "EvmeDex 12 Developer LE DLL";
	public const string HDPLAYER_DESC = "EvmeDex 12 Player DLL";
	public const string HDSHAREDEXT_DESC = "EvmeDex 12 Shared Extension DLL";
	public const string HDTPLSETGEN_DESC = "EvmeDex 12 Template Set Generator DLL";
	public const string HDANS_DESC = "EvmeDex 12 Answer DLL";
	public const string HDCLIENTPARSER_DESC = "EvmeDex 12 Client Parser DLL";
	public const string HDCMP_DESC = "EvmeDex 12 Component DLL";
	public const string HDCNTL_DESC = "EvmeDex 12 Control DLL";
	public const string HDCOMPARE_DESC = "EvmeDex 12 Compare";
	public const string HDDBCON_DESC = "EvmeDex 12 Database Connection";
	public const string HDEVALPARSER_DESC = "EvmeDex 12 Evaluation Parser DLL";
	public const string HDTRANSLATIONPARSER_DESC = "EvmeDex 12 Translation Parser DLL";
	public const string HDJSPARSER_DESC = "EvmeDex 12 Java Script Parser DLL";
	public const string HDCSHARPPARSER_DESC = "EvmeDex 12 CSharp Parser DLL";
	public const string HDCSHARPCOMPILER_DESC = "EvmeDex 12 CSharp Compiler DLL";
	public const string HDPARSER_DESC = "EvmeDex 12 Parser DLL";
	public const string HDSCANPARSER_DESC = "EvmeDex 12 Scan Parser DLL";
	public const string HDSERVERPARSER_DESC = "EvmeDex 12 Server Parser DLL";
	public const string HDEVYCTRL_DESC = "EvmeDex 12 Envoy Control DLL";
	public const string HDFORMPROC_DESC = "EvmeDex 12 Form Processor DLL";
	public const string HDFVIEW_DESC = "EvmeDex 12 Form Viewer DLL";
	public const string HDGRID_DESC = "EvmeDex 12 Grid DLL";
	public const string HDICON13_DESC = "EvmeDex 12 WordPerfect X3 Icon DLL";
	public const string HDICON12_DESC = "EvmeDex 12 WordPerfect 12 Icon DLL";
	public const string HDICON11_DESC = "EvmeDex 12 WordPerfect 11 Icon DLL";
	public const string HDICON10_DESC = "EvmeDex 12 WordPerfect 10 Icon DLL";
	public const string HDICON9_DESC = "EvmeDex 12 WordPerfect 9 Icon DLL";
	public const string HDICON8_DESC = "EvmeDex 12 WordPerfect 8 Icon DLL";
	public const string HDINTDEF_DESC = "EvmeDex 12 Interview Definition DLL";
	public const string HDLANG_DESC = "EvmeDex 12 Language DLL";
	public const string HDLIBRARY_DESC = "EvmeDex 12 Library DLL";
	public const string HDOPTIONS_DESC = "EvmeDex 12 UIHelper DLL";
	public const string HDUTIL_DESC = "EvmeDex 12 Utility DLL";
	public const string HDVAL_DESC = "EvmeDex 12 Value DLL";
	public const string HDVFILE_DESC = "EvmeDex 12 Virtual File DLL";
	public const string HDXML_DESC = "EvmeDex 12 XML DLL";
	public const string HDPDF_DESC = "EvmeDex 12 PDF Advantage";
	public const string HDPDFEX_DESC = "EvmeDex 12 PDF Extension DLL";
	public const string HDVARCOLL_DESC = "EvmeDex 12 Variable Collection DLL";
	public const string HDSPELL_DESC = "EvmeDex 12 Spelling DLL";
	public const string HDNET_DESC = "EvmeDex 12 NET DLL";
	public const string HDOUTLOOK_DLL = "HDOutlook.DLL";
	public const string HDOUTLOOK_DESC = "EvmeDex 12 Outlook Answer Source Integration DLL";
	public const string HDCONDLIB_DLL = "hdcondlib.dll";
	public const string HDCONDLIB_DESC = "EvmeDex Server RTF condensor library";
	public const string HDMANAGEDUTIL_DESC = "EvmeDex 12 Managed Code Utilities DLL";
	public const string HDENG_DESC = "EvmeDex 12 English DLL";
	public const string HDENGRT_DESC = "EvmeDex 12 English Run-Time DLL";
	public const string HDDEART_DESC = "EvmeDex 12 Austrian German Run-Time DLL";
	public const string HDDESRT_DESC = "EvmeDex 12 Swiss German Run-Time DLL";
	public const string HDDEURT_DESC = "EvmeDex 12 German Run-Time DLL";
	public const string HDESNRT_DESC = "EvmeDex 12 Spanish Run-Time DLL";
	public const string HDFRART_DESC = "EvmeDex 12 French Run-Time DLL";
	public const string HDNLDRT_DESC = "EvmeDex 12 Dutch Run-Time DLL";
	public const string HDITART_DESC = "EvmeDex 12 Italian Run-Time DLL";
	public const string HDSVERT_DESC = "EvmeDex 12 Swedish Run-Time DLL";
	public const string HDPTBRT_DESC = "EvmeDex 12 Portuguese Run-Time DLL";
	public const string DMSPLUGIN_DLL = "DMSPLUGIN.DLL";
	public const string DMSPLUGIN_DESC = "EvmeDex 12 InterConnect Plugin DLL";
	public const string HDDMSUI_DLL = "HDDMSUI.DLL";
	public const string HDDMSUI_DESC = "EvmeDex 12 InterConnect User Interface DLL";
	public const string HDICPLACEHOLDER_DLL = "HDICPLACEHOLDER.DLL";
	public const string HDICPLACEHOLDER_DESC = "EvmeDex 12 InterConnect Placeholder DLL";
	public const string HDWORKSITECOMMANDS_DLL = "HDWORKSITECOMMANDS.DLL";
	public const string HDWORKSITECOMMANDS_DESC = "EvmeDex 12 InterConnect DeskSite/MailSite integration DLL";
	/// <summary>
	/// HD_GROUP_NAME holds the same text as EVMEDEX_DESC, but the two are separate literals.
	/// </summary>
	public const string HD_GROUP_NAME = "EvmeDex 12";
	/// <summary>
	/// Each converter has a 32-bit and a 64-bit executable. The 64-bit names put "64" before ".exe"
	/// and their descriptions add "(64bit)", so a caller choosing by bitness picks one constant of
	/// each pair.
	/// </summary>
	public const string HDSCONVERTER_EXE = "PdfConverter.exe";
	public const string HDSCONVERTER_DESC = "Author Server Pdf Converter";
	public const string HDSCONVERTER64_EXE = "PdfConverter64.exe";
	public const string HDSCONVERTER64_DESC = "Author Server Pdf Converter (64bit)";
	public const string HDSHTMLRTFCONVERTER_EXE = "HtmlConverter.exe";
	public const string HDSHTMLRTFCONVERTER_DESC = "Author Server Html Converter";
	public const string HDSHTMLRTFCONVERTER64_EXE = "HtmlConverter64.exe";
	public const string HDSHTMLRTFCONVERTER64_DESC = "Author Server Html Converter (64bit)";
	public const string COMPANY_NAME_STR = "Exemplar Software";
	public const string LEGAL_COPYRIGHT_STR = "© Exemplar Software. All rights reserved.";
	public const string IC_LEGAL_COPYRIGHT_STR = "© Exemplar Software. All rights reserved.";
	public const string PDF_LEGAL_COPYRIGHT_STR = "© Exemplar Software. All rights reserved.";
	public const string TP_LEGAL_COPYRIGHT_STR = "© Exemplar Software. All rights reserved.";
	public const string LEGAL_TRADEMARK_STR = "EvmeDex® is a registered trademark of Exemplar Software.";
	/// <summary>
	/// This script version follows its own numbering, apart from PROD_VERSION_STR, and also parses
	/// as a four-part System.Version.
	/// </summary>
	public const string EVMEDEX_JS_VER_STR = "6.5.0.0";
	/// <summary>
	/// During setup or template update, use this to compare against the
	/// template version/custom data/version property to see if this template
	/// has been updated before.
	/// </summary>
	public const string EvmeDexTemplateVersionPropertyName = "EvmeDex version";
	/// <summary>
	/// The actual integer version of the <c>EvmeDexTemplateVersionPropertyName</c>.
	/// </summary>
	public const int EvmeDexTemplateVersionNumber = 12;

	/// <summary>
	/// This state variable holds whether field appearances are good on this 
	/// template.  The value is either "True" or "False".  This field was introduced
	/// with EvmeDex 12 to add a non-conformance mode to our field display
	/// model.  Id est, applying EvmeDex 12 appearance to all fields.
	/// </summary>
	public const string FieldAppearanceNeedsUpdateVarName = "HDFieldAppearanceNeedsUpdate";
	/// <summary>
	/// Version.Parse("11.0") gives Major 11 and Minor 0, with Build and Revision both -1. Compared
	/// with a four-part version, it sorts lower even when the first two parts match, because -1 is
	/// less than 0.
	/// </summary>
	public const string COMSERVERVERSION_STRING = "11.0"; // change this when newer EvmeDex case etc is available that should be supported.
	/// <summary>
	/// These registry paths are relative to a hive and end in a backslash, so a subkey is added by
	/// plain concatenation, e.g. HD_REGPATH + "Options" becomes "SOFTWARE\EvmeDex\Author\Options".
	/// Drop the trailing backslash and such joins run two names together.
	/// </summary>
	public const string HD_REGPATH_HD2009 = @"SOFTWARE\ZalsaRen\EvmeDex 6\";
	/// <summary>
	/// The verbatim @ keeps each backslash literal. Without it, sequences such as "\E" would be
	/// rejected at compile time as unknown escapes. None of these paths names a hive, so opening
	/// one needs a base key first.
	/// </summary>
	public const string HD_REGPATH_HD11 = @"SOFTWARE\EvmeDex\EvmeDex\";
	public const string HD_REGPATH = @"SOFTWARE\EvmeDex\Author\";

	public const string EVMEDEX_EXE = "evmedex.exe";
	public const string HDAUTO_EXE = "hdauto.exe";
	public const string HDFILL_EXE = "hdfill.exe";
	public const string HDDISPATCH_EXE = "hd_dispatch.exe";
	/// <summary>
	/// The _OLD names and their replacements are distinct files, e.g. HDPROFESSIONAL_DLL_OLD
	/// against HDPROFESSIONAL_DLL, so a search meant to find either file needs both constants.
	/// </summary>
	public const string HDPROFESSIONAL_DLL_OLD = "hd6professional.dll";
	public const string HDSTANDARD_DLL_OLD = "hd6standard.dll";
	public const string HDPROFESSIONAL_DLL = "hd_professional.dll";
	public const string HDSTANDARD_DLL = "hd_standard.dll";
	public const string HDPLAYER_DLL = "hd_player.dll";
	public const string HDSHAREDEXT_DLL = "hd_sharedext.dll";
	public const string HDTPLSETGEN_DLL = "hd_tplsetgen.dll";
	public const string HDNET_DLL = "hdnet.dll";
	/// <summary>
	/// AUTOMATOR_WND_CLASS, FILLER_WND_CLASS, MSWORD_WND_CLASS and the 130 to 170 entries repeat
	/// the earlier _CLASS values one for one. Editing only one copy splits them.
	/// </summary>
	public const string EVMEDEX_WND_CLASS = "EvmeDex6Wnd";
	public const string EVMEDEX_ASM_WND_CLASS = "EvmeDex6AsmWnd";
	public const string AUTOMATOR_WND_CLASS = "EvmeDex6AutomatorWnd32";
	public const string FILLER_WND_CLASS = "EvmeDex6FillerWnd32";
	public const string WORDPERFECT120_WND_CLASS = "WordPerfect.12.00";
	public const string WORDPERFECT130_WND_CLASS = "WordPerfect.13.00";
	public const string WORDPERFECT140_WND_CLASS = "WordPerfect.14.00";
	public const string WORDPERFECT150_WND_CLASS = "WordPerfect.15.00";
	public const string WORDPERFECT160_WND_CLASS = "WordPerfect.16.00";
	public const string WORDPERFECT170_WND_CLASS = "WordPerfect.17.00";
	public const string MSWORD_WND_CLASS = "OpusApp";
	public const string HDANS_DLL = "hd_ans.dll";
	public const string HDCLIENTPARSER_DLL = "hd_clientparser.dll";
	public const string HDCMP_DLL = "hd_cmp.dll";
	/// <summary>
	/// Some DLL names follow the "hd_x.dll" pattern and others use the full
	/// "EvmeDex.Platform.Native.X.dll" name. Build paths from these constants rather than from a
	/// pattern.
	/// </summary>
	public const string HDCNTL_DLL = "EvmeDex.Platform.Native.Cntl.dll";
	public const string HDDBCON_DLL = "hd_dbcon.dll";
	public const string HDEVALPARSER_DLL = "hd_evalparser.dll";
	public const string HDTRANSLATIONPARSER_DLL = "hd_translationparser.dll";
	public const string HDJSPARSER_DLL = "hd_jsparser.dll";
	public const string HDCSHARPPARSER_DLL = "hd_csharpparser.dll";
	public const string HDCSHARPCOMPILER_DLL = "hd_csharpcompiler.dll";
	public const string HDPARSER_DLL = "hd_parser.dll";
	public const string HDSCANPARSER_DLL = "hd_scanparser.dll";
	public const string HDSERVERPARSER_DLL = "hd_serverparser.dll";
	public const string HDEVYCTRL_DLL = "EvmeDex.Platform.Native.FormPreview.dll";
	public const string HDFORMPROC_DLL = "EvmeDex.Platform.Native.FormProc.dll";
	public const string HDFVIEW_DLL = "EvmeDex.Platform.Native.FormView.dll";
	public const string HDGRID_DLL = "hd_grid.dll";
	public const string HDICON10_DLL = "hd_icon10.dll";
	public const string HDICON9_DLL = "hd_icon9.dll";
	public const string HDICON8_DLL = "hd_icon8.dll";
	public const string HDINTDEF_DLL = "hd_intdef.dll";
	public const string HDLANG_DLL = "EvmeDex.Platform.Native.Lang.dll";
	public const string HDLIBRARY_DLL = "hd_library.dll";
	public const string HDOPTIONS_DLL = "EvmeDex.Platform.Native.UIHelper.dll";
	public const string HDUTIL_DLL = "EvmeDex.Platform.Native.Util.dll";
	public const string HDVAL_DLL = "hd_val.dll";
	public const string HDVFILE_DLL = "EvmeDex.Platform.Native.VFile.dll";
	public const string HDXML_DLL = "hd_xml.dll";
	public const string HDPDF_DLL = "EvmeDex.Platform.Native.Pdf.dll";
	public const string HDPDFEX_DLL = "EvmeDex.Platform.Native.PdfEx.dll";
	public const string HDVARCOLL_DLL = "hd_varcoll.dll";
	public const string HDSPELL_DLL = "hd_spell.dll";
	public const string HDCOMPARE_DLL = "hd_compare.dll";
	public const string HDNETSETUP_DLL = "hd_netsetup.dll";
	public const string HDLICENSECLIENT_DLL = "HDLicenseServiceClient.dll";
	public const string HDMANAGEDUTIL_DLL = "hd_managedutil.dll";
	public const string HDARA_DLL = "hd_ara.dll";
	public const string HDARE_DLL = "hd_are.dll";
	/// <summary>
	/// Each language code here has a run-time partner in the next block, formed by adding "rt"
	/// before ".dll", e.g. hd_deu.dll and hd_deurt.dll. HDENU_DLL and HDENG_DLL use the long form
	/// instead, and their partners HDENURT_DLL and HDENGRT_DLL add "Rt".
	/// </summary>
	public const string HDBEL_DLL = "hd_bel.dll";
	public const string HDCHS_DLL = "hd_chs.dll";
	public const string HDCSY_DLL = "hd_csy.dll";
	public const string HDDAN_DLL = "hd_dan.dll";
	public const string HDDEA_DLL = "hd_dea.dll";
	public const string HDDES_DLL = "hd_des.dll";
	public const string HDDEU_DLL = "hd_deu.dll";

	public const string HDENU_DLL = "EvmeDex.Platform.Native.Enu.dll";
	public const string HDENG_DLL = "EvmeDex.Platform.Native.Eng.dll";
	public const string HDESN_DLL = "hd_esn.dll";
	public const string HDETI_DLL = "hd_eti.dll";
	public const string HDFRA_DLL = "hd_fra.dll";
	public const string HDITA_DLL = "hd_ita.dll";
	public const string HDJPN_DLL = "hd_jpn.dll";
	public const string HDLTH_DLL = "hd_lth.dll";
	public const string HDLVI_DLL = "hd_lvi.dll";
	public const string HDNLD_DLL = "hd_nld.dll";
	public const string HDNOR_DLL = "hd_nor.dll";
	public const string HDPLK_DLL = "hd_plk.dll";
	public const string HDPTB_DLL = "hd_ptb.dll";
	public const string HDRUS_DLL = "hd_rus.dll";
	public const string HDSVE_DLL = "hd_sve.dll";
	public const string HDTHA_DLL = "hd_tha.dll";
	public const string HDZHH_DLL = "hd_zhh.dll";

	public const string HDARART_DLL = "hd_arart.dll";
	public const string HDARERT_DLL = "hd_arert.dll";
	public const string HDBELRT_DLL = "hd_belrt.dll";
	public const string HDCHSRT_DLL = "hd_chsrt.dll";
	public const string HDCSYRT_DLL = "hd_csyrt.dll";
	public const string HDDANRT_DLL = "hd_danrt.dll";
	public const string HDDEART_DLL = "hd_deart.dll";
	public const string HDDESRT_DLL = "hd_desrt.dll";
	public const string HDDEURT_DLL = "hd_deurt.dll";

	public const string HDENURT_DLL = "EvmeDex.Platform.Native.EnuRt.dll";
	public const string HDENGRT_DLL = "EvmeDex.Platform.Native.EngRt.dll";
	public const string HDESNRT_DLL = "hd_esnrt.dll";
	public const string HDETIRT_DLL = "hd_etirt.dll";
	public const string HDFRART_DLL = "hd_frart.dll";
	public const string HDITART_DLL = "hd_itart.dll";
	public const string HDJPNRT_DLL = "hd_jpnrt.dll";
	public const string HDLTHRT_DLL = "hd_lthrt.dll";
	public const string HDLVIRT_DLL = "hd_lvirt.dll";
	public const string HDNLDRT_DLL = "hd_nldrt.dll";
	public const string HDNORRT_DLL = "hd_norrt.dll";
	public const string HDPLKRT_DLL = "hd_plkrt.dll";
	public const string HDPTBRT_DLL = "hd_ptbrt.dll";
	public const string HDRUSRT_DLL = "hd_rusrt.dll";
	public const string HDSVERT_DLL = "hd_svert.dll";
	public const string HDTHART_DLL = "hd_thart.dll";
	public const string HDZHHRT_DLL = "hd_zhhrt.dll";
	/// <summary>
	/// These script, style and image names have no folder part, so any use must join them to a
	/// directory first, e.g. with Path.Combine.
	/// </summary>
	public const string HDLOADER_JS = "hdloader.js";
	public const string JQUERY_JS = "jquery-1.6.4.min.js";
	public const string EVMEDEX_JS = "hdserver.js";
	public const string EVMEDEX_VBS = "cvrtrs.vbs";
	public const string EVMEDEXSYSTEM_CSS = "hdssystem.css";
	public const string EVMEDEXUSER_CSS = "default.css";
	public const string EVMEDEX6_JS = "EvmeDex6.js";
	public const string EVMEDEX6_CAL_JS = "Calendar.js";
	public const string EVMEDEX6_CSS = "EvmeDex6.css";
	public const string EVMEDEX6_IMAGE_SUBDIR = "EvmeDex6";
	public const string DOCPREVIEWBTN = "btndp.gif";
	public const string DOCPREVIEWHOTBTN = "btndph.gif";
	/// <summary>
	/// A StartsWith test with HD_TEMP_FILE_PREFIX does not match the other two prefixes. "~hd12"
	/// and "~hda12" already differ at the fourth character ('1' against 'a'), so each prefix picks
	/// out only its own files.
	/// </summary>
	public const string HD_TEMP_FILE_PREFIX = "~hd12";
	public const string HD_AUTO_TEMP_FILE_PREFIX = "~hda12";
	public const string HD_FILL_TEMP_FILE_PREFIX = "~hdf12";

	// Registry keys for loading and storing EvmeDex Options
	public const string RecentSection = "Recent";

	/// <summary>
	/// There are nine numbered entries per program, 1 to 9. As single digits they sort in number
	/// order as text; a tenth entry, "Automator File 10", would sort between "File 1" and "File 2"
	/// in ordinal order.
	/// </summary>
	public const string File1KeyA = "Automator File 1";
	public const string File2KeyA = "Automator File 2";
	public const string File3KeyA = "Automator File 3";
	public const string File4KeyA = "Automator File 4";
	public const string File5KeyA = "Automator File 5";
	public const string File6KeyA = "Automator File 6";
	public const string File7KeyA = "Automator File 7";
	public const string File8KeyA = "Automator File 8";
	public const string File9KeyA = "Automator File 9";
	/// <summary>
	/// The F entries mirror the A list with the same nine numbers; the suffix on each constant name
	/// is the only difference between the sets.
	/// </summary>
	public const string File1KeyF = "Filler File 1";
	public const string File2KeyF = "Filler File 2";
	public const string File3KeyF = "Filler File 3";
	public const string File4KeyF = "Filler File 4";
	public const string File5KeyF = "Filler File 5";
	public const string File6KeyF = "Filler File 6";
	public const string File7KeyF = "Filler File 7";
	public const string File8KeyF = "Filler File 8";
	public const string File9KeyF = "Filler File 9";
	/// <summary>
	/// Same text as HDIS_DIRECTORIES, so both constants reach one section.
	/// </summary>
	public const string LocationsSection = "Locations";
	/// <summary>
	/// ProgramDirKey and HDIE_EVMEDEX_DIR are both "Program Files". TemplateDirKey,
	/// HDIE_WORD_PROC_TPL_DIR and HDIE_TEMPLATE_FILES_DIR are all "Template Files". Values that are
	/// equal reach the same entry within the same section.
	/// </summary>
	public const string ProgramDirKey = "Program Files";
	public const string TemplateDirKey = "Template Files";
	/// <summary>
	/// FormDocumentDirKey holds the same text as HDIE_FORM_DOCUMENT_DIR.
	/// </summary>
	public const string FormDocumentDirKey = "Form Document Files";

	/// <summary>
	/// WindowSection matches HDIS_WINDOW, InternalSection matches HDIS_INTERNAL, and
	/// ProviderSection further down matches HDIS_PROVIDER. Each pair names one section.
	/// </summary>
	public const string WindowSection = "Window";
	public const string WarningSection = "Suppressed Warnings";
	/// <summary>
	/// Toolbar and status bar keys come in A and F pairs, following the same suffix rule as the
	/// recent-file keys.
	/// </summary>
	public const string ToolbarKeyA = "Automator Toolbar";
	public const string ToolbarKeyF = "Filler Toolbar";
	public const string StatusbarKeyA = "Automator Status Bar";
	public const string StatusbarKeyF = "Filler Status Bar";
	public const string ExplDlgPosSizeKey = "Form Example";
	public const string PosDlgPosKey = "Form Position";
	public const string OrdDlgPosKey = "Form Order";
	public const string PropDlgPosKey = "Form Field Properties";
	public const string BCPropDlgPosKey = "Form Field Bar Code Properties";
	public const string AlignDlgPosKey = "Form Align";
	public const string OvflDlgPosKey = "Form Overflow";
	public const string OvflOptDlgPosKey = "Form Overflow Options";
	public const string RepConDlgPosSizeKey = "Form Replace Content";
	public const string GlobChDlgPosSizeKey = "Form Replicator";
	public const string GlobChInKey = "Form Replicator Input";
	public const string GlobChTplKey = "Form Replicator Template";
	public const string GlobChSetKey = "Form Replicator Settings";
	public const string DelPagesDlgPosKey = "Form Delete Pages";
	public const string InsPagesDlgPosSizeKey = "Form Insert Pages";
	public const string ZoomSpecifyDlgPosKey = "Form Zoom Specify";
	public const string CheckFillabeOptionsDlgPosKey = "Form Check Fillable Fields Options";
	public const string CheckFillabeOptionsCompareKey = "Form Check Fillable Fields Settings";
	public const string CheckFillabeCompareDlgPosKey = "Form Check Fillable Fields";
	public const string InternalSection = "Internal";
	public const string AutomaticOverrideKey = "Automatic Override";
	public const string PrinterSection = "Printers";
	public const string ColorSection = "Form Colors";
	public const string ProviderSection = "Provider";
	/// <summary>
	/// ContactKey and SupportURLKey repeat the text of HDIE_CONTACT and HDIE_SUPPORT_PAGE.
	/// </summary>
	public const string ContactKey = "Contact";
	public const string SupportURLKey = "Support Page";
	public const string InterviewSection = "Interview";
	/// <summary>
	/// Its text, "Resource Button", is also HDIE_SHOW_RESOURCE_BUTTONS, so which stored value is
	/// read depends only on the section each is used under.
	/// </summary>
	public const string ShowHelpButtonsKey = "Resource Button";
	public const string FormSection = "Form";
	public const string UnitKey = "Unit";
	public const string ColorsNameKey = "Color Theme";
	public const string ShowBackKey = "View Background";
	public const string ShowVarKey = "View Variables";
	public const string MainViewZoomKey = "Zoom";
	public const string ShowThNailKey = "View Thumbnails";
	public const string MultiLineTopKey = "Multiline Top";
	public const string SingleLineMax1Key = "Single Line Max 1";
	public const string ChBoxWidthKey = "Check Box Width";
	public const string CheckOvflKey = "Check Overflow";
	public const string BackupFileKey = "Backup";
	public const string ChangeLogKey = "Change Log";
	public const string ShowInactiveKey = "Inactive Field Warning";
	public const string ShowOverrideKey = "Override Field Warning";
	public const string ShowFieldCreationWarningKey = "Field Creation Warning";
	public const string SelectTextKey = "Select Text";
	public const string SavePrinterKey = "Save Printer";
	public const string PrinterKey = "Printer";
	public const string PDFPreferAcrobatKey = "Use Acrobat for PDF printing";
	public const string PDFPrintingAskKey = "Ask PDF printing method";
	public const string PDFPrintingPageSizeKey = "PDF Page Size Rules";
	public const string PDFPrintingPageShrinkKey = "Shrink PDF pages to fit";
	public const string MLPropKey = "Modeless Field Properties";
	public const string UndoFluffKey = "Record selection changes in Undo";
	public const string ShowHFT = "Show HFT";

	// Field property prefix
	public const string PropFieldPrefix = "Field ";
	/// <summary>
	/// Both prefixes end in a space, so joining a prefix with a key from this group gives a
	/// readable name: "Check Box " + PropFontKey is "Check Box Font". Without the space the result
	/// would be "Check BoxFont".
	/// </summary>
	public const string PropChboxPrefix = "Check Box ";
	/// <summary>
	/// "Left", "Top", "Right" and "Bottom" are reused with the same text by FormAddmLeftMarginKey
	/// through FormAddmBottomMarginKey. Only the prefix placed in front keeps their stored names
	/// apart.
	/// </summary>
	public const string PropLeftMarginKey = "Left";
	public const string PropTopMarginKey = "Top";
	public const string PropRightMarginKey = "Right";
	public const string PropBottomMarginKey = "Bottom";
	public const string PropFontKey = "Font";
	public const string PropWizardKey = "Wizard";
	public const string PropChBoxExampleKey = "Char";
	public const string PropHModeKey = "Horizontal";
	public const string PropVModeKey = "Vertical";
	public const string PropMinPtSizeKey = "Min Font Size";
	public const string PropLinesPerInchKey = "Lines Per Inch";
	public const string PropShrinkToMinSizeKey = "Overflow Shrink To Minimum";
	public const string PropSendToAddmKey = "Overflow Send To Addendum";
	public const string PropAddmRefKey = "Overflow Reference";
	public const string PropAddmLabelKey = "Overflow Label";
	public const string PropTModeKey = "Overflow Table";
	public const string PropRowIndentKey = "Overflow Answer Indent";
	public const string PropGModeKey = "Overflow Run-on";
	public const string PropSModeKey = "Overflow Split";
	public const string PropNameKey = "Overflow Name";

	// Template properties prefix
	public const string FormPropPrefix = "";
	public const string FormPropDfltFormWizardKey = "Default Interview";
	public const string FormPropDuplexKey = "Paper Sides";
	public const string FormPropPaperSizeKey = "Paper Size";
	public const string FormPropPaperSourceKey = "Paper Source";

	// Addendum properties prefix
	public const string FormAddmPrefix = "Addendum ";
	/// <summary>
	/// With FormAddmPrefix in front, FormAddmHeaderKey becomes "Addendum Header Text"; the trailing
	/// space in the prefix keeps the words apart.
	/// </summary>
	public const string FormAddmHeaderKey = "Header Text";
	public const string FormAddmHeaderFontKey = "Header Font";
	public const string FormAddmHeaderHModeKey = "Header Horizontal";
	public const string FormAddmHeaderHeightKey = "Header Height";
	public const string FormAddmFooterKey = "Footer Text";
	public const string FormAddmFooterFontKey = "Footer Font";
	public const string FormAddmFooterHModeKey = "Footer Horizontal";
	public const string FormAddmFooterHeightKey = "Footer Height";
	public const string FormAddmLeftMarginKey = "Left";
	public const string FormAddmTopMarginKey = "Top";
	public const string FormAddmRightMarginKey = "Right";
	public const string FormAddmBottomMarginKey = "Bottom";
	public const string FormAddmLabelFontKey = "Label Font";
	public const string FormAddmLabelWidthKey = "Indent";
	public const string FormAddmItemLeadKey = "Leading";
	public const string FormAddmLineNumKey = "Numbered";

	// Acrobat Field properties prefix
	public const string FormAcrobatFieldsCreateFieldsKey = "Create Corresponding Fields";
	public const string FormAcrobatFieldsRemoveFieldsKey = "Remove Acrobat Fields";
	public const string FormAcrobatFieldsRemoveAnnotsKey = "Remove Acrobat Annotations";

	// various items
	public const Unit DefaultUnit = Unit.Inch;

	/// <summary>
	/// These match Boolean.TrueString and Boolean.FalseString, so bool.ToString() output equals
	/// them and bool.Parse reads either back. bool.Parse ignores case and accepts "true", while an
	/// ordinal comparison with TrueStr rejects it.
	/// </summary>
	public const string TrueStr = "True";
	public const string FalseStr = "False";

	//-------------------- Locations and File Names --------------------
	public const string HDIS_SERVER_ASSEMBLY_SETTINGS = "Server Settings";
	public const string HDIE_CENTURY_ROLLOVER = "Century Rollover";
	public const string HDIE_DATE_ORDER = "Date Detection";
	/// <summary>
	/// HDIE_DATE_ORDER_MDY and HDIE_DATE_ORDER_DMY are the two texts stored under HDIE_DATE_ORDER;
	/// any other stored text matches neither.
	/// </summary>
	public const string HDIE_DATE_ORDER_MDY = "Month Day Year";
	public const string HDIE_DATE_ORDER_DMY = "Day Month Year";
	/// <summary>
	/// HDIE_UNANSWERED_FORMAT and HDIE_UNANSWERED_FORMAT_CMP are two distinct keys, each a separate
	/// entry. The five HDIE_UNANSWERED_FORMAT_ values that follow are the texts a stored choice is
	/// compared with.
	/// </summary>
	public const string HDIE_UNANSWERED_FORMAT = "Unanswered Variable";
	public const string HDIE_UNANSWERED_FORMAT_CMP = "Unanswered Variable CMP";
	/// <summary>
	/// The five values all differ from one another, so each stored text maps to exactly one of
	/// them. Two are literal patterns with asterisks or brackets, so changing their spacing or
	/// brackets makes older stored text match nothing.
	/// </summary>
	public const string HDIE_UNANSWERED_FORMAT_VARIABLE = "*** Variable ***";
	public const string HDIE_UNANSWERED_FORMAT_VARIABLE_BRACKET = "[Variable]";
	public const string HDIE_UNANSWERED_FORMAT_UNDERSCORE = "Underscores";
	public const string HDIE_UNANSWERED_FORMAT_ASTERISK = "Asterisks";
	public const string HDIE_UNANSWERED_FORMAT_NOTHING = "Nothing";
	public const string HDIE_SCHEMA_FILES_DIR = "Schema Files";
	public const string HDIE_MAX_RECURSION_DEPTH = "Max Recursion Depth";
	public const string HDIE_SILVERLIGHT_FILES_DIR = "Silverlight Files";
	public const string HDIE_INTERVIEW_LOCALE = "Interview Locale";
	public const string HDIE_REQUEST_TIMEOUT = "Request Timeout";
	public const string HDIE_OUTLINE_IN_ORDER = "Outline In Order";
	public const string HDIE_SHOW_ALL_RESOURCE_BTNS = "Show all resource buttons";
	public const string HDIE_TEMPORARY_PATH = "Temporary Path";
	public const string HDIE_ADD_HDMAIN_DIV = "Add HDMain div";
	public const string HDIE_MAX_WHILE_COUNT = "Max While iterations";
	public const string HDIE_HONOR_CMP_FILE_UNANS_FMT = "Honor component file unanswered format";

	// default values
	public const string HDIEDEF_INTERVIEW_LOCALE = "en-US";
	public const string HDIEDEF_TEMPORARY_PATH = ""; // actual value is resolved at runtime
	/// <summary>
	/// Each default is typed as a bool to match its key by name: HDIEDEF_ADD_HDMAIN_DIV is true and
	/// HDIEDEF_HONOR_CMP_FILE_UNANS_FMT is false.
	/// </summary>
	public const bool HDIEDEF_ADD_HDMAIN_DIV = true;
	public const bool HDIEDEF_HONOR_CMP_FILE_UNANS_FMT = false;

	//-------------------- Summary --------------------

	public const string HDIE_DISABLE_ANSWER_SUMMARY = "Disable Answer Summary";
	/// <summary>
	/// The answer-summary keys here all begin with "AS ". That prefix keeps them distinct from the
	/// unprefixed summary keys further down, such as HDIE_SUMM_INDENT_PROMPTS ("Indent Prompts").
	/// </summary>
	public const string HDIE_AS_NUMBER_OF_COLUMNS = "AS Number of Columns";
	public const string HDIE_AS_MAXIMUM_MULTIPLE_CHOICE = "AS Maximum Multiple Choice";
	public const string HDIE_AS_INDENT_PROMPTS = "AS Indent Prompts";
	public const string HDIE_AS_BULLET_PROMPTS = "AS Bullet Prompts";
	public const string HDIE_AS_INDENT_ANSWERS = "AS Indent Answers";
	public const string HDIE_AS_BULLET_ANSWERS = "AS Bullet Answers";
	public const string HDIE_AS_BORDERS = "AS Borders";
	public const string HDIE_AS_PERCENT_OF_WIDTH_FOR_PROMPT = "AS Percent of width for prompt";

	//-------------------- Server Only properties --------------------
	public const string HDIE_ASSEMBLY_UTC_OFFSET = "Assembly UTC Offset";    //Expected Format: [-]H:M:S

	//-------------------- Directories --------------------

	public const string HDIS_ANSWER_FOLDER_STATUS = "Answer Folder Status";

	public const string HDIS_DIRECTORIES = "Locations";
	/// <summary>
	/// As an internal const it cannot be referenced outside this assembly. ProgramDirKey holds the
	/// same text and is public.
	/// </summary>
	internal const string HDIE_EVMEDEX_DIR = "Program Files";
	/// <summary>
	/// Shares its text with HDIE_MANAGE_ANSWER_FILES.
	/// </summary>
	public const string HDIE_ANSWER_DIR = "Answer Files";
	public const string HDIE_WORD_PROC_TPL_DIR = "Template Files";
	public const string HDIE_PUB_OPTIONS_DIR = "Publish Settings Files";
	public const string HDIE_ANSWER_UPLOAD_DIR = "Upload Answer Files";
	public const string HDIE_ONLINE_FILES_DIR = "JavaScript Files";
	public const string HDIE_WORKSPACE_DIR = "Workspace Files";
	public const string HDIE_TEMPLATE_SET_DIR = "Template Sets";
	public const string HDIE_FORM_DOCUMENT_DIR = "Form Document Files";
	public const string HDIE_TEMPLATE_FILES_DIR = "Template Files";
	public const string HDIE_CATALOG_FILES_DIR = "Catalog Files";
	/// <summary>
	/// Unlike its neighbours, this value has no space between words. Since keys compare by text,
	/// "Upload Destinations" would be a different entry.
	/// </summary>
	public const string HDIE_UPLOAD_DESTINATIONS = "UploadDestinations";
	public const string HDIE_VARIABLE_DICTIONARY = "Variable Dictionary File";
	public const string HDIE_INTERVIEW_VERSION = "Interview Version";

	//-------------------- Personal --------------------

	public const string HDIS_PERSONAL_INFO = "Personal";
	/// <summary>
	/// The personal-info keys are upper case, unlike most keys here. ZIP CODE and POSTAL CODE, and
	/// STATE, COUNTY and TOWN, are each separate entries.
	/// </summary>
	public const string HDIE_NAME = "NAME";
	public const string HDIE_TITLE = "TITLE";
	public const string HDIE_INITIALS = "INITIALS";
	public const string HDIE_COMPANY = "COMPANY";
	public const string HDIE_ADDRESS1 = "ADDRESS1";
	public const string HDIE_ADDRESS2 = "ADDRESS2";
	public const string HDIE_CITY = "CITY";
	public const string HDIE_STATE = "STATE";
	public const string HDIE_ZIPCODE = "ZIP CODE";
	public const string HDIE_PHONE = "PHONE";
	public const string HDIE_FAX = "FAX";
	public const string HDIE_EMAIL = "EMAIL";
	public const string HDIE_POSTALCODE = "POSTAL CODE";
	public const string HDIE_TOWN = "TOWN";
	public const string HDIE_COUNTY = "COUNTY";

	//-------------------- Spell Checking --------------------

	public const string HDIS_SPELL_CHECKING = "Spelling";
	public const string HDIE_CHECK_ANSWERS = "Check Answers";
	public const string HDIE_CHECK_MULTI_LINE_ONLY = "Multi-line Only";
	public const string HDIE_IGNORECAPPEDWORDS = "Ignore Capped Words";
	public const string HDIE_IGNOREALLCAPPEDWORDS = "Ignore All-capped Words";
	public const string HDIE_IGNOREMIXEDCASE = "Ignore Mixed Case";
	public const string HDIE_IGNOREMIXEDDIGITS = "Ignore Mixed Digits";
	public const string HDIE_CASESENSITIVE = "Case Sensitive";
	public const string HDIE_PHONETICSUGGESTIONS = "Phonetic Suggestions";
	public const string HDIE_TYPOGRAPHICALSUGGESTIONS = "Typographical Suggestions";
	public const string HDIE_SUGGESTSPLITWORDS = "Suggest Split Words";
	public const string HDIE_MATCHCASE = "Match Case";
	public const string HDIE_ALWAYSSUGGEST = "Always Suggest";
	public const string HDIE_DICTIONARY_PATH = "Personal Dictionary";
	public const string HDIE_USE_UK_DICTIONARY = "Use UK Dictionary";

	//-------------------- Answer Sources --------------------
	public const string HDIS_ANSWER_SOURCES = "Answer Sources";
	//-------------------- Plugins --------------------
	public const string HDIS_PLUGINS = "Plugins";
	public const string HDIS_DISABLED_PLUGINS = "Disabled Plugins";

	//-------------------- Advanced --------------------
	public const string HDIE_FORMS_SEND_PDFS_TO_ACROBAT = "Send PDF Forms to Acrobat";
	/// <summary>
	/// HDIE_MANAGE_ANSWER_FILES_WINDOWS and HDIE_MANAGE_DOCUMENTS_WINDOWS hold the same text, so a
	/// stored value with that text matches both constants.
	/// </summary>
	public const string HDIE_MANAGE_ANSWER_FILES = "Answer Files";
	public const string HDIE_MANAGE_ANSWER_FILES_EVMEDEX = "EvmeDex Answer File Manager";
	public const string HDIE_MANAGE_ANSWER_FILES_WINDOWS = "Windows Explorer";
	public const string HDIE_MANAGE_DOCUMENTS_WINDOWS = "Windows Explorer";

	//-------------------- JavaScript --------------------
	public const string HDIS_JAVASCRIPT = "JavaScript";
	public const string HDIE_IMAGE_DIR = "Image Path";
	public const string HDIE_SCRIPT_DIR = "Script Path";
	public const string HDIE_STYLESHEET_DIR = "Stylesheet Path";

	//-------------------- General --------------------

	public const string HDIS_GENERAL = "General";

	//-------------------- Provider --------------------

	public const string HDIS_PROVIDER = "Provider";
	public const string HDIE_CONTACT = "Contact";
	public const string HDIE_SUPPORT_PAGE = "Support Page";
	public const string HDIE_ONLINE_REGISTRATION_PAGE = "Registration Page";
	public const string HDIE_CURRENCY_SYMS = "Currency Symbols";

	//-------------------- Assembly --------------------

	public const string HDIS_ASSEMBLY = "Assembly";
	public const string HDIE_PROMPT_ANSWER_FILE = "Prompt for Answer File";
	public const string HDIE_UNANSWERED_WARNING = "Unanswered Warning";
	public const string HDIE_PROMPT_TO_SAVE_DOCUMENT = "Prompt to Save Document";
	public const string HDIE_TREAT_SEND_AS_SAVE = "Prompt for Send Documents";
	public const string HDIE_QUEUE_DISPLAY_ASSEMBLIES = "Completed Assemblies";
	public const string HDIE_MULTIPLE_ASSEMBLY_WARNING = "Prompt for Queue";
	public const string HDIE_WORDPROCESSOR_PRINT_WARNING = "Prompt for Print Documents";
	public const string HDIE_EXPLAIN_PARA_MARK = "Explain paragraph mark added by the Document Text Editor when Show Codes is clicked";

	/// <summary>
	/// The three values after HDIE_INTERNET_URL_UPDATE_FREQUENCY are its choices. "Never" also
	/// appears as HDIE_TEST_ASSEMBLY_ON_TOP_NEVER and HDIE_INSERT_RETURNS_NEVER, so the text alone
	/// does not tell which setting it came from.
	/// </summary>
	public const string HDIE_INTERNET_URL_UPDATE_FREQUENCY = "Refresh Cache";
	public const string HDIE_INTERNET_URL_UPDATE_ALWAYS = "With Each Use";
	public const string HDIE_INTERNET_URL_UPDATE_NEVER = "Never";
	public const string HDIE_INTERNET_URL_UPDATE_ONCE = "Once Per Session";

	public const string HDIE_DOCPREV_SHOW_ANSWERS = "Show Answers";
	public const string HDIE_DOCPREV_INSTANT_UPDATE = "Document Instant Update";
	public const string HDIE_DOCPREV_MARKUP_VIEW = "Document Markup View";
	public const string HDIE_DOCPREV_ANSWER_COLOR = "Answers Color";
	public const string HDIE_DOCPREV_MODIFIABLE_COLOR = "Editable Text Color";
	public const string HDIE_DOCPREV_MODIFIED_COLOR = "Edited Text Color";
	public const string HDIE_DOCPREV_UNANSWERED_COLOR = "Unanswered Text Color";
	public const string HDIE_COMPARISON_INSERTED_COLOR = "Inserted Text Color";
	public const string HDIE_COMPARISON_DELETED_COLOR = "Deleted Text Color";
	public const string HDIE_SHOW_MERGE_COMPARISON = "Show merge comparison";
	public const string HDIE_KEEP_COMPARISONS_SYNCHED = "Keep comparison synched";
	public const string HDIE_REPLACEMENTS_AS_UNITS = "Replacements as units";

	//-------------------- Form Preview Document/Output preview --------------------

	public const string HDIE_ALLOW_MULTIPLE_SNAPSHOTS = "Save Multiple Snapshots";
	public const string HDIE_SNAPSHOT_DEFAULT_FOLDER = "Snapshot Default Folder";
	public const string HDIE_PROMPT_SNAPSHOT_SAVE_MODIFIED_TEXT = "Prompt Save Edited Text";
	public const string HDIE_FORM_INSTANT_UPDATE = "Form Instant Update";
	public const string HDIE_FORM_MARKUP_VIEW = "Form Markup View";

	//-------------------- Compatibility --------------------

	public const string HDIE_PREV_XML_ANS_SAVED_IN_2005_FMT = "Last Anx In 2005 Format";

	/// <summary>
	/// Same text as RecentSection.
	/// </summary>
	public const string HDIS_RECENT = "Recent";

	/// <summary>
	/// These are composite format strings: string.Format(HDIE_LAST_ANS_FILE, 3) gives "Answer File
	/// 3". A literal brace added to one of these values would need doubling ("{{"), or
	/// string.Format throws a FormatException.
	/// </summary>
	public const string HDIE_LAST_ANS_FILE = "Answer File {0}";
	public const string HDIE_LAST_ANS_FILE_TITLE = "Answer File Title {0}";
	/// <summary>
	/// HDIE_LAST_WORKSPACES takes a number through {0} and HDIE_WORKSPACE takes none, so a
	/// filled-in key such as "Workspace 1" differs from the plain "Workspace".
	/// </summary>
	public const string HDIE_LAST_WORKSPACES = "Workspace {0}";
	public const string HDIE_WORKSPACE = "Workspace";
	public const string HDIE_SUGGESTED_ANSWER_FILE = "Suggested Answer File";
	public const string HDIE_SUGGESTED_ANSWER_FILE_TITLE = "Suggested Answer File Title";
	public const string HDIE_TEST_ANSWER_FILE = "Test Answer File";

	// NOTES: 
	// 1. {0} is the name of the service (eg. S3, WebDAV)
	// 2. This is a close match for legacy implementations which 
	//		if truncated would result in duplicate values.
	public const string HDIE_PUBLISHING_FOLDER = "Uploading Folder {0}";
	/// <summary>
	/// Filled in, string.Format(HDIE_PUBLISHING_UPLOAD_URL, "WebDAV") gives "Upload Url WebDAV",
	/// and the folder and friendly-name keys follow the same pattern with the same service name.
	/// </summary>
	public const string HDIE_PUBLISHING_UPLOAD_URL = "Upload Url {0}";
	public const string HDIE_PUBLISHING_UPLOAD_FRIENDLY = "Upload Friendly Name {0}";
	public const string HDIE_LAST_TEMPLATE_MOVE_FOLDER = "Template Move Folder";
	public const string HDIE_LAST_TEMPLATE_COPY_FOLDER = "Template Copy Folder";
	/// <summary>
	/// Takes {0} like the other numbered entries. The folder and token keys around it take no
	/// argument.
	/// </summary>
	public const string HDIE_LAST_SAVED_SNAPSHOT = "Saved Snapshot {0}";
	public const string HDIE_LAST_WORKSPACE_FOLDER = "Workspace Folder";
	public const string HDIE_LAST_UPLOAD_TOKEN = "Upload Token";

	//-------------------- Answer Entry --------------------
	public const string HDIS_ANSWER_ENTRY = "Answer Entry";

	//-------------------- Interview --------------------
	public const string HDIS_INTERVIEW = "Interview";

	public const string HDIE_DISPLAY_REPEAT_ENTRIES = "Repeat Icons";
	public const string HDIE_INTERVIEW_THEME = "Theme";
	public const string HDIE_OUTLINEPANE_WIDTH = "Outline Width";
	public const string HDIE_INFOPANE_WIDTH = "Info Pane Width";
	public const string HDIE_VERIFY_DATES = "Verify Dates";
	public const string HDIE_REQUIRE_FOUR_DIGITS = "Four-digit Year";
	public const string HDIE_ADD_ANOTHER_WARNING = "Add Another Warning";

	public const string HDIE_DISPLAY_NAVIGATION_PANEL = "Include Buttons";
	public const string HDIE_DISPLAY_NAVBAR_COMPARE = "Comparison Navigation Bar";
	public const string HDIE_DISPLAY_NAVBAR_DOCUMENT = "Document Navigation Bar";
	public const string HDIE_DISPLAY_NAVBAR_FORM = "Form Navigation Bar";
	public const string HDIE_DISPLAY_NEXT_FIRST_IN_TAB_ORDER = "Next Before Previous";
	public const string HDIE_NEXT_DLG_AFTER_INT_OUT = "Next Dialog After Interview Outline";

	public const string HDIE_DATE_FORMAT = "Date Display Format";
	public const string HDIE_DATE_FORMAT_3_JUN_1990 = "1 Jan 2017";
	public const string HDIE_DATE_FORMAT_6_15_1990 = "6/15/2017";
	public const string HDIE_DATE_FORMAT_15_6_1990 = "15/6/2017";

	/// <summary>
	/// HDIE_ENTER_KEY_SINGLE and HDIE_ENTER_KEY_MULTIPLE are keys, and the constants carrying their
	/// names as prefixes are their choices: three for single-line fields and two for multi-line
	/// ones.
	/// </summary>
	public const string HDIE_ENTER_KEY_SINGLE = "Single Line Enter";
	public const string HDIE_ENTER_KEY_SINGLE_NEXT_FIELD = "Next answer field";
	public const string HDIE_ENTER_KEY_SINGLE_NEXT_DIALOG = "Next dialog";
	public const string HDIE_ENTER_KEY_SINGLE_DISABLED = "No action";
	public const string HDIE_ENTER_KEY_MULTIPLE = "Multiple Line Enter";
	public const string HDIE_ENTER_KEY_MULTIPLE_NEW_LINE = "Insert new line character";
	/// <summary>
	/// The value is split across two source lines, but it is still one compile-time string.
	/// </summary>
	public const string HDIE_ENTER_KEY_MULTIPLE_SINGLE_LINE_BEHAVIOR
		= "Same as single-line fields";
	/// <summary>
	/// The three choices for this key, _LEAVE, _PAUSE and _STAY, are distinct sentences, so each
	/// stored text maps to one choice.
	/// </summary>
	public const string HDIE_REFORMAT_ANSWER_FIELD_ACTION = "Answer Reformat";
	public const string HDIE_REFORMAT_ANSWER_FIELD_ACTION_LEAVE = "Leave dialog anyway";
	public const string HDIE_REFORMAT_ANSWER_FIELD_ACTION_PAUSE = "Pause before leaving dialog";
	public const string HDIE_REFORMAT_ANSWER_FIELD_ACTION_STAY = "Don't leave dialog";
	/// <summary>
	/// This key has three choices: _FULL, _PARTIAL and _NONE. "Not at all" appears only here,
	/// unlike the "None" used by several other settings.
	/// </summary>
	public const string HDIE_EXPAND_TO_DISPLAY_ACTIVE_ENTRY = "Auto-expand";
	public const string HDIE_EXPAND_TO_DISPLAY_ACTIVE_ENTRY_FULL = "Completely";
	public const string HDIE_EXPAND_TO_DISPLAY_ACTIVE_ENTRY_PARTIAL = "Partially";
	public const string HDIE_EXPAND_TO_DISPLAY_ACTIVE_ENTRY_NONE = "Not at all";
	/// <summary>
	/// Same text as ShowHelpButtonsKey.
	/// </summary>
	public const string HDIE_SHOW_RESOURCE_BUTTONS = "Resource Button";
	public const string HDIE_SHOW_RESOURCE_BUTTONS_CURRENT = "For the current field only";
	public const string HDIE_SHOW_RESOURCE_BUTTONS_ALL = "For all fields with a resource";
	public const string HDIE_EOI_CLOSE_SAVE_DOC = "Close on Save";
	public const string HDIE_EOI_CLOSE_SAVE_PDF = "Close on PDF";
	public const string HDIE_EOI_CLOSE_SEND_CB = "Close on Copy";
	public const string HDIE_EOI_CLOSE_SEND_WP = "Close on Send";
	public const string HDIE_EOI_CLOSE_PASTE = "Close on Paste";
	public const string HDIE_EOI_CHECK_OVERFLOWING_FIELDS = "Check for Overflowing Fields";
	public const string HDIE_ASSEMBLY_COLORS = "Interview Colors";
	public const string HDIE_DIALOG_FONT_NAME = "Dialog Font";
	public const string HDIE_DIALOG_FONT_SIZE = "Dialog Font Size";
	public const string HDIE_OUTLINE_FONT_NAME = "Outline Font";
	public const string HDIE_OUTLINE_FONT_SIZE = "Outline Font Size";
	public const string HDIE_RESOURCE_FONT_NAME = "Resource Font";
	public const string HDIE_RESOURCE_FONT_SIZE = "Resource Font Size";
	public const string HDIE_SHOW_REQUIRED_ASTERISK = "Show Required Asterisk";
	public const string HDIE_ENABLE_COPY_PASTE_ITERATIONS = "Enable Copy Paste Iterations";
	public const string HDIE_INSTANT_UPDATE = "Instant Update";
	public const string HDIE_MARKUP_VIEW = "Markup View";
	public const string HDIE_WARN_WHEN_RPT_CUT = "Warn when repeated dialog is cut";
	/// <summary>
	/// Every EOI_BUTTON key ends in "at EOI", and so do the two HDIE_EOI_ACTION_ keys after them.
	/// Each holds a different full text, so each is its own entry.
	/// </summary>
	public const string HDIE_EOI_BUTTON_GOTO_FIRST_UNANS = "Show First Unanswered at EOI";
	public const string HDIE_EOI_BUTTON_SEND_TO_WORDPROC = "Show Send to Word Proc at EOI";
	public const string HDIE_EOI_BUTTON_SEND_TO_FILLER = "Show Send to Filler at EOI";
	public const string HDIE_EOI_BUTTON_VIEW_FORM_TAB = "Show View Form Document Tab at EOI";
	public const string HDIE_EOI_BUTTON_PASTE_INTO_WORDPROC = "Show Paste into Word Proc at EOI";
	public const string HDIE_EOI_BUTTON_COPY_TO_CLIPBOARD = "Show Copy To Clipboard at EOI";
	public const string HDIE_EOI_BUTTON_SAVE_TO_FILE = "Show Save to File at EOI";
	public const string HDIE_EOI_BUTTON_SAVE_AS_PDF = "Show Save as PDF at EOI";
	public const string HDIE_EOI_BUTTON_CLOSE_NO_SAVE = "Show Close Without Saving at EOI";
	public const string HDIE_EOI_BUTTON_ADD_REMOVE_BUTTONS = "Show Add or Remove Buttons at EOI";
	public const string HDIE_EOI_ACTION_TEXT_SEND_TO_WORDPROC = "Send Documents to Word Proc at EOI";
	public const string HDIE_EOI_ACTION_FORM_SEND_TO_FILLER = "Send Forms to Filler at EOI";

	// Summary properties
	public const string HDIS_SUMMARY = "Summary";
	/// <summary>
	/// HDIE_SUMM_FORMAT takes _ONE_COL or _TWO_COL, and HDIE_SUMM_BORDERS takes _NONE, _PLAIN or
	/// _SCULPTURED.
	/// </summary>
	public const string HDIE_SUMM_FORMAT = "Format";
	public const string HDIE_SUMM_FORMAT_ONE_COL = "One-Column";
	public const string HDIE_SUMM_FORMAT_TWO_COL = "Two-Column";
	public const string HDIE_SUMM_INDENT_PROMPTS = "Indent Prompts";
	public const string HDIE_SUMM_BULLET_PROMPTS = "Bullet Prompts";
	public const string HDIE_SUMM_INDENT_ANSWERS = "Indent Answers";
	public const string HDIE_SUMM_BULLET_ANSWERS = "Bullet Answers";
	public const string HDIE_SUMM_BORDERS = "Borders";
	public const string HDIE_SUMM_BORDERS_NONE = "None";
	public const string HDIE_SUMM_BORDERS_PLAIN = "Plain";
	public const string HDIE_SUMM_BORDERS_SCULPTURED = "Sculptured";
	public const string HDIE_SUMM_PROMPT_PERCENT = "Prompt Percent";
	public const string HDIE_SUMM_MAX_MC = "Maximum Options";
	public const string HDIE_SUMM_HONOR_ANSWERED_IF = "Honor Answered IF";

	public const string HDIS_DEVELOPMENT = "Development";
	public const string HDIE_NEW_TPL_ONLINE_COMPAT = "Online Compatible";
	public const string HDIE_NEW_TPL_ENABLE_EDIT = "Enable Edit Answers";
	public const string HDIE_NEW_TPL_MARK_ANSWERS = "Mark Answers";
	/// <summary>
	/// HDIE_DEFAULT_TF_GROUPING_NONE, HDIE_SUMM_BORDERS_NONE and HDIE_TE_SHOW_SYMBOLS_NONE all hold
	/// "None", so the text alone does not tell which setting a stored "None" belongs to.
	/// </summary>
	public const string HDIE_DEFAULT_TF_GROUPING = "True False Grouping";
	public const string HDIE_DEFAULT_TF_GROUPING_SELECT_ONE = "Select One";
	public const string HDIE_DEFAULT_TF_GROUPING_SELECT_APPLY = "Select All that Apply";
	public const string HDIE_DEFAULT_TF_GROUPING_NONE = "None";
	/// <summary>
	/// The "Always" and "Never" texts here are also HDIE_INSERT_RETURNS_ALWAYS and
	/// HDIE_INSERT_RETURNS_NEVER.
	/// </summary>
	public const string HDIE_TEST_ASSEMBLY_ON_TOP = "Test Assembly on Top";
	public const string HDIE_TEST_ASSEMBLY_ON_TOP_ALWAYS = "Always";
	public const string HDIE_TEST_ASSEMBLY_ON_TOP_TEXT_TEMPLATES = "For text templates only";
	public const string HDIE_TEST_ASSEMBLY_ON_TOP_NEVER = "Never";
	public const string HDIE_CMPEX_ICON_STYLE = "Icon Style";
	public const string HDIE_CMPEX_SHOW_SUPPLEMENTAL = "Show Supplemental";
	public const string HDIE_CMPEX_SHOW_DESCRIPTIONS = "Show Descriptions";
	public const string HDIE_CMPEX_SHOW_STATUS = "Show Status";
	public const string HDIE_CMPEX_SHOW_STATUS_HINTS = "Show Status Hints";
	public const string HDIE_CMPEX_SHOW_SELECTED = "Show Selected";
	public const string HDIE_COMPONENT_EDITOR_SAVE_WARNING = "Close Warning";
	public const string HDIE_CMP_PROPS_INTVW_WARNING1 = "Custom Interview Warning 1";
	public const string HDIE_CMP_PROPS_INTVW_WARNING2 = "Custom Interview Warning 2";
	public const string HDIE_POINTCOMP_WARNING = "Pointed Warning";
	public const string HDIE_CONVERSION_WARNING = "EvmeDex 11 Conversion Warning";
	public const string HDIE_LINKED_VAR_WARNING = "Link Warning";
	public const string HDIE_DEBUGGER_ENABLED = "Debugger Enabled";
	public const string HDIE_VALIDATE_INTERVIEWS = "Validate Interviews";
	public const string HDIE_CONNECT_TO_TPL = "Connect to template";
	public const string HDIE_SHOW_TEST_PANEL = "Show test panel";
	public const string HDIE_COMPONENT_FILE_CONVERSION = "Component File Conversion Test";

	/// <summary>
	/// Each _DEFREGSTR default here has the form "r,g,b:flag:flag": three color parts from 0 to
	/// 255, then two true/false words after colons. For example, "0,0,255:true:false" splits on ':'
	/// into "0,0,255", "true" and "false", giving red 0, green 0 and blue 255 with the first flag
	/// set.
	/// </summary>
	public const string HDIE_SCRIPT_EDITOR_COLOR_INSTRUCTION_KEYWORDS = "Script Instruction Keywords";
	public const string HDIE_SCRIPT_EDITOR_COLOR_INSTRUCTION_KEYWORDS_DEFREGSTR = "0,0,0:true:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_EXPRESSION_KEYWORDS = "Script Expression Keywords";
	public const string HDIE_SCRIPT_EDITOR_COLOR_EXPRESSION_KEYWORDS_DEFREGSTR = "0,0,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_COMPONENTS = "Script Components";
	public const string HDIE_SCRIPT_EDITOR_COLOR_COMPONENTS_DEFREGSTR = "0,0,255:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_LOCALS = "Script Locals";
	public const string HDIE_SCRIPT_EDITOR_COLOR_LOCALS_DEFREGSTR = "0,0,255:true:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_TEXT_VALUES = "Script Text Values";
	public const string HDIE_SCRIPT_EDITOR_COLOR_TEXT_VALUES_DEFREGSTR = "128,0,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_OTHER_VALUES = "Script Other Values";
	public const string HDIE_SCRIPT_EDITOR_COLOR_OTHER_VALUES_DEFREGSTR = "0,0,128:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_PLACEHOLDERS = "Script Placeholders";
	public const string HDIE_SCRIPT_EDITOR_COLOR_PLACEHOLDERS_DEFREGSTR = "255,0,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_OPERATORS = "Script Operators";
	public const string HDIE_SCRIPT_EDITOR_COLOR_OPERATORS_DEFREGSTR = "0,0,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_COMMENTS = "Script Comments";
	public const string HDIE_SCRIPT_EDITOR_COLOR_COMMENTS_DEFREGSTR = "0,128,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_COLOR_UNRECOGNIZED = "Script Unrecognized";
	public const string HDIE_SCRIPT_EDITOR_COLOR_UNRECOGNIZED_DEFREGSTR = "0,0,0:false:false";
	public const string HDIE_SCRIPT_EDITOR_FONT = "Script Font";
	/// <summary>
	/// The font default is "name:size"; splitting at the colon gives a face name and the number 10.
	/// </summary>
	public const string HDIE_SCRIPT_EDITOR_FONT_DEFREGSTR = "Consolas:10";
	public const string HDIE_SCRIPT_EDITOR_TAB_WIDTH = "Script Tab Width";
	/// <summary>
	/// Defaults are typed to match their suffix: _DEFREGINT values are ints, _DEFREGBOOL values
	/// bools and _DEFREGSTR values strings.
	/// </summary>
	public const int HDIE_SCRIPT_EDITOR_TAB_WIDTH_DEFREGINT = 3;
	public const string HDIE_SCRIPT_EDITOR_AUTO_INDENT = "Script Auto Indent";
	public const bool HDIE_SCRIPT_EDITOR_AUTO_INDENT_DEFREGBOOL = true;
	public const string HDIE_SCRIPT_EDITOR_SYNTAX_COLOR = "Script Syntax Color";
	public const bool HDIE_SCRIPT_EDITOR_SYNTAX_COLOR_DEFREGBOOL = true;
	public const string HDIE_SCRIPT_EDITOR_SELDOM_USED_KEYWORDS = "Script Seldom-Used Keywords";
	public const bool HDIE_SCRIPT_EDITOR_SELDOM_USED_KEYWORDS_DEFREGBOOL = true;
	public const string HDIE_SCRIPT_EDITOR_TAB_KEY = "Script Tab Key";
	public const bool HDIE_SCRIPT_EDITOR_TAB_KEY_DEFREGBOOL = true;
	public const string HDIE_SELECTION_DELAY = "Selection Delay";

	public const int HDIE_SELECTION_DELAY_DEFREGINT = 250;
	public const string HDIE_COMPONENT_CHANGE_LOG = "Component Change Log";
	public const bool HDIE_COMPONENT_CHANGE_LOG_DEFREGBOOL = true;
	public const string HDIE_PLAINTEXT_CHANGE_LOG = "Plain Text Change Log";
	public const bool HDIE_PLAINTEXT_CHANGE_LOG_DEFREGBOOL = true;
	public const string HDIE_MC_CONVERSION = "Multiple Choice Conversion";

	//-------------------- Text Template --------------------

	public const string HDIE_TEXT_TEMPLATE_COLOR_VARIABLE = "Template Var";
	/// <summary>
	/// Each text-template color has a plain key and a "B" key, each with its own default. These
	/// defaults are plain "r,g,b" with no flags, unlike the script-editor ones, and every B default
	/// is "255,255,255", the maximum in all three parts.
	/// </summary>
	public const string HDIE_TEXT_TEMPLATE_COLOR_VARIABLE_B = "Template Var B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_VARIABLE_DEFREGSTR = "0,0,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_VARIABLE_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_REPEAT = "Template Repeat";
	public const string HDIE_TEXT_TEMPLATE_COLOR_REPEAT_B = "Template Repeat B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_REPEAT_DEFREGSTR = "180,0,0";
	public const string HDIE_TEXT_TEMPLATE_COLOR_REPEAT_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_IF = "Template If";
	public const string HDIE_TEXT_TEMPLATE_COLOR_IF_B = "Template If B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_IF_DEFREGSTR = "0,128,0";
	public const string HDIE_TEXT_TEMPLATE_COLOR_IF_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_INSERT = "Template Insert";
	public const string HDIE_TEXT_TEMPLATE_COLOR_INSERT_B = "Template Insert B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_INSERT_DEFREGSTR = "152,0,200";
	public const string HDIE_TEXT_TEMPLATE_COLOR_INSERT_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_ASK = "Template Ask";
	public const string HDIE_TEXT_TEMPLATE_COLOR_ASK_B = "Template Ask B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_ASK_DEFREGSTR = "190,150,0";
	public const string HDIE_TEXT_TEMPLATE_COLOR_ASK_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_COMMENT = "Template Comment";
	public const string HDIE_TEXT_TEMPLATE_COLOR_COMMENT_B = "Template Comment B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_COMMENT_DEFREGSTR = "128,128,128";
	public const string HDIE_TEXT_TEMPLATE_COLOR_COMMENT_B_DEFREGSTR = "255,255,255";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SPAN = "Template Span";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SPAN_B = "Template Span B";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SPAN_DEFREGSTR = "0,128,128";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SPAN_B_DEFREGSTR = "255,255,255";
	/// <summary>
	/// These are format strings: string.Format(HDIE_TEXT_TEMPLATE_COLOR_TIERED, 2) gives "Template
	/// Nested 2", and the _B form gives "Template Nested B 2".
	/// </summary>
	public const string HDIE_TEXT_TEMPLATE_COLOR_TIERED = "Template Nested {0}";
	public const string HDIE_TEXT_TEMPLATE_COLOR_TIERED_B = "Template Nested B {0}";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SEQUENTIAL = "Template Sequential {0}";
	public const string HDIE_TEXT_TEMPLATE_COLOR_SEQUENTIAL_B = "Template Sequential B {0}";
	public const int CLR_SEQ_SIZE = 20;

	//-------------------- Component Editor --------------------

	public const string HDIE_AUTO_COMPLETE_COMPONENT_NAMES = "Auto-Complete Component Names";
	public const string HDIE_AUTO_GENERATE_COMPONENT_NAMES = "Auto-Generate Component Names";
	public const string HDIE_INSERT_RETURNS = "Insert Returns";
	/// <summary>
	/// The three stored choices for HDIE_INSERT_RETURNS.
	/// </summary>
	public const string HDIE_INSERT_RETURNS_ALWAYS = "Always";
	public const string HDIE_INSERT_RETURNS_NEVER = "Never";
	public const string HDIE_INSERT_RETURNS_SMART = "Smart";
	public const string HDIE_HIDE_INSERT_FIELDS = "Hide insert fields";
	public const string HDIE_HIDE_ASSEMBLE_FIELDS = "Hide assemble fields";
	public const string HDIE_HIDE_ASK_FIELDS = "Hide ask fields";
	public const string HDIE_HIDE_SPAN_FIELDS = "Hide span fields";
	public const string HDIE_OPENING_FIELD_MARKER = "Opening field marker";
	public const string HDIE_CLOSING_FIELD_MARKER = "Closing field marker";
	public const string HDIE_BOLD_FIELD_MARKERS = "Bold field markers";
	public const string HDIE_COLOR_FIELD_MARKERS = "Color field markers";
	public const string HDIE_COMMENT_AS_FIELD_TEXT = "Comment as field text";
	public const string HDIE_MC_MERGE_TEXT_AS_FIELD_TEXT = "MC merge text as field text";
	public const string HDIE_TITLE_AS_FIELD_TEXT = "Title as field text";
	public const string HDIE_DECORATE_FIELD_TEXT = "Decorate field text";
	/// <summary>
	/// The IF, ELSE IF, ELSE, END IF, REPEAT, END REPEAT, SPAN and END SPAN marker keys are
	/// separate entries, so opening and closing markers are kept apart.
	/// </summary>
	public const string HDIE_IF_FIELD_MARKER = "IF field marker";
	public const string HDIE_ELSE_IF_FIELD_MARKER = "ELSE IF field marker";
	public const string HDIE_ELSE_FIELD_MARKER = "ELSE field marker";
	public const string HDIE_END_IF_FIELD_MARKER = "END IF field marker";
	public const string HDIE_REPEAT_FIELD_MARKER = "REPEAT field marker";
	public const string HDIE_END_REPEAT_FIELD_MARKER = "END REPEAT field marker";
	public const string HDIE_SPAN_FIELD_MARKER = "SPAN field marker";
	public const string HDIE_END_SPAN_FIELD_MARKER = "END SPAN field marker";
	public const string HDIE_BOLD_PAIRED_FIELD_MARKER = "Bold paired field marker";
	public const string HDIE_COLOR_PAIRED_FIELD_MARKER = "Color paired field marker";
	public const string HDIE_BEGIN_FIELD_ANNOTATION = "Begin field annotation";
	public const string HDIE_FIELD_ANNOTATION_REF_TYPE = "Field annotation ref type";
	public const string HDIE_COMMENTS_FOR_ANNOTATIONS = "Comments for annotations";
	public const string HDIE_ANNOTATE_END_FIELDS = "Annotate end fields";
	public const string HDIE_COMMENT_AS_EXPLANATION = "Comment as explanation";
	public const string HDIE_EXPLANATION_IN_END_FIELD = "Explanation in end field";
	public const string HDIE_END_MARKER_FOLLOWS_EXPLANATION = "End marker follows explanation";
	public const string HDIE_RETURN_FOLLOWS_EXPLANATION = "Return follows explanation";
	public const string HDIE_ITALIC_EXPLANATION = "Italic explanation";
	public const string HDIE_COLOR_EXPLANATION = "Color explanation";
	//-- Desktop Settings
	public const string HDIS_WINDOW = "Window";
	/// <summary>
	/// "Assembly" is also the text of HDIS_ASSEMBLY; one is a section name and the other an entry,
	/// and only where each is used keeps them apart.
	/// </summary>
	public const string HDIE_ASSEMBLY_PLACEMENT = "Assembly";
	public const string HDIE_ASSEMBLY_TEST_PLACEMENT = "Test Assembly";
	public const string HDIE_ASSEMBLY_TOOLBAR_STANDARD = "Assembly Standard Toolbar";
	public const string HDIE_ASSEMBLY_TOOLBAR_EDIT = "Assembly Edit Toolbar";
	public const string HDIE_ASSEMBLY_TOOLBAR_DIALOGS = "Assembly Dialog Toolbar";
	public const string HDIE_ASSEMBLY_TOOLBAR_FORMS = "Assembly Form Toolbar";
	public const string HDIE_ASSEMBLY_TOOLBAR_DOCUMENTS = "Assembly Document Toolbar";
	public const string HDIE_ASSEMBLY_TOOLBAR_RPTS = "Assembly Repeats Toolbar";
	public const string HDIE_ASSEMBLY_AUTO_ARRANGE_TOOLBARS = "Assembly Auto-Arrange Toolbars";
	public const string HDIE_ASSEMBLY_STATUSBAR = "Assembly Status Bar";
	public const string HDIE_ASSEMBLY_OUTLINE = "Assembly Int Outline";
	public const string HDIE_ASSEMBLY_END_OF_INT = "Assembly End of Interview";
	public const string HDIE_ASSEMBLY_INT_OUTLINE_WIDTH = "Int Outline Width";
	public const string HDIE_ASSEMBLY_RESOURCES = "Assembly Resource Pane";
	public const string HDIE_ASSEMBLY_RESOURCE_DLG = "Dialog Resource Pane";
	public const string HDIE_ASSEMBLY_RESOURCE_FORM = "Form Resource Pane";
	public const string HDIE_ASSEMBLY_RESOURCE_VARSHEET = "Variable Sheet Resource Pane";
	public const string HDIE_ASSEMBLY_INT_RESOURCE_HEIGHT = "Assembly Int Resource Height";
	public const string HDIE_ASSEMBLY_VAR_RESOURCE_HEIGHT = "Assembly Var Resource Height";
	public const string HDIE_ASSEMBLY_DOC_RESOURCE_HEIGHT = "Assembly Doc Resource Height";
	public const string HDIE_ASSEMBLY_ANS_SUMMARY = "Assembly Ans Summary";
	public const string HDIE_ASSEMBLY_QUES_SUMMARY = "Assembly Ques Summary";
	public const string HDIE_ASSEMBLY_TEXT_DOC_TAB = "Assembly Document Preview";
	public const string HDIE_ASSEMBLY_FORM_DOC_TAB = "Assembly Form Document";
	public const string HDIE_DOCCOMPARE_TAB = "Assembly Document Comparison";
	public const string HDIE_ASSEMBLY_ANS_SHEET = "Assembly Var Sheet";
	/// <summary>
	/// Four column-width keys, numbered 1 to 4; the answer-manager contents keys below follow the
	/// same pattern with three.
	/// </summary>
	public const string HDIE_VAR_SHEET_WIDTH_COL_1 = "Assembly Var Sheet Col 1";
	public const string HDIE_VAR_SHEET_WIDTH_COL_2 = "Assembly Var Sheet Col 2";
	public const string HDIE_VAR_SHEET_WIDTH_COL_3 = "Assembly Var Sheet Col 3";
	public const string HDIE_VAR_SHEET_WIDTH_COL_4 = "Assembly Var Sheet Col 4";
	public const string HDIE_ASSEMBLY_DB_MSEL_HEIGHT = "Assembly DB MultSel Height";
	/// <summary>
	/// The "Test" keys mirror the plain assembly keys with their own texts, so test and normal
	/// windows keep separate stored values.
	/// </summary>
	public const string HDIE_TEST_ASSEMBLY_OUTLINE = "Test Assembly Int Outline";
	public const string HDIE_TEST_ASSEMBLY_RESOURCES = "Test Assembly Resources";
	public const string HDIE_TEST_ASSEMBLY_RESOURCE_DLG = "Test Assembly Dialog Resources";
	public const string HDIE_TEST_ASSEMBLY_RESOURCE_FORM = "Test Assembly Form Resources";
	public const string HDIE_TEST_ASSEMBLY_RESOURCE_VARSHEET = "Test Assembly Variable Sheet Resources";
	public const string HDIE_TEST_ASSEMBLY_ANS_SUMMARY = "Test Assembly Ans Summary";
	public const string HDIE_TEST_ASSEMBLY_QUES_SUMMARY = "Test Assembly Ques Summary";
	public const string HDIE_TEST_ASSEMBLY_ANS_SHEET = "Test Assembly Var Sheet";
	public const string HDIE_ASSEMBLY_TEST_INT_RESOURCE_HEIGHT = "Test Int Resource Height";
	public const string HDIE_ASSEMBLY_TEST_VAR_RESOURCE_HEIGHT = "Test Var Resource Height";
	public const string HDIE_ASSEMBLY_TEST_DOC_RESOURCE_HEIGHT = "Test Doc Resource Height";

	public const string HDIE_COMPONENENT_MANAGER_PLACEMENT = "Component Studio";
	public const string HDIE_COMPONENENT_MANAGER_UNFOLDED = "Component Studio Unfolded";
	public const string HDIE_COMPONENT_MANAGER_FOLDED_WIDTH = "Component Studio Folded Width";
	public const string HDIE_COMPONENT_MANAGER_UNFOLDED_WIDTH = "Component Studio Unfolded Width";
	public const string HDIE_MODAL_COMPONENT_EDITOR_PLACEMENT = "ModalComponentEditor";
	public const string HDIE_MODAL_COMPONENT_EDITOR_SIDEBAR_VISIBLE = "Modal Sidebar Visible";
	public const string HDIE_MODAL_SIDEBAR_WIDTH = "Modal Sidebar Width";
	public const string HDIE_INSERTER_BAR = "Inserter Bar";
	public const string HDIE_COMPONENT_EXPLORER_PLACEMENT = "Component Explorer";
	public const string HDIE_COMPONENT_EXPLORER_COLWIDTHS = "Component Explorer Columns";
	public const string HDIE_TEXT_COMPONENT = "Text Component";
	public const string HDIE_NUMBER_COMPONENT = "Number Component";
	public const string HDIE_TRUEFALSE_COMPONENT = "True False Component";
	public const string HDIE_COMP_COMPONENT = "Computation Component";
	public const string HDIE_COMPUTATION_SPLITTER = "Computation Splitter";
	public const string HDIE_DATE_COMPONENT = "Date Component";
	public const string HDIE_DIALOG_COMPONENT = "Dialog Component";
	public const string HDIE_DIALOG_SCRIPT_SPLITTER = "Dialog Script Splitter";
	public const string HDIE_DATABASE_COMPONENT = "Database Component";
	public const string HDIE_CLAUSE_COMPONENT = "Clause Component";
	public const string HDIE_MULTCHOICE_COMPONENT = "Multiple Choice Component";
	public const string HDIE_SPAN_COMPONENT = "Span Component";
	public const string HDIE_DIALOG_ITEM_COMPONENT = "Dialog Element Component";
	/// <summary>
	/// A format string: string.Format(HDIE_DIALOG_ITEM_IMAGES, 1) gives "Dialog Element Images 1".
	/// </summary>
	public const string HDIE_DIALOG_ITEM_IMAGES = "Dialog Element Images {0}";
	public const string HDIE_VARIABLEFIELD_PLACEMENT = "Variable Field";
	public const string HDIE_MCVARIABLEFIELD_PLACEMENT = "MC Variable Field";
	public const string HDIE_COMPVARIABLEFIELD_PLACEMENT = "Comp Variable Field";
	public const string HDIE_VARIABLEFIELD_SHOWADVANCED = "Variable Field Advanced";
	public const string HDIE_IFFIELD_PLACEMENT = "IF Field";
	public const string HDIE_IFFIELD_SHOWADVANCED = "IF Field Advanced";
	public const string HDIE_IF_FIELD_SPLITTER = "IF Field Splitter";
	public const string HDIE_ASKFIELD_PLACEMENT = "ASK Field";
	public const string HDIE_ASKFIELD_SHOWADVANCED = "ASK Field Advanced";
	public const string HDIE_EXPRESSION_PLACEMENT = "Expression";
	public const string HDIE_EXPRESSION_SPLITTER = "Expression Splitter";
	public const string HDIE_PARAMETERLIST_PLACEMENT = "Parameter List";
	public const string HDIE_PARAMETERLIST_SPLITTER = "Parameter List Splitter";
	public const string HDIE_REPEATFIELD_PLACEMENT = "REPEAT Field";
	public const string HDIE_INSERTFIELD_PLACEMENT = "INSERT Field";
	public const string HDIE_INSERTFIELD_SHOWADVANCED = "INSERT Field Advanced";
	public const string HDIE_SPANFIELD_PLACEMENT = "SPAN Field";
	public const string HDIE_SPANFIELD_SHOWADVANCED = "SPAN Field Advanced";
	public const string HDIE_ASSEMBLY_QUEUE_POS = "Assembly Queue";
	public const string HDIE_ANSWERFILE_MANAGER_PLACEMENT = "Answer Manager";
	public const string HDIE_ANSWERFILE_MANAGER_COLWIDTHS = "Answer Manager Splitter";
	public const string HDIE_ANSWER_CONTENTS_WIDTH_COL_1 = "Answer Manager Contents Col 1";
	public const string HDIE_ANSWER_CONTENTS_WIDTH_COL_2 = "Answer Manager Contents Col 2";
	public const string HDIE_ANSWER_CONTENTS_WIDTH_COL_3 = "Answer Manager Contents Col 3";
	public const string HDIE_CLAUSELIB_PLACEMENT = "Clause Library";
	public const string HDIE_CLAUSELIB_COLWIDTHS = "Clause Library Splitter";
	public const string HDIE_PUBLISHING_UPLOAD_PLACEMENT = "Publishing Upload";
	public const string HDIE_BROWSER_ASSEMBLY_PLACEMENT = "Browser Assembly";
	public const string HDIE_CLAUSE_PREVIEW_PLACEMENT = "Preview Clause";
	public const string HDIE_COMP_SPELL_CHECK_PLACEMENT = "Spell Check Component";
	public const string HDIE_DEBUGGER_PLACEMENT = "Debugger";
	public const string HDIE_DEBUGGER_ROWHEIGHT = "Debugger Splitter";
	public const string HDIE_POPUP_ASSEMBLY_DLG = "Popup Dialog";
	public const string HDIE_POPUP_ASSEMBLY_DLG_SHEIGHT = "Popup Dialog Splitter";
	public const string HDIE_POPUP_ASSEMBLY_PLIST_DLG = "Popup Picklist Dialog";
	public const string HDIE_POPUP_RESOURCES = "Popup Resource Pane";
	public const string HDIE_ASSEMBLY_TABS_AT_BOTTOM = "Assembly Tabs at Bottom";
	public const string HDIE_VIEW_RESOURCE_DLG = "Resource";
	/// <summary>
	/// Eight sort-by-type keys, one per editor or pane, so each keeps its own setting.
	/// </summary>
	public const string HDIE_SORT_BY_TYPE_COMPMAN1 = "Component Studio Left Sort by Type";
	public const string HDIE_SORT_BY_TYPE_COMPMAN2 = "Component Studio Right Sort by Type";
	public const string HDIE_SORT_BY_TYPE_DLG_EDITOR = "Dialog Editor Sort by Type";
	public const string HDIE_SORT_BY_TYPE_COMP_EDITOR = "Computation Editor Sort by Type";
	public const string HDIE_SORT_BY_TYPE_DB_EDITOR = "Database Editor Sort by Type";
	public const string HDIE_SORT_BY_TYPE_IF_FIELD = "IF Field Sort by Type";
	public const string HDIE_SORT_BY_TYPE_DLG_SCRIPT = "Dialog Script Sort by Type";
	public const string HDIE_SORT_BY_TYPE_USED_IN_TAB = "Used In Tab Sort by Type";
	public const string HDIE_MODIFIABLE_TEXT_PLACEMENT = "Editable Text";
	public const string HDIE_MODIFIABLE_TEXT_SHOW_RULER = "Editable Text Show Ruler";
	public const string HDIE_DONT_SHOW_UPDATE_PROGRESS = "Do Not Show Update Progress Dialog";
	public const string HDIE_DONT_SHOW_UPDATE_PROMPTER = "Do Not Show Update Prompt Dialog";
	public const string HDIE_AUTHOR_PLACEMENT = "Author";
	public const string HDIE_COMPOSER_PLACEMENT = "Composer";
	public const string HDIE_ANSWERINTAKE_PLACEMENT = "AnswerIntake";
	public const string HDIE_ANSWERINTAKE_SIDEBAR_WIDTH = "Answer Intake Sidebar Width";
	public const string HDIE_PLAINTEXT_FIELD_EDITOR_VISIBLE = "PlainText Field Editor Visible";
	public const string HDIE_COMPONENTS_PROPERTY_GRID_WIDTH = "Component Property Grid Width";
	public const string HDIE_AUTOMATOR_PLACEMENT = "Automator";
	public const string HDIE_FILLER_PLACEMENT = "Filler";
	public const string HDIE_TEST_PANEL_PLACEMENT = "Test Panel";
	public const string HDIE_WORD_OUTLINER = "Word Outliner";
	public const string HDIE_WORD_FIELD_EDITOR = "Word Field Editor";
	public const string HDIE_WORD_TUTORIALS = "Word Tutorials Pane";
	public const string HDIE_WORKSPACE_SERVICES_SHOWTRAYNOTIFICATIONS = "Show Workspace Services Notifications";
	public const string HDIE_DONT_WARN_SELECTION_VARIABLE_DELETE_HIDDEN = "SelectVar Do Not Warn Deleting Row";
	public const string HDIE_INCLUDE_AUXILIARY_ONLY_TEMPLATES = "Include auxiliary-only templates";
	public const bool HDIE_INCLUDE_AUXILIARY_TEMPLATES_DEFREGBOOL = false;

	//-------------------- Defaults --------------------

	public const string HDIS_DEFAULTS = "Defaults";
	public const string HDIE_TEXT_FMTS = "Text Formats";
	public const string HDIE_NUM_FMTS = "Number Formats";
	public const string HDIE_DATE_FMTS = "Date Formats";
	public const string HDIE_TF_FMTS = "True False Formats";
	public const string HDIE_GROUP_FMTS = "Repeat Formats";
	public const string HDIE_MERGE_TEXTS = "Merge Texts";
	public const string HDIE_VALIDATIONS = "Text Patterns";
	public const string HDIE_NEW_TEMPLATE_LOCALE = "New Template Locale";
	/// <summary>
	/// Same text as HDIEDEF_INTERVIEW_LOCALE, and CultureInfo.GetCultureInfo accepts it as a
	/// culture name.
	/// </summary>
	public const string HDIEDEF_NEW_TEMPLATE_LOCALE = "en-US";
	public const string HDIEDEF_NEW_TEMPLATE_INTERVIEW_VERSION = "";

	//-------------------- Internal --------------------

	public const string HDIS_INTERNAL = "Internal";
	public const string HDIE_CUSTOM_VIEW = "Custom View";
	public const string HDIE_NO_UNC_KEYS = "UNC Keys";
	public const string HDIE_FLAVOR = "FL Status";
	public const string HDIE_DEVELOPMENT = "Commands Menu";
	public const string HDIE_ASSEMBLY_QUEUE = "Queue Show";
	public const string HDIE_ASSEMBLY_QUEUE_AUTO = "Queue Auto";
	public const string HDIE_FTP_PORT = "FTP Port";
	public const string HDIE_HTTP_PORT = "HTTP Port";
	public const string HDIE_HTTPS_PORT = "HTTPS Port";
	public const string HDIE_SHOW_HELP_INFO = "Show Help Info";
	public const string HDIE_SHOW_HELP_BUTTON = "Draw Help Button";
	public const string HDIE_OMIT_INSTANT_SUGGESTION = "Omit Instant Suggestion";
	public const string HDIE_UPDATE_ALL_ON_ANSWER_CHANGE = "Update all on answer change";
	public const string HDIE_ALWAYS_QUOTE_IDENTS = "Always Quote Identifiers";
	/// <summary>
	/// Five views each get a show, layout and zoom key: the plain, DOCPREV, COMPARELEFT,
	/// COMPARERIGHT and CLAUSEPREVIEW forms. Show takes _ALL or _NONE, and layout takes _DRAFT or
	/// _PRINT.
	/// </summary>
	public const string HDIE_TE_SHOW_SYMBOLS = "TE Show";
	public const string HDIE_TE_DOCPREV_SHOW_SYMBOLS = "TE Document Preview Show";
	public const string HDIE_TE_COMPARELEFT_SHOW_SYMBOLS = "TE Compare Left Show";
	public const string HDIE_TE_COMPARERIGHT_SHOW_SYMBOLS = "TE Compare Right Show";
	public const string HDIE_TE_CLAUSEPREVIEW_SHOW_SYMBOLS = "TE Clause Preview Show";
	public const string HDIE_TE_SHOW_SYMBOLS_ALL = "All";
	public const string HDIE_TE_SHOW_SYMBOLS_NONE = "None";
	public const string HDIE_TE_LAYOUT = "TE Layout";
	public const string HDIE_TE_DOCPREV_LAYOUT = "TE Document Preview Layout";
	public const string HDIE_TE_COMPARELEFT_LAYOUT = "TE Compare Left Layout";
	public const string HDIE_TE_COMPARERIGHT_LAYOUT = "TE Compare Right Layout";
	public const string HDIE_TE_CLAUSEPREVIEW_LAYOUT = "TE Clause Preview Layout";
	public const string HDIE_TE_LAYOUT_DRAFT = "Draft";
	public const string HDIE_TE_LAYOUT_PRINT = "Print";
	public const string HDIE_TE_ZOOM = "TE Zoom";
	public const string HDIE_TE_DOCPREV_ZOOM = "TE Document Preview Zoom";
	public const string HDIE_TE_COMPARELEFT_ZOOM = "TE Compare Left Zoom";
	public const string HDIE_TE_COMPARERIGHT_ZOOM = "TE Compare Right Zoom";
	public const string HDIE_TE_CLAUSEPREVIEW_ZOOM = "TE Clause Preview Zoom";
	public const string HDIE_TE_UPDATE_TOC = "TE Update TOC";
	public const string HDIE_DIALOG_PROCESSING = "Dialog Processing";
	public const string HDIE_RETAIN_PROPERTIES = "Retain Properties";
	public const string HDIE_DISCARD_INVALID_MC_VALUES = "Discard invalid MC values";
	public const string HDIE_DO_UPDATES = "Check for updates";
	public const string HDIE_DO_UPDATES_ONSTARTUP = "Check for updates on startup";
	public const string HDIE_USE_TEST_FUNCTIONS = "Use test functions";
	public const string HDIE_USE_TEST_DIALOG_VIEW_COLORS = "Use test dialog view colors";
	public const string HDIE_CLOSEWORDAFTERUSE = "Close Word after use";
	public const string HDIE_WRITE_UPDATE_LOG = "Write update log";
	public const string HDIE_PRETTY_JAVASCRIPT = "Pretty JavaScript";
	public const string HDIE_RECURSIVE_SHARED_CMP = "RecursiveSharedCmp";
	public const string HDIE_USE_FORMAT_CMP = "UseFormatCmp";
	/// <summary>
	/// The only default in this file with a _DFLT suffix; the others use DEF_ or _DEFREG names.
	/// </summary>
	public const bool HDIE_USE_FORMAT_CMP_DFLT = true;
	public const string HDIE_USE_RECORD_VARIABLES = "Use record variables";
	public const string HDIE_USE_SELECTION_VARIABLES = "Use selection variables";
	public const string HDIE_USE_MC_VARIABLES = "Use MC variables";
	public const string HDIE_USED_IN_TAB_SHOW_ALL = "Used In Tab Show All";
	public const string HDIE_USE_AUTOMATOR = "Use Automator";
	public const string HDIE_USE_OLD_PACKAGING_METHOD = "Old Packaging Method";
	public const string HDIE_USE_INTERVIEW2 = "Use Interview2";
	public const string HDIE_RENAME_SEQUENTIAL = "Rename Sequential";
	public const string HDIE_RENAME_VERBOSE = "Rename Verbose";
	public const string HDIE_RENAME_PROGRESS_SHOW_DETAILS = "Rename Show Details";
	public const string HDIE_ALLOW_SHARED_DIALOGS = "Allow Shared Dialogs";

	//-------------------- Word Proc --------------------

	public const string HDIS_WORD_PROC = "Word Proc";
	public const string HDIE_DEF_WP = "Default";
	public const string HDIE_SEND_DOCS_TO_DEF_WP = "Send to Default";
	public const string HDIE_LAUNCH_WORD_BEFORE_SEND = "Launch Word Before Send";
	public const string HDIE_STARTUP_DIR = "Startup Files";
	public const string HDIE_MACRO_DIR = "Macro Files";
	public const string HDIE_EXEC_PATH = "Program File";
	public const string HDIE_CMD_LINE = "Command Line";
	public const string HDIE_DOC_DIR = "Document Files";

	public const string HD_WP120_NAME = "WordPerfect 12";
	public const string HD_WP130_NAME = "WordPerfect 13";
	public const string HD_WP140_NAME = "WordPerfect 14";
	public const string HD_WP150_NAME = "WordPerfect 15";
	public const string HD_WP160_NAME = "WordPerfect 16";
	public const string HD_WP170_NAME = "WordPerfect 17";
	public const string HD_MSW2003_NAME = "Word 2003";
	public const string HD_MSW2007_NAME = "Word 2007";
	public const string HD_MSW2010_NAME = "Word 2010";
	public const string HD_MSW2013_NAME = "Word 2013";
	public const string HD_AUTOMATOR_NAME = "EvmeDex Automator";
	public const string HD_FILLER_NAME = "EvmeDex Filler";

	//-------------------- ModelDocuments --------------------

	public const string HDIS_MODELDOCUMENTS = "Model Documents";

	public const string HDIE_STANDARD_NAMES = "Standard Names";
	public const bool DEF_STANDARD_NAMES = true;
	/// <summary>
	/// Same text as HDIE_MARKUP_VIEW.
	/// </summary>
	public const string HDIS_ANNOTATION = "Markup View";
	/// <summary>
	/// Each DEF_ bool in this block pairs by name with an HDIE_ key in the markup block below, e.g.
	/// DEF_PROCESS_VAR_FIELD with HDIE_PROCESS_VAR_FIELD.
	/// </summary>
	public const bool DEF_PROCESS_VAR_FIELD = true;
	public const bool DEF_PROCESS_INS_FIELD = true;
	public const bool DEF_PROCESS_COND_FIELD = true;
	public const bool DEF_PROCESS_RPT_TXT = true;
	public const bool DEF_PROCESS_EDIT_TXT = false;
	public const bool DEF_USE_DEV_CMTS_FOR_ANS_FIELDS = false;
	public const bool DEF_USE_DEV_CMTS_FOR_TEXT_BLOCKS = false;
	public const bool DEF_USE_MIN_MARKUP = true;
	public const bool DEF_DECORATE_MIN_MARKUP = true;
	public const bool DEF_USE_MC_OPTS = true;
	public const bool DEF_ENCLOSE_LABELS = true;
	public const bool DEF_LABEL_END_OF_FIELD = false;
	public const bool DEF_ANNOTATE_FIELDS = false;
	public const bool DEF_ANNOTATE_END = false;
	public const bool DEF_BOLD_ANNOT_MARKERS = false;
	public const bool DEF_BOLD_ANNOT_LABELS = false;
	public const bool DEF_ITALIC_ANNOT_MARKERS = false;
	public const bool DEF_ITALIC_ANNOT_LABELS = true;
	public const bool DEF_COLOR_ANNOT_MARKERS = true;
	public const bool DEF_COLOR_ANNOT_LABELS = true;

	public const string HDIS_FIELDEDITOR = "Field Editor";

	public const string HDIE_AUTOCHOOSE = "Auto-choose";
	public const bool DEF_AUTOCHOOSE = false;
	public const string HDIE_SHOW_PROVISIONAL_NAME_SUGGESTIONS = "ShowProvisionalNameSuggestions";
	public const bool DEF_SHOW_PROVISIONAL_NAME_SUGGESTIONS = false;

	public const string HDIE_DONT_WARN_TEMPLATE_INSERTION_FILE_IS_EMPTY = "Do Not Warn Template Insertion File Is Empty";
	public const string HDIE_DONT_WARN_TEMPLATE_INSERTION_FILE_DOES_NOT_EXIST = "Do Not Warn Template Insertion File Does Not Exist";

	// Markup View properties dialog
	public const string HDIE_TOP_LEVEL_EXPANDED = "Top level options expanded";
	public const bool DEF_TOP_LEVEL_EXPANDED = false;
	public const string HDIE_MID_LEVEL_EXPANDED = "Mid level options expanded";
	public const bool DEF_MID_LEVEL_EXPANDED = false;
	/// <summary>
	/// C# allows a const of enum type, so these three defaults are fixed at compile time just like
	/// the strings.
	/// </summary>
	public const HDClrScheme DEF_ANNOT_CLR_SCHEME = HDClrScheme.RegularClrScheme;
	public const HDAnnotType DEF_ANNOT_TYPE = HDAnnotType.FootnoteType;
	public const HDAnnotStyle DEF_ANNOT_STYLE = HDAnnotStyle.NumbersStyle;
	/// <summary>
	/// Each markup kind has a process key plus its own Begin and End keys, so the opening and
	/// closing marker of a kind are stored apart.
	/// </summary>
	public const string HDIE_PROCESS_VAR_FIELD = "Process Variable Field";
	public const string HDIE_VAR_FIELD_BEGIN = "Variable Field Begin";
	public const string HDIE_VAR_FIELD_END = "Variable Field End";
	public const string HDIE_PROCESS_INS_FIELD = "Process Insertion Field";
	public const string HDIE_INS_FIELD_BEGIN = "Insertion Field Begin";
	public const string HDIE_INS_FIELD_END = "Insertion Field End";
	public const string HDIE_PROCESS_COND_FIELD = "Process Conditional Text";
	public const string HDIE_COND_TXT_BEGIN = "Conditional Text Begin";
	public const string HDIE_COND_TXT_END = "Conditional Text End";
	public const string HDIE_PROCESS_ALT_FIELD = "Process Alternative Text";
	public const string HDIE_ALT_TXT_BEGIN = "Alternative Text Begin";
	public const string HDIE_ALT_TXT_END = "Alternative Text End";
	public const string HDIE_PROCESS_RPT_TXT = "Process Repeated Text";
	public const string HDIE_RPT_TXT_BEGIN = "Repeated Text Begin";
	public const string HDIE_RPT_TXT_END = "Repeated Text End";
	public const string HDIE_PROCESS_EDIT_TXT = "Process Editable Text";
	public const string HDIE_EDIT_TXT_BEGIN = "Editable Text Begin";
	public const string HDIE_EDIT_TXT_END = "Editable Text End";
	public const string HDIE_USE_DEV_CMTS_FOR_ANS_FIELDS = "Use Developer Comments For Answer Fields";
	public const string HDIE_USE_DEV_CMTS_FOR_TEXT_BLOCKS = "Use Developer Comments For Text Blocks";
	public const string HDIE_DECORATE_MIN_MARKUP = "Use minimal markup at library";
	public const string HDIE_USE_MIN_MARKUP = "Decorate minimal markup";
	public const string HDIE_USE_MC_OPTS = "Use Multiple Choice Options";
	public const string HDIE_ENCLOSE_LABELS = "Enclose Labels in Markers";
	public const string HDIE_LABEL_END_OF_FIELD = "Label End of Field";
	public const string HDIE_ANNOTATE_FIELDS = "Annotate Fields";
	public const string HDIE_ANNOT_TYPE = "Annotation Type";
	public const string HDIE_ANNOT_STYLE = "Annotation Style";
	public const string HDIE_ANNOTATE_END = "Annotate End";
	public const string HDIE_BOLD_ANNOT_MARKERS = "Bold Markers";
	public const string HDIE_BOLD_ANNOT_LABELS = "Bold Labels";
	public const string HDIE_ITALIC_ANNOT_MARKERS = "Italic Markers";
	public const string HDIE_ITALIC_ANNOT_LABELS = "Italic Labels";
	public const string HDIE_COLOR_ANNOT_MARKERS = "Color Markers";
	public const string HDIE_COLOR_ANNOT_LABELS = "Color Labels";
	public const string HDIE_COLOR_SELECTION = "Color Selection";

	//-------------------- Argument Literals --------------------
	public const string GroupSeparators = ",;:/.-";

	// REMEMBER -- if you change any of these literals, you must change them in both the
	// C++ version and the CS version!
	public const string NO_INTERVIEW_SWITCH = "/ni";
	/// <summary>
	/// Both switch values are lower case, so under an ordinal comparison "/NI" would not equal
	/// NO_INTERVIEW_SWITCH.
	/// </summary>
	public const string KEEP_REPEAT_CONTEXT_SWITCH = "/rc";
	/// <summary>
	/// CR followed by LF is the Windows line ending, the same two characters as Environment.NewLine
	/// there. Held as chars, they can be tested one at a time while scanning text.
	/// </summary>
	public const char CR = '\r';
	public const char LF = '\n';
	public const TextFileEncoding DefaultTextFileEncoding = TextFileEncoding.TFE_UTF16;

	/// <summary>
	/// As a const false, code that reads it gets false compiled in.
	/// </summary>
	public const bool DefaultIncludeErrCode = false;
}
}
