/*
 * Reduces a prompt to a one-line title in four ordered steps: it turns <br> into newlines, strips
 * leading spaces and punctuation, cuts the text at the first line break or tab, and then strips
 * trailing spaces and punctuation. For example, "  Name:<br>details" ends as "Name". The leading
 * strip has to run before the cut, or a leading newline would cut everything away.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System.Text.RegularExpressions;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class PromptTrimmer : IPromptTrimmer
    {
        public string TrimPromptToTitle(string prompt)
        {
            string result = prompt;
            result = ConvertLineBreakElementsToNewLineCharacters(result);
            result = ExcludeBeginningSpacesAndPunctuation(result);
            result = ExcludeAfterFirstNewLineOrTab(result);
            result = ExcludeTrailingSpacesAndPunctuation(result);
            return result;
        }

        private string ConvertLineBreakElementsToNewLineCharacters(string text)
        {
            // Only the exact lowercase "<br>" matches; "<BR>" and "<br/>" are left as they are.
            var r = new Regex(@"<br>");
            return r.Replace(text, "\n");
        }

        private string ExcludeBeginningSpacesAndPunctuation(string text)
        {
            var r = new Regex("[^-:;.,?! \r\n\t]");
            var m = r.Match(text);
            // If every character is a space, punctuation mark or break, the text is left whole. A
            // later step then trims it, so "\n" or " . " both end as "".
            if (!m.Success)
            {
                return text;
            }
            return text.Substring(m.Index);
        }

        private string ExcludeAfterFirstNewLineOrTab(string text)
        {
            var r = new Regex(@"[\r\n\t]");
            var m = r.Match(text);
            if (!m.Success)
            {
                return text;
            }
            return text.Substring(0, m.Index);
        }

        private string ExcludeTrailingSpacesAndPunctuation(string text)
        {
            // The RightToLeft option finds the last character that is not in the set. Tabs and
            // line breaks are not listed because the cut step has already removed them.
            var r = new Regex("[^-:;.,?! ]", RegexOptions.RightToLeft);
            var m = r.Match(text);
            if (!m.Success)
            {
                return "";
            }
            return text.Substring(0, m.Index + m.Length);
        }
    }
}
