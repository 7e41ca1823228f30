using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Converts or saves plain text, choosing the output encoding or wrapping the text in HTML.
    /// </summary>
    public class PlainTextHelper
    {
        private static bool IsHtml(EvmeDex.Platform.Utility.TCharVFile f)
        {
            // Rewinds the file and reads its first line; only that line decides the result, and
            // the read position is left after it.
            f.Reset();
            string line;
            f.ReadLine(out line);
            return line.StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase) || 
                   line.StartsWith("<html", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsXml(EvmeDex.Platform.Utility.TCharVFile f)
        {
            f.Reset();
            string line;
            f.ReadLine(out line);
            return line.StartsWith("<?xml ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any encoding other than the three recognised instances, including null, is reported as
        /// UTF8.
        /// </summary>
        private static TextFileEncoding GetTextFileEncoding(System.Text.Encoding encoding)
        {
            // Compares by reference, so only the exact encoding objects exposed by TCharVFile
            // match.
            if (encoding == TCharVFile.ANSI)
                return TextFileEncoding.TFE_ANSI;
            if (encoding == TCharVFile.UTF16)
                return TextFileEncoding.TFE_UTF16;
            if (encoding == TCharVFile.UTF16BE)
                return TextFileEncoding.TFE_UTF16BE;
            return TextFileEncoding.TFE_UTF8;
        }

        /// <summary>
        /// Returns false with errMsg set when the name is empty, the loaded file carries an error
        /// code, or writing fails.
        /// </summary>
        internal static bool SaveTextAs(EvmeDex.Platform.Utility.TCharVFile f, System.Text.Encoding origEncoding,
                                        string szFilename, EvmeDex.Platform.Utility.FileType fileType, 
                                        string optionsJSON, out string errMsg)
        {
            HDConvOpt convOptions = null;
            bool savedToOrigFormat = false;
            System.Text.Encoding textEncoding = origEncoding;
            TextFileEncoding textEncodingEnum = TextFileEncoding.TFE_UTF8;
            bool toBOM = true;

            if (String.IsNullOrEmpty(szFilename))
            {
                errMsg = "empty file name";
                return false;
            }

            // Check the file that was loaded to de sure it initialized properly.
            string text;
            if (f.LastResult != 0)
            {
                TextDef.GetTextResMsg(out text, f.LastResult);
                errMsg = "Writing file '" + szFilename + "' failed: " + text;
                return false;
            }

            // Determine file type for the destination file if not provided.
            if (fileType == FileType.UnknownFileType)
                fileType = Util.GetFileType(szFilename);
            if (fileType == FileType.UnknownFileType)
                fileType = EvmeDex.Platform.Utility.FileType.PlainTextDocument;

            // Get output port options.
            if (!HDConvOpt.IsDefault(optionsJSON))
            {
                convOptions = HDConvOpt.FromJSON(optionsJSON);
            }
            else
            {
                convOptions = new HDConvOpt();
            }

            // If we were called to save to an HTML/XML file type and the file isn't one, wrap it in HTML.
            if (Util.IsHtmlFileType(fileType) && !IsHtml(f) && !IsXml(f))
            {
                string convErrMsg;
                savedToOrigFormat = HDConvOpt.SaveTextAsHtml(szFilename, f.ToString(), GetTextFileEncoding(origEncoding), convOptions, out convErrMsg);
                if (!savedToOrigFormat)
                {
                    errMsg = "Writing file '" + szFilename + "' failed: " + convErrMsg;
                }
                else
                {
                    errMsg = String.Empty;
                }
                return savedToOrigFormat;
            }

            // A recognised encoding string in the options sets both the encoding and the BOM flag
            // from the options.
            if (Util.StrToTextFileEncoding(ref textEncodingEnum, ref toBOM, convOptions._encoding))
            {
                // Output port encoding setting overrides the doc's original encoding.
                textEncoding = Util.GetEncoding(textEncodingEnum, toBOM);
            }
            else
            {
                // Use the original text encoding of the doc being converted, always with the BOM.
                textEncoding = origEncoding;
                toBOM = true; // Always save with BOM when using the doc's original input encoding.
            }

            // Text with characters outside ANSI is switched to UTF8 with a BOM so those characters
            // are not lost.
            if (textEncoding == TCharVFile.ANSI && !Util.IsAnsiOnly(f.ToString()))
            {
                textEncoding = TCharVFile.UTF8;
                toBOM = true;
            }

            // The outcome is read from LastResult rather than from the call itself.
            f.SaveText(szFilename, true, textEncoding, toBOM);

            if (f.LastResult != 0)
            {
                TextDef.GetTextResMsg(out text, f.LastResult);
                errMsg = "Writing file '" + szFilename + "' failed: " + text;
                savedToOrigFormat = false;
            }
            else
            {
                errMsg = String.Empty;
                savedToOrigFormat = true;
            }

            return savedToOrigFormat;
        }

        /// <summary>
        /// Converts a text file from the text source to the text format specified by outputType.
        /// </summary>
        /// <param name="source">The path to the source file.</param>
        /// <param name="outFile">The path to the destination file</param>
        /// <param name="outputType">The EvmeDex file type indicator for the desired 
        /// EvmeDex text file format to serialize to.</param>
        /// <param name="optionsJSON">A JSON containing the text format export options as specified in the Text Format
        /// "Save As" dialog.</param>
        /// <param name="errMsg">Returns an error message on failure.</param>
        /// <returns>True on success.</returns>
        public static bool ConvertTxtFile(string source, string outFile, EvmeDex.Platform.Utility.FileType outputType, 
            string optionsJSON, out string errMsg)
        {
            TCharVFile f = new TCharVFile();
            System.Text.Encoding origEncoding;

            f.LoadText(source, out origEncoding, System.IO.FileShare.Read);
            if (f.LastResult != 0)
            {
                string text;
                TextDef.GetTextResMsg(out text, f.LastResult);
                errMsg = "Reading file '" + source + "' failed: " + text;
                return false;
            }
            return SaveTextAs(f, origEncoding, outFile, outputType, optionsJSON, out errMsg);
        }

        /// <summary>
        /// Converts a text file from a stream containing a text file to the text format specified by outputType.
        /// </summary>
        /// <param name="source">A stream containing a Text file.</param>
        /// <param name="outFile">The path to the destination file</param>
        /// <param name="outputType">The EvmeDex file type indicator for the desired 
        /// EvmeDex text file format to serialize to.</param>
        /// <param name="optionsJSON">A JSON containing the text format export options as specified in the Text Format
        /// "Save As" dialog.</param>
        /// <param name="errMsg">Returns an error message on failure.</param>
        /// <returns>True on success.</returns>
        public static bool ConvertTxtFile(System.IO.Stream source, string outFile, EvmeDex.Platform.Utility.FileType outputType, 
            string optionsJSON, out string errMsg)
        {
            var result = TCharVFile.LoadFromStream(source);
            TCharVFile f = result.Item1;
            System.Text.Encoding origEncoding = result.Item2;

            if (f.LastResult != 0)
            {
                string text;
                TextDef.GetTextResMsg(out text, f.LastResult);
                // Concatenating the stream puts its type name in the message, not a file path.
                errMsg = "Reading file '" + source + "' failed: " + text;
                return false;
            }
            return SaveTextAs(f, origEncoding, outFile, outputType, optionsJSON, out errMsg);
        }
   }
}
