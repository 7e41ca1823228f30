/*
 * Collects a compact transcript of the main document as DocxReader walks it. The reader's
 * character callback keeps only chevron-delimited field text, and each table, row and cell
 * boundary adds one control character. Read clears the buffer and the scan state before
 * delegating, so ExtractedFields reflects only the latest read.
 */
using System;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// Inherits from DocxReader in order to extract only fields from main document.
	/// This class will return a string that contains the fields in the document seperated by
	/// the « and » character.
	/// </summary>
	public class DocxFieldExtractor : DocxReader
	{
		/// <summary>
		/// Codes 1 to 6 are control characters written for table structure, and the two chevrons
		/// delimit fields.
		/// </summary>
		public enum CharCode : int
		{
			StartTable = 1,
			EndTable = 2,
			StartCell = 3,
			EndCell = 4,
			StartRow = 5,
			EndRow = 6,
			BeginField = '«',
			EndField = '»',
		};

		public DocxFieldExtractor() :
			base()
		{
			m_extractedFields = new StringBuilder();
			m_bInField = false;
			m_nOpenChevCnt = 0;
		}

		public override bool Read()
		{
			m_extractedFields.Clear();
			m_bInField = false;
			m_nOpenChevCnt = 0;

			return base.Read();
		}

		public String ExtractedFields
		{
			get
			{
				return m_extractedFields.ToString();
			}
		}

		protected override bool OnChar( char ch )
		{
			// Outside a field, a lone '«' arms the scan and a second one disarms it, so '««' never
			// starts a field. The next non-'«' character after a lone '«' opens the field and is
			// written along with the '«', while other text is dropped. Example: 'a«Name»b' yields
			// '«Name»', and '««x' yields nothing.
			if ( !m_bInField )
			{
				if ( ch == (char)CharCode.BeginField )
				{
					if ( m_nOpenChevCnt == 0 ) m_nOpenChevCnt = 1;
					else m_nOpenChevCnt = 0;
				}
				else if ( m_nOpenChevCnt == 1 )
				{
					m_bInField = true;
					m_nOpenChevCnt = 0;
					m_extractedFields.Append( (char)CharCode.BeginField );
					m_extractedFields.Append( ch );
				}
			}
			else
			{
				// Inside a field every character is kept up to and including the closing '»'.
				m_extractedFields.Append( ch );
				if ( ch == (char)CharCode.EndField ) m_bInField = false;
			}

			return true;
		}

		protected override bool OnBeginTable()
		{
			m_extractedFields.Append( (char)CharCode.StartTable );
			return true;
		}

		protected override bool OnEndTable()
		{
			m_extractedFields.Append( (char)CharCode.EndTable );
			return true;
		}

		protected override bool OnBeginCell()
		{
			m_extractedFields.Append( (char)CharCode.StartCell );
			return true;
		}

		protected override bool OnEndCell()
		{
			m_extractedFields.Append( (char)CharCode.EndCell );
			return true;
		}

		protected override bool OnBeginRow()
		{
			m_extractedFields.Append( (char)CharCode.StartRow );
			return true;
		}

		protected override bool OnEndRow()
		{
			m_extractedFields.Append( (char)CharCode.EndRow );
			return true;
		}

		StringBuilder m_extractedFields;
		bool m_bInField;
		int m_nOpenChevCnt;
	}
}
