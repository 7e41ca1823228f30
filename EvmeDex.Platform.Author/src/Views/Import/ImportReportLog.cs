/*
 * Collects per-file conversion reports and writes them into one HTML page. Each report, keyed by
 * file name, owns ordered named sections, and each section holds typed entries. WriteReportFile
 * writes the head with a charset and an embedded stylesheet. It then writes two tables of
 * contents, non-auxiliary reports first and auxiliary ones second, each under an h1 whose id is
 * its class name. After that it renders every report. Each report's h1 carries an id built by
 * MakeId from its sequence number, which the contents links target, and each report ends with a
 * link back to its group's heading.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using EvmeDex.Platform.Utility;
using System.Reflection;
using System.Web.UI;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvmeDex.Platform.Author.LocalResources;

namespace EvmeDex.Platform.Author.Views.Import
{
    public class ImportReportLog
    {
        private const string StylesheetResourceName = "EvmeDex.Platform.Author.ImportReportLog.css";

        /// <summary>
        /// Keys use the default string comparer, so names differing only in letter case get
        /// separate reports.
        /// </summary>
        private Dictionary<string, ConversionReport> _conversionReports = new Dictionary<string, ConversionReport>();

        public ImportReportLog()
        {
        }

        /// <summary>
        /// Returns the existing report for a name, or creates one; null or empty names throw
        /// ArgumentNullException.
        /// </summary>
        public IConversionReport GetOrAddConversionReport(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            ConversionReport conversionReport;
            if (!_conversionReports.TryGetValue(fileName, out conversionReport))
            {
                conversionReport = new ConversionReport(fileName);
                // The count before the add becomes the sequence number, so the first file gets 0
                // and the second gets 1, giving anchors Id_ImportedFile_0 and Id_ImportedFile_1.
                conversionReport.FileSequenceNumber = _conversionReports.Count;
                _conversionReports.Add(fileName, conversionReport);
            }

            return conversionReport;
        }

        /// <summary>
        /// Writes the whole report to disk, replacing any existing file with the same name because
        /// the writer opens it without append.
        /// </summary>
        public void WriteReportFile(string reportFileName)
        {
            if (string.IsNullOrWhiteSpace(reportFileName))
                throw new ArgumentNullException(nameof(reportFileName));

            string fileExt = Path.GetExtension(reportFileName);
            // Only .html and .htm are accepted, ignoring case; for example report.txt becomes
            // report.txt.htm, while Report.HTML is kept as is.
            if (!string.Equals(fileExt, ".html", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fileExt, ".htm", StringComparison.OrdinalIgnoreCase))
            {
                reportFileName += ".htm";
            }

            using (StreamWriter sw = new StreamWriter(reportFileName, false, Util.GetEncoding(TextFileEncoding.TFE_UTF8, false)))
            using (HtmlTextWriter htmlLog = new HtmlTextWriter(sw))
            {

                htmlLog.WriteLine("<!DOCTYPE html>");
                htmlLog.RenderBeginTag(HtmlTextWriterTag.Html);

                // The head must be rendered inside html and before body, so it is written between
                // those two begin tags.
                RenderHtmlHeader(htmlLog, ImportReportResources.ImportReport_Title);

                htmlLog.WriteLine();

                // Add the document contents
                htmlLog.RenderBeginTag(HtmlTextWriterTag.Body);

                using (var reportEnumerator = _conversionReports.GetEnumerator())
                {
                    List<ConversionReport> reports = new List<ConversionReport>();

                    // Copies every report into a list so the two filtered contents groups and the
                    // final rendering loop all work over the same sequence.
                    if (reportEnumerator.MoveNext())
                    {
                        reports.Add(reportEnumerator.Current.Value);
                        while (reportEnumerator.MoveNext())
                        {
                            reports.Add(reportEnumerator.Current.Value);
                        }
                    }

                    // The non-auxiliary group is written before the auxiliary one, and a group
                    // with no reports produces no heading at all.
                    IEnumerable<ConversionReport> selectedTemplateReports = reports.Where(x => !x.IsAuxiliary);
                    WriteTocEntries(selectedTemplateReports, htmlLog, ImportReportResources.ImportReportSelectedTemplateTOCClass, ImportReportResources.ImportReport_SelectedTemplates);
                    IEnumerable<ConversionReport> auxiliaryTemplateReports = reports.Where(x => x.IsAuxiliary);
                    WriteTocEntries(auxiliaryTemplateReports, htmlLog, ImportReportResources.ImportReportAuxiliaryTemplateTOCClass, ImportReportResources.ImportReport_AuxiliaryTemplates);

                    // Reports are rendered in the list's order, which is the order in which the
                    // dictionary enumerates them.
                    for (int i = 0; i < reports.Count; i++)
                        reports[i].WriteHtmlReport(htmlLog);
                }

                htmlLog.RenderEndTag(); // </body>
                htmlLog.RenderEndTag(); // </html>
            }
        }

        /// <summary>
        /// Writes a group heading whose class and id are both cls, then one contents entry per
        /// report; the id is what each report's back link points to.
        /// </summary>
        private void WriteTocEntries(IEnumerable<ConversionReport> reports, 
                                    HtmlTextWriter htmlLog, 
                                    string cls,
                                    string heading)
        {
            bool anyReports = reports.Any();
            if (anyReports)
            {
                htmlLog.WriteBeginTag("h1");    // <h1>
                htmlLog.WriteAttribute("class", cls);
                htmlLog.WriteAttribute("Id", cls);
                htmlLog.Write('>');
                htmlLog.WriteEncodedText(heading);
                htmlLog.WriteEndTag("h1");      // </h1>

                foreach (ConversionReport rpt in reports)
                {
                    rpt.WriteHtmlReportTOCEntry(htmlLog);
                }

            }
        }

        /// <summary>
        /// The charset in the meta tag is taken from the writer's encoding WebName, so it matches
        /// the bytes actually written, for example utf-8.
        /// </summary>
        private static void RenderHtmlHeader(HtmlTextWriter writer, string title)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Head);

            writer.WriteBeginTag("meta");
            writer.WriteAttribute("charset", writer.Encoding.WebName);
            writer.WriteLine(" />");
            writer.RenderBeginTag(HtmlTextWriterTag.Title);
            writer.Write(title);
            writer.RenderEndTag();
            writer.WriteLine();

            // Add the stylesheet from the embedded resource file (see ImportReportLog.css)
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
            writer.RenderBeginTag(HtmlTextWriterTag.Style);
            // The stylesheet must be embedded under exactly this resource name. If it is not, the
            // stream is null and the StreamReader constructor throws.
            using (Stream stylesheetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(StylesheetResourceName))
            using (StreamReader reader = new StreamReader(stylesheetStream))
            {
                // WriteLineNoTabs writes the stylesheet text without the writer's indentation.
                writer.WriteLineNoTabs(reader.ReadToEnd());
            }
            writer.RenderEndTag();

            writer.RenderEndTag(); // </head>
        }

        /// <summary>
        /// Builds the anchor id shared by a contents link and its report heading, for example 3
        /// gives Id_ImportedFile_3.
        /// </summary>
        private static string MakeId(int fileNumber)
        {
            return string.Format("Id_ImportedFile_{0}", fileNumber);
        }

        private enum EntryType
        {
            Error,
            Warning,
            Info
        }

        private class ReportEntry
        {
            public EntryType EntryType { get; set; }
            public string EntryMessage { get; set; }
        }

        /// <summary>
        /// One named part of a file's report; entries keep the order in which they were added, and
        /// any error entry marks the section as failed.
        /// </summary>
        private class ReportSection : IConversionLog
        {
            private string _sectionName;
            private bool _hasError;
            private List<ReportEntry> _reportEntries = new List<ReportEntry>();

            public ReportSection(string sectionName)
            {
                _sectionName = sectionName;
            }

            public string SectionName
            {
                get { return _sectionName; }
            }

            public void AddErrorEntry(string entry)
            {
                _hasError = true;
                _reportEntries.Add(new ReportEntry() { EntryType = EntryType.Error, EntryMessage = entry });
            }

            public void AddInfoEntry(string entry)
            {
                _reportEntries.Add(new ReportEntry() { EntryType = EntryType.Info, EntryMessage = entry });
            }

            public void AddWarningEntry(string entry)
            {
                _reportEntries.Add(new ReportEntry() { EntryType = EntryType.Warning, EntryMessage = entry });
            }

            public bool HasError()
            {
                return _hasError;
            }

            public bool HasContent()
            {
                return _reportEntries.Count > 0;
            }

            /// <summary>
            /// Returns the most recently added error message, or null when the section has none.
            /// </summary>
            public string GetLastError()
            {
                ReportEntry errorEntry = _reportEntries.FindLast(e => e.EntryType == EntryType.Error);

                return errorEntry?.EntryMessage;
            }

            /// <summary>
            /// The query is lazy, so it reflects entries added after it was obtained.
            /// </summary>
            public IEnumerable<string> GetErrors()
            {
                return _reportEntries.Where(e => e.EntryType == EntryType.Error).Select(e => e.EntryMessage);
            }

            /// <summary>
            /// Always writes the section header and body div; the entry table is written only when
            /// at least one entry exists.
            /// </summary>
            public void WriteSectionHtml(HtmlTextWriter writer)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "reportSection");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);    // <DIV class="reportSection">
                writer.WriteBeginTag("h2");    // <h2>
                writer.WriteAttribute("class", "sectionHeader");
                writer.Write('>');
                writer.Write(SectionName);
                writer.WriteEndTag("h2");      // </h2>
                writer.WriteLine();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "sectionBody");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);    // <DIV class="sectionBody">
                using (var entryEnumerator = _reportEntries.GetEnumerator())
                {
                    // The enumerator is advanced once to decide whether there are any entries, and
                    // the first entry is then written from Current before the loop handles the
                    // rest.
                    if (entryEnumerator.MoveNext())
                    {
                        // We have some entries to display

                        // entryList
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "entryList");
                        writer.RenderBeginTag(HtmlTextWriterTag.Table);    // <table class="entryList">

                        writer.RenderBeginTag(HtmlTextWriterTag.Thead);    // <thead>
                        // Both header cells are empty and carry only a class.
                        writer.WriteBeginTag("th");            // <th>
                        writer.WriteAttribute("class", "entryTypeHeader");
                        writer.Write('>');
                        writer.WriteEndTag("th");              // </th>
                        writer.WriteBeginTag("th");            // <th>
                        writer.WriteAttribute("class", "entryMessageHeader");
                        writer.Write('>');
                        writer.WriteEndTag("th");              // </th>
                        writer.RenderEndTag();                 // </thead>
                        writer.WriteLine();

                        writer.RenderBeginTag(HtmlTextWriterTag.Tbody);    // <tbody>
                        WriteEntryHtml(writer, entryEnumerator.Current);
                        while (entryEnumerator.MoveNext())
                        {
                            writer.WriteLine();
                            WriteEntryHtml(writer, entryEnumerator.Current);
                        }
                        writer.RenderEndTag();                 // </tbody>

                        writer.RenderEndTag();                 // </table>
                    }
                }
                writer.RenderEndTag();                         // </div class="sectionBody">
                writer.RenderEndTag();                         // </div class="reportSection">
            }

            /// <summary>
            /// Writes one table row: the entry type name, such as Warning, in the first cell and
            /// the HTML-encoded message inside pre in the second, so line breaks and spacing are
            /// kept.
            /// </summary>
            private void WriteEntryHtml(HtmlTextWriter writer, ReportEntry entry)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "entry");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);   // <tr class="entry">
                writer.WriteBeginTag("td");    // <td>
                writer.WriteAttribute("class", GetSubClassFromType("entryType", entry.EntryType));
                writer.Write('>');
                writer.Write(entry.EntryType.ToString());
                writer.WriteEndTag("td");      // </td>

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "entryMessage");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);   // <td class="entryMessage">
                writer.WriteBeginTag("pre");   // <pre>
                writer.WriteAttribute("class", GetSubClassFromType("entryMessageContent", entry.EntryType));
                writer.Write('>');
                writer.WriteEncodedText(entry.EntryMessage);
                writer.WriteEndTag("pre");     // </pre>
                writer.RenderEndTag();                  // </td>

                writer.RenderEndTag();                  // </tr>
            }

            /// <summary>
            /// Appends a type-specific class to the base class, for example ("entryType", Warning)
            /// gives "entryType warningMessage".
            /// </summary>
            private static string GetSubClassFromType(string cssClass, EntryType entryType)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(cssClass);

                switch (entryType)
                {
                    case EntryType.Info:
                        sb.Append(" infoMessage");
                        break;

                    case EntryType.Warning:
                        sb.Append(" warningMessage");
                        break;

                    case EntryType.Error:
                        sb.Append(" errorMessage");
                        break;
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Report for one imported file; _isSuccessful stays false until SetResult is called, so
        /// the failure caption is shown by default.
        /// </summary>
        private class ConversionReport : IConversionReport
        {
            private string _fileName;
            private bool _isSuccessful;
            /// <summary>
            /// OrderedDictionary keeps sections in insertion order and allows lookup both by name
            /// and by position.
            /// </summary>
            private OrderedDictionary _reportSections = new OrderedDictionary();

            public ConversionReport(string fileName)
            {
                _fileName = fileName;
            }

            /// <summary>
            /// Returns the existing section for a name or appends a new one, so sections appear in
            /// the order they were first requested.
            /// </summary>
            public IConversionLog GetOrAddSection(string sectionName)
            {
                if (_reportSections.Contains(sectionName))
                    return _reportSections[sectionName] as IConversionLog;

                ReportSection section = new ReportSection(sectionName);
                _reportSections.Add(sectionName, section);

                return section;
            }

            public string FileName
            {
                get { return _fileName; }
            }

            public bool IsAuxiliary { get; set; }

            public int FileSequenceNumber { get; set; }

            /// <summary>
            /// The position is narrowed to int before indexing the ordered dictionary.
            /// </summary>
            public IConversionLog this[long index]
            {
                get { return _reportSections[(int)index] as IConversionLog; }
            }

            /// <summary>
            /// The OrderedDictionary indexer returns null for a name that has no section.
            /// </summary>
            public IConversionLog this[string sectionName]
            {
                get { return _reportSections[sectionName] as IConversionLog; }
            }

            public IEnumerator<IConversionLog> GetEnumerator()
            {
                return _reportSections.Values.Cast<IConversionLog>().GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _reportSections.Values.GetEnumerator();
            }

            /// <summary>
            /// Flattens the errors of all sections, in section order.
            /// </summary>
            public IEnumerable<string> GetErrors()
            {
                return _reportSections.Values.Cast<ReportSection>().SelectMany(s => s.GetErrors());
            }

            public bool HasErrors()
            {
                return _reportSections.Values.Cast<ReportSection>().Any(s => s.HasError());
            }

            public void SetResult(bool isSuccessful)
            {
                _isSuccessful = isSuccessful;
            }

            /// <summary>
            /// Writes one contents link pointing at this report's heading anchor; a report without
            /// a file name gets no entry.
            /// </summary>
            public void WriteHtmlReportTOCEntry(HtmlTextWriter htmlLog)
            {
                if (String.IsNullOrEmpty(FileName))
                    return;

                htmlLog.WriteLine();
                htmlLog.AddAttribute(HtmlTextWriterAttribute.Class, "TOCEntry");
                htmlLog.RenderBeginTag(HtmlTextWriterTag.Div);    // <DIV class="TOCEntry">
                htmlLog.WriteLine();

                // The link class depends on the group, so auxiliary and selected entries can be
                // styled differently.
                if (IsAuxiliary)
                    htmlLog.AddAttribute(HtmlTextWriterAttribute.Class, "auxiliaryTemplateEntry");
                else
                    htmlLog.AddAttribute(HtmlTextWriterAttribute.Class, "selectedTemplateEntry");
                htmlLog.AddAttribute(HtmlTextWriterAttribute.Href, "#" + MakeId(FileSequenceNumber));
                htmlLog.RenderBeginTag(HtmlTextWriterTag.A);       // <A HREF="#Id_ImportedFile_X">
                htmlLog.WriteEncodedText(_fileName);
                htmlLog.WriteLine();
                htmlLog.RenderEndTag();                            // </A>
                htmlLog.WriteLine();
                htmlLog.RenderEndTag();                            // </DIV>
            }

            /// <summary>
            /// Writes the heading, every section that has entries, a success or failure summary,
            /// and a link back to this report's contents group.
            /// </summary>
            public void WriteHtmlReport(HtmlTextWriter htmlLog)
            {
                htmlLog.WriteBeginTag("h1");                       // <h1>
                htmlLog.WriteAttribute("class", "reportHeader");
                // The id is set under the same condition that WriteHtmlReportTOCEntry uses, so
                // every contents link has a matching target.
                if (!String.IsNullOrEmpty(FileName))
                    htmlLog.WriteAttribute("id", MakeId(FileSequenceNumber));
                htmlLog.Write('>');
                htmlLog.WriteEncodedText(string.Format(ImportReportResources.ImportReport_Header, _fileName));
                htmlLog.WriteEndTag("h1");                         // </h1>

                foreach (ReportSection section in _reportSections.Values)
                {
                    // Sections with no entries are skipped, so an empty requested section leaves
                    // no trace in the page.
                    if (section.HasContent())
                    {
                        htmlLog.WriteLine();
                        section.WriteSectionHtml(htmlLog);
                    }
                }

                htmlLog.WriteLine();

                htmlLog.AddAttribute(HtmlTextWriterAttribute.Class, "reportSummary");
                htmlLog.RenderBeginTag(HtmlTextWriterTag.Div);     // <DIV class="reportSummary">
                if (_isSuccessful)
                {
                    htmlLog.WriteBeginTag("p");                    // <p>
                    htmlLog.WriteAttribute("class", "reportSummaryCaptionSuccess");
                    htmlLog.Write('>');
                    htmlLog.WriteEncodedText(string.Format(ImportReportResources.ImportReport_Success, _fileName));
                    htmlLog.WriteEndTag("p");                      // </p>
                }
                else
                {
                    htmlLog.WriteBeginTag("p");                    // <p>
                    htmlLog.WriteAttribute("class", "reportSummaryCaptionFailed");
                    htmlLog.Write('>');
                    htmlLog.WriteEncodedText(string.Format(ImportReportResources.ImportReport_Failure, _fileName));
                    htmlLog.WriteEndTag("p");                      // </p>
                }

                htmlLog.WriteBeginTag("a");                        // <a >
                // The href targets the id that WriteTocEntries gave the group heading, which is
                // the group's class name.
                if (IsAuxiliary)
                    htmlLog.WriteAttribute("href", "#" + ImportReportResources.ImportReportAuxiliaryTemplateTOCClass);
                else
                    htmlLog.WriteAttribute("href", "#" + ImportReportResources.ImportReportSelectedTemplateTOCClass);
                htmlLog.Write('>');
                if (IsAuxiliary)
                    htmlLog.WriteEncodedText(ImportReportResources.ImportReport_BackToAuxiliaryTemplates);
                else
                    htmlLog.WriteEncodedText(ImportReportResources.ImportReport_BackToSelectedTemplates);
                htmlLog.WriteEndTag("a");                          // </a>

                htmlLog.RenderEndTag();                            // </div>
            }
        }
    }
}
