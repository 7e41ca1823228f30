using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvmeDex.Platform.Utility
{
  public static class NameChecker
  {
    public const int COMP_NAME_LEN = 100;

    public static readonly char[] BAD_CHARS = new char[] { '"', '⟦', '⟧', '«', '»', '’' };

    public static readonly char[] BAD_CHARS_RELAXED = new char[] { ':', '⟦', '⟧', '«', '»' };

    public static string NameKindToStr(NameKind nameKind)
    {
      switch (nameKind)
      {
        case NameKind.Component: return Properties.Resources.IDS_COMPONENT;
        case NameKind.Parameter: return Properties.Resources.IDS_PARAMETER;
        case NameKind.LocalVariable: return Properties.Resources.IDS_LOCALVAR;
        case NameKind.RecordField: return Properties.Resources.IDS_RECORDFIELD;
        case NameKind.TableColumn: return Properties.Resources.IDS_TABLECOLUMN;

        default:
          return "???";
      }
    }

    /// <summary>
    /// Returns true when str breaks a rule, with errMsg set to the first violation. str must be
    /// non-null, which IsValidName ensures. Relaxed rules skip the first-letter and token checks
    /// and use BAD_CHARS_RELAXED.
    /// </summary>
    private static bool MatchesReservedToken(string str, bool relaxedRules, out string errMsg, NameKind nameKind = NameKind.Component)
    {
      bool found = false;
      string nameKindStr, badChar;
      nameKindStr = NameKindToStr(nameKind);
      errMsg = string.Empty;

      if (!relaxedRules)
      {
        // name must begin with an alphabetic character
        if (!string.IsNullOrEmpty(str) && !char.IsLetter(str[0]))
        {
          errMsg = string.Format(Properties.Resources.IDS_VARBEGINSWRONG, nameKindStr);
          errMsg = string.Format(Properties.Resources.IDS_INVALIDNAME, nameKindStr, str, errMsg);
          found = true;
        }
      }

      var badChars = relaxedRules ? BAD_CHARS_RELAXED : BAD_CHARS;

      // name cannot have bad characters
      for (int i = 0; !found && i < badChars.Length; i++)
      {
        if (str.IndexOf(badChars[i]) >= 0)
        {
          badChar = badChars[i].ToString();
          errMsg = string.Format(Properties.Resources.IDS_HASRESERVEDCHAR, nameKindStr, badChar);
          errMsg = string.Format(Properties.Resources.IDS_INVALIDNAME, nameKindStr, str, errMsg);
          found = true;
        }
      }

      // name may not start with a number, reserved token, custom symbol, or a question mark
      if (!found && !relaxedRules)
      {
        // First character cannot start with any token other than identifier
        Token currTkn;
        var scanner = ScannerFactory.CreateTextScanner(str);
        {
          // Scanning stops at the first offending token or at the end of the source.
          do
          {
            currTkn = scanner.GetToken(true);
            bool IsReservedChar = false;
            string currTokenStr = scanner.GetTokenText();

            switch (currTkn)
            {
              case Token.integerTkn:
              case Token.decimalTkn:
                badChar = currTokenStr;
                errMsg = string.Format(Properties.Resources.IDS_HASRESERVEDCHAR, nameKindStr, badChar);
                errMsg = string.Format(Properties.Resources.IDS_INVALIDNAME, nameKindStr, str, errMsg);
                found = true;
                break;

              case Token.leftParenTkn:
              case Token.rightParenTkn:
              case Token.commaTkn:
              case Token.colonTkn:
              case Token.periodTkn:
              case Token.leftSqrBrktTkn:
              case Token.rightSqrBrktTkn:
              case Token.semiColonTkn:
              case Token.questionMarkTkn:
              case Token.leftBraceTkn:
              case Token.rightBraceTkn:
                IsReservedChar = true;
                badChar = currTokenStr;

                if (IsReservedChar)
                  errMsg = string.Format(Properties.Resources.IDS_HASRESERVEDCHAR, nameKindStr, badChar);
                else
                  errMsg = string.Format(Properties.Resources.IDS_INVALIDCHAR, nameKindStr, badChar);

                errMsg = string.Format(Properties.Resources.IDS_INVALIDNAME, nameKindStr, str, errMsg);
                found = true;
                break;

              case Token.endOfSrcTkn:
                // if this is the only token (e.g. only white space or ';' followed by
                // white space, allow it
                break;
              case Token.unknownTkn:
              case Token.varTkn:
              case Token.identTkn:
                // any other token is valid in this case
                break;
              default:
                badChar = currTokenStr;

                if (IsReservedChar)
                  errMsg = string.Format(Properties.Resources.IDS_HASRESERVEDCHAR, nameKindStr, badChar);
                else
                  errMsg = string.Format(Properties.Resources.IDS_INVALIDCHAR, nameKindStr, badChar);

                errMsg = string.Format(Properties.Resources.IDS_INVALIDNAME, nameKindStr, str, errMsg);
                found = true;
                break;
            }
          }
          while (!found && currTkn != Token.endOfSrcTkn);
        }
      }

      return found;
    }

    /// <summary>
    /// Checks run in order: empty, leading whitespace, trailing whitespace, length, then the
    /// reserved token rules. Only the first failure is reported, so a 101-character name fails on
    /// length before its characters are examined.
    /// </summary>
    public static bool IsValidName(string str, out string errMsg, NameKind nameKind = NameKind.Component, bool relaxedRules = false)
    {
      if (string.IsNullOrEmpty(str))
      {
        errMsg = string.Format(Properties.Resources.IDS_EMPTY_VARNAME, NameKindToStr(nameKind));
        return false;
      }

      if (char.IsWhiteSpace(str[0]))
      {
        errMsg = string.Format(Properties.Resources.IDS_VARNAME_WHITESPACE_START, NameKindToStr(nameKind), str);
        return false;
      }

      if (char.IsWhiteSpace(str[str.Length - 1]))
      {
        errMsg = string.Format(Properties.Resources.IDS_VARNAME_WHITESPACE_END, NameKindToStr(nameKind), str);
        return false;
      }

      // max length
      if (str.Length > COMP_NAME_LEN)
      {
        errMsg = string.Format(Properties.Resources.IDS_MAXIMUMLENGTH_EXCEEDED, NameKindToStr(nameKind), str, COMP_NAME_LEN);
        return false;
      }

      if (MatchesReservedToken(str, relaxedRules, out errMsg, nameKind))
      {
        return false;
      }

      return true;
    }
    
    private static string ReplaceBadCharsInName(string name)
    {
      StringBuilder sb = new StringBuilder();

      HashSet<char> badChars = new HashSet<char>(BAD_CHARS.Concat(@"()[]{}.,:;?%$"));

      name = Util.TrimName(name ?? String.Empty);

      for (int i = 0; i < name.Length; i++)
      {
        char c = name[i];
        // A non-letter first character is replaced, not prefixed, so "1abc" becomes "εabc". This
        // applies even when that character is also in badChars.
        if (i == 0 && !char.IsLetter(c))
        {
          sb.Append('ε');
        }
        else if (badChars.Contains(c))
        {
          sb.Append('_');
        }
        else
        {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }
    
    /// <summary>
    /// Rescans after every edit until the scanner sees exactly the name token plus one more.
    /// Results longer than COMP_NAME_LEN are clipped and scanned again. A first token that is not
    /// an identifier gives "ε".
    /// </summary>
    public static string FindValidName(string name)
    {
      string s = ReplaceBadCharsInName(name);

      while (true)
      {
        var t = ScannerFactory.GetScriptTokens(s);
        if (t.Count >= 2 && t[0].Token == Token.identTkn)
        {
          if (t.Count == 2)
          {
            // only the name left
            if (s.Length <= COMP_NAME_LEN)
            {
              return s;
            }
            else
            {
              s = Util.Clip(s, COMP_NAME_LEN);
            }
          }
          else
          {
            Token tok = t[1].Token;
            int nStart = t[1].TokenStart;
            int nEnd = t[1].TokenEnd;
            if (ScannerFactory.GetReservedSymbol(tok) != '\0')
            {
              // Only the single character at the token start is replaced.
              s = s.Substring(0, nStart) + '_' + s.Substring(nStart + 1);
            }
            else
            {
              // One space on each side is absorbed into the underscores. If the second token of
              // "ab cd" spans 3 to 5, the result is "ab_cd".
              string bad = s.Substring(nStart, nEnd - nStart);

              // back over the white space
              if (nStart > 0 && s[nStart - 1] == ' ')
              {
                nStart--;
              }

              if (nEnd < s.Length && s[nEnd] == ' ')
              {
                nEnd++;
              }

              string rem = s.Substring(nEnd);     // remainder of the string after the bad character, including any white space

              if (rem.Length > 0)
              {
                s = s.Substring(0, nStart) + '_' + bad + '_' + rem;
              }
              else
              {
                s = s.Substring(0, nStart) + '_' + bad;
              }
            }
          }
        }
        else
        {
          return "ε";
        }
      }
    }

    /// <summary>
    /// Takes a merge list name and attempts to make it safe to use in HDML constructs that
    /// require identifiers. This method performs the following operations, in order: trims
    /// leading and trailing whitespace from the name, replaces all occurrences of specific
    /// illegal characters with underscores, trims leading and trailing underscores, checks
    /// to see if the name is blank or begins with a non-letter -- if it does, it prepends 'c',
    /// finally calling <see cref="M:FindValidName" />  to cleanse the name and ensure it's safe for use.
    /// </summary>
    /// <param name="mergeListName">The merge list name to cleanse and convert to a valid HDCL identifier.</param>
    /// <returns>A valid HDCL identifier.</returns>
    public static string FindValidColumnName(string mergeListName)
    {
      HashSet<char> badChars = new HashSet<char>(BAD_CHARS.Concat(@"()[]{}.,:;?%$"));
      badChars.UnionWith(@"/<>='""!@#^&*");
      string name = (mergeListName ?? string.Empty).Trim();
      foreach (char c in badChars)
        name = name.Replace(c, '_');
      name = Util.TrimSeparators(name, '_');
      // Prefixing "c" keeps ReplaceBadCharsInName from overwriting the first character with 'ε',
      // so "9lives" becomes "c9lives". "#total" loses its leading underscore above and stays
      // "total".
      if (name.Length == 0 || !char.IsLetter(name[0]))
        name = "c" + name;
      name = FindValidName(name);
      name = name.Trim();
      name = Util.TrimSeparators(name, '_');
      return name.Trim();
    }
  }
}
