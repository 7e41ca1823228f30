using System;
using System.Text;

namespace EvmeDex.Platform.Utility {
	/// <summary>
	/// Provides information about a token.
	/// </summary>
	public class TokenInfo : IEquatable<TokenInfo> {
		/// <summary>
		/// Creates an empty TokenInfo.
		/// </summary>
		public TokenInfo() {
			// The empty state uses no token, empty text, a NUL current character and zero
			// positions.
			Token = Token.noTkn;
			TokenText = string.Empty;
			CurCh = '\0';
			ScanPos = 0;
			TokenStart = 0;
			TokenEnd = 0;
			AtEnd = false;
		}

		/// <summary>
		/// Creates a TokenInfo containing the specified values.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="tokenText">The text of the token.</param>
		/// <param name="curCh">The current character.</param>
		/// <param name="scanPos">The scan position.</param>
		/// <param name="tokenStart">The starting position of the token.</param>
		/// <param name="tokenEnd">The ending position of the token.</param>
		/// <param name="atEnd">True if we are at the end of source.</param>
		public TokenInfo(Token token, string tokenText, char curCh, int scanPos, int tokenStart, int tokenEnd, bool atEnd) {
			Token = token;
			TokenText = tokenText;
			CurCh = curCh;
			ScanPos = scanPos;
			TokenStart = tokenStart;
			TokenEnd = tokenEnd;
			AtEnd = atEnd;
		}

		/// <summary>
		/// Creates a TokenInfo based on the specified scanner and token.
		/// </summary>
		/// <param name="scanner">The scanner.</param>
		/// <param name="token">The token.</param>
		public TokenInfo(IScanner scanner, Token token) {
			Token = token;
			TokenText = scanner.GetTokenText();
			CurCh = scanner.GetCurrentChar();
			ScanPos = scanner.GetScanPosition();
			TokenStart = scanner.GetTokenStart();
			// A negative scan position stores -1 instead of asking the scanner for the token end,
			// and ToString then leaves out the epos field. This line relies on ScanPos being
			// assigned above it.
			TokenEnd = ScanPos >= 0 ? scanner.GetTokenEnd() : -1;
			AtEnd = scanner.AtSourceEnd();
		}

		/// <summary>
		/// Gets the token.
		/// </summary>
		public Token Token { get; }

		/// <summary>
		/// Gets the token's text.
		/// </summary>
		public string TokenText { get; }

		/// <summary>
		/// Gets the current character.
		/// </summary>
		public char CurCh { get; }

		/// <summary>
		/// Gets the current scan position.
		/// </summary>
		public int ScanPos { get; }

		/// <summary>
		/// Gets the starting position of the token.
		/// </summary>
		public int TokenStart { get; }

		/// <summary>
		/// Gets the ending position of the token.
		/// </summary>
		public int TokenEnd { get; }

		/// <summary>
		/// Gets a flag indicating if we are at the end of the source.
		/// </summary>
		public bool AtEnd { get; }

		/// <summary>
		/// See base class comment.
		/// </summary>
		/// <param name="obj">See base class comment.</param>
		/// <returns>See base class comment.</returns>
		public override bool Equals(object obj) {
			// An object of any other type becomes null after the cast, so the comparison returns
			// false.
			return this.Equals(obj as TokenInfo);
		}

		/// <summary>
		/// Determins if this TokenInfo is equal to another TokenInfo.
		/// </summary>
		/// <param name="other">The TokenInfo to check equality with.</param>
		/// <returns>True if the TokenInfos are equal.</returns>
		public bool Equals(TokenInfo other) {
			// The cast to object keeps this null check from calling the overloaded == operator,
			// which would come back into Equals and recurse.
			if ((object)other == null) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			// All seven values must match. TokenText uses string equality, which is ordinal, and
			// two null texts count as equal.
			return Token == other.Token
						 && TokenText == other.TokenText
						 && CurCh == other.CurCh
						 && ScanPos == other.ScanPos
						 && TokenStart == other.TokenStart
						 && TokenEnd == other.TokenEnd
						 && AtEnd == other.AtEnd;
		}

		/// <summary>
		/// See base class comment.
		/// </summary>
		/// <returns>See base class comment.</returns>
		public override int GetHashCode() {
			// Only the token kind is hashed. This stays consistent with Equals because equal
			// instances always share Token, but instances of the same kind all land in one hash
			// bucket.
			return (int)Token;
		}

		/// <summary>
		/// Determines if two TokenInfos are equal.
		/// </summary>
		/// <param name="a">The one TokenInfo.</param>
		/// <param name="b">The other TokenInfo.</param>
		/// <returns>True if the TokenInfos are equal.</returns>
		public static bool Equals(TokenInfo a, TokenInfo b) {
			// Both sides are cast to object to avoid the overloaded operators. Two null references
			// count as equal, while a null and a non-null reference do not.
			if ((object)a != null) {
				return a.Equals(b);
			}
			return (object)b == null;
		}

		/// <summary>
		/// Determines if two TokenInfos are equal.
		/// </summary>
		/// <param name="a">The one TokenInfo.</param>
		/// <param name="b">The other TokenInfo.</param>
		/// <returns>True if the TokenInfos are equal.</returns>
		public static bool operator ==(TokenInfo a, TokenInfo b) {
			return Equals(a, b);
		}

		/// <summary>
		/// Determines if two TokenInfos are different.
		/// </summary>
		/// <param name="a">The one TokenInfo.</param>
		/// <param name="b">The other TokenInfo.</param>
		/// <returns>True if the TokenInfos are different.</returns>
		public static bool operator !=(TokenInfo a, TokenInfo b) {
			return !Equals(a, b);
		}

		/// <summary>
		/// Returns a C# literal constructor expression for this instance.
		/// E.g.:
		///   new TokenInfo(Token.anyTkn, "9", '9', 1, 0, 1, false)
		/// </summary>
		/// <param name="asciiOnly">Specifies that only ASCII chars should be used in the resulting string expression (forces Unicode escaping).</param>
		/// <returns>C# literal.</returns>
		public string ToCSharp(bool asciiOnly = false) {
			StringBuilder sb = new StringBuilder();
			// The arguments are appended in the same order as the seven-value constructor's
			// parameters, so the output can be pasted back in to rebuild an equal instance.
			sb.Append("new TokenInfo(Token.");
			sb.Append(Keyword.GetTokenName(Token));
			sb.Append(", ");
			sb.Append(Util.StrToCSharpLiteral(TokenText, asciiOnly));
			sb.Append(", ");
			sb.Append(Util.CharToCSharpLiteral(CurCh, asciiOnly));
			sb.Append(", ");
			sb.Append(ScanPos);
			sb.Append(", ");
			sb.Append(TokenStart);
			sb.Append(", ");
			sb.Append(TokenEnd);
			sb.Append(", ");
			sb.Append(Util.BoolToCSharpLiteral(AtEnd));
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Returns a unicode-string version of this TokenInfo.
		/// </summary>
		/// <param name="asciiOnly">When true, enables ASCII-only escaping of Unicode characters.</param>
		/// <returns>String.</returns>
		public string ToString(bool asciiOnly) {
			StringBuilder result = new StringBuilder();
			result.Append(Json.Escape(Keyword.GetTokenName(Token), asciiOnly));
			result.Append(", text=\"");
			result.Append(Json.Escape(TokenText, asciiOnly));
			result.Append("\"");
			result.Append(", ch=\"");
			result.Append(Json.Escape(CurCh.ToString(), asciiOnly));
			result.Append("\"");
			result.Append($", pos={ScanPos}");
			result.Append($", spos={TokenStart}");
			// The end position is omitted when it is negative, as happens when the scanner
			// constructor saw a negative scan position.
			if (TokenEnd >= 0) {
				result.Append($", epos={TokenEnd}");
			}
			result.Append($", atEnd={(AtEnd ? "true" : "false")}");
			return result.ToString();
		}

		/// <summary>
		/// Returns a unicode-string version of this TokenInfo.
		/// </summary>
		/// <returns>String.</returns>
		public override string ToString() {
			return ToString(false);
		}
	}
}
