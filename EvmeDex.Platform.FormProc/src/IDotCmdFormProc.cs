/*
 * Contract for dot-command form processors. A cursor steps through fields and entities, and Begin
 * and End calls bracket character properties, fonts, zoom, links, tables, rows and cells. Markers
 * from AllocMarker save and restore positions through GetPos and SetPos. Failures are recorded
 * with SetError and read back through HasError and GetErrorTxt.
 */
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.FormProc
{
    public interface IDotCmdFormProc : IDisposable
    {
        bool Initialize();

        void Uninitialize();

        bool SaveAs(string fileName);

        bool GetNextField(out string fldText, bool deleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType);

        bool GetPrevEntity(out bool isChar, out int character);

        bool GetNextEntity(out bool isChar, out int character, bool skipSpace);

        bool GetNextEntity(out EntityType entityType, out int character);

        bool GetCurEntity(out bool isChar, out int character, out bool inField);

        bool DeleteCurEntity();

        bool SetEntityChar(int character);

        /// <summary>
        /// CTXTDotCmdFormProc counts nesting per property and ignores an End whose depth is already
        /// zero.
        /// </summary>
        bool BeginCharProp(CharProp prop);

        bool EndCharProp(CharProp prop);

        bool BeginFontName(string fontName);

        bool EndFontName();

        bool BeginFontZoom(int percent);

        bool EndFontZoom();

        bool BeginLink(string target);

        bool EndLink();

        bool SetReadOnly(bool readOnly);

        bool Insert(string text);

        bool Insert(SymbolCode sc);

        bool InsertFile(string fileName);

        bool InsertHiddenField(string fieldText);

        IDotCmdMkr AllocMarker();

        /// <summary>
        /// CTXTDotCmdFormProc needs markers of its own type and throws on any other.
        /// </summary>
        void FreeMarker(IDotCmdMkr mkr);

        bool GetPos(IDotCmdMkr mkr);

        bool SetPos(IDotCmdMkr mkr);

        bool SetError(string errorText);

        string GetErrorTxt();

        bool HasError();

        long GetTextLength();

        /// <summary>
        /// CTXTDotCmdFormProc returns false and an empty string when the text exceeds int.MaxValue
        /// characters.
        /// </summary>
        bool GetText(out string pBuff);

        bool SetText(string pData);

        ITblRowDef CreateTblRowDef();

        void FreeTblRowDef(ITblRowDef tblRowDef);

        bool BeginTable();

        bool BeginRow(ITblRowDef rowDef);

        bool BeginCell();

        bool EndCell();

        bool EndRow();

        bool EndTable();

        bool AppendDefaultBreak(string text);

        bool AddDocVar(string name, string value);

        void MergeParagraphs();

        void ReverseMergeParagraphs();
    }
}
