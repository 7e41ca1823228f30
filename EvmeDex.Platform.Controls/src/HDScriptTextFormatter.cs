using System;
using ActiproSoftware.Text;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
    public static class StringExtensions
    {
        /// <summary>
        /// Takes the given string and returns the left-most maxLength characters in it
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string Left(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // A negative length is treated as its absolute value, so Left(-2) behaves like
            // Left(2).
            maxLength = Math.Abs(maxLength);
            return (value.Length <= maxLength ? value : value.Substring(0, maxLength));
        }
    }

    public class HDScriptTextFormatter : ITextFormatter
    {
        internal class TextFormatterContext
        {
            internal int TabLength { get; }

            internal int IndentLevel { get; set; } = 0;

            internal TextFormatterContext(int tabLength)
            {
                TabLength = tabLength;
            }
        }
        IScanner _scanner;

        #region Constructor...
        /// <summary>
        /// Initializes a new instance of this formatter.
        /// </summary>
        public HDScriptTextFormatter()
        {
            // One scanner is reused for every line; FormatText and FormatLine reset its source
            // text each time.
            _scanner = ScannerFactory.CreateTextScanner(string.Empty);
        }
        #endregion

        #region ITextFormatter Members...
        public void Format(TextSnapshotRange snapshotRange)
        {
            var textRange = snapshotRange.TextRange;
            var textSnapshot = snapshotRange.Snapshot;
            if (textSnapshot == null)
                return;

            var document = textSnapshot.Document as ICodeDocument;
            if (document == null)
                return;

            //get the original text
            var text = snapshotRange.GetText(LineTerminator.CarriageReturnNewline);

            //reformat the text
            var newText = FormatText(text);

            //replace the original text with the new text
            var textChange = document.CreateTextChange(TextChangeTypes.Custom);
            textChange.ReplaceText(textRange, newText);
            textChange.Apply();
        }

        public string FormatText(string oldScript)
        {
            var newScript = string.Empty;

            // Tab length 1 matches the single tab character inserted per indent level.
            var context = new TextFormatterContext(1);

            _scanner.SetSourceText(oldScript);

            while (!string.IsNullOrEmpty(oldScript))
            {
                var oldLine = string.Empty;
                var wasLastLine = false;
                // Only CRLF splits lines; text with bare LF endings is treated as one line.
                int oldLineLen = oldScript.IndexOf("\r\n");
                if (oldLineLen >= 0)
                {
                    oldLine = oldScript.Left(oldLineLen);
                    oldScript = oldScript.Remove(0, oldLineLen + 2);
                }
                else
                {
                    oldLine = oldScript;
                    oldScript = "";
                    wasLastLine = true;
                }

                // Do not format lines within string literals ("The quick brown blank jumped ...")
                if (!IsInsideTextLiteral(newScript))
                    oldLine = FormatLine(oldLine, context);

                // The last line gets no terminator so the script's final line ending is preserved.
                if (!wasLastLine)
                    oldLine += "\r\n";

                newScript += oldLine;
            }

            return newScript;
        }
        #endregion


        /// <summary>
        /// See if the last line ends within a pair of smart quotes
        /// </summary>
        /// <param name="newScript">Partial script that has been analyzed so far</param>
        /// <returns>True if formatting should not be applied to this line</returns>
        private static bool IsInsideTextLiteral(string newScript)
        {
            // Count the double quotes in the partial script
            // if the count is odd and greater than 0 then return true
            var dblQuoteCount = 0;
            for (int i = 0; i < newScript.Length; i++)
            {
                if (newScript[i] == '"')
                    dblQuoteCount += 1;
            }
            // An odd quote count in the text so far means the next line starts inside a string
            // literal and is copied unchanged.
            return (dblQuoteCount > 0 && (dblQuoteCount % 2) != 0);
        }

        /// <summary>
        /// Reindents one line at the current level, then updates the level for the block openers
        /// and closers on the line. Blank lines are emptied and leave the level unchanged.
        /// </summary>
        private string FormatLine(string line, TextFormatterContext context)
        {
            var newLine = line;

            // Remove initial tabs and spaces from the original line.
            while (!string.IsNullOrEmpty(newLine) && ((newLine[0] == '\t') || (newLine[0] == ' ')))
                newLine = newLine.Remove(0, 1);

            if (!string.IsNullOrEmpty(newLine))
            {
                //indent the line by the current indentation level
                for (var i = 0; i < context.IndentLevel; i++)
                {
                    newLine = newLine.Insert(0, "\t");
                }

                _scanner.SetSourceText(newLine);
                var tkn = _scanner.GetToken(true);
                // Counts surplus closing and middle keywords on the line; each positive unit
                // removes one leading tab, so an else line sits at its if's level.
                var ifDecrement = 0;
                while (tkn != Token.endOfSrcTkn)
                {
                    switch (tkn)
                    {
                        case Token.ifTkn:
                        case Token.whileTkn:
                        case Token.repeatTkn:
                            ++context.IndentLevel;
                            // An opener on the same line cancels a later closer, so "if … else …"
                            // on one line stays indented.
                            --ifDecrement;
                            break;
                        case Token.elseIfTkn:
                        case Token.elseTkn:
                            ++ifDecrement;
                            break;
                        case Token.endIfTkn:
                        case Token.endWhileTkn:
                        case Token.endRepeatTkn:
                            --context.IndentLevel;
                            ++ifDecrement;
                            break;
                        default:
                            break;
                    }

                    tkn = _scanner.GetToken(true);
                }

                //decrement the indentation level by the excess elements left over (if, case & elseterms, that is)
                while (ifDecrement > 0 && newLine.Left(context.TabLength) == "\t")
                {
                    newLine = newLine.Remove(0, context.TabLength);
                    ifDecrement--;
                }
            }

            return newLine;
        }
    }
}
