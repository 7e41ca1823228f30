namespace EvmeDex.Platform.WordInterface {
    /// <summary>
    /// Story kinds reported by ranges and the selection, covering main text, notes, comments, text
    /// frames, every header and footer variant, and note separators and continuation parts, with
    /// Unknown as the last member.
    /// </summary>
    public enum WordStoryType {
        MainText,
        Footnotes,
        Endnotes,
        Comments,
        TextFrame,
        EvenPagesHeader,
        PrimaryHeader,
        EvenPagesFooter,
        PrimaryFooter,
        FirstPageHeader, 
        FirstPageFooter,
        FootnoteSeparator,
        FootnoteContinuationSeparator,
        FootnoteContinuationNotice,
        EndnoteSeparator,
        EndnoteContinuationSeparator,
        EndnoteContinuationNotice,
        Unknown,
    }
}
