using System;
using System.IO;
using System.Text;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Form processor for plain text documents.
	/// </summary>
	public class PlainTextCoreFormProc : CTextFormProc, ITextFormProcExtender
	{
        /// <summary>
        /// Mode the processor was built with, as kept by the base type.
        /// </summary>
        internal FormProcMode FormProcMode
        {
            get { return _mode; }
        }

		protected   bool			_bDropParaMarks;
		protected	System.Text.Encoding _encoding;

        public      TCharVFile      _f;
		public		TCharVFile		_repeatVF;

		public		string			_sErrorTxt;

        public		bool            _hasNoContent;

        /// <summary>
        /// Construct a new, empty object
        /// </summary>
        public PlainTextCoreFormProc(FormProcMode mode)
            :
            base(mode)
        {
            Init();

            _f = new TCharVFile();

            Reset();
        }


        /// <summary>
        /// Open the given file to create a new object
        /// </summary>
        /// <param name="filePath"></param>
        public PlainTextCoreFormProc(String filePath, FormProcMode mode)
            :
            base(mode)
        {
            Init();

            _f = new TCharVFile();

            // Set before Open so it applies while the file loads.
            GetVFile().InclFlag(TextDef.TXF_INSERT);

            Open(filePath);
        }


        /// <summary>
        /// Create a new object on the given file
        /// </summary>
        /// <param name="file"></param>
        public PlainTextCoreFormProc(TCharVFile file, FormProcMode mode)
            :
            base(mode)
        {
            Init();

            _f = file;

            Reset();
        }


        /// <summary>
        /// Open the given file without closing an already open file
        /// </summary>
        /// <param name="filePath"></param>
        public void Open(String filePath)
        {
            // Share mode ReadWrite lets other readers and writers keep the file open. The detected
            // encoding is kept and used again by SaveAs.
            GetVFile().LoadText(filePath, out _encoding, FileShare.ReadWrite);

            if(GetVFile().LastResult != 0)
            {
                String msg;
                TextDef.GetTextResMsg(out msg, GetVFile().LastResult);

                String szTxt = "Reading file '" + filePath + "' failed: " + msg;

                // On failure the virtual file becomes null and the file name is cleared. Callers
                // must check the error before making any further call that uses the file.
                SetErrorTxt(szTxt);
                _f = null;
                _filename = String.Empty;
                return;
            }

            _filename = filePath;

            Reset();
        }

		/// <summary>
		/// Constructor that builds a plain text object from a supplied buffer
		/// </summary>
		public PlainTextCoreFormProc(String szTxt, FormProcMode mode, bool bDropParaMarks)
            :
            base(mode)
		{
            Init();

            _f = new TCharVFile();

            GetVFile().InsertTStr(szTxt);

            // Overrides the default of true set by Init.
            _bDropParaMarks = bDropParaMarks;

			Reset();
		}

		public PlainTextCoreFormProc(PlainTextCoreFormProc formProc)
		{
            Init();
            Duplicate(formProc);
		}


        /// <summary>
        /// Record an error text for later processing
        /// </summary>
        /// <param name="szTxt"></param>
        public override void SetErrorTxt(String szTxt)
        {
            _sErrorTxt = szTxt;
        }

        /// <summary>
        /// Get the error text. If an error occurs, this method is guaranteed to return it
        /// </summary>
        /// <returns></returns>
        public override String GetErrorText()
        {
            return _sErrorTxt;
        }

		/**
		 * Move the cursor to where insertions should be made after
		 * inserting a form.
		 */
		public override bool GoToLastInsertPos()
		{
			GetVFile().SetTCharPos( 0, 2 );
			return true;
		}

		public void Duplicate(PlainTextCoreFormProc formProc)
		{
			base.Duplicate(formProc);

			_bDropParaMarks = formProc._bDropParaMarks;
			_encoding = formProc._encoding;

			if(_f == null)
				_f = new TCharVFile();

			// Copies the whole source text, long.MaxValue meaning "to the end". The copied text is
			// not shared with the source.
			_f.Assign(formProc._f, 0, long.MaxValue);

			// A copy buffer from an earlier Copy is not carried over.
			_repeatVF = null;

			Reset();
		}

		public void DuplicatePos(CTxtCoreMarker dst, CTxtCoreMarker src)
		{
			dst.Duplicate(src);
		}

		/**
		 * Move to the next occurance of a 'fld' code
		 * Returns true if found, false at the end of the file
		 */
		public override bool GetNextField()
		{
			return GetNextField(true);
		}
		public override bool GetNextField(bool bNotPreparse)
		{
			TEXT_CODE		code;
			bool			bFound = true;
			long			pos = 0;
			
			// Cleared so a previous field's end marker is never reused for the new field.
			_bEndOfFieldSet = false;  // Reset the end of field marker

			// Let's turn on the preparsing mode.
			//
			bool preParseOn = !bNotPreparse;
			if (preParseOn)
				SetPreParseMode(preParseOn);

			// if we are at a field and the next code is a field beginning marker, 
			// move past it
			//
			code = PeekAtNextCode();
			// When already on a field, its '«' is skipped so the same field is not found again.
			if (_bAtField && code == TEXT_CODE._BF)
				ReadNextCode();

			// Search for the next field beginning marker
			//
			code = TEXT_CODE.NONE;

			while (bFound && code != TEXT_CODE._BF)
			{
				// Store the current position in case this code is a field beginning marker
				//
				pos = GetTCharPos();

				// Read the next code
				//
				code = ReadNextCode();

				if (code == TEXT_CODE._BF)
				{
					// In version 4, escaped field markers were not supported.
					// In version 5, an escaped field marker is two consecutive field markers.
					//
					// At this point, we know that the user just read a field beginning marker
					//	(the read of a field end marker is handled below).
					//
					// Before we recognize this as a field, we want to make sure that 
					// this field marker is not followed by another field marker,
					// in which case the user should be reading text until a field end marker.
					//
					
					if (PeekAtNextCode() == TEXT_CODE._BF)
					{
						// First skip over this field marker
						//
						ReadNextCode();

						// Set the escaped field marker flag
						//
						_bHasEscapedFldMkr = true;

						// This code is text, so this is not the field we are looking for.
						//
						code = TEXT_CODE.CODE;
					}
				}
				else if (code == TEXT_CODE._EOF)
					bFound = false;
			}

			// Moves back to just before the '«', so GetFieldText starts on the marker.
			if (code == TEXT_CODE._BF)
				SetTCharPos(pos);

			_bAtField = bFound;
			return bFound;
		}


		/**
		 * Rewind to the beginning of the file
		 */
		public override bool Reset()
		{
			_hasNoContent = false;
			GetVFile().Reset();
			return(base.Reset()); // return value comes from the base type
		}
		public override TEXT_CODE ReadNextCode()
		{
			return PlainTextFormProcExtensions.ReadNextCode(this, null, false);
		}
		public override TEXT_CODE ReadNextCode(out char pc)
		{
			CharRef pChar = new CharRef();
			TEXT_CODE code = PlainTextFormProcExtensions.ReadNextCode(this, pChar, false);
			pc = pChar.Value;
			return code;
		}
        public override TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet)
        {
            CharRef pChar = new CharRef();
            TEXT_CODE code = PlainTextFormProcExtensions.ReadNextCode(this, pChar, forceFullCodeSet);
            pc = pChar.Value;
            return code;
        }

        /**
		 * ReadPrevCode: to read a code backwards. Returns _EOF at the start of the file
		 */
        public override TEXT_CODE ReadPrevCode()
        {
            return ReadPrevCode(null);
        }
        public override TEXT_CODE ReadPrevCode(out char pc)
		{
            CharRef pChar = new CharRef();
            TEXT_CODE code = ReadPrevCode(pChar);
            pc = pChar.Value;
            return code;
		}
		private TEXT_CODE ReadPrevCode(CharRef pChar)
		{
			// Any backward read leaves field context, so both field flags are dropped.
			_bAtField = _bEndOfFieldSet = false;
			char	c; 
			GetVFile().ReadPrevTChar(out c);
			
			if(GetVFile().EndOfFile)
				return TEXT_CODE._EOF;

			long lStartPos = GetVFile().GetTCharPos();

			TEXT_CODE	code = CharToType(c);

			if (code == TEXT_CODE._HRT)
			{
				char h;
				// note second char of *r*n can equal c, so check it is either a *r*n *n*r or not a CRLF
				GetVFile().ReadPrevTChar(out h);
                // Only two different line characters, such as "\r\n" read backwards, make one
                // paragraph mark. For "\n\n" or a lone '\r' the second read is undone and the
                // character is returned as text.
                if ((h == c) || (h != '\r' && h != '\n'))
                {
                    GetVFile().SetTCharPos(lStartPos);
                    code = TEXT_CODE._ASC;
                }
			}
            if (pChar != null)
                pChar.Value = c;
            return code;
        }
		public override TEXT_CODE PeekAtNextCode()
		{
			return PlainTextFormProcExtensions.PeekAtNextCode(this, null);
		}

		public override TEXT_CODE PeekAtNextCode(out char pc)
		{
            CharRef pChar = new CharRef();
            TEXT_CODE code = PlainTextFormProcExtensions.PeekAtNextCode(this, pChar);
            pc = pChar.Value;
            return code;
		}
		public override TEXT_CODE PeekAtPrevCode()
		{
			return PlainTextFormProcExtensions.PeekAtPrevCode(this, null);
		}
		public override TEXT_CODE PeekAtPrevCode(out char pc)
		{
            CharRef pChar = new CharRef();
            TEXT_CODE code = PlainTextFormProcExtensions.PeekAtPrevCode(this, pChar);
            pc = pChar.Value;
            return code;
		}

		/// <summary>
		/// copies the text between the position of mkr and the current position
		/// into text.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="mkr"></param>
		/// <returns></returns>
		public override bool ReadTextFromPosToCurPos(out String text, IFormMarker mkr)
		{
			CTxtCoreMarker mkr2 = (CTxtCoreMarker)AllocMarker();

			// The current position is the end of the range, and the marker is its start. The
			// cursor ends at the old current position.
			GetPos(mkr2); // cache the current position
			SetPos(mkr);

			StringBuilder sb = new StringBuilder();

			while(_f.GetTCharPos() < mkr2.GetPos())
			{
				char ch;
				TEXT_CODE code = ReadNextCode(out ch);

				switch(code)
				{
					// Only characters that stand for themselves are collected. Other codes are
					// read but dropped.
					case TEXT_CODE._HRT:
					case TEXT_CODE._HPG:
					case TEXT_CODE._HYP:
					case TEXT_CODE._ASC:
					case TEXT_CODE._TAB:
					case TEXT_CODE._BF:
					case TEXT_CODE._EF:
						sb.Append(ch);
						break;

					case TEXT_CODE.CODE:
						break;

					case TEXT_CODE._EOF:
						break;

					case TEXT_CODE.RWND:
						break;

					case TEXT_CODE.RWST:
						break;

					case TEXT_CODE.CLND:
						break;
				} // switch
			} // while
			
			text = sb.ToString();

			FreeMarker(mkr2);

			return !HasError();
		}

		/**
		 * AllocMarker: Allocate space for a position marker
		 */
		public override IFormMarker AllocMarker()
		{
			return(new CTxtCoreMarker());
		}

		/**
		 * GetPos: Get the current position
		 */
		public override bool GetPos(IFormMarker pMkr)
		{
			CTxtCoreMarker mkr = pMkr as CTxtCoreMarker;

			if(mkr != null)
			{
				long curPos = GetVFile().GetTCharPos();
				mkr.SetPos(curPos);

				return true;
			}

			return false;
		}

		/**
		 * SetPos: Return to a saved position
		 */
		public override bool SetPos(IFormMarker pMkr)
		{
			CTxtCoreMarker mkr = pMkr as CTxtCoreMarker;

			if(mkr != null)
			{
				GetVFile().SetTCharPos(mkr.GetPos());
				// Reset doesn't clear this attribute. We must clear it here so that the field
				// will be cleaned out properly if preparse mode is true.
				//
				_bAtField = false;
				_bEndOfFieldSet = false;  // Reset the end of field marker

				return true;
			}

			return false;
		}

		public virtual long GetTCharPos()
		{
			return(GetVFile().GetTCharPos());
		}

		public void GetStartPos(CTxtCoreMarker mkr)
		{
            try
            {
                mkr.Reset();
            }
            catch (Exception e)
            {
                SetErrorTxt(e.Message);
            }
		}

		public virtual void SetTCharPos(long lPos)
		{
			GetVFile().SetTCharPos(lPos);
		}

		/*
		 * AtEndOfPara: Return true if there are no more 'relevant' codes
		 * left before the end of the current paragraph.
		 */
		public override bool AtEndOfPara()
		{
			// we want to know if the next code is a hrt, which means we are at the end of a paragraph
			return PeekAtNextCode() == TEXT_CODE._HRT;
		}

		/*
		 * InTable: Return true if the processing position is within
		 * a table.
		 */
		public override bool InTable()
		{
			return(false);
		}

		/*
		 * GetTableTopPos: Plain text has no tables.
		 */
		public virtual bool GetTableTopPos(IFormMarker pMkr)
		{
			return(false);
		}

		/// <inheritdoc />
		public override void AssociateDataWithField(string data)
		{
			// No extra tricks are done in plain text
		}

		/*
		 * Insert: Insert a string into the document at the current
		 * proccessing position.
		 */
		public override bool Insert(String strPtr)
		{
			if(_bDropParaMarks)
			{
				// With dropping on, a character 182 that is directly followed by "\r\n" is removed
				// and the "\r\n" is kept. For example, "a¶\r\nb" becomes "a\r\nb". A 182 without
				// both following characters is kept.
				int nLen = strPtr.Length;
				StringBuilder sb = new StringBuilder(nLen);
				for(int i = 0; i < nLen; ++i)
				{
					// check for 'phony' paragraph markers returned by reader
					if(strPtr[i] != (char)182 || i + 2 >= nLen || strPtr[i + 1] != '\r' || strPtr[i + 2] != '\n')
					{
						sb.Append(strPtr[i]);
					}
				}
				GetVFile().InsertTStr(sb.ToString());
			}
			else
				GetVFile().InsertTStr(strPtr);

			_hasNoContent = false;
			return(true);
		}


		/// <summary>
		/// Insert the given text.
		/// </summary>
		/// <param name="szText">The text to insert.</param>
		/// <param name="bInsBefEOP">if true, the given text is inserted before any trailing end-of-paragraph codes at current position.</param>
		/// <param name="pszFontName">The name of the font.</param>
		public override bool Insert(string szText, bool bInsBefEOP, string pszFontName)
		{
			long lTempPos = GetVFile().GetTCharPos();
			
			// Steps back over trailing paragraph characters so the text goes in before them.
			// "\r\n" steps back two; "\n\n" steps back only one. The font name is not used for
			// plain text.
			if (bInsBefEOP)
			{
				char	c;
				GetVFile().ReadPrevTChar(out c);

				// With the addition of the new linefeed code, we need to detect up to two
				// trailing end-of-paragraph codes at the current position.  If no EOPs are
				// seen, then we simply do an insert at the current position.
				//
				if (c == '\r' || c == '\n')
				{
					char	c2;
					GetVFile().ReadPrevTChar(out c2);
					
					// If the second code is not an end-of-paragraph code, or is the same as the first,
					// step forward over it again. This handles the problem in Windows where a CRLF is
					// now stored as a pair of HRTs.
					//
					if (((c2 != '\r') && (c2 != '\n')) || (c == c2))
						GetVFile().ReadTChar(out c2);
				}
				else
					GetVFile().SetTCharPos(lTempPos);	// No EOPs seen.

			}
			
			_hasNoContent = false;
			return Insert(szText);
		}

		/**
		 * Insert: Insert a pFormProc into the current document at the current
		 * position.
		 */
		public override bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options)
		{
			PlainTextCoreFormProc pFp = pFormProc as PlainTextCoreFormProc;

			if(pFp == null)
				return false;

			// Rewinds the source. Its whole text from 0 to the end is then inserted at this
			// document's current position.
			pFp.GetVFile().SetTCharPos(0);
			GetVFile().InsertTChars(
				pFp._f,
				0, long.MaxValue);

			_hasNoContent = false;
			return(true);
		}

		// Inserts the given formatting, if type TEXT_CODE._HRT, ._SPG, ._HPG, ._SRT, ._HYP, ._TAB, ._BF,
		// ._EF, ._BB, or ._EB is specified. Not all codes are supported in this formproc type.
		public override bool Insert(TEXT_CODE code)
		{
            bool success = false;
            switch (code)
            {
                // A paragraph mark is written as "\r\n", which matches CodeSize for _HRT being 2.
                case TEXT_CODE._HRT:
                    GetVFile().InsertTStr("\r\n");
                    success = true;
                    break;
                // Codes with no plain-text form count as success without writing anything.
                case TEXT_CODE._SPG:
                    success = true;
                    break;
                case TEXT_CODE._HPG:
                    GetVFile().InsertTChar('\f');
                    success = true;
                    break;
                case TEXT_CODE._SRT:
                    success = true;
                    break;
                case TEXT_CODE._HYP:
                    GetVFile().InsertTChar('-');
                    success = true;
                    break;
                case TEXT_CODE._TAB:
                    GetVFile().InsertTChar('\t');
                    success = true;
                    break;
                case TEXT_CODE._BF:
                    GetVFile().InsertTChar('«');
                    success = true;
                    break;
                case TEXT_CODE._EF:
                    GetVFile().InsertTChar('»');
                    success = true;
                    break;
                case TEXT_CODE._BB:
                    success = true;
                    break;
                case TEXT_CODE._EB:
                    success = true;
                    break;
            }
            // An unhandled code fails and leaves the no-content flag as it was.
            if (success)
                _hasNoContent = false;
            return success;
        }

		/*
		 * Insert the contents of the TCharVFile
		 */
		public virtual bool Insert(TCharVFile pvf)
		{
			GetVFile().InsertTChars(pvf, 0, long.MaxValue);
			_hasNoContent = false;
			return(true);
		}

		/*
		 * InsertFormProc: Insert the contents of pFormProc into the processing
		 * stream as 'noise'. Does not mark fields for activation.
		 */
		public bool InsertFormProc(CTxtCoreMarker mkr, PlainTextCoreFormProc formProc, out bool insertedContent)
		{
            insertedContent = true;
			try
			{
				PlainTextCoreFormProc pFormProcIn = formProc;

				if(pFormProcIn == null)
					return(false);

				// A source flagged as empty is skipped but still counts as success.
				// insertedContent tells the caller nothing was added.
				if(pFormProcIn._hasNoContent)
				{
					insertedContent = false;
					return(true);
				}

				pFormProcIn.GetVFile().SetTCharPos(0);

				GetVFile().InsertTChars(
					pFormProcIn._f,
					0, long.MaxValue);

				return(true);
			}
			catch(Exception e)
			{
				SetErrorTxt(e.Message);
				return(false);
			}
		}

		/*
		 * InsertFile: Read in a file and insert it into the current document.
		 */
		public override bool InsertFile(String szLogicalFilename, String szPhysicalFilename, IFormMarker pMkr)
		{
			return InsertFile(szLogicalFilename, szPhysicalFilename, pMkr, INSERT_FILE_OPTIONS.KEEP_NONE);
		}
		public override bool InsertFile(String szLogicalFilename, String szPhysicalFilename, IFormMarker pMkr, INSERT_FILE_OPTIONS options)
		{
			TCharVFile		tvfFormProc = new TCharVFile();

			tvfFormProc.LoadText(szPhysicalFilename, FileShare.Read);

			// A load failure is copied into this file's result so callers see it through
			// LastResult.
			if(tvfFormProc.LastResult != 0)
			{
				GetVFile().LastResult = tvfFormProc.LastResult;
				return(false);
			}

			GetVFile().InsertTChars(tvfFormProc, 0, long.MaxValue);

			return(true);
		}

		/*
		 * StripFile: Put the contents of the current document from the
		 * current position into buffer. No more than 4096 characters
		 * are read.
		 */
		public override int StripFile(out String buffer)
		{
			TCharVFile pvf = GetVFile();

			int			count;

			// Capped at 4096, so the cast to int cannot overflow. At the end of the file the count
			// is 0 and the buffer is empty.
			count = (int) Math.Min(pvf.TCharLength() - pvf.GetTCharPos(), 4096);

			char[]	buf = new char[count];

			for(int x = 0; x < count; ++x)
				pvf.ReadTChar(out buf[x]);

			buffer = new String(buf);
			return(count);
		}

		/*
		 * Delete: Delete the document text at the marked position.
		 */
		public override void Delete(IFormMarker pAt)
		{
			Delete(pAt, null);
		}

		public override void Delete(IFormMarker pAt, IFormMarker pEnd)
		{
			long			start, count;
			CTxtCoreMarker	markStart = pAt as CTxtCoreMarker;
			CTxtCoreMarker	markEnd = pEnd as CTxtCoreMarker;

			if(markStart == null)
				return;

			start = markStart.GetPos();
			// Without an end marker, the range runs from the start marker to the current position.
			// For example, a start of 10 with the cursor at 25 deletes 15 characters.
			count = ((pEnd != null) ? markEnd.GetPos() : GetVFile().GetTCharPos()) - start;

			GetVFile().DeleteTChars(start, count);

			_bAtField = false;
			_bEndOfFieldSet = false;
		}


        public virtual void Clear()
        {
        }

		public virtual bool NextTableCell()
		{
			return(false);
		}

		public override bool CopyTableRow()
		{
			return CopyTableRow(false);
		}

		public override bool CopyTableRow(bool includeText)
		{
			SetErrorTxt("Attempting to copy a table row outside of a table");
			return(false);
		}

		public override bool PasteTableRow()
		{
			return(false);
		}

		public override void Copy(IFormMarker pAt)
		{
			if (!Copy(pAt, null))
				throw new Exception("Copy failed in the plain text form processor.");
		}

		private bool Copy(IFormMarker pAt, IFormMarker pEnd)
		{
			bool			success = true;
			IFormMarker		markEnd = AllocMarker();

			if (markEnd == null) 
				return false;

			long			savedPos = GetVFile().GetTCharPos();
			
			if (pEnd == null)
			{
				GetPos(markEnd);
				pEnd = markEnd;
			}

			CTxtCoreMarker markStart = pAt as CTxtCoreMarker;
			CTxtCoreMarker markEndCore = pEnd as CTxtCoreMarker;
			
			if (pAt != null && markEndCore != null)
			{
				// Takes a snapshot of the range into the paste buffer. It replaces any earlier
				// copy and can be pasted more than once.
				_repeatVF = new TCharVFile(GetVFile(), markStart.GetPos(), markEndCore.GetPos() - markStart.GetPos());
				success = (_repeatVF != null);
			}
			else
				success = false;
			
			// Copying never moves the cursor.
			GetVFile().SetTCharPos(savedPos);
			FreeMarker(markEnd);
			return(success);
		}

		public override bool Paste()
		{
			if(_repeatVF != null)
			{
				// Inserts the whole buffer and leaves it in place for further pastes.
				GetVFile().InsertTChars(_repeatVF, 0, long.MaxValue);
				return(GetVFile().LastResult == 0);
			}

			return(false);
		}

		/*
		 * DeleteEmptyParagraph:
		 */
		public override void DeleteEmptyParagraph()
		{
			_bAtField = false;
			_bEndOfFieldSet = false;  // Reset the end of field marker

			TEXT_CODE	prev	= PeekAtPrevCode();
			TEXT_CODE	next	= PeekAtNextCode();
			
			//There is no content to be inserted, therefore form proc
			//should not make any change
			if(GetVFile().TCharLength() == 0)
			{
				_hasNoContent = true;
				return;
			}

			// Leave it alone if there is any text ahead of us.
			//
			if (next == TEXT_CODE._ASC)
				return;

			// Delete an extra HRT if there's a paragraph mark here.
			//
			if (next == TEXT_CODE._HRT)
			{
				// Removes the mark ahead only if the paragraph is empty, that is, preceded by a
				// mark or at the start of the file.
				if ((prev == TEXT_CODE._HRT) || (prev == TEXT_CODE._EOF))
					GetVFile().DeleteTChars(GetVFile().GetTCharPos(), CodeSize(TEXT_CODE._HRT));
			}
				// Deal with the cursor being at the end of the file.
				//
			else if (next == TEXT_CODE._EOF) 
			{
				// Delete this paragraph's HRT (the previous HRT) if there is one.
				//
				if (prev == TEXT_CODE._HRT)
					GetVFile().DeleteTChars(GetVFile().GetTCharPos() - CodeSize(TEXT_CODE._HRT), CodeSize(TEXT_CODE._HRT));
			}
		}

		/**
		 * DeleteEndOfPara: Deletes the end-of-paragraph code at the current position.
		 */
		public override bool DeleteEndOfPara()
		{
			_bAtField = false;
			_bEndOfFieldSet = false;  // Reset the end of field marker

			if (PeekAtNextCode() == TEXT_CODE._HRT)
				GetVFile().DeleteTChars(GetVFile().GetTCharPos(), CodeSize(TEXT_CODE._HRT));

			return(true);
		}

        public override bool Save()
        {
            // A processor built from text or an empty file has no name to save to.
            if (String.IsNullOrEmpty(_filename))
            {
                SetErrorTxt("empty file name");
                return false;
            }
            return SaveAs(_filename);
        }

        public override bool SaveAs(String szFilename)
		{
			return SaveAs(szFilename, FileType.UnknownFileType, null);
		}
        public override bool SaveAs(String szFilename, FileType fileType)
        {
            return SaveAs(szFilename, fileType, null);
        }

        public override bool SaveAs(String szFilename, FileType fileType, String optionsJSON)
		{
			string		sErrText;

			// Uses the encoding detected on load, or the default set by Init.
			if(!PlainTextHelper.SaveTextAs(_f, _encoding, szFilename, fileType, optionsJSON, out sErrText))
			{
				SetErrorTxt(sErrText);
				return(false);
			}

			return(true);
		}
		
		/*
		 * GetFormType
		 */
		public virtual String GetFormType()
		{
			return("TXT");
		}

		/*
		 *  Reload
		 */
		public virtual bool Reload()
		{
			return(false);
		}

		/*
		 * Length
		 */
		public virtual long Length()
		{
			return(GetVFile().TCharLength());
		}

		/*
		 * GetSpecificType
		 */
		public override FORMPROC_SPECIFIC_TYPE GetSpecificType()
		{
			return(FORMPROC_SPECIFIC_TYPE.FST_TXT);
		}

		private static bool ReadToChar(TCharVFile pVF, char c, out String pBuff)
		{
			bool bFound = false;

			char [] buf = new char[33];

			StringBuilder sb = new StringBuilder();

			long p = pVF.GetTCharPos();

			// Read up to the terminator
			//
			while(!bFound && !pVF.Eof())
			{
				// Reads in chunks of 32, one slot short of the buffer.
				int count = pVF.ReadTChars(buf, 32);

				int i;
				// Search for the terminator
				//
				for(i = 0; i < count && buf[i] != c; ++i)
					;

				bFound = i < count;

				count = i;

				if(count > 0)
				{
					// Write out the buffer
					sb.Append(buf, 0, count);
				}
			}

			// Repositions onto the terminator itself, undoing any overread. For example, with
			// "abc»def" the position ends 3 past the start, on '»'.
			pVF.SetTCharPos(p + sb.Length);

			pBuff = sb.ToString();

			return(bFound);
		}


		/*
		 * GetFieldText
		 */
		public override bool GetFieldText(out String fldText)
		{
			return GetFieldText(out fldText, true);
		}

		public override bool GetFieldText(out String fldText, bool bNotPreparse)
		{
			_bEndOfFieldSet = false;  

			fldText = String.Empty;

			long p = GetVFile().GetTCharPos();

			char c;
			// Skips the '«' the cursor sits on, which GetNextField guarantees.
			GetVFile().ReadTChar(out c);

			if(!ReadToChar(GetVFile(), '»', out fldText))
				SetErrorTxt("The end-of-field marker is missing.");
			
			// A nested '«' makes the field invalid. This check is skipped when the end marker is
			// already missing.
			if(!HasError() && fldText.IndexOf('«') >= 0)
				SetErrorTxt("Begin-field markers are not allowed inside EvmeDex fields.");

			if(_pEndOfField == null)
				_pEndOfField = AllocMarker();
			
			if(_pEndOfField != null)
			{
				// Steps past the '»' to record the end of the field, then steps back.
				GetVFile().SetTCharPos(1, 1);
				GetPos(_pEndOfField);
				GetVFile().SetTCharPos(-1, 1);
				_bEndOfFieldSet = true;  // Store the end of field for future use
			}

			// The cursor returns to the '«', so the field can still be deleted or replaced from
			// here.
			GetVFile().SetTCharPos(p);

			_bAtField = true;

			return(!HasError());
		}

		/*
		 * Dot command interface
		 */
		public override IDotCmdFormProc CreateDotCmdFormProc()
		{
			GetVFile().SetTCharPos(0);
			// The dot command processor works on the same file, rewound to the start.
			CTXTDotCmdFormProc pNew = new CTXTDotCmdFormProc(_f);
			if(pNew != null && !pNew.Initialize())
				pNew = null;

			return(pNew);
		}

		public override void FreeDotCmdFormProc(IDotCmdFormProc pFormProc)
		{
			CTXTDotCmdFormProc pDotProc = (CTXTDotCmdFormProc)pFormProc;
			pDotProc.Uninitialize();
			pDotProc.Dispose();
			// Rewinds because the dot command processor moved the shared file position.
			GetVFile().SetTCharPos(0);
		}

		/*
		 * CharToType: Return the code type associated with a character. This function does
		 * not search for instances of CRLF, so false CRLF codes will be returned on this
		 * platform.
		 */
		public virtual TEXT_CODE CharToType(char ch)
		{
			switch ( ch )
			{
				// '\r' and '\n' each map to _HRT on their own. ReadPrevCode merges them into a
				// pair.
				case '\n':
				case '\r':
					return TEXT_CODE._HRT;
				case '\t':
					return TEXT_CODE._TAB;
				// Ctrl-Z is read as the end of the file.
				case '\u001A':
					return TEXT_CODE._EOF;
				case '«':
					return TEXT_CODE._BF;
				case '»':
					return TEXT_CODE._EF;
				case '\f':
					return TEXT_CODE._HPG;
				case '-':
					return TEXT_CODE._HYP;
				default:
					return TEXT_CODE._ASC;
			}
		}

		/*
		 * CodeSize: Return the size of the specified code
		 */
		protected long CodeSize(TEXT_CODE code)
		{
			// A paragraph mark is two characters ("\r\n"); every other code is one.
			return(code == TEXT_CODE._HRT ? 2 : 1);
		}

		/*
		 * GetMkrPtr: Safely cast an IFormMarker to a CTxtCoreMarker
		 */
		protected CTxtCoreMarker GetMkrPtr(IFormMarker pIfc)
		{
			return(pIfc as CTxtCoreMarker);
		}

		/*
		 * FindFieldEnd: Advance the file pointer to the position after the next
		 * field end code and mark it.
		 */
		protected bool FindFieldEnd(CTxtCoreMarker pMkrEnd)
		{
			TEXT_CODE	code;

			do
			{
				code = ReadNextCode();
				if(code == TEXT_CODE._EOF)
					return false;
			}
			while(code != TEXT_CODE._EF);

			pMkrEnd.SetPos(GetVFile().GetTCharPos());
			return true;
		}
		
		internal bool InsertUnicodeChar ( UInt32 dwChar )
		{
			// Values above 0xFFFF are truncated to their low 16 bits.
			char c = (char)dwChar;
			GetVFile().InsertTChar(c);
			return true;
		}

		internal TCharVFile GetVFile()
		{
			return(_f);
		}

		TCharVFile ITextFormProcExtender.GetVFile()
		{
			return(GetVFile());
		}
		
		/*
		 * Init(): Initialize all data members to their appropriate values.
		 */
		protected void Init()
		{
			_f				= null;
			_repeatVF		= null;
			// Dropping is on by default; only the text constructor can turn it off.
			_bDropParaMarks	= true;
			_encoding		= TCharVFile.DefaultEncoding;
		}

		public override void Dispose()
		{
		}
	}

}
