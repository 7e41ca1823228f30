/*
 * Classifies characters read from a format processor's text file into TEXT_CODE values.
 * ReadNextCode consumes characters, while the peek methods read forward or backward and then
 * restore the saved position. A CR or LF followed by the opposite one counts as a single hard
 * return. A lone CR or LF, or a doubled same one, is reported as ASC.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
	internal static class PlainTextFormProcExtensions
	{
		internal static TEXT_CODE ReadNextCode(this ITextFormProcExtender fp, CharRef pChar, bool bForceFullCodeSet = false)
		{
			char szCh;
			fp.GetVFile().ReadTChar(out szCh);
			if (fp.GetVFile().EndOfFile)
			{
				return TEXT_CODE._EOF;
			}

			// Position after the first character, used to rewind when no pair forms.
			long lCharPos = fp.GetVFile().GetTCharPos();
			TEXT_CODE type = CharToType(szCh);

			// When we are not in the original text & this is a code that should 
			// be treated as a CODE in the original text, pretend it's ASC
			// In the original text, everything should be in the CODE set!
			if (pChar != null && !bForceFullCodeSet && (type == TEXT_CODE._HRT || type == TEXT_CODE._HPG || type == TEXT_CODE._HYP || type == TEXT_CODE._TAB))
				type = TEXT_CODE._ASC;

			if (type == TEXT_CODE._HRT)
			{
				char cNextCh = '\0';
				fp.GetVFile().ReadTChar(out cNextCh);

				// Don't merge two eols of same type or two eols when next char is not a CR or LF
				if (cNextCh == szCh || (cNextCh != '\r' && cNextCh != '\n'))
				{
					// Rewinds so the unpaired second character is read again by the next call,
					// e.g. "\r\r" yields ASC, then the second '\r' is classified on its own.
					fp.GetVFile().SetTCharPos(lCharPos);
					type = TEXT_CODE._ASC;
				}
			}

			if (pChar != null)
				pChar.Value = szCh;
			return type;
		}

		internal static TEXT_CODE PeekAtNextCode(this ITextFormProcExtender fp, CharRef pChar)
		{
			long lCharPos = fp.GetVFile().GetTCharPos();

			char szCh;
			fp.GetVFile().ReadTChar(out szCh);
			if (fp.GetVFile().EndOfFile)
			{
				return TEXT_CODE._EOF;
			}

			TEXT_CODE type = CharToType(szCh);
			if (type == TEXT_CODE._HRT)
			{
				char cNextCh = '\0';
				fp.GetVFile().ReadTChar(out cNextCh);
				if (cNextCh == szCh || (cNextCh != '\r' && cNextCh != '\n'))
					type = TEXT_CODE._ASC;
			}

			// Restores the starting position, so peeking consumes nothing even after reading a
			// pair.
			fp.GetVFile().SetTCharPos(lCharPos);

			if (pChar != null)
				pChar.Value = szCh;
			return type;
		}

		internal static TEXT_CODE PeekAtPrevCode(this ITextFormProcExtender fp, CharRef pChar)
		{
			long lCharPos = fp.GetVFile().GetTCharPos();

			char cPrevCh;
			fp.GetVFile().ReadPrevTChar(out cPrevCh);
			if (fp.GetVFile().EndOfFile)
			{
				return TEXT_CODE._EOF;
			}

			TEXT_CODE type = CharToType(cPrevCh);
			if (type == TEXT_CODE._HRT)
			{
				char cNextCh = '\0';
				// Walking backward, "\r\n" reads '\n' then '\r' and forms one hard return.
				fp.GetVFile().ReadPrevTChar(out cNextCh);
				if (cNextCh == cPrevCh || (cNextCh != '\r' && cNextCh != '\n'))
					type = TEXT_CODE._ASC;
			}

			fp.GetVFile().SetTCharPos(lCharPos);

			if (pChar != null)
				pChar.Value = cPrevCh;
			return type;
		}

		internal static TEXT_CODE CharToType(this ITextFormProcExtender fp, char ch)
		{
			return CharToType(ch);
		}

		private static TEXT_CODE CharToType(char ch)
		{
			switch (ch)
			{
				case '\r':
				case '\n':
					return TEXT_CODE._HRT;
				case '\t':
					return TEXT_CODE._TAB;
				case '\x1A':
					return TEXT_CODE._EOF;
				case '\xAB':
					return TEXT_CODE._BF;
				case '\xBB':
					return TEXT_CODE._EF;
				case '\f':
					return TEXT_CODE._HPG;
				case '-':
					return TEXT_CODE._HYP;
				default:
					return TEXT_CODE._ASC;
			}
		}

		internal static long CodeSize(this ITextFormProcExtender fp, TEXT_CODE code)
		{
			return CodeSize(code);
		}

		internal static long CodeSize(TEXT_CODE code)
		{
			// A hard return spans two characters, matching the pair consumed by ReadNextCode.
			return (code == TEXT_CODE._HRT) ? 2 : 1;
		}
	}
}
