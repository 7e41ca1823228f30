/*
 * Tests the scanner. A script line becomes a token list that ends with endOfSrcTkn. A text scanner
 * pulls one token at a time and returns the matching text when asked. Operator tokens map back to
 * their reserved character.
 */
using System.Linq;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.Utility
{
	public class ScannerTests
	{
		[Fact]
		public void GetScriptTokens_TurnsAScriptLineIntoTokens()
		{
			var tokens = ScannerFactory.GetScriptTokens("SET Total TO Price + 2");

			// Seven tokens for six words and symbols, because endOfSrcTkn is always last. That
			// puts "Price" at index 3 and the literal "2" at index 5.
			Assert.Equal(
				new[] { Token.setTkn, Token.identTkn, Token.toTkn, Token.identTkn, Token.plusTkn, Token.integerTkn, Token.endOfSrcTkn },
				tokens.Select(t => t.Token).ToArray());
			Assert.Equal("Price", tokens[3].TokenText);
			Assert.Equal("2", tokens[5].TokenText);
		}

		[Fact]
		public void GetToken_JoinsMultiWordKeywordsAndReadsTextLiterals()
		{
			IScanner scanner = ScannerFactory.CreateTextScanner("END IF \"a b\"");

			// "END IF" is two words but comes back as the single endIfTkn. The quoted literal
			// comes back without its quotes.
			Assert.Equal(Token.endIfTkn, scanner.GetToken());
			Assert.Equal(Token.textTkn, scanner.GetToken());
			Assert.Equal("a b", scanner.GetTokenText());
			Assert.Equal(Token.endOfSrcTkn, scanner.GetToken());
		}

		[Fact]
		public void GetReservedSymbol_GivesTheSymbolOfOperatorTokensOnly()
		{
			Assert.Equal('+', ScannerFactory.GetReservedSymbol(Token.plusTkn));
			// A non-operator token gives the null character rather than failing.
			Assert.Equal('\0', ScannerFactory.GetReservedSymbol(Token.identTkn));
		}
	}
}
