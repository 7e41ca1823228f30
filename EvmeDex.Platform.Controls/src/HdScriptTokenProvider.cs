using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Controls
{
  public class HdScriptTokenProvider
  {
    public static List<TokenInfo> GetTokens(string text)
    {
      ScannerFactory.CreateTextScanner(text);
      // Reverse works in place on this list, which is then returned to the caller.
      var tokens = ScannerFactory.GetScriptTokens(text);
      //we want to process tokens in the reverse order so the "TextIndex" doesn't get changed with each substitution
      tokens.Reverse();
      return tokens;
    }
  }
}
