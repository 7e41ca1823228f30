using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// Forwards every call to _altInsertFormProc while it is set, and otherwise to the DOCX core
	/// processor. Nested file inserts are kept on a stack, and an optional trailer field is shown
	/// after the last field of an inserted file.
	/// </summary>
	public class DocxAsmFormProc : ITextFormProc, IFormProc, IDisposable, ITextInserter
	{
		DocxFormProc _coreFormProc;
		ITextFormProc _altInsertFormProc;
		int _altInsertDepth;
		DocxAsmFormProcMkr _insertPos;
		bool _atTrailer;
		Stack<SDocxInsertLevel> _docxInsertStack = new Stack<SDocxInsertLevel>();
		string _insertTrailer = "";

		public DocxAsmFormProc(string fileName, FormProcMode mode, bool unfold, IIdGenerator idGenerator)
		{
			_coreFormProc = new DocxFormProc(true, mode, idGenerator);
			InitFormProcImpl(fileName, unfold);
		}

		public DocxAsmFormProc(DocxFormProc formProcessor)
		{
			_coreFormProc = formProcessor;
		}

		#region Private methods
		/// <summary>
		/// Open, then unfold, then normalize fields; each later step runs only if no error has been
		/// recorded, so a file that fails to open is not worked on further.
		/// </summary>
		void InitFormProcImpl(string filename, bool unfold)
		{
			_coreFormProc.Open(filename);

			if (!HasError() && unfold)
			{
				_coreFormProc.Unfold();
			}

			if (!HasError())
				_coreFormProc.NormalizeFields();

		}
		#endregion

		#region DOCX-specific Methods
		public DocumentFormat.OpenXml.Wordprocessing.SdtRun LastFieldCreated => _coreFormProc.LastFieldCreated;

		internal void SetDocumentXml(string documentOuterXml) => _coreFormProc.SetDocumentXml(documentOuterXml);

		internal string GetDocumentXml() => _coreFormProc.GetDocumentXml();

		internal string SetHeaderXml(string headerOuterXml) => _coreFormProc.SetHeaderXml(headerOuterXml);

		internal string GetHeaderXml(string rID) => _coreFormProc.GetHeaderXml(rID);

		internal string SetFooterXml(string footerOuterXml) => _coreFormProc.SetFooterXml(footerOuterXml);

		internal string GetFooterXml(string rID) => _coreFormProc.GetFooterXml(rID);

		internal string AddFootnote(string footnoteContent) => _coreFormProc.AddFootnote(footnoteContent);

		internal string AddEndnote(string endnoteContent) => _coreFormProc.AddEndnote(endnoteContent);

		internal string AddComment(string commentContent) => _coreFormProc.AddComment(commentContent);

		internal void AllocEvmeDexField(string fieldText, out string fieldName) => _coreFormProc.AllocEvmeDexField(fieldText, out fieldName);

		internal void AllocEvmeDexField(string fieldText, string fieldName) => _coreFormProc.AllocEvmeDexField(fieldText, fieldName);

		internal DocxFormProc CoreFormProc => _coreFormProc;
        #endregion // DOCX-specific Methods

        #region ITextFormProc Methods

        /// <summary>
        /// The core processor is released and cleared. Calls made after this return false or
        /// TEXT_CODE_NULL where they check for null; the others throw.
        /// </summary>
        public void Dispose()
        {
	        _coreFormProc?.Dispose();
	        _coreFormProc = null;
        }

        /// <summary>
        /// Move the record pointer to the specified position.  
        /// </summary>
        /// <param name="mkr">Marker previously allocated with call to  Alloc.  Use marker returned by GetPos(), GetStartOfEmbeddedFormProcPos, or Alloc with the optional start position parameter.</param>
        /// <returns>Returns true if the position was set.</returns>
        public bool SetPos(IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.SetPos(mkr);
            DocxAsmFormProcMkr pMarker = mkr as DocxAsmFormProcMkr;
            if (pMarker == null)
                return false;

            _coreFormProc.SetPos(pMarker.Pos());

            // The marker records whether it was taken at the trailer, so returning to it also
            // restores the trailer state, which has no place in the document.
            _atTrailer = pMarker.GetAtTrailer();

            return true;
        }

        public bool SetPosAtField(IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.SetPosAtField(mkr);

            return false;
        }

        public bool GetStartOfEmbeddedFormProcPos(IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetDirectFormProcStartPos(mkr);

            return GetDirectFormProcStartPos(mkr);
        }

        public bool GetDirectFormProcStartPos(IFormMarker mkr)
        {
            DocxAsmFormProcMkr pMarker = mkr as DocxAsmFormProcMkr;
            if (pMarker == null)
                return false;

            _coreFormProc.GetStartPos(pMarker.Pos());

            // The trailer flag is copied onto the marker alongside the position, so SetPos can
            // restore it later.
            pMarker.SetAtTrailer(_atTrailer);

            return true;
        }

        /// <summary>
        /// Sets the location to the last InsertFormProc positional marker and returns true.
        /// </summary>
        public bool GoToLastInsertPos()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GoToLastInsertPos();

            _coreFormProc.GoToLastInsertPos(true);

            return true;
        }

        public bool GetNextFieldInCell()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetNextFieldInCell();

            return _coreFormProc.GetNextFieldInCell();
        }

        public void SetPreParseMode(bool preParseModeOn)
        {
            if (_altInsertFormProc != null)
                _altInsertFormProc.SetPreParseMode(preParseModeOn);
        }

        /// <summary>
        /// Append a string to the file.
        /// </summary>
        /// <returns>Returns true if successful.</returns>
        public bool Append(string txt)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Append(txt);

            return _coreFormProc.Append(txt);
        }

        /// <summary>
        /// Appends the character string that corresponds to the specified code to the end of the document.
        /// </summary>
        public bool Append(TEXT_CODE code)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Append(code);

            return _coreFormProc.Append(ConvertCode(code));
        }

        /// <summary>
        /// Read the next token and return an indication of the type of token found.
        /// </summary>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE ReadNextCode()
        {
            char pc;
            return ReadNextCode(out pc, false);
        }

        /// <summary>
        /// Read the next token and return an indication of the type of token found.
        /// </summary>
        /// <param name="pc">Returns the character found if a text character is found (return value is TEXT_CODE_CHAR).</param>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE ReadNextCode(out char pc)
        {
            return ReadNextCode(out pc, false);
        }

        /// <summary>
        /// Read the next token and return an indication of the type of token found.
        /// </summary>
        /// <param name="pc">Returns the character found if a text character is found (return value is TEXT_CODE_CHAR).</param>
        /// <param name="forceFullCodeSet">Forces the method to return codes that would normally be suppressed due to the current mode (sandboxing or unfolding).</param>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet)
        {
            pc = '\0';

            if (_altInsertFormProc != null)
                return _altInsertFormProc.ReadNextCode(out pc, forceFullCodeSet);

            if (_coreFormProc == null)
                return TEXT_CODE.NONE;

            char pc2;
            // Any DOCX code not mapped below becomes TEXT_CODE_NULL, and pc is set only for
            // TEXT_CODE_CHAR, so other codes leave '\0'.
            TEXT_CODE tc = ConvertCode(_coreFormProc.ReadNextCode(out pc2));

            if (tc == TEXT_CODE.CODE)
                pc = pc2;

            return tc;
        }

        /// <summary>
        /// Read the previous token and return an indication of the type of token found.
        /// </summary>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE ReadPrevCode()
        {
            char pc;
            return ReadPrevCode(out pc);
        }

        /// <summary>
        /// Read the previous token and return an indication of the type of token found.
        /// </summary>
        /// <param name="pc">Returns the character found if a text character is found (return value is TEXT_CODE_CHAR).</param>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE ReadPrevCode(out char pc)
        {
            pc = '\0';

            if (_altInsertFormProc != null)
                return _altInsertFormProc.ReadPrevCode(out pc);

            if (_coreFormProc == null)
                return TEXT_CODE.NONE;

            char pc2;
            TEXT_CODE tc = ConvertCode(_coreFormProc.ReadPrevCode(out pc2));

            if (tc == TEXT_CODE.CODE)
                pc = pc2;

            return tc;
        }

        /// <summary>
        /// Get the next token, returning an indication of the type of token found without advancing the file position.
        /// </summary>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE PeekAtNextCode()
        {
            char pc;
            return PeekAtNextCode(out pc);
        }

        /// <summary>
        /// Return the next token without advancing the file position.
        /// </summary>
        /// <param name="pc">Returns the character found if a text character is found (return value is TEXT_CODE_CHAR).</param>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE PeekAtNextCode(out char pc)
        {
            pc = '\0';

            if (_altInsertFormProc != null)
                return _altInsertFormProc.PeekAtNextCode(out pc);

            if (_coreFormProc == null)
                return TEXT_CODE.NONE;

            char pc2;
            TEXT_CODE tc = ConvertCode(_coreFormProc.PeekAtNextCode(out pc2));

            if (tc == TEXT_CODE.CODE)
                pc = pc2;

            return tc;
        }

        /// <summary>
        /// Get the previous token, returning an indication of the type of token found without advancing the file position.
        /// </summary>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE PeekAtPrevCode()
        {
            char pc;
            return PeekAtPrevCode(out pc);
        }

        /// <summary>
        /// Get the previous token, returning an indication of the type of token found without advancing the file position.
        /// </summary>
        /// <param name="pc">Returns the character found if a text character is found (return value is TEXT_CODE_CHAR).</param>
        /// <returns>If token is a printable character, TEXT_CODE_CHAR is returned; otherwise a member of the TEXT_CODE enum is returned.</returns>
        public TEXT_CODE PeekAtPrevCode(out char pc)
        {
            pc = '\0';
            if (_altInsertFormProc != null)
                return _altInsertFormProc.PeekAtPrevCode(out pc);

            // Without the other processor there is no backward peek; this always reports end of
            // file.
            return TEXT_CODE._EOF;
        }

        /// <summary>
        /// Read the text between the current positional marker and mkr.
        /// </summary>
        public bool ReadTextFromPosToCurPos(out string text, IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.ReadTextFromPosToCurPos(out text, mkr);

            // Without the other processor the text is always empty and the call still succeeds.
            text = "";

            return true;
        }

        /// <summary>
        /// Returns whether or not the file position is at the end of paragraph.
        /// </summary>
        public bool AtEndOfPara()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.AtEndOfPara();

            // At the trailer the position is not in real document text, so it is never treated as
            // the end of a paragraph.
            if (_atTrailer)
                return false;

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.AtEop();
        }

        /// <summary>
        /// Inserts a field at the specified character positional marker.
        /// </summary>
        /// <param name="text">Field text to insert</param>
        /// <returns>Returns true if successful.</returns>
        public bool InsertFieldAtCharPos(string text)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.InsertFieldAtCharPos(text);

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.InsertField(text);
        }

        /// <summary>
        /// Inserts a string into the file at the current character.
        /// </summary>
        /// <param name="text">Text to insert</param>
        /// <returns>Returns true if successful.</returns>
        public bool Insert(string text, bool insBefEOP, string fontName)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Insert(text, insBefEOP, fontName);

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.Insert(text, insBefEOP, fontName);
        }

        /// <summary>
        /// Validate that inserting after mkr passed in would produce valid results.
        /// </summary>
        /// <returns>Returns whether or not the specified position represents a valid file insert position</returns>
        public bool IsValidFileInsertPos(IFormMarker mkr, INSERT_FILE_OPTIONS options, out string errorText)
        {
            errorText = "";

            if (_altInsertFormProc != null)
                return _altInsertFormProc.IsValidFileInsertPos(mkr, options, out errorText);

            DocxAsmFormProcMkr pMarker = null;
            if (mkr != null)
            {
                pMarker = mkr as DocxAsmFormProcMkr;
                if (pMarker == null)
                    return false;
            }

            string docxErrorText;
            // A null marker is passed on as a null position; only a marker of another type is
            // rejected.
            if (_coreFormProc.IsValidFileInsertPos(pMarker?.Pos(), options, out docxErrorText) == false)
            {
                errorText += docxErrorText;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Insert another form processor's content at the current insertion point.
        /// </summary>
        public bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Insert(pFormProc, options);

            // no implementation
            return false;
        }

        /// <summary>
        /// Inserts a text code at the current position.
        /// </summary>
        public bool Insert(TEXT_CODE code)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Insert(code);

            if (_coreFormProc == null)
                return false;

            // EndOfFileCode is only a starting value; every code that has no DOCX equivalent
            // returns false before anything is inserted.
            DocxBaseFormProc.DocxCode docxCode = DocxBaseFormProc.DocxCode.EndOfFileCode;
            switch (code)
            {
                case TEXT_CODE._BF:
                    docxCode = DocxBaseFormProc.DocxCode.BeginHdFieldCode;
                    break;
                case TEXT_CODE._EF:
                    docxCode = DocxBaseFormProc.DocxCode.EndHdFieldCode;
                    break;
                case TEXT_CODE._HRT:
                    docxCode = DocxBaseFormProc.DocxCode.ParagraphMarkCode;
                    break;
                case TEXT_CODE.NONE:
                case TEXT_CODE._EOF:
                case TEXT_CODE._SRT:
                case TEXT_CODE.CODE:
                default:
                    return false;
            }

            return _coreFormProc.InsertCode(docxCode);
        }

        /// <summary>
        /// Inserts a new Advanced Field at the current code position.
        /// </summary>
        /// <param name="field">Contains an Advanced Field for the current document type.</param>
        /// <returns>Returns whether or not the insert is successful</returns>
        public bool InsertField(string field)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.InsertField(field);

            if (_coreFormProc == null)
                return false;
            
            return _coreFormProc.InsertField(field);
        }

        public bool InsertHiddenField(string field)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.InsertHiddenField(field);

            if (_coreFormProc == null)
                return false;

            // When at the trailer, the core position moves to the last insert position. The method
            // still returns false in every case.
            if (_atTrailer)
                _coreFormProc.GoToLastInsertPos(false);

            return false;
        }

        public bool InsertFieldAtEndOfRow(string field)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.InsertFieldAtEndOfRow(field);

            return _coreFormProc.InsertFieldAtEndOfRow(field);
        }

        /// <summary>
        /// Set the field that will be automatically inserted at the end of an embedded file
        /// </summary>
        /// <param name="field">Field text</param>
        public void SetInsertTrailerField(string field)
        {
            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.SetInsertTrailerField(field);

                return;
            }

            // A trailer is stored only inside an InsertFile level; outside any nested insert the
            // call does nothing.
            if (_docxInsertStack.Count == 0)
                return;

            _insertTrailer = field;
        }

        public void InsertTableSeekingField(string fieldText)
        {
            if (_altInsertFormProc  != null)
            {
                _altInsertFormProc.InsertTableSeekingField(fieldText);

                return;
            }
            if (_coreFormProc == null)
                return;

            _coreFormProc.InsertNextField(fieldText);
        }

        public bool CopyTableRow() => CopyTableRow(false);

        public bool CopyTableRow(bool includeText)
        {
            if (_altInsertFormProc != null)
                  return _altInsertFormProc.CopyTableRow(includeText);

             if (_coreFormProc == null)
                return false;

             // includeText is passed only to the other processor; the core copy ignores it.
             return _coreFormProc.CopyTableRow();
         }

        public bool PasteTableRow()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.PasteTableRow();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.PasteTableRow();
        }

        public void Copy(IFormMarker at)
        {
            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.Copy(at);
                return;
            }

            // Unlike most methods here, Copy throws on a missing core processor or on a foreign
            // marker type instead of returning false.
            if (_coreFormProc == null)
                throw new Exception("Core form processor not allocated.");

            DocxAsmFormProcMkr pFromMkr = at as DocxAsmFormProcMkr;
            if (pFromMkr == null)
                throw new Exception("Invalid marker type used.");

            _coreFormProc.Copy(pFromMkr.Pos(), null);
         }

         /// <summary>
         /// Paste always goes to the core processor, even when the other processor is active.
         /// </summary>
         public bool Paste()
         {
	         if (_coreFormProc == null)
                return false;

	         return _coreFormProc.Paste();
         }

        public bool DeleteEndOfPara()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.DeleteEndOfPara();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.DeleteEop();
        }

        public bool DeleteEndOfParaAfterInsert()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.DeleteEndOfParaAfterInsert();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.DeleteEopAfterInsert();
        }

        /// <summary>
        /// This always acts on the core processor, even when the other processor is active.
        /// </summary>
        public void DeleteEmptyParagraph()
        {
            _coreFormProc.DeleteTransientParagraph();
        }

        public bool DeleteField()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.DeleteField();

	        // Deleting the trailer clears it, and AtField then reports false for that position.
	        if (_atTrailer)
	        {
		        _insertTrailer = "";

		        return true;
	        }

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.DeleteField12();
        }

        public bool HideField()
        {
            string text;
            GetFieldText(out text, true);
            DeleteField();
            return InsertHiddenField(text);
        }

        /// <summary>
        /// Reads up to 4096 characters of text from the current position; 0 at the end.
        /// </summary>
        public int StripFile(out string buffer)
        {
            var sb = new System.Text.StringBuilder();
            while (sb.Length < 4096)
            {
                char pc;
                TEXT_CODE code = ReadNextCode(out pc);
                if (code == TEXT_CODE._EOF)
                    break;
                if (code == TEXT_CODE.CODE)
                    sb.Append(pc);
                else if (code == TEXT_CODE._HRT)
                    sb.Append('\n');
                else if (code == TEXT_CODE._BF)
                    sb.Append('\u00AB');
                else if (code == TEXT_CODE._EF)
                    sb.Append('\u00BB');
            }
            buffer = sb.ToString();
            return buffer.Length;
        }

        public string GetFileName() => _altInsertFormProc != null ? _altInsertFormProc.GetFileName() : _coreFormProc?.FileName;

        public void Delete(IFormMarker at)
        {
            Delete(at, null);
        }

        public void Delete(IFormMarker at, IFormMarker end)
        {
	        if (_altInsertFormProc != null)
		    {
                _altInsertFormProc.Delete(at, end);

                return;
            }

            if (_coreFormProc == null)
                return;

            DocxAsmFormProcMkr pMarkerAt = at as DocxAsmFormProcMkr;
            DocxAsmFormProcMkr pMarkerEnd = end as DocxAsmFormProcMkr;

            // A foreign or null start marker makes this a no-op. A null end marker is passed to
            // the core as null.
            if (pMarkerAt == null)
                return;

            DocxFormProcMkr dfpAt = pMarkerAt.Pos();
            DocxFormProcMkr dfpEnd = pMarkerEnd?.Pos();

            _coreFormProc.Delete(ref dfpAt, ref dfpEnd);
        }

        /// <summary>
        /// Moves to the end of a EvmeDex field (to the text following a field's trailer EOP)
        /// </summary>
        /// <returns>bool</returns>
        public bool MoveToFieldEnd()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.MoveToFieldEnd();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.MoveToFieldEnd();
        }

        #region DocVars

        /// <summary>
        /// Sets the value of a Docvar based on name.  If the docvar does not currently exist, it is created.
        /// </summary>
        /// <param name="name">docvar name</param>
        /// <param name="val">docvar value</param>
        /// <returns>True if successful</returns>
        public bool SetDocVar(string name, string val)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.SetDocVar(name, val);

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.SetDocVar(name, val);
        }

        /// <summary>
        /// Gets the value of a Docvar based on name.
        /// </summary>
        /// <param name="name">docvar name</param>
        /// <param name="val">returns docvar value</param>
        public void GetDocVar(string name, out string val)
        {
            val = "";

            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.GetDocVar(name, out val);

                return;
            }

            if (_coreFormProc == null)
                return;

            string s;
            _coreFormProc.GetDocVar(name, out s);

            val = s;
        }

        /// <summary>
        /// Deletes a Docvar based on name.  Although the docvary may not actually be removed from the document,
        /// it will not be available to Get.
        /// </summary>
        /// <param name="name">docvar name</param>
        /// <returns>True=Successfully deleted</returns>
        public bool DeleteDocVar(string name)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.DeleteDocVar(name);

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.DeleteDocVar(name);
        }

        /// <summary>
        /// Gets the maximum length of a docvar in KBytes that can be inserted.  Length includes name, "=" delim value,
        /// and any overhead.  255 or (2 to the power of 8 minus 1) is a safe number that works for all document types.
        /// </summary>
        /// <returns>int</returns>
        public int GetMaxDocVarSize()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetMaxDocVarSize();

            // Without the other processor the limit is fixed at 255.
            return 255;
        }

        #endregion

        #region Span Marks

        /// <summary>
        /// Whether or not this form processor currently has a way of spanning markas.
        /// </summary>
        /// <returns>bool</returns>
        public bool CanCreateSpanItem()
        {
            return _altInsertFormProc == null || _altInsertFormProc.CanCreateSpanItem();
        }

        public virtual ISpanItem CreateSpanItem(string szStmt, string szFileName, STMT_TYPE type)
        {
	        return null;
        }

        public void SetNextSpanID(int nSpanID)
        {
            if (_altInsertFormProc != null)
                _altInsertFormProc.SetNextSpanID(nSpanID);
        }

        public virtual bool BeginMark(ISpanItem pItem) => false;

        public virtual bool EndMark(ISpanItem pItem) => false;

        /// <summary>
        /// Create Dot Command Form Processor which is used to evaluate dot commands within the document. 
        /// a document and evaluating dot commands.  This will fail and return NULL if an existing dot command form
        /// processor is still in use.
        /// </summary>
        /// <returns>IDotCmdFormProc</returns>
        public IDotCmdFormProc CreateDotCmdFormProc()
        {
            // Returns null when the dot command processor cannot be initialized.
            DocxDotCodeFormProcWrapper formProc = new DocxDotCodeFormProcWrapper(new DocxDotCodeFormProc(_coreFormProc, true));
            if (!formProc.Initialize())
                formProc = null;

            return formProc;
        }

        /// <summary>
        /// Free the dot command form processor.
        /// </summary>
        /// <param name="formProc">Dot command form processor to free.</param>
        public void FreeDotCmdFormProc(IDotCmdFormProc formProc)
        {
            // The cast throws if the processor passed in was not created by CreateDotCmdFormProc.
            DocxDotCodeFormProcWrapper docxFormProc = (DocxDotCodeFormProcWrapper)formProc;
            docxFormProc.Uninitialize();
            docxFormProc.Dispose();
        }

        public bool IsField()
        {
            return _altInsertFormProc != null && _altInsertFormProc.IsField();
        }

        public bool HasEscapedFieldMkr()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.HasEscapedFieldMkr();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.HasEscapedFieldMkr();
        }

        public void SetIntraTableDeleteMode(bool intraTableDeleteModeOn)
        {
            if (_altInsertFormProc != null)
                _altInsertFormProc.SetIntraTableDeleteMode(intraTableDeleteModeOn);
        }

        public void SetContiguousDeleteMode(bool contiguousDeleteModeOn)
        {
            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.SetContiguousDeleteMode(contiguousDeleteModeOn);

                return;
            }

            if (_coreFormProc == null)
                return;

            _coreFormProc.SetContiguousDeleteMode(contiguousDeleteModeOn);
        }

        public bool PurgeSpanInfo(bool delModTextBkmks, bool delAnsBkmks)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.PurgeSpanInfo( delModTextBkmks, delAnsBkmks);

            _coreFormProc.PurgeSpanInfo(delModTextBkmks, delAnsBkmks);

            return true;
        }

        /// <summary>
        ///  Inserts a file made up of supported format at the current insertion point.
        /// </summary>
        /// <param name="filename">The fully qualified filename of the file to be inserted.</param>
        /// <param name="options">Options for controlling insert.</param>
        public bool AppendFile(string filename, INSERT_FILE_OPTIONS options)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.AppendFile(filename, options);

            if (_coreFormProc == null)
                return false;

            DocxFormProc.InsertOptions insertOptions = DocxFormProc.InsertOptions.None;
            // Only the header, footer and image flags carry over to the DOCX options; other
            // INSERT_FILE_OPTIONS flags are dropped.
            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_HEADER))
                insertOptions |= DocxFormProc.InsertOptions.KeepHeader;

            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_FOOTER))
                insertOptions |= DocxFormProc.InsertOptions.KeepFooter;

            if (options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_FILE))
                insertOptions |= DocxFormProc.InsertOptions.ExtractImage;

            // The result fails either when the core reports failure or when it records an error
            // without reporting one.
            return _coreFormProc.AppendFile(filename, insertOptions) && !_coreFormProc.HasError();
        }

        /// <summary>
        /// Inserts multiple files made up of supported formats at the current insertion point. 
        /// </summary>
        /// <param name="pFiles">Files to insert.</param>
        /// <param name="options">Options for controlling insert.</param>
        public bool AppendFiles(string[] pFiles, INSERT_FILE_OPTIONS options)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.AppendFiles(pFiles, options);

            if (_coreFormProc == null)
                return false;

            DocxFormProc.InsertOptions insertOptions = DocxFormProc.InsertOptions.None;
            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_HEADER))
                insertOptions |= DocxFormProc.InsertOptions.KeepHeader;

            if (options.HasFlag(INSERT_FILE_OPTIONS.KEEP_FOOTER))
                insertOptions |= DocxFormProc.InsertOptions.KeepFooter;

            if (options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_FILE))
                insertOptions |= DocxFormProc.InsertOptions.ExtractImage;

            // The core's return value is not used here; success is judged only by its error state.
            _coreFormProc.AppendFiles(pFiles, insertOptions);

            return !_coreFormProc.HasError();
        }

        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos)
        {
            return InsertFileBuf(pBuf, lBufSize, out ppStartPos, INSERT_FILE_OPTIONS.KEEP_NONE);
        }

        public bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options)
        {
            Util.NotImplemented();

            ppStartPos = null;
            return false;
        }

        /// <summary>
        /// Returns whether or not an error is associated with most recent operation.
        /// </summary>
        public bool HasError() => !string.IsNullOrEmpty(GetErrorText());

        /// <summary>
        /// Return any error from last FormProc operation.
        /// </summary>
        public string GetErrorText() => _altInsertFormProc != null ? _altInsertFormProc.GetErrorText() : _coreFormProc.GetError();

        /// <summary>
        /// Allocate a positional marker.
        /// </summary>
        public IFormMarker AllocMarker()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.AllocMarker();

            // The new marker is tied to this instance; the core position it holds is filled in by
            // GetPos or GetDirectFormProcStartPos.
            return new DocxAsmFormProcMkr(this);
        }

        public void FreeMarker(IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.FreeMarker(mkr);

                return;
            }

            // We don't need to free anything...garbage collection will handle it.
        }

        public bool GetPos(IFormMarker mkr)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetPos(mkr);

            DocxAsmFormProcMkr pMarker = mkr as DocxAsmFormProcMkr;
            if (pMarker == null)
                return false;

            _coreFormProc.GetPos(pMarker.Pos());

            // Same as GetDirectFormProcStartPos: the trailer flag goes with the position.
            pMarker.SetAtTrailer(_atTrailer);

            return true;
        }

        public FORMPROC_CLASS GetClass() => FORMPROC_CLASS.FC_TEXT;

        public bool Reset()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Reset();

            if (_coreFormProc == null)
                return false;

            _coreFormProc.Reset();

            _atTrailer = false;

            return true;
        }

        /// <summary>
        /// Always false for DOCX, even inside a table.
        /// </summary>
        public bool InTable()
        {
            // this isn't valid in the docx form processor because for table content
            // it returns a single field

            return false;
        }

        public void AssociateDataWithField(string data)
        {
            if (_altInsertFormProc != null)
            {
                _altInsertFormProc.AssociateDataWithField(data);
                return;
            }

            _coreFormProc.AssociateDataWithField(data);
        }

        public bool Insert(string text)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Insert(text);

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.Insert(text);
        }

        /// <summary>
        /// Replace the current field with the entire contents of an external file.  The external file name is stored in the field code.
        /// </summary>
        public bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr)
        {
            return InsertFile(logicalFilename, physicalFilename, mkr, INSERT_FILE_OPTIONS.KEEP_NONE);
        }

        public bool InsertFile(string logicalFilename, string physicalFilename, IFormMarker mkr, INSERT_FILE_OPTIONS options)
        {
            if (_altInsertFormProc != null)
            {
                // The depth counts inserts handed to the other processor, so EndInsertFile can
                // send the same number of ends back to it.
                _altInsertDepth++;

                return _altInsertFormProc.InsertFile(logicalFilename, physicalFilename, mkr, options);
            }

            if (_coreFormProc == null)
                return false;

            if (!(mkr is DocxAsmFormProcMkr))
                return false;

            EvmeDex.Platform.Utility.HDFileName fileName = new EvmeDex.Platform.Utility.HDFileName(physicalFilename);
            EvmeDex.Platform.Utility.FileType type = Util.GetFileType(fileName);

            DocxFormProc.FileType fileType;
            switch (type)
            {
                case FileType.RichTextTemplate:
                case FileType.RichTextDocument:
                    fileType = DocxFormProc.FileType.Rtf;
                    break;

                case FileType.PlainTextTemplate:
                case FileType.PlainTextDocument:
                    fileType = DocxFormProc.FileType.Txt;
                    break;

                case FileType.MSWordTemplateX:
                case FileType.MSWordTemplateM:
                case FileType.MSWordDocumentX:
                case FileType.MSWordDocumentM:
                    fileType = DocxFormProc.FileType.WordprocessingML;
                    break;

                default:
                    fileType = DocxFormProc.FileType.Unknown;
                    break;
            }

            DocxAsmFormProcMkr clonedMkr = new DocxAsmFormProcMkr(this);
            clonedMkr.Duplicate(mkr);


            // The current core processor, insert marker, options and trailer are saved before
            // being replaced, so EndInsertFile can restore the outer document after the nested one
            // has been filled in; each InsertFile must be matched by one EndInsertFile or the
            // stack and the outer state drift apart.
            SDocxInsertLevel insertLevel = new SDocxInsertLevel
            {
                _coreFormProc = _coreFormProc,
                _insertPos = _insertPos,
                _options = options,
                _insertTrailer = _insertTrailer
            };

            _docxInsertStack.Push(insertLevel);

            if (fileType == DocxFormProc.FileType.WordprocessingML)
            {
                // A WordprocessingML file gets its own core processor, opened without unfolding,
                // so field reads and edits that follow act on the inserted file until
                // EndInsertFile merges it back.
                _coreFormProc = new DocxFormProc(true, _coreFormProc.FormProcMode, _coreFormProc.IdGenerator);
                InitFormProcImpl(physicalFilename, false);
                _coreFormProc.GoToLastInsertPos(false);
            }
            else
            {
                if (_altInsertFormProc == null)
                {
                    _docxInsertStack.Pop();

                    return false;
                }

                _altInsertFormProc.GoToLastInsertPos();
            }

            // The marker is copied rather than kept, so later moves of the caller's marker do not
            // shift the point where the inserted file lands.
            _insertPos = clonedMkr;
            // Each insert level starts with no trailer; the outer trailer was saved on the stack
            // and comes back in EndInsertFile.
            _insertTrailer = "";

            return true;
        }

        /// <summary>
        /// Complete the file insertion operation started with InsertFile.
        /// </summary>
        public bool EndInsertFile(bool forceExcludeLastEop, out bool insertedContent)
        {
            insertedContent = false;

            // Only inserts counted in _altInsertDepth are ended by the other processor; once the
            // count reaches zero, this instance's own stack is unwound.
            if (_altInsertFormProc != null && _altInsertDepth > 0)
            {
                _altInsertDepth--;

                return _altInsertFormProc.EndInsertFile(forceExcludeLastEop, out insertedContent);
            }

            if (_coreFormProc == null)
                return false;

            if (_insertPos == null)
                return false;

            if (_docxInsertStack.Count() == 0)
                return false;

            // The level is popped before the merge, so the merge is done by the outer processor
            // that was saved when the insert began.
            SDocxInsertLevel insertLevel = _docxInsertStack.Pop();

            if (_altInsertFormProc == null)
            {
                // The options saved at InsertFile time are used here, not options passed to the
                // end call.
                DocxFormProc.InsertOptions insertOptions = DocxFormProc.InsertOptions.None;
                if (insertLevel._options.HasFlag(INSERT_FILE_OPTIONS.KEEP_HEADER))
                    insertOptions |= DocxFormProc.InsertOptions.KeepHeader;

                if (insertLevel._options.HasFlag(INSERT_FILE_OPTIONS.KEEP_FOOTER))
                    insertOptions |= DocxFormProc.InsertOptions.KeepFooter;

                if (insertLevel._options.HasFlag(INSERT_FILE_OPTIONS.IMAGE_FILE))
                    insertOptions |= DocxFormProc.InsertOptions.ExtractImage;

                // The final paragraph mark of the inserted file is dropped before the merge when
                // the caller forces it.
                if (forceExcludeLastEop)
                    _coreFormProc.ExcludeLastEop();

                // The outer processor takes in the whole nested processor at the saved marker;
                // insertedContent reports whether anything was added.
                insertLevel._coreFormProc.InsertFormProc(_insertPos.Pos(), _coreFormProc, insertOptions, out insertedContent);
            }

            // The outer state is restored in full and the trailer flag is cleared, so the next
            // field read starts in the outer document and not on a trailer left over from the
            // nested one.
            _coreFormProc = insertLevel._coreFormProc;
            _insertPos = insertLevel._insertPos;
            _insertTrailer = insertLevel._insertTrailer;
            _atTrailer = false;

            return !_coreFormProc.HasError();
        }

        public bool Save()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.Save();

            if (_coreFormProc == null)
                return false;

            return _coreFormProc.Save();
        }

        public bool SaveAs(string fileName)
        {
            return SaveAs(fileName, FileType.UnknownFileType, null);
        }

        public bool SaveAs(string fileName, FileType fileType)
        {
            return SaveAs(fileName, fileType, null);
        }

        public bool SaveAs(string fileName, FileType fileType, string optionsJSON)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.SaveAs(fileName, fileType, optionsJSON);

            if (_coreFormProc == null)
                return false;

            // The file type and options are accepted but not passed to the core save.
            return _coreFormProc.SaveAs(fileName);
        }

        public bool GetNextField() => GetNextField(true);

        public bool GetNextField(bool notPreparse)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetNextField(notPreparse);

            if (_coreFormProc == null)
                return false;

            // After the trailer has been reported, the next call ends the walk and does not read
            // further into the document.
            if (_atTrailer)
            {
                _atTrailer = false;

                return false;
            }

            // The trailer is a field held only in memory that follows the last real field of an
            // inserted file. When the document runs out of fields and a trailer is set, the reader
            // stops on the trailer once; the next call clears _atTrailer and returns false.
            bool fieldExists = _coreFormProc.GetNextField12();

            if (!fieldExists)
            {
                if (_insertTrailer.Length > 0)
                {
                    _atTrailer = true;
                    fieldExists = true;
                }
                else
                {
                    // With no trailer set, the core processor is asked for a next field a second
                    // time.
                    fieldExists = _coreFormProc.GetNextField12();
                }
            }

            return fieldExists;
        }

        public bool GetFieldText(out string fldText)
        {
            return GetFieldText(out fldText, true);
        }

        public bool GetFieldText(out string fldText, bool bNotPreparse)
        {
            fldText = "";

            if (_altInsertFormProc != null)
                return _altInsertFormProc.GetFieldText(out fldText, bNotPreparse);

            if (_coreFormProc == null)
                return false;

            // While positioned on the trailer, field text comes from _insertTrailer and not from
            // the document.
            if (_atTrailer)
            {
                fldText += _insertTrailer;

                return true;
            }

            return _coreFormProc.GetFieldText12(out fldText);
        }

        public bool SetFieldText(string text)
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.SetFieldText(text);

            if (_coreFormProc == null)
                return false;

            // Setting text on the trailer only changes the value in memory; the document is not
            // touched.
            if (_atTrailer)
            {
                _insertTrailer = text;

                return true;
            }

            return _coreFormProc.SetFieldText(text);
        }

        public FORMPROC_SPECIFIC_TYPE GetSpecificType() => FORMPROC_SPECIFIC_TYPE.FST_DOCX;

        public bool AtField()
        {
            if (_altInsertFormProc != null)
                return _altInsertFormProc.AtField();

            if (_coreFormProc == null)
                return false;

            // A trailer counts as a field only while it holds text, so an empty trailer is never
            // treated as one.
            if (_atTrailer)
                return _insertTrailer.Length > 0;

            return _coreFormProc.AtField;
        }

        public bool SetInsertMode(bool insertModeOn)
        {
            return _altInsertFormProc == null || _altInsertFormProc.SetInsertMode(insertModeOn);
        }

        /// <summary>
        /// Determines whether characters will be inserted before the current character or in place of the current character.
        /// Text is inserted before (to the left of) the current character when insert mode is true.
        /// </summary>
        /// <returns>True if the new state is on.</returns>
        public bool GetInsertMode()
        {
            // Always true; SetInsertMode changes nothing here unless the other processor is
            // active.
            return true;
        }

        #endregion

        #endregion

        #region General Helper Methods

        DocxBaseFormProc.DocxCode ConvertCode(TEXT_CODE code)
        {
            // Codes with no DOCX equivalent, including TEXT_CODE_CHAR, map to EndOfFileCode.
            // Append(TEXT_CODE) therefore passes EndOfFileCode for them.
            DocxBaseFormProc.DocxCode docxCode = DocxBaseFormProc.DocxCode.EndOfFileCode;
            switch (code)
            {
                case TEXT_CODE._BF:
                    docxCode = DocxBaseFormProc.DocxCode.BeginHdFieldCode;
                    break;
                case TEXT_CODE._EF:
                    docxCode = DocxBaseFormProc.DocxCode.EndHdFieldCode;
                    break;
                case TEXT_CODE._HRT:
                    docxCode = DocxBaseFormProc.DocxCode.ParagraphMarkCode;
                    break;
                case TEXT_CODE.NONE:
                    break;
                case TEXT_CODE._EOF:
                    break;
                case TEXT_CODE._SRT:
                    break;
                case TEXT_CODE.CODE:
                    break;
            }

            return docxCode;
        }

        /// <summary>
        /// DOCX codes not listed here come back as TEXT_CODE_NULL.
        /// </summary>
        private TEXT_CODE ConvertCode(DocxBaseFormProc.DocxCode code)
        {
            switch (code)
            {
                case DocxBaseFormProc.DocxCode.TextCharCode:
                    return TEXT_CODE.CODE;
                case DocxBaseFormProc.DocxCode.BeginHdFieldCode:
                    return TEXT_CODE._BF;
                case DocxBaseFormProc.DocxCode.EndHdFieldCode:
                    return TEXT_CODE._EF;
                case DocxBaseFormProc.DocxCode.EndOfFileCode:
                    return TEXT_CODE._EOF;
                case DocxBaseFormProc.DocxCode.ParagraphMarkCode:
                    return TEXT_CODE._HRT;
                default:
                    break;
            }

            return TEXT_CODE.NONE;
        }

        #endregion

        #region InsertFormat implementation not supported

        /// <summary>
        /// Insert a fragment of WordML.
        /// </summary>
        public virtual bool InsertTxt(string text)
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin a run of text.
        /// </summary>
        public bool BeginRun()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// End the run.
        /// </summary>
        public bool EndRun()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin end-of-row text.
        /// </summary>
        public bool BeginEndOfRowText()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// End end-of-row text.
        /// </summary>
        public bool EndEndOfRowText()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin bold.
        /// </summary>
        public bool BeginBold()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin italics.
        /// </summary>
        public bool BeginItalic()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin superscript
        /// </summary>
        public bool BeginSuper()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin foreground color
        /// </summary>
        /// <param name="red">Red</param>
        /// <param name="green">Green</param>
        /// <param name="blue">Blue</param>
        public bool BeginFgndColor(byte red, byte green, byte blue)
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin background color
        /// </summary>
        /// <param name="red">Red</param>
        /// <param name="green">Green</param>
        /// <param name="blue">Blue</param>
        public bool BeginBgndColor(byte red, byte green, byte blue)
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Mark the beginning of a footnote or endnote.
        /// </summary>
        public bool BeginFootnote(bool isEndnote, int id)
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Mark the end of a footnote or endnote.
        /// </summary>
        public bool EndFootnote()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Insert a footnote character.
        /// </summary>
        public bool InsertAutoFootnoteChar()
        {
            Util.NotImplemented();
            return false;
        }

        /// <summary>
        /// Begin a footmote reference.
        /// </summary>
        public bool BeginFootnoteRef(bool isEndnote, out int pnId)
        {
            Util.NotImplemented();
            pnId = 0;
            return false;
        }

        /// <summary>
        /// End a footnote reference.
        /// </summary>
        public bool EndFootnoteRef()
        {
            Util.NotImplemented();
            return false;
        }
        #endregion
    }
}
