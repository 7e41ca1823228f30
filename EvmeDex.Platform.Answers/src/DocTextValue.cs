/*
 * Stores a document as a private byte array with a FileType tag. The bytes are copied on the way
 * in and again on the way out. SetText infers the file type from the leading bytes, while the
 * constructors take the type as given. The value has no text form. Its equality checks compare
 * bytes only.
 */
using System;
using System.Text;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
	public class DocTextValue : Value
	{
		private byte[] _buf;
		private FileType _fileType;
		private string _fileTypeStr = string.Empty;

		public DocTextValue()
		{
			_buf = new byte[0];
			_fileType = FileType.UnknownFileType;
		}

		/// <summary>
		/// Copies exactly lBufSize bytes from the start of pBuf. Buffer.BlockCopy throws if pBuf is
		/// shorter than that.
		/// </summary>
		public DocTextValue(byte[] pBuf, int lBufSize, FileType fileType)
		{
			_buf = new byte[lBufSize];
			Buffer.BlockCopy(pBuf, 0, _buf, 0, lBufSize);
			_fileType = fileType;
		}

		#region Base-Class Overrides

		public override ValType Type() => ValType.DocText;

		public override string TypeName() => Value.ValueName(Type());

		/// <summary>
		/// Every text form of this value is empty, whatever maxLen or format is given.
		/// </summary>
		public override void ToString(out string outStr, int maxLen) => outStr = string.Empty;

		public override string ToString() => string.Empty;

		public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null) => string.Empty;

		public override Value ValueCopy()
		{
			return new DocTextValue(_buf, _buf.Length, _fileType);
		}

		public override Value Equal(Value operand)
		{
			if (operand.Type() == ValType.DocText)
				return new TrueFalseValue(Util.EqualBytes(_buf, ((DocTextValue)operand)._buf));

			return base.Equal(operand);
		}

		public override Value NotEqual(Value operand)
		{
			if (operand.Type() == ValType.DocText)
				return new TrueFalseValue(!Util.EqualBytes(_buf, ((DocTextValue)operand)._buf));

			return base.NotEqual(operand);
		}

		#endregion

		/// <summary>
		/// A fresh copy is returned, so callers cannot change the stored bytes.
		/// </summary>
		public byte[] GetText()
		{
			var result = new byte[_buf.Length];
			Buffer.BlockCopy(_buf, 0, result, 0, _buf.Length);
			return result;
		}

		public void SetText(byte[] newVal)
		{
			_buf = new byte[newVal.Length];
			Buffer.BlockCopy(newVal, 0, _buf, 0, newVal.Length);
			UpdateFileType();
		}

		public FileType GetFileType() => _fileType;

		public string GetFileTypeStr() => _fileTypeStr;

		public void SetFileTypeStr(string szFileType) => _fileTypeStr = szFileType ?? string.Empty;

		/// <summary>
		/// Recognizes the standard byte order marks for UTF-8, UTF-16 little-endian and UTF-16
		/// big-endian. It returns null when none is present.
		/// </summary>
		private static Encoding GetXmlEncoding(byte[] text, int len)
		{
			if (len >= 3 && text[0] == 0xEF && text[1] == 0xBB && text[2] == 0xBF)
				return Encoding.UTF8;
			else if (len >= 2 && text[0] == 0xFF && text[1] == 0xFE)
				return Encoding.Unicode;
			else if (len >= 2 && text[0] == 0xFE && text[1] == 0xFF)
				return Encoding.BigEndianUnicode;
			else
				return null;
		}

		private void UpdateFileType()
		{
			// A buffer that begins with the RTF header "{\rtf1" is tagged RichTextDocument.
			// Otherwise any recognized byte order mark gives MSWordDocumentX, and everything else
			// gives UnknownFileType.
			if (_buf.Length >= 6 && Util.EqualBytes(_buf, Encoding.Default.GetBytes("{\\rtf1"), 6))
				_fileType = FileType.RichTextDocument;
			else if (GetXmlEncoding(_buf, _buf.Length) != null)
				_fileType = FileType.MSWordDocumentX;
			else
				_fileType = FileType.UnknownFileType;
		}
	}
}
