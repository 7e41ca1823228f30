using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc {
	
	/// <summary>
	/// This class is required by, but doesn't implement, all members of the
	/// ITextFormProc interface. Subclasses of TextFormProcBase exist implementing
	/// form processors for common file types (.ans, .rtf, .txt, .templ and Office
	/// 2007+ ({.docx, .xlsx, .pptx}) files).
	/// </summary>
	public class TextFormProcBase : FormProcBase, ITextFormProc {
		
		/// <summary>
		/// Initializes a new instance of the TextFormProcBase class
		/// </summary>
		/// <param name="fileType">The file type (e.g. FT_TEMPLATE, FT_RTF)
		/// corresponding to the type of the file being processed</param>
		public TextFormProcBase(FileType fileType)
			: base(fileType) {
			// Class is read after the base constructor has run, so it reflects the file type
			// passed in. A non-text file type fails here before any text member can be reached.
			// Every ITextFormProc member below throws NotImplementedException, so a subclass must
			// override each member its callers use. Any member it leaves alone fails only when
			// that member is called, not at construction.
			if (Class != FORMPROC_CLASS.FC_TEXT)
				throw new InvalidOperationException();
		}

		#region Implementation of ITextFormProc

		/// <summary>
		/// Positions the insertion point at the position specified by the FormMarker
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool SetPos(IFormMarker mkr) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as SetPos () except the position will be set to the first position in
		/// the field referenced by the formmarker. Thus, if the formmarker passed in is in
		/// a "field output" field, the form processor will be set after the field name
		/// and any optional information prior to display. If the insertion point is
		/// before one of these fields, it will be positioned after the field.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool SetPosAtField(IFormMarker mkr) { throw new NotImplementedException(); }
		/// <summary>
		/// Gets the position at the start of an embedded form processor
		///  control field (e.g. a multiple choice question). The current
		/// insertion point should be somewhere within the control field when calling this function.
		/// </summary>
		/// <param name="mkr">the IFormMarker instance where the script is returned</param>
		/// <returns>true on success; false on failure</returns>
		public virtual bool GetStartOfEmbeddedFormProcPos(IFormMarker mkr) { throw new NotImplementedException(); }
		/// <summary>
		/// Returns a formmarker that points to the direct script associated with the
		/// current field. The marker returned will be in the field operation, NOT
		/// the output part of the field. Thus, if called on a "field output" field,
		/// the marker points after the first "#" of the field, since no formprocessor
		/// scripts can exist in the output part of the field.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool GetDirectFormProcStartPos(IFormMarker mkr) { throw new NotImplementedException(); }
		/// <summary>
		/// The form processor should remember the last position where text was placed.
		/// This method will set the insertion point to that location.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool GoToLastInsertPos() { throw new NotImplementedException(); }
		/// <summary>
		/// Searches the current table cell for the next field.
		/// </summary>
		public virtual bool GetNextFieldInCell() { throw new NotImplementedException(); }
		/// <summary>
		/// Set the pre parsing mode. Relevant only to ANS form processors.
		/// </summary>
		/// <param name="preParseModeOn">True to turn preparsing mode on, false to off</param>
		public virtual void SetPreParseMode(bool preParseModeOn) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as Insert, for backwards compatibility
		/// </summary>
		/// <param name="txt">String to append</param>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool Append(string txt) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as Insert, for backwards compatibility
		/// </summary>
		/// <param name="code">Text code to insert.</param>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool Append(TEXT_CODE code) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as ReadNextCode(out char pc), only returns the character
		/// code rather than the code for the character. Additionally,
		/// it forces the READ_XXX options to be ignored (how we read text
		/// for operations).
		/// </summary>
		/// <returns>The UTF-16 Unicode code of the character just after the
		/// current insertion point</returns>
		public virtual TEXT_CODE ReadNextCode() { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <param name="pc">The UTF-16 Unicode code of the character just after the
		/// current insertion point (or a variety of other values for non-character
		/// nodes in files [such as HTML] that model document content and not just for
		/// text. See the TEXT_CODE enumeration declaration for more information).</param>
		/// <returns>TEXTCODE_TEXT if the return value in the input argument c
		/// contains character text information.<BR/>
		/// TEXTCODE_EOD if the end of text has been reached. The value in the argument c
		/// is undefined.<BR/>
		/// TEXTCODE_SICODE if the form processor has inserted a character with a code that
		/// is less than or equal to 255, but greater than or equal to 127, which must be
		/// handled specially by the caller. The actual value of this special character is
		/// represented in the input argument c. This represents an extended character;
		/// since this code shouldn't be represented in the document text (which is
		/// unicode based, so there shouldn't be any characters in the range 127-255),
		/// it's a signal that the form processor text insert functions treated some
		/// input text (that was encoded using "Latin-1" or similar characters) in a
		/// special way, and this value is the unicode result from converting the
		/// Latin-1 character and placing it in the text.<BR/>
		/// TEXTCODE_AFOOTREF if an automatic footnote/endnote reference was reached.
		/// If a form processor is asked to advance past an auto footnote or endnote
		/// reference (or before one and ask to read past an auto footnote), this
		/// will be the returned code.<BR/>
		/// TEXTCODE_CHART if a chart [or spreadsheet] embedded object was
		/// encountered.<BR/>
		/// TEXTCODE_IMAGE if an image embedded object was encountered. Form processors
		/// that don't support reading of such objects may simply read past them or
		/// similarly ignore their presence.<BR/>
		/// TEXTCODE_OLEOBJ if an unknown type embedded object was encountered.
		/// TEXTCODE_SMARTART if a SmartArt embedded object was encountered. Form
		/// processors that don't support reading of such objects may simply read past
		/// them or similarly ignore their presence.<BR/>
		/// </returns>
		public virtual TEXT_CODE ReadNextCode(out char pc) { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <param name="pc">The UTF-16 Unicode code of the character just after the
		/// current insertion point (or a variety of other values for non-character
		/// nodes in files [such as HTML] that model document content and not just for
		/// text. See the TEXT_CODE enumeration declaration for more information).</param>
		/// <param name="forceFullCodeSet">true to force this method to implicitly expand
		/// what is recognized as endOfContent by adding nested list endings, table
		/// cell endings, table row endings, and table endings.</param>
		/// <returns>TEXTCODE_TEXT if the return value in the input argument c
		/// contains character text information.<BR/>
		/// TEXTCODE_EOD if the end of text has been reached. The value in the argument c
		/// is undefined.<BR/>
		/// TEXTCODE_SICODE if the form processor has inserted a character with a code that
		/// is less than or equal to 255, but greater than or equal to 127, which must be
		/// handled specially by the caller. The actual value of this special character is
		/// represented in the input argument c. This represents an extended character;
		/// since this code shouldn't be represented in the document text (which is
		/// unicode based, so there shouldn't be any characters in the range 127-255),
		/// it's a signal that the form processor text insert functions treated some
		/// input text (that was encoded using "Latin-1" or similar characters) in a
		/// special way, and this value is the unicode result from converting the
		/// Latin-1 character and placing it in the text.<BR/>
		/// TEXTCODE_AFOOTREF if an automatic footnote/endnote reference was reached.
		/// If a form processor is asked to advance past an auto footnote or endnote
		/// reference (or before one and ask to read past an auto footnote), this
		/// will be the returned code.<BR/>
		/// TEXTCODE_CHART if a chart [or spreadsheet] embedded object was
		/// encountered.<BR/>
		/// TEXTCODE_IMAGE if an image embedded object was encountered. Form processors
		/// that don't support reading of such objects may simply read past them or
		/// similarly ignore their presence.<BR/>
		/// TEXTCODE_OLEOBJ if an unknown type embedded object was encountered.
		/// TEXTCODE_SMARTART if a SmartArt embedded object was encountered. Form
		/// processors that don't support reading of such objects may simply read past
		/// them or similarly ignore their presence.<BR/>
		/// </returns>
		public virtual TEXT_CODE ReadNextCode(out char pc, bool forceFullCodeSet) { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <returns>The UTF-16 Unicode code of the character just before the
		/// current insertion point</returns>
		public virtual TEXT_CODE ReadPrevCode() { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <param name="pc">The UTF-16 Unicode code of the character just before the
		/// current insertion point (or a variety of other values for non-character
		/// nodes in files [such as HTML] that model document content and not just for
		/// text. See the TEXT_CODE enumeration declaration for more information).</param>
		/// <returns>TEXTCODE_TEXT if the return value in the input argument c
		/// contains character text information.<BR/>
		/// TEXTCODE_EOD if the end of text has been reached. The value in the argument c
		/// is undefined.<BR/>
		/// TEXTCODE_SICODE if the form processor has inserted a character with a code that
		/// is less than or equal to 255, but greater than or equal to 127, which must be
		/// handled specially by the caller. The actual value of this special character is
		/// represented in the input argument c. This represents an extended character;
		/// since this code shouldn't be represented in the document text (which is
		/// unicode based, so there shouldn't be any characters in the range 127-255),
		/// it's a signal that the form processor text insert functions treated some
		/// input text (that was encoded using "Latin-1" or similar characters) in a
		/// special way, and this value is the unicode result from converting the
		/// Latin-1 character and placing it in the text.<BR/>
		/// TEXTCODE_AFOOTREF if an automatic footnote/endnote reference was reached.
		/// If a form processor is asked to advance past an auto footnote or endnote
		/// reference (or before one and ask to read past an auto footnote), this
		/// will be the returned code.<BR/>
		/// TEXTCODE_CHART if a chart [or spreadsheet] embedded object was
		/// encountered.<BR/>
		/// TEXTCODE_IMAGE if an image embedded object was encountered. Form processors
		/// that don't support reading of such objects may simply read past them or
		/// similarly ignore their presence.<BR/>
		/// TEXTCODE_OLEOBJ if an unknown type embedded object was encountered.
		/// TEXTCODE_SMARTART if a SmartArt embedded object was encountered. Form
		/// processors that don't support reading of such objects may simply read past
		/// them or similarly ignore their presence.<BR/>
		/// </returns>
		public virtual TEXT_CODE ReadPrevCode(out char pc) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as ReadNextCode(out char pc), only returns the character
		/// code rather than the code for the character.
		/// </summary>
		/// <returns>The UTF-16 Unicode code of the character just after the
		/// current insertion point</returns>
		public virtual TEXT_CODE PeekAtNextCode() { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <param name="pc">The UTF-16 Unicode code of the character just after the
		/// current insertion point (or a variety of other values for non-character
		/// nodes in files [such as HTML] that model document content and not just for
		/// text. See the TEXT_CODE enumeration declaration for more information).</param>
		/// <returns>TEXTCODE_TEXT if the return value in the input argument c
		/// contains character text information.<BR/>
		/// TEXTCODE_EOD if the end of text has been reached. The value in the argument c
		/// is undefined.<BR/>
		/// TEXTCODE_SICODE if the form processor has inserted a character with a code that
		/// is less than or equal to 255, but greater than or equal to 127, which must be
		/// handled specially by the caller. The actual value of this special character is
		/// represented in the input argument c. This represents an extended character;
		/// since this code shouldn't be represented in the document text (which is
		/// unicode based, so there shouldn't be any characters in the range 127-255),
		/// it's a signal that the form processor text insert functions treated some
		/// input text (that was encoded using "Latin-1" or similar characters) in a
		/// special way, and this value is the unicode result from converting the
		/// Latin-1 character and placing it in the text.<BR/>
		/// TEXTCODE_AFOOTREF if an automatic footnote/endnote reference was reached.
		/// If a form processor is asked to advance past an auto footnote or endnote
		/// reference (or before one and ask to read past an auto footnote), this
		/// will be the returned code.<BR/>
		/// TEXTCODE_CHART if a chart [or spreadsheet] embedded object was
		/// encountered.<BR/>
		/// TEXTCODE_IMAGE if an image embedded object was encountered.<BR/>
		/// TEXTCODE_OLEOBJ if an unknown type embedded object was encountered.
		/// TEXTCODE_SMARTART if a SmartArt embedded object was encountered.<BR/>
		/// </returns>
		public virtual TEXT_CODE PeekAtNextCode(out char pc) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as ReadPrevCode(out char pc), only returns the character
		/// code rather than the code for the character.
		/// </summary>
		/// <returns>The UTF-16 Unicode code of the character just before the
		/// current insertion point</returns>
		public virtual TEXT_CODE PeekAtPrevCode() { throw new NotImplementedException(); }
		/// <summary>
		/// Function allows reading character and embedded object insertion things
		/// properly as they are stored in a Word file.
		/// </summary>
		/// <param name="pc">The UTF-16 Unicode code of the character just before the
		/// current insertion point (or a variety of other values for non-character
		/// nodes in files [such as HTML] that model document content and not just for
		/// text. See the TEXT_CODE enumeration declaration for more information).</param>
		/// <returns>TEXTCODE_TEXT if the return value in the input argument c
		/// contains character text information.<BR/>
		/// TEXTCODE_EOD if the end of text has been reached. The value in the argument c
		/// is undefined.<BR/>
		/// TEXTCODE_SICODE if the form processor has inserted a character with a code that
		/// is less than or equal to 255, but greater than or equal to 127, which must be
		/// handled specially by the caller. The actual value of this special character is
		/// represented in the input argument c. This represents an extended character;
		/// since this code shouldn't be represented in the document text (which is
		/// unicode based, so there shouldn't be any characters in the range 127-255),
		/// it's a signal that the form processor text insert functions treated some
		/// input text (that was encoded using "Latin-1" or similar characters) in a
		/// special way, and this value is the unicode result from converting the
		/// Latin-1 character and placing it in the text.<BR/>
		/// TEXTCODE_AFOOTREF if an automatic footnote/endnote reference was reached.
		/// If a form processor is asked to advance past an auto footnote or endnote
		/// reference (or before one and ask to read past an auto footnote), this
		/// will be the returned code.<BR/>
		/// TEXTCODE_CHART if a chart [or spreadsheet] embedded object was
		/// encountered.<BR/>
		/// TEXTCODE_IMAGE if an image embedded object was encountered.<BR/>
		/// TEXTCODE_OLEOBJ if an unknown type embedded object was encountered.
		/// TEXTCODE_SMARTART if a SmartArt embedded object was encountered.<BR/>
		/// </returns>
		public virtual TEXT_CODE PeekAtPrevCode(out char pc) { throw new NotImplementedException(); }
		/// <summary>
		/// Read text between the start location in the mkr parameter and the current
		/// insertion point in pFormProc.
		/// </summary>
		/// <param name="text">On return contains the text read or empty string if none.</param>
		/// <param name="mkr">The FormMarker_INTFACE containing the position from which to read.</param>
		public virtual bool ReadTextFromPosToCurPos(out string text, IFormMarker mkr) { throw new NotImplementedException(); }
		/// <summary>
		/// return true if the passed insertion marker is at an end of paragraph
		/// marker, or points to a start string that is an EOP. Typically
		/// only useful for interview form processors
		/// </summary>
		public virtual bool AtEndOfPara() { throw new NotImplementedException(); }
		/// <summary>
		/// This function inserts a field operator character at the selected cursor
		/// position immediately after the current character. This is intended for use
		/// in interviews to convert a word into a field
		/// </summary>
		/// <param name="text">The text of the field to insert (not including operator characters)</param>
		/// <returns>true on success; false on error</returns>
		public virtual bool InsertFieldAtCharPos(string text) { throw new NotImplementedException(); }
		/// <summary>
		/// Inserts text without the need to construct TEXT_CODE objects
		/// that may differ for each file type. NOTE!! When passing
		/// arguments in general, any text containing ANy "%" characters
		/// will automatically be changed by this function to "%%" in
		/// order to properly 'protect' it from text scanning in HDCOMP.
		/// </summary>
		/// <param name="text">The string to insert in front of the current insertion
		/// point.</param>
		/// <param name="insBefEOP">True to insert the new text before current end
		/// of paragraph marker</param>
		/// <param name="fontName">The font name for the text. If empty then no change
		/// is made to the font. Only suppported for text (e.g. .ans) form processors
		/// initially (added for the PDF generation client). May be supported for
		/// other form processors eventually.</param>
		/// <returns>true on success, false if error.</returns>
		public virtual bool Insert(string text, bool insBefEOP, string fontName) { throw new NotImplementedException(); }
		/// <summary>
		/// Valid insertion point for file in place of control field ...(#foo#) if
		/// returns false, errorText is filled with appropriate error text
		/// </summary>
		public virtual bool IsValidFileInsertPos(IFormMarker mkr, INSERT_FILE_OPTIONS options, out string errorText) { throw new NotImplementedException(); }
		/// <summary>
		/// Inserts the saved document fragment (stored in another IFormProc implementation, typically returned from Copy).
		/// </summary>
		public virtual bool Insert(ITextFormProc pFormProc, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
		/// <summary>
		/// Same as Insert, for backwards compatibility
		/// </summary>
		public virtual bool Insert(TEXT_CODE code) { throw new NotImplementedException(); }
		/// <summary>
		/// Used for file data insertion. For text form processors the terminating null should be stripped off.
		/// </summary>
		/// <param name="pBuf">The Unicode buffer to insert</param>
		/// <param name="lBufSize">The length of the Unicode buffer</param>
		/// <param name="ppStartPos">The position where the insertion began</param>
		public virtual bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos) { throw new NotImplementedException(); }
		/// <summary>
		/// Used for file data insertion. For text form processors the terminating null should be stripped off.
		/// </summary>
		/// <param name="pBuf">The Unicode buffer to insert</param>
		/// <param name="lBufSize">The length of the Unicode buffer</param>
		/// <param name="ppStartPos">The position where the insertion began</param>
		public virtual bool InsertFileBuf(byte[] pBuf, int lBufSize, out IFormMarker ppStartPos, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
		/// <summary>
		/// Insert a template or format variable field at the current insertion point. If an operator is
		/// not specified at the beginning of the text, '?' is assumed for a template field
		/// after this function returns, the insertion position will be at the end of the field
		/// </summary>
		/// <param name="field">the template or format variable field to insert</param>
		/// <returns>true on success; false otherwise</returns>
		public virtual bool InsertField(string field) { throw new NotImplementedException(); }
		/// <summary>
		/// Insert a hidden template or format variable field at the current insertion point.
		/// If an operator is not specified at the beginning of the text, '?' is assumed for
		/// a template field
		/// </summary>
		/// <param name="field">the template or format variable field to insert</param>
		/// <returns>true on success; false otherwise</returns>
		public virtual bool InsertHiddenField(string field) { throw new NotImplementedException(); }
		/// <summary>
		/// On input, pFormProc is positioned in the cell that contains fields for Wordprocessor templates and the row
		/// on which it is positioned is the row that is going to be processed
		/// This method is used by HdComp to insert a special trailer field at the end of the row in the
		/// first column of the template that can be used as a eval terminating condition
		/// to provide support for multiple controlling field values appearing in the same row.
		/// If the current position is in the last column in the row or the row is part
		/// of a repeat region, the field will be inserted after the row, not in the last cell
		/// of the row. On output, the position is in the field that was inserted
		/// </summary>
		/// <param name="field">the template or format variable field to insert</param>
		/// <returns>true on success; false otherwise</returns>
		public virtual bool InsertFieldAtEndOfRow(string field) { throw new NotImplementedException(); }
		/// <summary>
		/// Sets the field that is used for the uniqueness trailer when Insert field at end of row is called
		/// </summary>
		/// <param name="field">the trailer field; typically of the form "?_!UNIQUENESS_TRAILER!_"</param>
		public virtual void SetInsertTrailerField(string field) { throw new NotImplementedException(); }
		/// <summary>
		/// Used as a sort of "Table wizard" when adding new questions in an
		/// interview. Goes to destination start position, than moves to
		/// same relative location in the next cell.
		/// </summary>
		/// <param name="fieldText">The field to insert</param>
		public virtual void InsertTableSeekingField(string fieldText) { throw new NotImplementedException(); }
		/// <summary>
		/// Remove all fields in the document from the start position to
		/// the end position. pFormProc is positions at the end position when this is done.
		/// </summary>
		/// <param name="buffer">The output of the function. This contains (when StripFile is complete) a pointer to a string containing the text of the file that was stripped of fields.</param>
		/// <returns>The length of the buffer passed back (pBuffer) if successful or -1 if not. If -1, an error should be set on the form processor</returns>
		public virtual int StripFile(out string buffer) { throw new NotImplementedException(); }
		/// <summary>
		/// Makes a copy (AND REMOVES) the current table row in pFormProc.
		///	On input, pFormProc should be positioned anywhere in the row to be copied
		/// On ouput, pFormProc is positioned at the location where the row was originally located.
		/// NOTE, this method is currently only supported by the .rtf and .doc form
		/// processors
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool CopyTableRow() { throw new NotImplementedException(); }
		/// <summary>
		/// Makes a copy (AND REMOVES) the current table row in pFormProc.
		///	On input, pFormProc should be positioned anywhere in the row to be copied
		/// On ouput, pFormProc is positioned at the location where the row was originally located.
		/// NOTE, this method is currently only supported by the .rtf and .doc form
		/// processors
		/// </summary>
		/// <param name="includeText">not currently supported</param>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool CopyTableRow(bool includeText) { throw new NotImplementedException(); }
		/// <summary>
		/// Insert at the current insertion point the text that has been copied with
		/// CopyTableRow ()
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool PasteTableRow() { throw new NotImplementedException(); }
		/// <summary>
		/// Copy the text between the position specified by mkr and the current insertion position.
		/// If the copy is not possible, for example because mkr is invalid or comes after the
		/// current position, in assert build, the function will assert, and in release
		/// build, a copy of an empty string will be saved.
		/// </summary>
		/// <param name="pAt">The mark where the copy needs to begin</param>
		public virtual void Copy(IFormMarker pAt) { throw new NotImplementedException(); }
		/// <summary>
		/// Pastes the text that has been copied with Copy. Returns false if errors in
		/// Insert encountered.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool Paste() { throw new NotImplementedException(); }
		/// <summary>
		/// Deletes the end of paragraph marker after the current position.
		/// Note that the current position must immediately precede an end of paragraph
		/// marker or the function will assert. In Word, this means that the function
		/// will merge the current paragraph with the next one. Some form processors such as
		/// the .ans one don't really care if paragraph marks are removed, but the Word form
		/// processor does.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool DeleteEndOfPara() { throw new NotImplementedException(); }
		/// <summary>
		/// Same as DeleteEndOfPara, but does not check that the form
		/// processor is positioned at a paragraph mark (assumes it is)
		/// </summary>
		/// <returns>true if deletion was successful; false otherwise</returns>
		public virtual bool DeleteEndOfParaAfterInsert() { throw new NotImplementedException(); }
		/// <summary>
		/// Deletes the paragraph at or immediately before (based on which
		/// paragraph is empty [with zero span items]) the current insertion
		/// point. For .ans form processors, this only converts an item
		/// of type S_1_PARAGRAPH at the current position (reading forwards
		/// or backwards) back to FLDTEXT_TXT type, as .ans control fields
		/// do not span paragraphs.
		/// </summary>
		public virtual void DeleteEmptyParagraph() { throw new NotImplementedException(); }
		/// <summary>
		/// This function removes the field under the current insertion point, (or
		/// before based on GO_CURRENT or GO_PREV) using pFormProc.
		/// Some form processors may have to restore original field text if the field is
		/// DELETED. Some form processors (such as the .doc form processor for example)
		/// should have a preference option that suppresses the deletion of BRACES IF
		/// there is a prompt in the field as it is a convention that the prompt will
		/// hold the default display result - but in some cases in this implementation,
		/// the braces should NOT be deleted. So int_DeleteField doesn't assume anything.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool DeleteField() { throw new NotImplementedException(); }
		/// <summary>
		/// Hides the current field by setting its hidden flag to true.
		/// </summary>
		/// <returns>true if successful; false otherwise</returns>
		public virtual bool HideField() { throw new NotImplementedException(); }
		/// <summary>
		/// Deletes nChars characters starting at the position specified by mkr
		/// </summary>
		/// <param name="at">Delete nChars character starting at this position. If
		/// NULL  the first delete starts at the current insertion point</param>
		public virtual void Delete(IFormMarker at) { throw new NotImplementedException(); }
		/// <summary>
		/// Deletes all characters starting at the position specified by mkr and
		/// ending at the position specified by end
		/// </summary>
		/// <param name="at">Delete nChars character starting at this position. If
		/// NULL  the first delete starts at the current insertion point</param>
		/// <param name="end">The mark with the end of the range that should be deleted</param>
		public virtual void Delete(IFormMarker at, IFormMarker end) { throw new NotImplementedException(); }
		/// <summary>
		/// Moves to the end of the current control field (restoring the insertion point if
		/// move fails). Current position should be anywhere inside the field to delete.
		/// </summary>
		/// <returns>true on success; false otherwise</returns>
		public virtual bool MoveToFieldEnd() { throw new NotImplementedException(); }
		/// <summary>
		/// Sets a document variable.
		/// </summary>
		/// <param name="name">UTF-16 encoded variable name</param>
		/// <param name="val">UTF-16 encoded variable value</param>
		/// <returns>true if the variable was set; false otherwise</returns>
		/// <remarks>
		/// Because the form processors for the rich text document formats that EvmeDex processes may
		/// use UTF-16 (all .NET source code does) or UTF-8, in each case longer than 4K values need
		/// special handling because there is a maximum value size limit in each format. If the value
		/// being set is larger than 4K then the same variable name but with a greater index appended
		/// is used. For example, if variable FOO is set to a huge string, the first section of the
		/// string is stored in variable FOO, while the remainder is stored in variables named FOO1,
		/// FOO2, etc. SetDocVar will support setting any size string in this manner. GetDocVar will
		/// get the entire string. DeleteDocVar will delete all associated variables. Given a variable
		/// FOO, 1 or 2 additional variables will be stored: FOO, FOO1 and/or FOO2.
		/// </remarks>
		public virtual bool SetDocVar(string name, string val) { throw new NotImplementedException(); }
		/// <summary>
		/// Gets a document variable.
		/// </summary>
		/// <param name="name">UTF-16 encoded variable name</param>
		/// <param name="val">OUT: UTF-16 encoded variable value, or empty string if not found</param>
		public virtual void GetDocVar(string name, out string val) { throw new NotImplementedException(); }
		/// <summary>
		/// Deletes a document variable. See the remarks on SetDocVar above
		/// </summary>
		/// <param name="name">UTF-16 encoded variable name</param>
		/// <returns>true if variable was deleted</returns>
		public virtual bool DeleteDocVar(string name) { throw new NotImplementedException(); }
		/// <summary>
		/// Get the maximum number of bytes that can be stored in a document variable.
		/// Note that this is an abitrary value and we would call a method variable
		/// as a constant if C# supported that
		/// </summary>
		/// <returns>Maximum document variable storage in bytes</returns>
		public virtual int GetMaxDocVarSize() { throw new NotImplementedException(); }
		/// <summary>
		/// Indicates whether the form processor is in a mode where it expects to be creating span items
		/// </summary>
		/// <returns>true if in a mode that supports span item creation, false if not</returns>
		public virtual bool CanCreateSpanItem() { throw new NotImplementedException(); }
		/// <summary>
		/// Returns a span item class object based on the given type and file.
		/// If the statement of the span item is not textual in nature (or cannot be represented as
		/// text), the second parameter, szStmt, should be NULL
		/// </summary>
		/// <param name="stmt">UTF-8 encoded string (was UTF-16 previously)</param>
		public virtual ISpanItem CreateSpanItem(string stmt, string fileName, STMT_TYPE type) { throw new NotImplementedException(); }
		/// <summary>
		/// Sets the span item ID that will be allocated to the next span item created. Normally,
		/// form processors automatically maintain an ID counter for span items to ensure unique
		/// IDs. This function should be used very sparingly in cases where promting to use an
		/// exact ID is needed (such as specialized cases in the revert code). This function
		/// has no effect if properly set IDs are provided to the CreateSpanItem method.
		/// </summary>
		public virtual void SetNextSpanID(int nSpanID) { throw new NotImplementedException(); }
		/// <summary>
		/// Marks the current position in the file for the specified span item.
		/// </summary>
		public virtual bool BeginMark(ISpanItem pItem) { throw new NotImplementedException(); }
		/// <summary>
		/// Marks the end of the current position in the file for the specified span item.
		/// </summary>
		public virtual bool EndMark(ISpanItem pItem) { throw new NotImplementedException(); }
		/// <summary>
		/// Factory method to allow the creation of a .??! file embedded in the specified form processor
		/// </summary>
		public virtual IDotCmdFormProc CreateDotCmdFormProc() { throw new NotImplementedException(); }
		/// <summary>
		/// Allows dot command form processors to free the interior .??! file form processor
		/// </summary>
		public virtual void FreeDotCmdFormProc(IDotCmdFormProc formProc) { throw new NotImplementedException(); }
		/// <summary>
		/// This function is used when manipulating or reading formatting variable fields.
		/// Return the current field marked as a field even if it is a field output
		/// field. Normally, this function returns false for .. fields. A FALSE return value
		/// indicates that the current field is an output field and that other functions
		/// such as SetVarVal should not change it.
		/// </summary>
		public virtual bool IsField() { throw new NotImplementedException(); }
		/// <summary>
		/// Allows the application to determine if the just found field marker exists
		/// as part of a marker pair or whether it is an escaped form marker (such as
		/// $$ that don't mark fields). Some implementations may find it difficult to
		/// continue supporting form markers that don't come in pairs (such as $$ and
		/// ~), so this function notes if the current found fmkr is one of these special
		/// ones.
		/// </summary>
		public virtual bool HasEscapedFieldMkr() { throw new NotImplementedException(); }
		/// <summary>
		/// Mode of operation that HDComp need when inserting template fields in repeat regions in tables
		/// </summary>
		public virtual void SetIntraTableDeleteMode(bool intraTableDeleteModeOn) { throw new NotImplementedException(); }
		/// <summary>
		/// Mode of operation that HDComp needs when deleting fields that are located at a contiguous location in the document
		/// </summary>
		public virtual void SetContiguousDeleteMode(bool contiguousDeleteModeOn) { throw new NotImplementedException(); }
		/// <summary>
		/// Removes from document section markers and e-mail recipient bookmarks, which are typically
		/// used by HDComp when processing
		/// </summary>
		/// <param name="delModTextBkmks">remove any modification text bookmarks</param>
		/// <param name="delAnsBkmks">remove any prompt text bookmarks</param>
		public virtual bool PurgeSpanInfo(bool delModTextBkmks, bool delAnsBkmks) { throw new NotImplementedException(); }
		/// <summary>
		/// Append another file. szFile should refer to an existing file
		/// the form processor understands.
		/// </summary>
		public virtual bool AppendFile(string filename, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
		/// <summary>
		/// Append a set of files. The files will be appended in the order in which they
		/// are specified in the input. Any problem with any of the files will cause an
		/// error. The items in the passed array are expected to correspond to existing
		/// files that the form processor can read.
		/// </summary>
		public virtual bool AppendFiles(string[] files, INSERT_FILE_OPTIONS options) { throw new NotImplementedException(); }
		/// <summary>
		/// Inserts a plain text string (null terminated), converting any occurrences of
		/// hexadecimal (0xnnnn format) or decimal (\d format) escaped values to the indicated
		/// characters.
		/// </summary>
		public virtual bool InsertTxt(string text) { throw new NotImplementedException(); }
		/// <summary>
		/// Create a run that will contain formatted text, that is text display information
		/// in an end point formatting text way. If creation of a run is not supported or
		/// if the form processor does not itself know how to produce formatted text as in
		/// a language like RTF or HTML. The form processor  MAY find it useful to map a
		/// formatted text way into the notion of span items as defined in the form processor
		/// model. BeginRun and EndRun will, on encountering a span item continue to skip past
		/// it (as normal) if true is passed for includeTextMergeCodeItems.
		/// </summary>
		public virtual bool BeginRun() { throw new NotImplementedException(); }
		/// <summary>
		/// End a run. See Copy/BeginRun for more details
		/// </summary>
		public virtual bool EndRun() { throw new NotImplementedException(); }
		/// <summary>
		/// Begin an end of row run. Used by interviews
		/// </summary>
		public virtual bool BeginEndOfRowText() { throw new NotImplementedException(); }
		/// <summary>
		/// Begin an end of row run. Used by interviews
		/// </summary>
		public virtual bool EndEndOfRowText() { throw new NotImplementedException(); }
		/// <summary>
		/// Indicate that all text input should be treated as Bold.
		/// This setting lasts until one of the above End methods is called.
		/// </summary>
		public virtual bool BeginBold() { throw new NotImplementedException(); }
		/// <summary>
		/// Indicate that all text input should be treated as Italic.
		/// This setting lasts until one of the above End methods is called.
		/// </summary>
		public virtual bool BeginItalic() { throw new NotImplementedException(); }
		/// <summary>
		/// Indicate that all text input should be treated as Superscript.
		/// This setting lasts until one of the above End methods is called.
		/// </summary>
		public virtual bool BeginSuper() { throw new NotImplementedException(); }
		/// <summary>
		/// Indicate that all text input should use Foreground Color of param color.
		/// This setting lasts until EndFgndColor () is called.
		/// </summary>
		public virtual bool BeginFgndColor(byte red, byte green, byte blue) { throw new NotImplementedException(); }
		/// <summary>
		/// Indicate that all text input should use Background Color of param color.
		/// This setting lasts until EndBgndColor () is called.
		/// </summary>
		public virtual bool BeginBgndColor(byte red, byte green, byte blue) { throw new NotImplementedException(); }
		/// <summary>
		/// Inserts a footnote or endnote. If the format doesn't support footnote/endnote
		/// insertion, AP_ERROR is returned. For rich-text, docx, and odt formprocs, creates
		/// a list and places it as a child of the correct parent. Given FDN (foot/end note)
		/// lists asFND: FNtargets and FNlist . Makes no assumptions about FNlist content.
		/// </summary>
		/// <param name="isEndnote">True if an endnote, false if a footnote</param>
		/// <param name="id">The requested footnote id, must be greater than 0. Ids
		/// with values > 1 are reserved for use by EvmeDex, the application
		/// calling this function should deal with collisions elsewhere.</param>
		/// <returns>Insertion point occurs in paragraph in list FNlist item 1.
		/// EndFootnote must be called after this method is called.</returns>
		public virtual bool BeginFootnote(bool isEndnote, int id) { throw new NotImplementedException(); }
		/// <summary>
		/// End a footnote or endnote previously begun by calling BeginFootnote.
		/// </summary>
		/// <returns>True on success, false on error</returns>
		public virtual bool EndFootnote() { throw new NotImplementedException(); }
		/// <summary>
		/// Insert an automatic footnote or endnote reference char. No special footnote
		/// formatting is used for the reference character. Normal footnote/endnote formatting
		/// is used when footnote text is entered with BeginFootnote/EndFootnote.
		/// </summary>
		/// <returns>true on success, false on error</returns>
		public virtual bool InsertAutoFootnoteChar() { throw new NotImplementedException(); }
		/// <summary>
		/// Insert a reference to a footnote or endnote; must have previously inserted footnote or
		/// endnote text by calling BeginFootnote/EndFootnote.
		/// </summary>
		/// <param name="isEndnote">True if an endnote, false if a footnote</param>
		/// <param name="pnId">Out: The (ans-style) id of the footnote or endnote that was just inserted.</param>
		/// <returns>True on success, false on error</returns>
		public virtual bool BeginFootnoteRef(bool isEndnote, out int pnId) { throw new NotImplementedException(); }
		/// <summary>
		/// End any footnote or endnote area previously begun by calling BeginFootnoteRef.
		/// </summary>
		/// <returns>True on success, false on error</returns>
		public virtual bool EndFootnoteRef() { throw new NotImplementedException(); }
		#endregion
	}
}
