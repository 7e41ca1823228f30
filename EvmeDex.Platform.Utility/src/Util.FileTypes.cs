using System;
using System.IO;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Net.NetworkInformation;

using EvmeDex.Platform.Utility.Properties;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Provides utility methods that are independent of platform (Windows, Mac, mobile)
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// This code validates a string that should contain a reference to
        /// a file.  If any command switches are specified, they are ignored.
        /// </summary>
        /// <param name="text">Text containing the reference to be validated.</param>
        /// <param name="fileName">
        /// If the reference is valid, this is set to be the name of
        /// the file that the reference is to.  If any command-line switches
        /// are included in the text, they are ignored.
        /// </param>
        /// <param name="errMsg">
        /// If the reference is not valid, this is set to be a human-readable
        /// error message string.
        /// </param>
        /// <returns>true if valid, false if not valid</returns>
        public static bool IsValidFileReference(string text, out string fileName, out string errMsg)
        {
            string commandLineSwitches;
            // This delegates to the four-out overload, which separates any switches from the file
            // name. This overload then treats the presence of switches as an error rather than
            // dropping them.
            if (!IsValidFileReference(text, out fileName, out commandLineSwitches, out errMsg))
                return false;

            // If delivery options are not empty, say that they weren't expected.
            if (!String.IsNullOrEmpty(commandLineSwitches))
            {
                // fileName keeps the value the inner call set, even though false is returned here.
                // Callers should test the result before using it.
                errMsg = Resources.NO_SWITCHES_ALLOWED;
                return false;
            }

            return true;
        }

        /// <summary>
        /// This code validates a string that should contain a reference to
        /// a component file.  If any command switches are specified, they are
        /// ignored. If the file is valid but doesn't contain an extension, 
        /// .cmp is added to the name and returned.
        /// </summary>
        /// <param name="text">Text containing the reference to be validated.</param>
        /// <param name="fileName">
        /// If the reference is valid, this is set to be the name of
        /// the file that the reference is to.  If any command-line switches
        /// are included in the text, they are ignored.
        /// </param>
        /// <param name="errMsg">
        /// If the reference is not valid, this is set to be a human-readable
        /// error message string.
        /// </param>
        /// <returns>true if valid, false if not valid</returns>
        public static bool IsValidPointedToCmp(string text, out string fileName, out string errMsg)
        {
            // Switches make this fail as well, because it relies on the overload that rejects
            // them.
            if (!IsValidFileReference(text, out fileName, out errMsg))
                return false;

            // The component extension is applied only after validation succeeds. A name that
            // carries a different extension is handled as EnforceExt decides.
            fileName = EnforceExt(fileName, COMPONENT_FILE_EXT);

            return true;
        }

        /// <summary>
        /// Check that the specified text would be valid as the extra file that
        /// is added to a Publish Settings file.  If not, the file cannot be 
        /// selected for publishing!
        /// </summary>
        /// <param name="filePath">
        /// Text containing the full path of the file to be validated.
        /// </param>
        /// <returns>true if the file specified by the path
        ///     is valid, false if not valid</returns>
        public static bool IsValidAdditionalFile(string filePath)
        {
            FileType fileType;

            // First look at the file type according to its extension
            fileType = GetFileType(filePath);

            // Classification is by extension only; the file contents are never read.
            if (fileType == FileType.ComponentFile)
            {
                // component files are not allowed
                return false;
            }
            // A config file is rejected only when a template-type file name can be formed by
            // removing its extension. For example, "Form.docx.config" yields "Form.docx", which is
            // a template type, so it is refused; "App.config" yields "App", which is not, so it is
            // accepted.
            if (fileType == FileType.ConfigFile)
            {
                // if there's a template with the same name...
                string templatePath = Path.Combine(Path.GetDirectoryName(filePath),
                    Path.GetFileNameWithoutExtension(filePath));
                // GetTemplateType checks only the name's extension, so this test does not depend
                // on whether the template actually exists on disk.
                if (GetTemplateType(templatePath) != FileType.UnknownFileType)
                {
                    // ...this is a dependent config file, which is not allowed
                    return false;
                }
            }

            // Otherwise, we are willing to accept the file
            return true;
        }

        /// <summary>
        /// Tests to see whether a string contains a syntactically valid URL.
        /// </summary>
        /// <param name="url">URL to test</param>
        /// <param name="errMsg">Detailed error message string</param>
        /// <returns>true if specified string is a valid URL</returns>
        public static bool IsValidUrl(string url, out string errMsg)
        {
            // errMsg is always assigned, even on success, so callers can show it without a null
            // check.
            errMsg = string.Empty;

            //empty URL is allowed, so treat it as valid
            if (string.IsNullOrEmpty(url))
                return true;

            Uri uriResult;
            // IsFile rejects absolute file: URIs, including ones built from rooted local paths
            // such as "C:\\x". Relative text fails the Absolute kind. Any other scheme, for
            // example ftp or mailto, is accepted.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uriResult) || uriResult.IsFile)
            {
                errMsg = Resources.InvalidUrl;
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is an extension method on string, so it can be called as path.IsWebFilePath().
        /// </summary>
        public static bool IsWebFilePath(this string path)
        {
            Uri uriResult;

            // Unlike IsValidUrl, only http and https count here, and null or empty text returns
            // false.
            return Uri.TryCreate(path, UriKind.Absolute, out uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The type of the file</returns>
        public static FileType GetFileType(HDFileName fileName)
        {
            string fileExt;

            // Get the file type
            fileName.GetExtension(out fileExt);
            // The order of these checks matters. The first match wins, so an extension listed
            // twice always resolves to the earlier entry. The template kinds come before the
            // document kinds.
            if (string.Equals(fileExt, WORDPERFECT52_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.FirstFileType; // WP5.2 file
            if (string.Equals(fileExt, WORDPERFECT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WP6Template; // WP6 file
            if (string.Equals(fileExt, MSWORD_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplate; // MS-Word file
            // ".docx" is tested here as a template, ahead of the document check below. So this
            // method reports every .docx file as MSWordTemplateX.
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateX; // MS-Word file
            if (string.Equals(fileExt, MSWORD_TMPLM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateM; // MS-Word file
            if (string.Equals(fileExt, ".rtf", StringComparison.OrdinalIgnoreCase))
                return FileType.RichTextTemplate; // RTF file
            if (string.Equals(fileExt, INTAKE_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.IntakeTemplate; // Intake file
            if (string.Equals(fileExt, TEXT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextTemplate; // ASCII text file
            if (string.Equals(fileExt, AUTOMATOR_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorTemplate;
            if (string.Equals(fileExt, AUTOMATOR_PDF_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfTemplate; // PDF template file
            if (string.Equals(fileExt, LIBRARY_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.LibraryFile;
            if (string.Equals(fileExt, COMPONENT_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ComponentFile;
            if (string.Equals(fileExt, BINARY_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.BinaryAnswerFile;
            if (string.Equals(fileExt, XML_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.XMLAnswerFile;
            if (string.Equals(fileExt, TEXT_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.TextAnswerFile;
            if (string.Equals(fileExt, AUTO_INSTALL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutoInstallFile;
            if (string.Equals(fileExt, AUTO_ASSEMBLE_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutoAssembleFile;
            if (string.Equals(fileExt, CLAUSE_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ClauseFile;
            if (string.Equals(fileExt, JAVASCRIPT_INTERVIEW_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.JavaScriptInterviewFile;
            if (string.Equals(fileExt, VAR_COLL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.VarCollectionFile;
            if (string.Equals(fileExt, WORDPERFECT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WPDocument;
            if (string.Equals(fileExt, MSWORD_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocument;
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentX;
            if (string.Equals(fileExt, MSWORD_DOCM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentM;
            if (string.Equals(fileExt, TEXT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextDocument;
            if (string.Equals(fileExt, AUTOMATOR_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorDocument;
            if (string.Equals(fileExt, AUTOMATOR_PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfDocument;
            if (string.Equals(fileExt, PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PdfDocument;
            if (string.Equals(fileExt, ENVOY_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.EnvoyDocument;
            if (string.Equals(fileExt, PUBLISH_SETTINGS_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PublishSettingsFile;
            if (string.Equals(fileExt, UPDATE_CATALOG_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.UpdateCatalogFile;
            // Both the HTML and the HTM extensions map to HtmlDocument. GetFileExt maps
            // HtmlDocument back only to the HTML extension.
            if (string.Equals(fileExt, HTML_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            if (string.Equals(fileExt, HTM_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            if (string.Equals(fileExt, PUBLISHER_MAP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PublisherMapFile;
            if (string.Equals(fileExt, USER_MAP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.UserMapFile;
            if (string.Equals(fileExt, CSHARP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.CSharpFile;
            if (string.Equals(fileExt, JPG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.JpgFile;
            if (string.Equals(fileExt, PNG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PngFile;
            if (string.Equals(fileExt, GIF_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.GifFile;
            if (string.Equals(fileExt, PDB_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ProgramDatabaseFile;
            if (string.Equals(fileExt, DLL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.DynamicLinkLibraryFile;
            if (string.Equals(fileExt, CONFIG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ConfigFile;

            // Otherwise, we don't know the file's type
            return FileType.UnknownFileType;
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The file type</returns>
        public static FileType GetFileType(string fileName)
        {
            // The string overload guards against null and returns UnknownFileType. The HDFileName
            // overload has no such guard.
            if (fileName == null)
                return FileType.UnknownFileType;

            // Get the file type
            string fileExt = Path.GetExtension(fileName);
            // This chain must stay in step with the HDFileName overload above, because both are
            // expected to classify a name the same way.
            if (string.Equals(fileExt, WORDPERFECT52_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.FirstFileType; // WP5.2 file
            if (string.Equals(fileExt, WORDPERFECT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WP6Template; // WP6 file
            if (string.Equals(fileExt, MSWORD_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplate; // MS-Word file
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateX; // MS-Word file
            if (string.Equals(fileExt, MSWORD_TMPLM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateM; // MS-Word file
            if (string.Equals(fileExt, ".rtf", StringComparison.OrdinalIgnoreCase))
                return FileType.RichTextTemplate; // RTF file
            if (string.Equals(fileExt, INTAKE_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.IntakeTemplate; // Intake file
            if (string.Equals(fileExt, TEXT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextTemplate; // ASCII text file
            if (string.Equals(fileExt, AUTOMATOR_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorTemplate;
            if (string.Equals(fileExt, AUTOMATOR_PDF_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfTemplate; // PDF template file
            if (string.Equals(fileExt, LIBRARY_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.LibraryFile;
            if (string.Equals(fileExt, COMPONENT_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ComponentFile;
            if (string.Equals(fileExt, BINARY_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.BinaryAnswerFile;
            if (string.Equals(fileExt, XML_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.XMLAnswerFile;
            if (string.Equals(fileExt, TEXT_ANSWER_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.TextAnswerFile;
            if (string.Equals(fileExt, AUTO_INSTALL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutoInstallFile;
            if (string.Equals(fileExt, AUTO_ASSEMBLE_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutoAssembleFile;
            if (string.Equals(fileExt, CLAUSE_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ClauseFile;
            if (string.Equals(fileExt, JAVASCRIPT_INTERVIEW_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.JavaScriptInterviewFile;
            if (string.Equals(fileExt, VAR_COLL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.VarCollectionFile;
            if (string.Equals(fileExt, WORDPERFECT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WPDocument;
            if (string.Equals(fileExt, MSWORD_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocument;
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentX;
            if (string.Equals(fileExt, MSWORD_DOCM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentM;
            if (string.Equals(fileExt, TEXT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextDocument;
            if (string.Equals(fileExt, AUTOMATOR_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorDocument;
            if (string.Equals(fileExt, AUTOMATOR_PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfDocument;
            if (string.Equals(fileExt, PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PdfDocument;
            if (string.Equals(fileExt, ENVOY_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.EnvoyDocument;
            if (string.Equals(fileExt, PUBLISH_SETTINGS_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PublishSettingsFile;
            if (string.Equals(fileExt, UPDATE_CATALOG_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.UpdateCatalogFile;
            if (string.Equals(fileExt, HTML_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            if (string.Equals(fileExt, HTM_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            if (string.Equals(fileExt, PUBLISHER_MAP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PublisherMapFile;
            if (string.Equals(fileExt, USER_MAP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.UserMapFile;
            if (string.Equals(fileExt, CSHARP_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.CSharpFile;
            if (string.Equals(fileExt, JPG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.JpgFile;
            if (string.Equals(fileExt, PNG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PngFile;
            if (string.Equals(fileExt, GIF_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.GifFile;
            if (string.Equals(fileExt, PDB_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ProgramDatabaseFile;
            if (string.Equals(fileExt, DLL_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.DynamicLinkLibraryFile;
            if (string.Equals(fileExt, CONFIG_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ConfigFile;

            // Otherwise, we don't know the file's type
            return FileType.UnknownFileType;
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The kind of template file it is</returns>
        public static FileType GetTemplateType(HDFileName fileName)
        {
            string fileExt;

            // Get the file type
            fileName.GetExtension(out fileExt);
            // Only template, library and component extensions are recognised here. Answer files,
            // documents and all other types return UnknownFileType.
            if (string.Equals(fileExt, WORDPERFECT52_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.FirstFileType; // WP5.2 file
            if (string.Equals(fileExt, WORDPERFECT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WP6Template; // WP6 file
            if (string.Equals(fileExt, MSWORD_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplate; // MS-Word file
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateX; // MS-Word file
            if (string.Equals(fileExt, MSWORD_TMPLM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordTemplateM; // MS-Word file
            if (string.Equals(fileExt, ".rtf", StringComparison.OrdinalIgnoreCase))
                return FileType.RichTextTemplate; // RTF file
            if (string.Equals(fileExt, INTAKE_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.IntakeTemplate; // Intake file
            if (string.Equals(fileExt, TEXT_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextTemplate; // ASCII text file
            if (string.Equals(fileExt, AUTOMATOR_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorTemplate;
            if (string.Equals(fileExt, AUTOMATOR_PDF_TMPL_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfTemplate; // PDF template file
            if (string.Equals(fileExt, LIBRARY_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.LibraryFile;
            if (string.Equals(fileExt, COMPONENT_FILE_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.ComponentFile;

            // Otherwise, we don't know the file's type
            return FileType.UnknownFileType;
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The kind of template file it is</returns>
        public static FileType GetTemplateType(string fileName)
        {
            // The string is wrapped in an HDFileName, so the extension is taken by that type's
            // GetExtension rather than by Path.GetExtension.
            return GetTemplateType(new HDFileName(fileName));
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The kind of document file it is</returns>
        public static FileType GetDocumentType(HDFileName fileName)
        {
            string fileExt;

            // Get the file extension
            fileName.GetExtension(out fileExt);

            // Determine the document type
            if (string.Equals(fileExt, WORDPERFECT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.WPDocument; // WordPerfect document
            // In this method ".docx" and the other Word extensions resolve as documents, because
            // no template extensions are checked first.
            if (string.Equals(fileExt, MSWORD_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocument; // MS-Word file
            if (string.Equals(fileExt, ".docx", StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentX; // MS-Word file
            if (string.Equals(fileExt, MSWORD_DOCM_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.MSWordDocumentM; // MS-Word file
            // ".rtf" maps to RichTextDocument here, whereas GetFileType maps it to
            // RichTextTemplate. Which kind the caller gets depends on which method it calls.
            if (string.Equals(fileExt, ".rtf", StringComparison.OrdinalIgnoreCase))
                return FileType.RichTextDocument; // Rich-text document
            if (string.Equals(fileExt, TEXT_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PlainTextDocument; // ASCII text file
            if (string.Equals(fileExt, AUTOMATOR_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorDocument;
            if (string.Equals(fileExt, AUTOMATOR_PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.AutomatorPdfDocument; // PDF form document file
            if (string.Equals(fileExt, PDF_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.PdfDocument; // PDF document
            if (string.Equals(fileExt, ENVOY_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.EnvoyDocument; // Envoy document
            if (string.Equals(fileExt, HTML_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            if (string.Equals(fileExt, HTM_DOC_EXT, StringComparison.OrdinalIgnoreCase))
                return FileType.HtmlDocument;
            else
                return FileType.UnknownFileType;
        }

        /// <summary>
        /// Given the name of a EvmeDex file, returns the type of
        /// the EvmeDex file, or FileType.UnknownFileType if the
        /// file is not a EvmeDex file.
        /// </summary>
        /// <param name="fileName">A EvmeDex file name</param>
        /// <returns>The kind of document file it is</returns>
        public static FileType GetDocumentType(string fileName)
        {
            return GetDocumentType(new HDFileName(fileName));
        }

        /// <summary>
        /// Given a FileType, this function returns its extension,
        /// or an empty string if the FileType doesn't map to an extension.
        /// </summary>
        /// <param name="fileType">The FileType to look up</param>
        /// <returns>The file extension</returns>
        public static string GetFileExt(FileType fileType)
        {
            // Several types share an extension: both ".docx" kinds, both ".rtf" kinds, and
            // PdfDocument with FillablePdfDocument. So converting a type to an extension and then
            // back with GetFileType does not always return the same type.
            switch (fileType)
            {
                case FileType.FirstFileType:
                    return WORDPERFECT52_TMPL_EXT;
                case FileType.WP6Template:
                    return WORDPERFECT_TMPL_EXT;
                case FileType.MSWordTemplate:
                    return MSWORD_TMPL_EXT; // MS-Word file
                case FileType.MSWordTemplateX:
                    return ".docx"; // MS-Word file
                case FileType.MSWordTemplateM:
                    return MSWORD_TMPLM_EXT; // MS-Word file
                case FileType.RichTextTemplate:
                    return ".rtf"; // RTF file
                case FileType.IntakeTemplate:
                    return INTAKE_TMPL_EXT; // Intake file
                case FileType.PlainTextTemplate:
                    return TEXT_TMPL_EXT; // ASCII text file
                case FileType.AutomatorTemplate:
                    return AUTOMATOR_TMPL_EXT;
                case FileType.AutomatorPdfTemplate:
                    return AUTOMATOR_PDF_TMPL_EXT; // PDF template file
                case FileType.LibraryFile:
                    return LIBRARY_FILE_EXT;
                case FileType.ComponentFile:
                    return COMPONENT_FILE_EXT;
                case FileType.BinaryAnswerFile:
                    return BINARY_ANSWER_FILE_EXT;
                case FileType.XMLAnswerFile:
                    return XML_ANSWER_FILE_EXT;
                case FileType.TextAnswerFile:
                    return TEXT_ANSWER_FILE_EXT;
                case FileType.AutoInstallFile:
                    return AUTO_INSTALL_FILE_EXT;
                case FileType.AutoAssembleFile:
                    return AUTO_ASSEMBLE_FILE_EXT;
                case FileType.ClauseFile:
                    return CLAUSE_FILE_EXT;
                case FileType.JavaScriptInterviewFile:
                    return JAVASCRIPT_INTERVIEW_FILE_EXT;
                case FileType.VarCollectionFile:
                    return VAR_COLL_FILE_EXT;
                case FileType.WPDocument:
                    return WORDPERFECT_DOC_EXT;
                case FileType.MSWordDocument:
                    return MSWORD_DOC_EXT; // MS-Word file
                case FileType.MSWordDocumentX:
                    return ".docx"; // MS-Word file
                case FileType.MSWordDocumentM:
                    return MSWORD_DOCM_EXT; // MS-Word file
                case FileType.RichTextDocument:
                    return ".rtf"; // Rich-text document
                case FileType.PlainTextDocument:
                    return TEXT_DOC_EXT; // ASCII text file
                case FileType.AutomatorDocument:
                    return AUTOMATOR_DOC_EXT;
                case FileType.AutomatorPdfDocument:
                    return AUTOMATOR_PDF_DOC_EXT; // PDF form document file
                case FileType.PdfDocument:
                // FillablePdfDocument has no extension of its own and is written with the ordinary
                // PDF extension.
                case FileType.FillablePdfDocument:
                    return PDF_DOC_EXT; // PDF document
                case FileType.EnvoyDocument:
                    return ENVOY_DOC_EXT; // Envoy document
                case FileType.PublishSettingsFile:
                    return PUBLISH_SETTINGS_EXT;
                case FileType.PublisherMapFile:
                    return PUBLISHER_MAP_FILE_EXT;
                case FileType.UserMapFile:
                    return USER_MAP_FILE_EXT;
                case FileType.CSharpFile:
                    return CSHARP_FILE_EXT;
                case FileType.JpgFile:
                    return JPG_FILE_EXT;
                case FileType.PngFile:
                    return PNG_FILE_EXT;
                case FileType.GifFile:
                    return GIF_FILE_EXT;
                case FileType.ProgramDatabaseFile:
                    return PDB_FILE_EXT;
                case FileType.DynamicLinkLibraryFile:
                    return DLL_FILE_EXT;
                case FileType.ConfigFile:
                    return CONFIG_FILE_EXT;
                case FileType.HtmlDocument:
                    return HTML_DOC_EXT;
                // TemplateManifestFile has an extension here, but GetFileType does not recognise
                // that extension, so a manifest name classifies as UnknownFileType.
                case FileType.TemplateManifestFile:
                    return TEMPLATE_MANIFEST_EXT;
                // Types without an extension, including UnknownFileType, return an empty string.
                // Callers appending this to a name get the name unchanged.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Given a FileType, this function returns its name.
        /// </summary>
        /// <param name="fileType">The FileType</param>
        /// <returns>File type name</returns>
        public static string GetFileTypeName(FileType fileType)
        {
            // The name list covers fewer types than GetFileExt does. The image, C#, pdb, dll and
            // manifest types fall through to an empty name.
            switch (fileType)
            {
                case FileType.FirstFileType:
                    return WORDPERFECT52_TMPL_NAME;
                case FileType.WP6Template:
                    return WORDPERFECT_TMPL_NAME;
                case FileType.MSWordTemplate:
                    return MSWORD_TMPL_NAME; // MS-Word file
                case FileType.MSWordTemplateX:
                    return MSWORD_TMPLX_NAME; // MS-Word file
                case FileType.MSWordTemplateM:
                    return MSWORD_TMPLM_NAME; // MS-Word file
                case FileType.RichTextTemplate:
                    return RTF_TMPL_NAME; // RTF file
                case FileType.IntakeTemplate:
                    return INTAKE_TMPL_NAME; // Intake file
                case FileType.PlainTextTemplate:
                    return TEXT_TMPL_NAME; // ASCII text file
                case FileType.AutomatorTemplate:
                    return AUTOMATOR_TMPL_NAME;
                case FileType.AutomatorPdfTemplate:
                    return AUTOMATOR_PDF_TMPL_NAME; // PDF template file
                case FileType.LibraryFile:
                    return LIBRARY_FILE_NAME;
                case FileType.ComponentFile:
                    return COMPONENT_FILE_NAME;
                case FileType.BinaryAnswerFile:
                    return BINARY_ANSWER_FILE_NAME;
                case FileType.XMLAnswerFile:
                    return XML_ANSWER_FILE_NAME;
                case FileType.TextAnswerFile:
                    return TEXT_ANSWER_FILE_NAME;
                case FileType.AutoInstallFile:
                    return AUTO_INSTALL_FILE_NAME;
                case FileType.AutoAssembleFile:
                    return AUTO_ASSEMBLE_FILE_NAME;
                case FileType.ClauseFile:
                    return CLAUSE_FILE_NAME;
                case FileType.JavaScriptInterviewFile:
                    return JAVASCRIPT_INTERVIEW_FILE_NAME;
                case FileType.VarCollectionFile:
                    return VAR_COLL_FILE_NAME;
                case FileType.WPDocument:
                    return WORDPERFECT_DOC_NAME;
                case FileType.MSWordDocument:
                    // All three Word document kinds share one display name, so this text cannot
                    // tell them apart.
                    return "Microsoft Word Document"; // MS-Word file
                case FileType.MSWordDocumentX:
                    return "Microsoft Word Document"; // MS-Word file
                case FileType.MSWordDocumentM:
                    return "Microsoft Word Document"; // MS-Word file
                case FileType.RichTextDocument:
                    return RTF_DOC_NAME; // Rich-text document
                case FileType.PlainTextDocument:
                    return TEXT_DOC_NAME; // ASCII text file
                case FileType.AutomatorDocument:
                    return AUTOMATOR_DOC_NAME;
                case FileType.AutomatorPdfDocument:
                    return AUTOMATOR_PDF_DOC_NAME; // PDF form document file
                case FileType.PdfDocument:
                    return PDF_DOC_NAME; // PDF document
                case FileType.FillablePdfDocument:
                    return FILLABLE_PDF_DOC_NAME; // PDF document
                case FileType.EnvoyDocument:
                    return ENVOY_DOC_NAME; // Envoy document
                case FileType.PublishSettingsFile:
                    return PUBLISH_SETTINGS_NAME;
                case FileType.PublisherMapFile:
                    return PUBLISHER_MAP_FILE_NAME;
                case FileType.UserMapFile:
                    return USER_MAP_FILE_NAME;
                case FileType.ConfigFile:
                    return CONFIG_FILE_NAME;
                case FileType.HtmlDocument:
                    return HTML_FILE_NAME;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Given a template FileType, this function returns the corresponding
        /// document file type.
        /// </summary>
        /// <param name="tmplFileType">The template FileType</param>
        /// <returns>File type</returns>
        public static FileType GetTemplateDocType(FileType tmplFileType)
        {
            // Both WordPerfect template kinds produce a WordPerfect document, and intake templates
            // produce plain text, the same as text templates.
            switch (tmplFileType)
            {
                case FileType.FirstFileType:
                case FileType.WP6Template:
                    return FileType.WPDocument;
                case FileType.MSWordTemplate:
                    return FileType.MSWordDocument;
                case FileType.MSWordTemplateX:
                    return FileType.MSWordDocumentX;
                case FileType.MSWordTemplateM:
                    // MSWordTemplateM is mapped to MSWordDocumentX, not to MSWordDocumentM.
                    return FileType.MSWordDocumentX;
                case FileType.RichTextTemplate:
                    return FileType.RichTextDocument;
                case FileType.PlainTextTemplate:
                case FileType.IntakeTemplate:
                    return FileType.PlainTextDocument;
                case FileType.AutomatorTemplate:
                    return FileType.AutomatorDocument;
                case FileType.AutomatorPdfTemplate:
                    return FileType.AutomatorPdfDocument;
                // Library, component and all non-template types have no document kind and return
                // UnknownFileType.
                default:
                    return FileType.UnknownFileType;
            }
        }

        /// <summary>
        /// Indicates whether the specified file name is a EvmeDex file
        /// type (as opposed to a WP doc file, for instance).
        /// </summary>
        /// <param name="fileName">File name to check</param>
        /// <returns>True if it's a EvmeDex file type, false if not.</returns>
        public static bool IsEvmeDexFileType(HDFileName fileName)
        {
            // Only template, library, component, answer, auto-install, auto-assemble, clause,
            // publish-settings and map files count. Interview, variable-collection and config
            // files, as well as all documents, return false.
            switch (GetFileType(fileName))
            {
                case FileType.FirstFileType:
                case FileType.WP6Template:
                case FileType.MSWordTemplate:
                case FileType.RichTextTemplate:
                case FileType.PlainTextTemplate:
                case FileType.AutomatorTemplate:
                case FileType.AutomatorPdfTemplate:
                // Because GetFileType reads ".docx" as MSWordTemplateX, any .docx name, including
                // a produced document, is reported as a EvmeDex file.
                case FileType.MSWordTemplateX:
                case FileType.MSWordTemplateM:
                case FileType.IntakeTemplate:
                case FileType.LibraryFile:
                case FileType.ComponentFile:
                case FileType.BinaryAnswerFile:
                case FileType.XMLAnswerFile:
                case FileType.TextAnswerFile:
                case FileType.AutoInstallFile:
                case FileType.AutoAssembleFile:
                case FileType.ClauseFile:
                case FileType.PublishSettingsFile:
                case FileType.PublisherMapFile:
                case FileType.UserMapFile:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts the specified RTF field text to a format that can
        /// be used by document assemblers.  This function converts
        /// "smart quotes" to regular quotes and strips trailing spaces,
        /// among other things.
        /// </summary>
        /// <param name="fieldText">RTF field text to convert.</param>
        /// <param name="formProc">Type of form processing that the text
        /// is to be processed by.</param>
        public static string ConvertFieldText(string fieldText, FormProcType formProc)
        {
            // A null fieldText throws in both branches: at strIn.Length for the listed processors,
            // and at Replace for all others.
            string strOut = string.Empty;
            string strIn = fieldText;

            // Only these five processors get the character pass; every other FormProcType keeps
            // the text as is, but all types still go through the quote replacement and the space
            // trim below.
            if ((formProc == FormProcType.FastWordMerge) || (formProc == FormProcType.Vref2000) ||
                (formProc == FormProcType.Vref2000FormFill) || (formProc == FormProcType.Docugraphics) ||
                (formProc == FormProcType.Platform))
            {
                // Some processors use certain characters differently
                // than Word does.  We need to convert those chars to
                // be the way those processors expect them to be.

                char c;
                int cnt;
                int loop;

                cnt = strIn.Length;
                for (loop = 0; loop < cnt; loop++)
                {
                    // Get the next character
                    c = strIn[loop];

                    // Each 0x84 character becomes an ASCII '-', and each 0x80 character is
                    // dropped, so the output can be shorter than the input. For example,
                    // "A\x84B\x80C" becomes "A-BC".
                    if (c == '\x84')
                    {
                        // non-breaking hyphen
                        strOut += "-";
                    }
                    else if (c != '\x80')
                    {
                        // Characters are appended one at a time, so this builds a new string for
                        // every character kept. Cost grows with the square of the field length.
                        strOut += c.ToString();
                    }
                }
            }
            else
            {
                // Whatever's in there, just leave it
                strOut = strIn;
            }

            // Convert the "ugly" quotes in this string to normal quotes
            strOut = strOut.Replace('\u201C', '"');
            // Only the double curly quotes (U+201C and U+201D) are replaced. Single curly quotes
            // and other typographic marks pass through unchanged.
            strOut = strOut.Replace('\u201D', '"');

            // Trim trailing spaces
            strOut = strOut.Trim(new[] { ' ' });

            // Only space characters are trimmed, and from both ends, not just the trailing end.
            // Tabs and line breaks survive. For example, "  Name \t " becomes "Name \t".
            return strOut;
        }

        /// <summary>
        /// Splits an interview file field into variable name and format components.
        /// </summary>
        /// <param name="fieldText">The field text to split.</param>
        /// <param name="varName">The returned variable name.</param>
        /// <param name="format">The returned format string.</param>
        public static void SplitField(string fieldText, out string varName, out string format)
        {
            // Assume no format string
            varName = fieldText;
            // fieldText must not be null, because IndexOf is called on it directly.
            format = string.Empty;

            // Extract the format string from the string
            int index = fieldText.IndexOf(':');
            // Only the first ':' splits the field. Everything after it, including any further
            // colons, becomes the format. For example, "Var:a:b" gives varName "Var" and format
            // "a:b".
            if (index >= 0)
            {
                varName = varName.Substring(0, index);
                // When the colon is the last character, the length works out to zero and format is
                // empty, not null.
                format = fieldText.Substring(index + 1, fieldText.Length - index - 1);
            }

            // Extract the format indices and switches from the string
            index = varName.IndexOf('[');
            // The '[' and '(' cuts run after the colon split, so they only look at the part before
            // the colon. A '[' or '(' inside the format is kept.
            if (index >= 0)
            {
                varName = varName.Substring(0, index);
            }
            // The '(' search runs on the already shortened name, so whichever of '[' or '(' comes
            // first decides the cut. For example, "Var(1)[2]:F" gives "Var".
            index = varName.IndexOf('(');
            if (index >= 0)
            {
                varName = varName.Substring(0, index);
            }
        }

        /// <summary>
        /// Converts the specified Unit to its string name.
        /// </summary>
        /// <param name="u">The Unit value to convert.</param>
        /// <returns>The string name of the Unit.</returns>
        public static string UnitToStr(Unit u)
        {
            // The two switches must list the same Unit members. A value added to the enum but not
            // to both switches throws at run time.
            switch (u)
            {
                case Unit.Inch: return "inch";
                case Unit.Pt: return "pt";
                case Unit.Cm: return "cm";
                case Unit.Mil: return "mil";
                case Unit.Pica: return "pica";
                case Unit.Mm: return "mm";
                // PtBare gives an empty name, so callers cannot tell it apart from a missing value
                // by the string alone.
                case Unit.PtBare: return "";
                // An undefined Unit value, for example one cast from an out-of-range integer,
                // throws instead of returning a default.
                default: throw new Exception("unknown unit");
            }
        }

        /// <summary>
        /// Converts the specified Unit to the corresponding display suffix.
        /// </summary>
        /// <param name="u">The Unit value to convert.</param>
        /// <returns>The suffix to use when the Unit value is displayed.</returns>
        public static string UnitToSuffixStr(Unit u)
        {
            switch (u)
            {
                // Inches use a bare double quote as the suffix, with no leading space. Every other
                // named unit gets a leading space. For example, 2 inches shows as 2" and 12 points
                // as 12 pt.
                case Unit.Inch: return "\"";
                case Unit.Pt: return " pt";
                case Unit.Cm: return " cm";
                case Unit.Mil: return " mil";
                // The pica suffix is " pi", which differs from the "pica" name that UnitToStr
                // returns.
                case Unit.Pica: return " pi";
                case Unit.Mm: return " mm";
                case Unit.PtBare: return "";
                default: throw new Exception("unknown unit");
            }
        }
    }
}
