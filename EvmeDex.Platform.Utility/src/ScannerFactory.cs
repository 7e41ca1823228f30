using System.Collections.Generic;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Creates the scanners of the template scripting language; the scanner classes themselves are internal.
    /// </summary>
    public static class ScannerFactory
    {
        public static IScanner CreateTextScanner(string srcText)
        {
            return new TextScanner(srcText ?? "");
        }

        public static IScanner CreateTextScanner11(string srcText)
        {
            return new TextScanner11(srcText ?? "");
        }

        /// <summary>
        /// Scans the whole script; the last entry is the end-of-source token.
        /// </summary>
        public static List<TokenInfo> GetScriptTokens(string script)
        {
            var tokens = new List<TokenInfo>();
            IScanner scanner = CreateTextScanner(script);
            Token token;
            do
            {
                token = scanner.GetToken();
                tokens.Add(new TokenInfo(scanner, token));
            } while (token != Token.endOfSrcTkn);
            return tokens;
        }

        /// <summary>
        /// The character of a symbol token, or '\0' when the token is no symbol.
        /// </summary>
        public static char GetReservedSymbol(Token token)
        {
            return TextScanner.GetReservedSymbol(token);
        }
    }
}
