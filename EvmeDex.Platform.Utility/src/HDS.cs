/*
 * Holds compile-time constants shared by server code: version numbers, full registry paths for
 * server settings, logging and web-service values, license names, and names for a service, mutex
 * and node-list file. Most registry paths are built by concatenating other constants, so each one
 * reads as hive, company key, product key, optional subkey, then value name. Changing a building
 * block such as PRODUCTVERSION or SERVERSETTINGS changes every path built from it. Because every
 * member is const, callers compile the values into themselves, so an edit here takes effect only
 * in assemblies rebuilt against it.
 */
using System;

namespace EvmeDex.Platform.Utility
{
    public static class HDS
    {
        //
        // Version numbers
        //

        // The server and wizard are now using the same version number.
        public const string PRODUCTVERSION = "Author Server";
        /// <summary>
        /// The integer versions and the string versions are independent literals: HDSVERSION_STR is
        /// not derived from HDSVERSION_12, so moving to a new version means editing both the number
        /// and the two strings.
        /// </summary>
        public const int HDSVERSION_2008 = 2008;
        public const int HDSVERSION_10 = 10;
        public const int HDSVERSION_11 = 11;
        public const int HDSVERSION_12 = 12;
        public const string HDSVERSION_STR = "12";
        public const string HDSNETWORKADVERTISEDVERSION_STR = "12";

        // The server and wizard are now using the same registry locations.
        public const string REGBASE = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// A second company root kept apart from COMPANYROOT; nothing else in this class is built
        /// from it, so it does not affect any of the paths below.
        /// </summary>
        public const string COMPANYROOT_OLD = @"HKEY_LOCAL_MACHINE\Software\ZalsaRen";
        public const string COMPANYROOT = @"HKEY_LOCAL_MACHINE\Software\EvmeDex";

        // PRODUCTROOT is used by the server only.
        public const string PRODUCTROOT = COMPANYROOT + @"\" + PRODUCTVERSION;
        /// <summary>
        /// These sit directly under PRODUCTROOT, which is COMPANYROOT + "\" + PRODUCTVERSION; since
        /// PRODUCTVERSION is also MESSAGEBOXCAPTION and SERVICENAME, changing it renames the
        /// service and caption as well as moving every product path.
        /// </summary>
        public const string INSTALLDIRVALUE = PRODUCTROOT + @"\InstallDir";
        public const string INSTALLVERSIONVALUE = PRODUCTROOT + @"\InstallVersion";
        public const string TPINSTALLDIRVALUE = PRODUCTROOT + @"\TP InstallDir";


        // Server application defaults and settings keys.
        public const string SERVERSETTINGS = @"Server Settings";
        /// <summary>
        /// REGSERVERSETTINGSKEY is the settings key itself, but the constants after it repeat the
        /// PRODUCTROOT + "\" + SERVERSETTINGS prefix rather than reusing it, so a change to the key
        /// layout has to be made on each line. For example, REGTEMPPATH becomes COMPANYROOT, the
        /// product string, "Server Settings" and "Temporary Path", joined by backslashes.
        /// </summary>
        public const string REGSERVERSETTINGSKEY = PRODUCTROOT + @"\"+ SERVERSETTINGS;
        public const string REGTEMPPATH = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Temporary Path";
        public const string REGDEFAULTPRINTER = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Printer Name";
        // The following key is deprecated.
        public const string NUMPROCVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Number of worker threads";
        /// <summary>
        /// Each of these strings ends in a value name; everything before the last backslash is the
        /// key path that holds it, so splitting at the last backslash yields the key and the value.
        /// </summary>
        public const string NUMASMPROCVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Number of assembly threads";
        public const string REQUESTTIMEOUT = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Request Timeout";
        public const string DEFAULTDATEFORMATVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Default Date Format";
        public const string COUNTRYVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Country";
        public const string DATEDETECTIONVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Date Detection";
        public const string UNANSWERVARIABLEVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Unanswered Variable";
        public const string RESOURCEBTNVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Show all resource buttons";
        public const string OLDAPPENDVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Legacy Append Function";
        public const string ADDHDMAINDIV = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Add HDMain div";
        public const string ADMINEMAILVALUE = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Administrator Email";

        //Interview Settings
        public const string DEFAULTJSURL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Default EvmeDex JS url";
        public const string DEFAULTCSSURL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Default EvmeDex CSS url";
        public const string DEFAULT_INTVW_DEF_URL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Default Interview Definition url";
        public const string DEFAULT_DOC_PREVIEW_URL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Default Document Preview url";
        public const string DEFAULT_STATELESS_INTVW = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Default use stateless interviews";
        public const string DISALLOWDOCPREVIEW = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Disallow Document Preview";
        // Answer Settings
        public const string MAXREPEATCOUNT = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Max Repeat Count";
        // Document Options
        public const string OUTLINEINORDER = PRODUCTROOT + @"\"+ SERVERSETTINGS + @"\Outline In Order";
        public const string TEMPFILECLEANUPAGE = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Temp File Cleanup Age";
        // Answer Summary Options
        public const string HDASDISABLEAS = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Disable Answer Summary";
        public const string HDASNUMCOL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Number of Columns";
        public const string HDAS1INDENTP = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Indent Prompts";
        public const string HDAS1BULLETP = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Bullet Prompts";
        public const string HDAS1INDENTA = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Indent Answers";
        public const string HDAS1BULLETA = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Bullet Answers";
        public const string HDAS2BORDERS = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Borders";
        public const string HDAS2PERC = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\AS Percent of width for prompt";

        public const string ASSEMBLEMARKEDDOCUMENTS = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\Assemble Marked Documents";
        
        public const string PDFASSEMBLYTHRESHOLD = PRODUCTROOT + @"\"+ SERVERSETTINGS+@"\PDF Assembly Threshold";
        public const string ASMNODEPORT = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Asm Server Port";
        public const string ASMNODELIST = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Assembly Nodes";
        public const string CLUSTERGROUPNAME = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Cluster Group Name";
        public const string MMCSERVERTIMEOUT = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Connect Timeout";

        public const string DETAILEDERRORINFORMATION = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Detailed error information";
        public const string PROXYINFO = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Proxy Info";
        public const string LICENSESCHEDULEDTIME = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Scheduled Check";
        public const string TEMPINTERVIEWPATH = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Temp interview path";
        public const string TEMPINTERVIEWURL = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Temp interview url";
        public const string DEFAULTINTERVIEWFORMAT = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Interview format";

        public const string GENERATED_FILES_CACHE_DIR = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Support File Cache Directory";

        public const string AUTOMATICALLY_BUILD_SUPPORT_FILES = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Automatically Build Support Files";

        // PDF settings
        public const string EMBEDPDFFONTS = "Embed PDF fonts";
        /// <summary>
        /// Written as one literal full path instead of being built from PRODUCTROOT and
        /// SERVERSETTINGS, so it keeps matching the built paths only while those constants keep
        /// their present values.
        /// </summary>
        public const string ENABLEMODELTOTPL = @"HKEY_LOCAL_MACHINE\Software\EvmeDex\Author Server\Server Settings\Enable Model Document Conversion";
        /// <summary>
        /// Like EMBEDPDFFONTS above, these are bare value names with no hive or key, unlike the
        /// settings paths, so whoever reads them has to supply the key they live under.
        /// </summary>
        public const string USE64BITPDFCONVERSION = @"Use 64bit PDF Conversion";
        public const string USE64BITHTMLCONVERSION = @"Use 64bit HTML Conversion";
        public const string CONVERSIONPROCESSTIMEOUT = @"PDF Conversion Timeout";


        public const string SERVER_FARM_ID = PRODUCTROOT + @"\" + SERVERSETTINGS + @"\Server farm ID";

        // Logging.
        public const string LOGKEY = PRODUCTROOT + @"\Log";
        /// <summary>
        /// Log values live under their own Log key beside Server Settings, not inside it; these
        /// lines spell out the Log segment again rather than building on LOGKEY, so renaming that
        /// key means editing each of them.
        /// </summary>
        public const string LOGLOCATIONVALUE = PRODUCTROOT + @"\Log\Log location";
        public const string LOGEXCEPTIONS = PRODUCTROOT + @"\Log\Log Exceptions";
        public const string DEBUGLOG = PRODUCTROOT + @"\Log\Debug Log";
        public const string LOGAPIERRORS = PRODUCTROOT + @"\Log\Log API Errors";

        public const string NUM_BACKUP_LOG_FILES = PRODUCTROOT + @"\Log\NumBackupLogFiles";
        public const string MAX_LOG_FILE_SIZE = PRODUCTROOT + @"\Log\MaxLogFileSize";

        // Prefix for individual utility worker process temp directories.
        public const string HDSUTILTEMPPREFIX = "HDSUT";

        // License product and value names.  These are shared by the wizard and server.
        public const string LICENSEPRODUCTNAME = @"EvmeDexServer";
        /// <summary>
        /// Bare value names with no key path, like LICENSEPRODUCTNAME above them.
        /// </summary>
        public const string LICENSEVALUENAME = @"LicenseKey";
        public const string INSTALLDATE = @"InstallDate";

        public const string HDSICLICENSEPRODUCTNAME = @"HDSIC";
        /// <summary>
        /// Derived from the product name plus an extension, so it evaluates to "HDSIC.lic" and
        /// follows any change to HDSICLICENSEPRODUCTNAME.
        /// </summary>
        public const string HDSICLICENSEFILENAME = HDSICLICENSEPRODUCTNAME + ".lic";

        public const int HDSICVERSION_2008 = 2008;

        // license common directory
        public const string HDCOMMONKEY = COMPANYROOT + @"\EvmeDex Common";
        /// <summary>
        /// Built on HDCOMMONKEY, which sits under COMPANYROOT beside the product key rather than
        /// under PRODUCTROOT, so this path does not move when PRODUCTVERSION changes.
        /// </summary>
        public const string LICENSEDIRVALUE = HDCOMMONKEY + @"\License Folder";

        // Message box caption.
        public const string MESSAGEBOXCAPTION = PRODUCTVERSION;

        // Service name.
        public const string SERVICENAME = PRODUCTVERSION;

        // Mutex object name for protecting log file output.
        public const string LOGMUTEX = "HDSLogMutex";

        public const string WEBSERVICEKEY = PRODUCTROOT + @"\WebService";
        /// <summary>
        /// Built from WEBSERVICEKEY, so this value sits in a WebService key beside Server Settings
        /// and Log under PRODUCTROOT.
        /// </summary>
        public const string WEBSERVICESECURITYCLASSVALUE = WEBSERVICEKEY + @"\Security Class";

        /// <summary>
        /// A bare file name with no directory and no extension; the caller decides where it is
        /// resolved.
        /// </summary>
        public const string ASM_LIST_FILE = "hdasmnodes";

    }
}
