using System.Xml.Serialization;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Interface for HTSL scanners.
    /// </summary>
    public interface IScanner
    {
        /// <summary>
        /// Sets the source text to be parsed.
        /// </summary>
        /// <param name="srcText"></param>
        void SetSourceText(string srcText);

        /// <summary>
        /// Gets the source text being parsed.
        /// </summary>
        /// <returns></returns>
        string GetSourceText();

        /// <summary>
        /// Gets the next <see cref="Token">Token</see> from the source text.
        /// </summary>
        /// <param name="allowEscSeq"></param>
        /// <returns></returns>
        Token GetToken(bool allowEscSeq = true);

        /// <summary>
        /// Scanning stops at any character in breakSymbols. tknArray supplies the tokens that are
        /// acceptable here.
        /// </summary>
        Token GetToken(string breakSymbols, Token[] tknArray);

        Token GetFmtToken(bool bSkipDelimiters);

        int GetScanPosition();

        /// <summary>
        /// Allows backtracking to a position saved earlier with GetScanPosition.
        /// </summary>
        void SetScanPosition(int pos);

        char GetCurrentChar();

        string GetTokenText();
        
        void SetTokenText(string tokenText);

        bool SourceTextModified();

        /// <summary>
        /// The start and end offsets refer to the source text, consistent with GetScanPosition.
        /// </summary>
        int GetTokenStart();

        int GetTokenEnd();

        bool AtSourceEnd();

        void SetAllowEvilComponentNames(bool bAllow);

    }
}
