/*
 * Converts a document stream into a file with the Aspose.Words library. The internal ConvertFile
 * checks its arguments, and the private overload picks a handler from the input type and an output
 * type from the output path. Each handler loads the stream, applies fonts, metadata, encoding,
 * field updates and PDF security from options built by ToHDConvOpt, then saves. HTML output passes
 * through A11yHtmlPostProcessor before it reaches disk. The four Aspose save methods and
 * UpdateTOCAndFields each log their elapsed time and wrap library errors in
 * ConversionFailedException.
 */
using System;
using System.Diagnostics;
using System.IO;
using Aspose.Words;
using Aspose.Words.Fonts;
using Aspose.Words.Saving;
using EvmeDex.Core.Exceptions;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using PdfPermissions = EvmeDex.Platform.Utility.PdfPermissions;

namespace EvmeDex.Core.PostProcessor
{
    public class InProcessConverter
    {
        /// <summary>
        /// Runs once, before the first use of the class. A licence failure is only logged and
        /// swallowed. An exception escaping a static constructor would make every later use of this
        /// type throw TypeInitializationException.
        /// </summary>
        static InProcessConverter()
        {
            try
            {
                Aspose.Words.License license = new Aspose.Words.License();
                license.SetLicense("Aspose.Words.lic");
            }
            catch (Exception e)
            {
                Logger.Log.Exception(e);
            }
        }

        /// <summary>
        /// Checks run in a fixed order, so the first bad argument decides which exception the
        /// caller sees. The encoding string is not checked here but in the overload, and only for
        /// some output types.
        /// </summary>
        internal static void ConvertFile(Stream inputFile, FileType inputFileType, string outputFilePath, FileConversionOptionsDTO conversionOptions)
        {
            if (inputFile == null) { throw new ArgumentNullException(nameof(inputFile)); }
            if (outputFilePath == null) { throw new ArgumentNullException(nameof(outputFilePath)); }
            // Null was rejected above, so reaching this point means empty or whitespace-only text,
            // which gets ArgumentException instead of ArgumentNullException.
            if (string.IsNullOrWhiteSpace(outputFilePath))
            {
                throw new ArgumentException("The output file path cannot be white space.", nameof(outputFilePath));
            }
            if (!Util.IsValidFilePath(outputFilePath))
            {
                throw new ArgumentException(@"The output file path '" + outputFilePath + @"' is not a valid file path.", nameof(outputFilePath));
            }
            if (conversionOptions == null) { throw new ArgumentNullException(nameof(conversionOptions)); }

            var compress = false;

            // This entry point always passes false for compress.
            ConvertFile(inputFile, inputFileType, outputFilePath, conversionOptions, compress);
        }

        /// <param name="compress">This parameter allows you to indicate whether the conversion is for creating a compressed document file (.dcx).</param>
        private static void ConvertFile(Stream inputFile, FileType inputFileType, string outputFilePath, FileConversionOptionsDTO conversionOptions,
            bool compress)
        {
            // The output type comes from the destination path, not from a parameter, so the path
            // alone decides whether PDF, HTML, text, RTF, DOCX or a DCX variant is produced.
            var fileType = Util.GetFileType(outputFilePath);

            if (Util.IsRtfFileType(inputFileType))
            {
                // Only HTML and plain-text outputs take a text encoding. PDF output skips the
                // check even if the encoding string is invalid.
                if (fileType == FileType.HtmlDocument || fileType == FileType.PlainTextDocument)
                {
                    ThrowIfIsInvalidEncodingString(conversionOptions.Encoding);
                }
                ConvertRtfFile(inputFile, outputFilePath, ToHDConvOpt(conversionOptions), fileType, compress, conversionOptions.UpdateFields);
            }
            else if (Util.IsDocxFileType(inputFileType))
            {
                if (fileType == FileType.HtmlDocument || fileType == FileType.PlainTextDocument)
                {
                    ThrowIfIsInvalidEncodingString(conversionOptions.Encoding);
                }
                ConvertDocxFile(inputFile, outputFilePath, ToHDConvOpt(conversionOptions), fileType, compress, conversionOptions.UpdateFields);
            }
            else if (Util.IsTxtFileType(inputFileType))
            {
                if (fileType == FileType.HtmlDocument || fileType == FileType.PlainTextDocument)
                {
                    ThrowIfIsInvalidEncodingString(conversionOptions.Encoding);
                }
                ConvertTxtFile(inputFile, outputFilePath, ToHDConvOpt(conversionOptions), fileType, compress, conversionOptions.UpdateFields);
            }
            else if (Util.IsHtmlFileType(inputFileType))
            {
                // HTML input skips encoding validation; its handler writes only RTF, DOCX or DCX
                // variants.
                ConvertHtmlFile(inputFile, outputFilePath, ToHDConvOpt(conversionOptions), fileType, compress);
            }
            else
            {
                throw new UnsupportedConversionException(@"A conversion input type of " + Util.GetFileTypeName(inputFileType) +
                                                         " is not supported.");
            }
        }

        /// <summary>
        /// RTF and DOCX inputs are routed the same way, because loading goes through
        /// Document(source) without the input type. Any other output type, DOCX included, is
        /// rejected.
        /// </summary>
        private static void ConvertRtfFile(Stream source, string outFile, HDConvOpt convOpt, FileType outputType, bool compress, bool updateTOC)
        {
            switch (outputType)
            {
                case FileType.PdfDocument:
                    ConvertToPdf(source, outFile, convOpt, updateTOC);
                    break;
                case FileType.HtmlDocument:
                    ConvertToHtml(source, outFile, convOpt, updateTOC);
                    break;
                case FileType.PlainTextDocument:
                    ConvertToText(source, outFile, convOpt, updateTOC);
                    break;
                default:
                    throw new UnsupportedConversionException(@"A conversion output type of " + Util.GetFileTypeName(outputType) +
                                                             " is not supported.");
            }
        }

        private static void ConvertDocxFile(Stream source, string outFile, HDConvOpt convOpt, FileType outputType, bool compress, bool updateTOC)
        {
            switch (outputType)
            {
                case FileType.PdfDocument:
                    ConvertToPdf(source, outFile, convOpt, updateTOC);
                    break;
                case FileType.HtmlDocument:
                    ConvertToHtml(source, outFile, convOpt, updateTOC);
                    break;
                case FileType.PlainTextDocument:
                    ConvertToText(source, outFile, convOpt, updateTOC);
                    break;
                default:
                    throw new UnsupportedConversionException(@"A conversion output type of " + Util.GetFileTypeName(outputType) +
                                                             " is not supported.");
            }
        }

        /// <summary>
        /// Text input never reaches Aspose. PlainTextHelper does the work with the options
        /// serialized through ToJSON, and its out message becomes the ConversionFailedException
        /// text when it returns false.
        /// </summary>
        private static void ConvertTxtFile(Stream source, string outFile, HDConvOpt convOpt, FileType outputType, bool compress, bool updateTOC)
        {
            if (outputType == FileType.PlainTextDocument || outputType == FileType.HtmlDocument)
            {
                String errMsg;
                if (!PlainTextHelper.ConvertTxtFile(source, outFile, outputType, convOpt.ToJSON(), out errMsg))
                {
                    throw new ConversionFailedException(errMsg);
                }
            }
            else
            {
                throw new UnsupportedConversionException(@"A conversion output type of " + Util.GetFileTypeName(outputType) +
                                                         " is not supported.");
            }
        }

        /// <summary>
        /// DOCX and every compressed-document type are saved as DOCX, while RTF output is saved as RTF.
        /// </summary>
        private static void ConvertHtmlFile(Stream source, string outFile, HDConvOpt convOpt, FileType outputType, bool compress)
        {
            switch (outputType)
            {
                case FileType.RichTextDocument:
                case FileType.MSWordDocumentX:
                    // createDocx is true only for MSWordDocumentX, so RichTextDocument falls
                    // through to RtfSaveOptions.
                    ConvertHtmlToRtfDocx(source, outFile, outputType == FileType.MSWordDocumentX);
                    break;

                case FileType.DCX:
                case FileType.ZIPPEDDCX:
                case FileType.CustomDCX:
                case FileType.ZippedCustomDCX:
                    ConvertHtmlToRtfDocx(source, outFile, true);
                    break;

                default:
                    throw new UnsupportedConversionException(@"A conversion output type of " + Util.GetFileTypeName(outputType) +
                                                             " is not supported.");
            }
        }

        /// <summary>
        /// Opens the saved file by name, refreshes fields and layout, and writes the result back
        /// over the same path. A failure can leave the file unchanged but still raises
        /// ConversionFailedException.
        /// </summary>
        internal static void UpdateTOCAndFields(string fileName)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var worddoc = new Document(fileName);

                // Fonts are searched in the system fonts folder and the web-root Fonts folder,
                // non-recursively, only when the latter exists. Otherwise the library's default
                // font lookup stays in effect.
                if ( Directory.Exists(@"C:\inetpub\wwwroot\Fonts") )
                {
                    worddoc.FontSettings = new FontSettings();
                    worddoc.FontSettings.SetFontsFolders(new [] {@"C:\Windows\Fonts",  @"C:\inetpub\wwwroot\Fonts"}, false );
                }

                // Fields are updated before the page layout so the layout is built from the
                // refreshed field results, such as TOC entries and page numbers.
                worddoc.UpdateFields();
                worddoc.UpdatePageLayout();
                worddoc.Save(fileName);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                throw new ConversionFailedException(@"Updating document fields and layout failed. See log file for details.", ex);
            }

            finally
            {
                stopwatch.Stop();
                Logger.Log.Verbose(SubSystem.Converter, @"UpdateTOC for {Document} took {ElapsedMilliSeconds} ms", fileName, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        /// <summary>
        /// Loads the source, stamps metadata, then sets compression, bookmarks, font embedding,
        /// compliance, encryption and field updating on PdfSaveOptions before saving. Steps that
        /// set the same property later override earlier ones.
        /// </summary>
        private static void ConvertToPdf(Stream source, string destination, HDConvOpt convOpt, bool updateTOC)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var worddoc = new Document(source);

                if ( Directory.Exists(@"C:\inetpub\wwwroot\Fonts") )
                {
                    worddoc.FontSettings = new FontSettings();
                    worddoc.FontSettings.SetFontsFolders(new [] {@"C:\Windows\Fonts",  @"C:\inetpub\wwwroot\Fonts"}, false );
                }

                var pdfSaveOptions = new PdfSaveOptions();

                // Each property is overwritten only when the options carry that key; Application
                // is the one key with a fixed fallback name.
                if ( convOpt.HasMetadataValue("Title") )
                    worddoc.BuiltInDocumentProperties.Title = convOpt.GetMetadataValue("Title");
                if ( convOpt.HasMetadataValue("Author") )
                    worddoc.BuiltInDocumentProperties.Author = convOpt.GetMetadataValue("Author");
                if ( convOpt.HasMetadataValue("Subject") )
                    worddoc.BuiltInDocumentProperties.Subject = convOpt.GetMetadataValue("Subject");
                if ( convOpt.HasMetadataValue("Keywords") )
                    worddoc.BuiltInDocumentProperties.Keywords = convOpt.GetMetadataValue("Keywords");
                if ( convOpt.HasMetadataValue("Company") )
                    worddoc.BuiltInDocumentProperties.Company = convOpt.GetMetadataValue("Company");
                if ( convOpt.HasMetadataValue("Comments") )
                    worddoc.BuiltInDocumentProperties.Comments = convOpt.GetMetadataValue("Comments");
                if ( convOpt.HasMetadataValue("Application") )
                    worddoc.BuiltInDocumentProperties.NameOfApplication = convOpt.GetMetadataValue("Application");
                else
                    worddoc.BuiltInDocumentProperties.NameOfApplication = "EvmeDex Advanced";

                // Headings of levels 1 through 9 become PDF bookmarks, with only the first level
                // shown expanded.
                pdfSaveOptions.TextCompression = PdfTextCompression.Flate;
                pdfSaveOptions.OutlineOptions.HeadingsOutlineLevels = 9;
                pdfSaveOptions.OutlineOptions.ExpandedOutlineLevels = 1;

                // Set font embedding
                if (convOpt._embedFonts)
                    pdfSaveOptions.FontEmbeddingMode = PdfFontEmbeddingMode.EmbedAll;
                else
                    pdfSaveOptions.FontEmbeddingMode = PdfFontEmbeddingMode.EmbedNonstandard;

                // Optionally apply standards compliance
                if ( convOpt._pdfA )
                {
                    pdfSaveOptions.Compliance = PdfCompliance.PdfA1b;
                    // PDF/A-1b requires all fonts be embedded
                    pdfSaveOptions.FontEmbeddingMode = PdfFontEmbeddingMode.EmbedAll;
                }
                // This check runs after the PDF/A check, so when both flags are set Compliance
                // ends as PdfA1a, not PdfA1b.
                if ( convOpt._taggedPdf )
                {
                    pdfSaveOptions.Compliance = PdfCompliance.PdfA1a;
                    // Tagged physical document still needs the fonts embedded
                    pdfSaveOptions.FontEmbeddingMode = PdfFontEmbeddingMode.EmbedAll;
                }

                // Optionally set document encryption
                if ((convOpt._userPassword != null && convOpt._userPassword.Length > 0) ||
                     (convOpt._ownerPassword != null && convOpt._ownerPassword.Length > 0))
                {
                    pdfSaveOptions.EncryptionDetails =
                        new PdfEncryptionDetails(convOpt._userPassword, convOpt._ownerPassword);

                    // The platform enum goes back through int from ToHDConvOpt. None and All are
                    // compared as exact values, so any other combination takes the bitwise branch.
                    var permissions = (PdfPermissions)convOpt._permissions;
                    
                    if (permissions == PdfPermissions.None)
                    {
                        pdfSaveOptions.EncryptionDetails.Permissions = 
                            Aspose.Words.Saving.PdfPermissions.DisallowAll;
                    }
                    else if (permissions == PdfPermissions.All)
                    {
                        pdfSaveOptions.EncryptionDetails.Permissions =
                            Aspose.Words.Saving.PdfPermissions.AllowAll;

                    }
                    else
                    {
                        // Copy maps to ContentCopy, and Mod maps to ModifyContents plus
                        // ModifyAnnotations. A change to this mapping changes
                        // what every encrypted PDF allows.
                        if ((permissions & PdfPermissions.Copy) == PdfPermissions.Copy)
                            pdfSaveOptions.EncryptionDetails.Permissions |= 
                            Aspose.Words.Saving.PdfPermissions.ContentCopy;

                        if ((permissions & PdfPermissions.Mod) == PdfPermissions.Mod)
                            pdfSaveOptions.EncryptionDetails.Permissions |= 
                            Aspose.Words.Saving.PdfPermissions.ModifyContents | Aspose.Words.Saving.PdfPermissions.ModifyAnnotations;

                        if ((permissions & PdfPermissions.Print) == PdfPermissions.Print)
                            pdfSaveOptions.EncryptionDetails.Permissions |= 
                            Aspose.Words.Saving.PdfPermissions.Printing;
                    }
                }

                // Determine if TOC and headers and footers should be updated
                if (updateTOC)
                {
                    worddoc.UpdateFields();
                    worddoc.UpdatePageLayout();
                    pdfSaveOptions.UpdateFields = true;
                }
                else
                {
                    pdfSaveOptions.UpdateFields = false;
                }
                
                worddoc.Save(destination, pdfSaveOptions);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                throw new ConversionFailedException(@"Conversion to Pdf failed. See log file for details.", ex);
            }

            finally
            {
                stopwatch.Stop();
                Logger.Log.Verbose(SubSystem.Converter, @"ConvertRtfToPdf for {Document} took {ElapsedMilliSeconds} ms", source, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        /// <summary>
        /// Loads the source and writes plain text in the encoding named by the options, refreshing
        /// fields first when asked.
        /// </summary>
        private static void ConvertToText(Stream source, string destination, HDConvOpt convOpt, bool updateTOC)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var worddoc = new Document(source);

                if ( Directory.Exists(@"C:\inetpub\wwwroot\Fonts") )
                {
                    worddoc.FontSettings = new FontSettings();
                    worddoc.FontSettings.SetFontsFolders(new [] {@"C:\Windows\Fonts",  @"C:\inetpub\wwwroot\Fonts"}, false );
                }

                var txtSaveOptions = new TxtSaveOptions();

                bool encodingHasBOM = false;
                // These defaults are passed by ref, so Util.StrToTextFileEncoding may replace
                // them. Any values it leaves stand for UTF-8 without a byte order mark.
                TextFileEncoding encodingType = TextFileEncoding.TFE_UTF8;

                Util.StrToTextFileEncoding(ref encodingType, ref encodingHasBOM, convOpt._encoding);

                if (encodingType == TextFileEncoding.TFE_UTF8)
                    txtSaveOptions.Encoding = new System.Text.UTF8Encoding(encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_UTF16)
                    txtSaveOptions.Encoding = new System.Text.UnicodeEncoding(false, encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_UTF16BE)
                    txtSaveOptions.Encoding = new System.Text.UnicodeEncoding(true, encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_ANSI)
                    txtSaveOptions.Encoding = System.Text.Encoding.GetEncoding(1252);

                // Determine if TOC and headers and footers should be updated
                if (updateTOC)
                {
                    worddoc.UpdateFields();
                    worddoc.UpdatePageLayout();
                    txtSaveOptions.UpdateFields = true;
                }
                else
                {
                    txtSaveOptions.UpdateFields = false;
                }

                worddoc.Save(destination, txtSaveOptions);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                throw new ConversionFailedException(@"Conversion to text failed. See log file for details.", ex);
            }

            finally
            {
                stopwatch.Stop();
                Logger.Log.Verbose(SubSystem.Converter, @"ConvertRtfToText for {Document} took {ElapsedMilliSeconds} ms", source, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        /// <summary>
        /// Builds fixed-layout HTML, sets metadata and encoding as the PDF and text paths do, and
        /// holds the output in memory so the post-processor can edit it before one write to disk.
        /// </summary>
        private static void ConvertToHtml(Stream source, string destination, HDConvOpt convOpt, bool updateTOC)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var worddoc = new Document(source);

                if ( Directory.Exists(@"C:\inetpub\wwwroot\Fonts") )
                {
                    worddoc.FontSettings = new FontSettings();
                    worddoc.FontSettings.SetFontsFolders(new [] {@"C:\Windows\Fonts",  @"C:\inetpub\wwwroot\Fonts"}, false );
                }

                // Embedding CSS, fonts, images and SVG puts them inside the single HTML output
                // instead of separate resource files, which suits one destination path.
                var htmlSaveOptions = new HtmlFixedSaveOptions
                {
                    ExportEmbeddedCss = true,
                    ExportEmbeddedFonts = true,
                    ExportEmbeddedImages = true,
                    ExportEmbeddedSvg = true
                };

                if ( convOpt.HasMetadataValue("Title") )
                    worddoc.BuiltInDocumentProperties.Title = convOpt.GetMetadataValue("Title");
                if ( convOpt.HasMetadataValue("Author") )
                    worddoc.BuiltInDocumentProperties.Author = convOpt.GetMetadataValue("Author");
                if ( convOpt.HasMetadataValue("Subject") )
                    worddoc.BuiltInDocumentProperties.Subject = convOpt.GetMetadataValue("Subject");
                if ( convOpt.HasMetadataValue("Keywords") )
                    worddoc.BuiltInDocumentProperties.Keywords = convOpt.GetMetadataValue("Keywords");
                if ( convOpt.HasMetadataValue("Company") )
                    worddoc.BuiltInDocumentProperties.Company = convOpt.GetMetadataValue("Company");
                if ( convOpt.HasMetadataValue("Comments") )
                    worddoc.BuiltInDocumentProperties.Comments = convOpt.GetMetadataValue("Comments");
                if ( convOpt.HasMetadataValue("Application") )
                    worddoc.BuiltInDocumentProperties.NameOfApplication = convOpt.GetMetadataValue("Application");
                else
                    worddoc.BuiltInDocumentProperties.NameOfApplication = "EvmeDex Advanced";

                bool encodingHasBOM = false;
                TextFileEncoding encodingType = TextFileEncoding.TFE_UTF8;

                Util.StrToTextFileEncoding(ref encodingType, ref encodingHasBOM, convOpt._encoding);

                if (encodingType == TextFileEncoding.TFE_UTF8)
                    htmlSaveOptions.Encoding = new System.Text.UTF8Encoding(encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_UTF16)
                    htmlSaveOptions.Encoding = new System.Text.UnicodeEncoding(false, encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_UTF16BE)
                    htmlSaveOptions.Encoding = new System.Text.UnicodeEncoding(true, encodingHasBOM);
                else if (encodingType == TextFileEncoding.TFE_ANSI)
                    htmlSaveOptions.Encoding = System.Text.Encoding.GetEncoding(1252);

                // Determine if TOC and headers and footers should be updated
                if (updateTOC)
                {
                    worddoc.UpdateFields();
                    worddoc.UpdatePageLayout();
                    htmlSaveOptions.UpdateFields = true;
                }
                else
                {
                    htmlSaveOptions.UpdateFields = false;
                }

                // The save leaves processStream at its end. PostProcessHtml rewinds it itself and
                // returns a new stream at position zero, ready for CopyTo.
                using (var processStream = new MemoryStream())
                {
                    worddoc.Save(processStream, htmlSaveOptions);

                    using (var updatedStream = A11yHtmlPostProcessor.PostProcessHtml(processStream))
                    {
                        // FileMode.Create truncates an existing destination, so a shorter result
                        // leaves no stale tail. Post-processor failures are caught below and
                        // rethrown as ConversionFailedException.
                        using (var fileStream = File.Open(destination, FileMode.Create))
                        {
                            updatedStream.CopyTo(fileStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                throw new ConversionFailedException(@"Conversion to html failed. See log file for details.", ex);
            }

            finally
            {
                stopwatch.Stop();
                Logger.Log.Verbose(SubSystem.Converter, @"ConvertRtfDocxToHtml for {Document} took {ElapsedMilliSeconds} ms", source, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        /// <summary>
        /// Loads the HTML stream and saves it as OOXML when createDocx is true, otherwise as RTF.
        /// The destination path does not choose the format.
        /// </summary>
        private static void ConvertHtmlToRtfDocx(Stream source, string destination, bool createDocx)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                var htmldoc = new Document(source);

                SaveOptions oSaveOptions;
                if (createDocx)
                    oSaveOptions = new OoxmlSaveOptions();
                else
                    oSaveOptions = new RtfSaveOptions();

                htmldoc.Save(destination, oSaveOptions);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                throw new ConversionFailedException(@"Conversion from html failed. See log file for details.", ex);
            }

            finally
            {
                stopwatch.Stop();
                Logger.Log.Verbose(SubSystem.Converter, @"ConvertHtmlToRtfDocx for {Document} took {ElapsedMilliSeconds} ms", source, stopwatch.ElapsedTicks / (double)Stopwatch.Frequency * 1000);
            }
        }

        /// <summary>
        /// Copies the transfer object into the options object the converters read. On null input it
        /// returns options with nothing set.
        /// </summary>
        private static HDConvOpt ToHDConvOpt(FileConversionOptionsDTO fileConversionOptions)
        {
            var convOpt = new HDConvOpt();

            if ( fileConversionOptions != null )
            {
                PdfOutputFlags outputFlags = fileConversionOptions.PdfOutputFlags;
                PdfPermissions permissions = fileConversionOptions.PdfPermissions;

                // Each flag is tested on its own bit: EmbedFonts plus TaggedPdf sets _embedFonts
                // and _taggedPdf and leaves _pdfA, _keepFillable and _truncateFields false.
                convOpt._embedFonts = (outputFlags & PdfOutputFlags.EmbedFonts) != 0;
                convOpt._pdfA = (outputFlags & PdfOutputFlags.PdfA) != 0;
                convOpt._taggedPdf = (outputFlags & PdfOutputFlags.TaggedPdf) != 0;
                convOpt._keepFillable = (outputFlags & PdfOutputFlags.KeepFillablePdf) != 0;
                convOpt._truncateFields = (outputFlags & PdfOutputFlags.TruncateFields) != 0;

                // Stored as an int and cast back to PdfPermissions in ConvertToPdf, so the two
                // must stay the same enum.
                convOpt._permissions = (int)permissions;

                convOpt._userPassword = fileConversionOptions.UserPassword;
                convOpt._ownerPassword = fileConversionOptions.OwnerPassword;

                convOpt._encoding = fileConversionOptions.Encoding;

                // Entries are stored by name for HasMetadataValue and GetMetadataValue; the PDF
                // and HTML paths read only Title, Author, Subject, Keywords, Company, Comments and
                // Application.
                foreach (MetadataValue metadataValue in fileConversionOptions.MetadataValues)
                {
                    convOpt.SetMetadataValue(metadataValue.Name, metadataValue.Value);
                }
            }

            return convOpt;
        }

        /// <summary>
        /// Turns a false result from Util.IsValidEncodingString into InvalidEncodingException,
        /// carrying the message it returned. This runs before any document is loaded.
        /// </summary>
        private static void ThrowIfIsInvalidEncodingString(string s)
        {
            string errorMessage;
            if (!Util.IsValidEncodingString(s, out errorMessage))
            {
                throw new InvalidEncodingException(errorMessage);
            }
        }
    }
}
