/*
 * Receives text and formatting from a producer. InsertTxt adds text, Begin calls open runs,
 * formats and RGB colors, and footnote calls take an id or return one through pnId.
 */
namespace EvmeDex.Platform.FormProc
{
    public interface ITextInserter
    {
        bool InsertTxt(string text);

        bool BeginRun();

        bool EndRun();

        bool BeginEndOfRowText();

        bool EndEndOfRowText();

        bool BeginBold();

        bool BeginItalic();

        bool BeginSuper();

        bool BeginFgndColor(byte red, byte green, byte blue);

        bool BeginBgndColor(byte red, byte green, byte blue);

        bool BeginFootnote(bool isEndnote, int id);

        bool EndFootnote();

        bool InsertAutoFootnoteChar();

        bool BeginFootnoteRef(bool isEndnote, out int pnId);

        bool EndFootnoteRef();
    }
}
