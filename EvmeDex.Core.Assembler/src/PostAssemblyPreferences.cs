namespace EvmeDex.Core.Assembler
{
    /// <summary>
    /// Information that will be used after assembly completes. The UpdateTOC value
    /// will be used to determine if the TOC field in the document should have an
    /// "UpdateFields" attribute set. The DocumentTitle value will be used to name
    /// the output file. 
    ///  <para />These values are here to support the notion of a "PostProcessObject" that may
    ///  be run after assembly is completed.
    /// </summary>
    public class PostAssemblyPreferences
    {
        /// <summary>
        /// True if the answer file should automatically update the table of contents at
        /// the time of assembly.
        /// </summary>
        public bool UpdateTableOfContents { get; set; }

        /// <summary>
        /// True if the answer file should be output as a PDF document.
        /// </summary>
        public bool OutputAsPDF { get; set; }
        /// <summary>
        /// Name to be used to give the answer file it's name after assembly.
        /// </summary>
        public string DocumentTitle { get; set; }
    }
}
