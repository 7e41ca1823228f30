using System;
using System.Text;

using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Converter view over a plain-text form processor. Cells, rows and version data do not exist
    /// in plain text, so those members return null, true or throw.
    /// </summary>
    public class PlainTextConverterFormProc : ITextConverterFormProc, IDisposable
    {
        PlainTextCoreFormProc _fp = new PlainTextCoreFormProc(FormProcMode.BASED_ON_TEMPLATE_ASSEMBLY);

        /// <summary>
        /// Chunk size for GetText. Reading stops at the first short read, so it must be greater
        /// than zero.
        /// </summary>
        public int ReadBufferSize { get; set; } = 2048;

        /// <summary>
        /// Create a plain text form proc. It will be empty and without field codes. 
        /// </summary>
        public PlainTextConverterFormProc() { }

        /// <summary>
        /// Initialize the form proc with the content of the given text. 
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // Inserts at the current position and then rewinds, so fields are searched from the
            // start.
            _fp.GetVFile().InsertTStr(text);
            _fp.GetVFile().SetTCharPos(0);
        }

        /// <summary>
        /// Get the text value of the form proc.
        /// This is an alias for GetAssemblyText
        /// Will not be called for plain text content - only called for binary content
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            StringBuilder sb = new StringBuilder();

            // The current text position is used as the insertion point for
            // fields, and possibly other things.
            //
            // Save the current text position at the beginning of this procedure
            // and restore it before returning to the caller.
            //
            long tPtr = _fp.GetVFile().GetTCharPos();

            _fp.GetVFile().SetTCharPos(0);

            // For example, 5000 characters with a size of 2048 take reads of 2048, 2048 and 904.
            // An exact multiple needs one extra read that returns 0.
            char[] buf = new char[ReadBufferSize];
            int countRead = 0;
            do
            {
                countRead = _fp.GetVFile().ReadTChars(buf, ReadBufferSize);
                if(countRead > 0)
                {
                    sb.Append(buf, 0, countRead);
                }
            }
            while(countRead == ReadBufferSize);

            // Restore text position
            _fp.GetVFile().SetTCharPos(tPtr);

            return sb.ToString();
        }


        /// <summary>
        /// Open the text file for field preparsing and variable manipulation
        /// Will not be called for plain text content - only called for binary content
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool Open(string fileName)
        {
            _fp.Open(fileName);
            return !_fp.HasError();
        }


        /// <summary>
        /// Close the text file without saving the changes
        /// </summary>
        public void Close()
        {
        }


        /// <summary>
        /// Look for the next EvmeDex field
        /// </summary>
        /// <returns></returns>
        public bool GetNextField11()
        {
            return _fp.GetNextField();
        }

        /// <summary>
        /// Get the tet between the field markers
        /// </summary>
        /// <param name="txt">Returned text</param>
        public bool GetFieldText11(out string txt)
        {
            return _fp.GetFieldText(out txt);
        }

        
        /// <summary>
        /// Delete the current field
        /// </summary>
        /// <returns></returns>
        public bool DeleteField11()
        {
            return _fp.DeleteField();
        }

        /// <summary>
        /// Get the cell that contains the current field.
        /// Will not be called for plain text content - only called for binary content
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public IConverterCell GetFieldCell(IConverterField field)
        {
            return null;
        }

        public IConverterRow GetFieldRow(IConverterField field)
        {
            return null;
        }

        /// <summary>
        /// Insert a new EvmeDex field at the current position.
        /// Returns the inserted field
        /// </summary>
        /// <param name="fieldText">for example, «date format=m|d|yy|h:mm tt ans=MyDate»</param>
        /// <returns></returns>
        public void InsertField(string fieldText, out IConverterField field)
        {
            // The returned field only holds the text; it is built whether or not the insert
            // succeeds.
            field = new PlainTextField(fieldText);
            _fp.InsertField(fieldText);
        }


        /// <summary>
        /// Insert a new EvmeDex field after the end of the given row
        /// Will not be called for plain text content - only called for binary content
        /// </summary>
        /// <param name="row"></param>
        /// <param name="fieldText"></param>
        public void InsertFieldAfterRow(IConverterRow row, string fieldText)
        {
            // Plain text has no rows, so any call is treated as an error.
            throw new Exception("Unexpected call to InsertFieldAfterRow for plain text content.");
        }


        /// <summary>
        /// Determine if the field at the cursor is followed by the end of a paragraph
        /// </summary>
        /// <returns></returns>
        public bool IsFieldAtParagraphEnd()
        {
            // At the end of the file the field is treated as ending its paragraph.
            if(_fp.GetVFile().Eof())
                return true;
            long initialPosition = _fp.GetVFile().GetTCharPos();
            // Steps over the closing '»' of the field so the two characters after it can be
            // checked.
            SkipPastField();
            bool isAtParagraphEnd = AttemptReadParagraphEnd();
            _fp.GetVFile().SetTCharPos(initialPosition);
            return isAtParagraphEnd;
        }

        /// <summary>
        /// Reads up to and including the next '»', or to the end of the file if there is none.
        /// </summary>
        private void SkipPastField()
        {
            char lastChar = '\0';
            while(!_fp.GetVFile().Eof() && lastChar != '»')
                _fp.GetVFile().ReadTChar(out lastChar);
        }


        /// <summary>
        /// Determine if the cursor is at the beginning of a paragraph.
        /// Will not be called for plain text content - only called for binary content
        /// </summary>
        /// <returns></returns>
        public bool IsFieldAtParagraphStart()
        {
            // The start of the file counts as the start of a paragraph.
            if(_fp.GetVFile().Bof())
                return true;
            long initialPosition = _fp.GetVFile().GetTCharPos();
            bool isAtParagraphStart = false;
            char prevChar;
            _fp.GetVFile().ReadPrevTChar(out prevChar);
            // Only a "\r\n" pair before the cursor counts. A lone '\n' or '\r' does not.
            if(prevChar == '\n')
            {
                _fp.GetVFile().ReadPrevTChar(out prevChar);
                if(prevChar == '\r')
                    isAtParagraphStart = true;
            }
            // Both checks leave the cursor where it was.
            _fp.GetVFile().SetTCharPos(initialPosition);
            return isAtParagraphStart;
        }


        /// <summary>
        /// Delete the paragraph ending following the current location
        /// </summary>
        /// <returns></returns>
        public bool MergeWithNextParagraphReverse()
        {
            long initialPosition = _fp.GetVFile().GetTCharPos();
            // Deletes the two characters only when they are "\r\n". Because the result is always
            // true, callers cannot tell whether anything was removed.
            if(AttemptReadParagraphEnd())
            {
                _fp.GetVFile().DeleteTChars(initialPosition, 2);
            }
            _fp.GetVFile().SetTCharPos(initialPosition);
            return true;
        }


        /// <summary>
        /// Nothing to record for plain text content
        /// </summary>
        /// <returns></returns>
        public bool SetEvmeDexVersion()
        {
            return true;
        }

        /// <summary>
        /// Nothing to update for plain text content
        /// </summary>
        /// <returns></returns>
        public bool UpdateWordCompatibility()
        {
            return true;
        }

        /// <summary>
        /// Read the next two characters from the file,
        /// returning true if they are a paragraph mark
        /// or the end of the file, or false if they aren't.
        /// </summary>
        /// <returns></returns>
        private bool AttemptReadParagraphEnd()
        {
            // At the end of the file this reads nothing and returns true. Otherwise it consumes
            // one or two characters, and the caller must restore the position.
            bool isParagraphEnd = false;
            if(_fp.GetVFile().Eof())
                isParagraphEnd = true;
            else
            {
                char ch;
                _fp.GetVFile().ReadTChar(out ch);
                if(ch == '\r')
                {
                    _fp.GetVFile().ReadTChar(out ch);
                    if(ch == '\n')
                        isParagraphEnd = true;
                }
            }
            return isParagraphEnd;
        }

        /// <summary>
        /// Set a document variable to a specified value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetDocVar(string name, string value)
        {
            return _fp.SetDocVar(name, value);
        }


        /// <summary>
        /// Save As a new file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveAs(string fileName)
        {
            return _fp.SaveAs(fileName);
        }


        /// <summary>
        /// Get the file type of the document
        /// </summary>
        public FileType FileType
        {
            get
			{
				return FileType.PlainTextTemplate;
			}
        }


		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			_fp.Dispose();
		}


        private class PlainTextField : IConverterField
        {
            private string _fieldText;

            public PlainTextField(string fieldText)
            {
                _fieldText = fieldText;
            }

            public string FieldText
            {
                get
                {
                    return _fieldText;
                }
            }
        }
    }
}
