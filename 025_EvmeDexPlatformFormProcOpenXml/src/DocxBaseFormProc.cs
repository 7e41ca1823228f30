using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    /// <summary>
    /// Types of breaks
    /// </summary>
    public enum BreakType
    {
        /// <summary>
        /// Paragraph mark
        /// </summary>
        ParagraphMark,
        /// <summary>
        /// Line break
        /// </summary>
        LineBreak,
    }

    /// <summary>
    /// This is a helper structure for compacting Opc Packages (the condense operation)
    /// </summary>
    public struct CondensableContent
    {
        // Children will define def'n of these and assume uninitialized structure is to be all false
        public bool _hasRsids;
        /// <summary>
        /// A zero-initialised struct means all flags are false, i.e. nothing to condense.
        /// </summary>
        public bool _hasDocProps;
        public bool _hasTrackedChanges;
        public bool _hasComments;
        public bool _hasGoBackBkmk;
        public bool _hasProofErrors;
        public bool _hasHtmlCodes;
        public bool _hasUnusedHeadersAndFooters;
    }

    /*
     * This is a component-software implemented parser interface that constructs HDTPLs
     * from non-traditional sources.  Primarily, this is used to convert CSMarkup to HDTPLs
     */
    public interface ICSMarkupToHDTplParser
    {
        // The general theme with this parser implementation is that it is
        // better not to let the formproc cause a failed parse, if the caller
        // returns false the rest of the parse is skipped.
        bool OnBeginParse();
        // When a line break ends a paragraph in a table cell, inTbl should be true.
        bool OnChar(char ch, bool inTbl);
        bool OnCell(uint col, uint row);
        bool OnBreak(BreakType type, bool inTbl);
        bool OnEndParse();
        // The general theme with the OnDocVar parser implementation is that
        // the parse is continued, whatever the return value.
        bool OnDocVar(string name, string value);
        // The semantics of OnTableRow are that the body of the row has been parsed
        // and we have entered a new row, (0 is first row)
        void OnTableRow(int nRow);
    }
    /*
     * This is the Notes Broker interface
     */
    public interface INotesBroker
    {
        /// <summary>
        /// The bool is the success flag; on false, newNote should not be used.
        /// </summary>
        bool CreateNewFootnote(
            out FootnoteEndnoteType newNote);
        bool CreateNewEndnote(
            out FootnoteEndnoteType newNote);
    }
    /// <summary>
    /// This is a temporary structure used to keep track of levels while inserting.  It is used
    /// when inserting files, and it is used when expanding Folders and Answer Files.
    /// </summary>
    internal struct SDocxInsertLevel
    {
        public DocxFormProc _coreFormProc; // Current form proc at each level of insertion (each will likely have a new mem stream)
        public DocxAsmFormProcMkr _insertPos; // Current mkr pos at each level of insertion (each will likely have a new mem stream)
        /// <summary>
        /// Siblings inserted at the same level reuse these options.
        /// </summary>
        public INSERT_FILE_OPTIONS _options; // This is how the insert level was instructed, we try to respect this for all siblings.
        public string _insertTrailer;
    }
}
