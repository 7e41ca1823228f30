using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Windows.Themes;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.Controls
{
    class HDScriptSessionItemProvider
    {
        /// <summary>
        /// Given a list of tokens, determine the autocomplete item which should be selected.
        /// </summary>
        /// <param name="tkns">The tokens to parse.</param>
        /// <param name="islastCharSpace">Whether the last char in the text is a space.</param>
        /// <param name="lineLength">The last available text position.</param>
        /// <returns>A <see cref="CompletionSessionItemCategory"/> enumeration value and associated text.</returns>
        internal static (CompletionSessionItemCategory, string, int) GetCompletionSessionItemCategory(List<TokenInfo> tkns, bool islastCharSpace, int lineLength, Func<bool> useSelectionVariable)
        {
            if (tkns == null)
                throw new ArgumentNullException(nameof(tkns));

            if (!tkns.Any())
                return (CompletionSessionItemCategory.Unknown, string.Empty, 0);

            var idx = 0;
            var tokenText = tkns[idx].TokenText;
            var tokenLoc = tkns[idx].TokenEnd; //we want this regardless where we find an item.

            if (tkns[idx].Token == Token.endOfSrcTkn)
            {
                idx += 1;
                // The end-of-source token alone means nothing precedes it on the line, so every
                // completion applies from the end of the line.
                if (idx >= tkns.Count)
                    return (CompletionSessionItemCategory.All, string.Empty, lineLength);
                tokenText = tkns[idx].TokenText;
                tokenLoc = tkns[idx].TokenEnd;
                // A trailing space moves the replacement point one past the token, so the
                // completion does not overwrite the space.
                if (islastCharSpace)
                    tokenLoc += 1;
            }

            if (useSelectionVariable())
            {
                // After a comma or semicolon, a string token before it means a list of selection
                // values is being typed, so more values are suggested.
                if (tkns[idx].Token == Token.commaTkn ||
                    tkns[idx].Token == Token.semiColonTkn)
                {
                    idx += 1;
                    if (idx < tkns.Count)
                    {
                        tokenText = tkns[idx].TokenText;
                        if (tkns[idx].Token == Token.textTkn)
                            return (CompletionSessionItemCategory.SelectionVariableValues, tokenText, tokenLoc);
                    }
                }
                //else, this might be a fresh start in an IF statement where we have
                //if MyShapes then { "Circle" | Rectangle | Triangle } next
                else if (idx < tkns.Count &&
                    tkns[idx].Token == Token.equalTkn)
                {
                    idx++;

                    if (idx < tkns.Count)
                    {
                        tokenText = tkns[idx].TokenText;
                        if (tkns[idx].Token == Token.textTkn)
                            return (CompletionSessionItemCategory.SelectionVariableValues, tokenText, tokenLoc);
                    }
                    // Step back to the Then token so the general checks below see it rather than
                    // the token before it.
                    --idx;
                }
            }

            if (idx < tkns.Count)
            {
                // While still inside a string, the replacement starts at the string's start so the
                // whole literal is replaced.
                if (tkns[idx].Token == Token.textTkn && !islastCharSpace)
                    return (CompletionSessionItemCategory.All, tokenText, tkns[idx].TokenStart);
                if (islastCharSpace)
                    return (CompletionSessionItemCategory.All, tokenText, tokenLoc);
            }

            return (CompletionSessionItemCategory.Unknown, string.Empty, 0);
        }

        /// <summary>
        /// Given a selectionVariable name and context, produce space-delimited, escaped strings that represent its items.
        /// </summary>
        /// <param name="selectionVarName">The name of the selection variable.</param>
        /// <param name="spaceChar">The character to use as the separator.</param>
        /// <param name="context">The <see cref="IComponentRepositoryContext"/>.</param>
        /// <returns>A collection of items derived from the enclosed option source, if any.</returns>
        internal static List<string> GetSelectionVarItems(string selectionVarName, string spaceChar, IComponentRepositoryContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            var items = new List<string>();
            var comp = context.FindComponent(selectionVarName, CompMask.M_SINGLE_SELECT_VAR | CompMask.M_MULTI_SELECT_VAR);
            var multiStartChar = string.Empty;
            var multiEndChar = string.Empty;
            if (comp is SelectionVariable selvar)
            {
                if (comp is MultiSelectVariable)
                {
                    multiStartChar = "[";
                    multiEndChar = "]";
                }

                if (string.IsNullOrEmpty(selvar.OptionSource))
                    return items;

                //find the fixed table we're basing our options on
                if (context.FindComponent(selvar.OptionSource, selvar) is FixedTable refFixedTable)
                {
                    //if there's a single key, bring those values in for an item value
                    if (refFixedTable.HasSingleKey)
                    {
                        var lookVal = refFixedTable.FirstKeyIndex;

                        foreach (var ftRow in refFixedTable.Rows)
                        {
                            // Embedded double quotes are doubled, e.g. ab"c becomes ab""c, so the
                            // value stays a valid string literal.
                            var lookupValue = EscapeQuotes(ftRow.Cells[lookVal]);
                            // Only string fields are quoted; other types are written bare.
                            var valChar = refFixedTable.Fields[lookVal].Type == ValType.Text ? "\"" : string.Empty;
                            items.Add($"{spaceChar}{multiStartChar}{valChar}{lookupValue}{valChar}{multiEndChar}");

                        }
                    }
                    else //or, if it's a composite key, use the syntax literally for the item value
                    {
                        // A composite key is written as a literal record, e.g. {Id:1, Name:"A"},
                        // one field per key column in table order.
                        var keyList = new List<(int keyIndex, string keyName)>();
                        var fieldCount = refFixedTable.FieldsCount;

                        for (int i = 0; i < fieldCount; i++)
                        {
                            if (refFixedTable.Fields[i].IsKey)
                                keyList.Add((i, refFixedTable.Fields[i].Name));
                        }

                        //create value pairs
                        foreach (var ftRow in refFixedTable.Rows)
                        {
                            var valSetPair = new System.Text.StringBuilder();
                            valSetPair.Append(spaceChar);
                            valSetPair.Append(multiStartChar);
                            valSetPair.Append("{");
                            for (int i = 0; i < keyList.Count; i++)
                            {
                                var (keyIndex, keyName) = keyList[i];
                                var lookupValue = EscapeQuotes(ftRow.Cells[keyIndex]);
                                var valChar = refFixedTable.Fields[keyIndex].Type == ValType.Text ? "\"" : string.Empty;

                                if (i > 0)
                                    valSetPair.Append(", ");
                                valSetPair.AppendFormat("{0}:{1}{2}{3}", keyName, valChar, lookupValue, valChar);
                            }
                            valSetPair.Append("}");
                            valSetPair.Append(multiEndChar);

                            items.Add(valSetPair.ToString());
                        } 
                    }
                }
            }

            return items;
        }

        private static string EscapeQuotes(string value)
        {
            if (value.Contains('"'))
                value = value.Replace("\"", "\"\"");

            return value;
        }
    }
}
