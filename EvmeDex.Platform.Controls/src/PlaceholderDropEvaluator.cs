/*
 * Decides whether a dragged HDScript clipboard item may be dropped onto a placeholder token in the
 * editor. The public entry point sends a token that begins with '⟦' down the extended path. That
 * path pulls a comma list of type names out of the token and accepts if any one of them matches.
 * Any other token goes straight to the single-name matcher. That matcher looks first at the item's
 * component (reference) result type, then at its value result type, and last at its paste text, so
 * a component type wins whenever it is set. All name comparisons are exact and case-sensitive.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Windows.Documents;


/// <summary>
/// This class makes a determination on whether a given dragged HDScript expression could be accepted (dropped) at a position in the text editor.  
/// </summary>
namespace EvmeDex.Platform.Controls
{
    public class PlaceholderDropEvaluator
    {
        /// <summary>
        /// Returns true when the clipboard item fits the placeholder named by tokenText; tokenText
        /// must not be null, since StartsWith is called on it directly.
        /// </summary>
        public static bool GetCanAcceptDropStatusFromTokenText(HDScriptClipboardData data, string tokenText)
        {
            bool result = false;
            if (tokenText.StartsWith('⟦'.ToString()))  //an extended placeholder; could list types after a : clause
            {
                result = DoesExtendedPlaceholderMatchType(tokenText, data);
            }
            else
            {
                result = DoesPlaceholderTextMatchDataType(tokenText, data);
            }
            return result;
        }
        /// <summary>
        /// Trims the Strings.ExtendedPlaceHolders characters from both ends and splits on ':'. The
        /// text after the first colon is read as a comma list of type names; with no colon, the
        /// whole text is that list, and anything after a second colon is ignored. For example,
        /// trimmed text "x:TEXT,NUM" yields "TEXT" and "NUM", and a NUM-typed item matches through
        /// the second. Names are not trimmed, so "TEXT, NUM" yields " NUM", which matches nothing.
        /// </summary>
        private static bool DoesExtendedPlaceholderMatchType(string tokenText, HDScriptClipboardData data)
        {
            string[] split = tokenText.Trim(Strings.ExtendedPlaceHolders).Split(':');
            string[] types = null;
            if (split.Length < 1)
            {
                return false;
            }
            if (split.Length < 2)
            {
                types = split[0].Split(',');
            }
            else if (split.Length > 1)
            {
                types = split[1].Split(',');
            }
            // The loop does not stop at the first match; the result is only whether any name
            // matched.
            bool atLeastOneTypeMatches = false;
            foreach (string type in types)
            {
                if (DoesPlaceholderTextMatchDataType(type, data))
                {
                    atLeastOneTypeMatches = true;
                }
            }
            return atLeastOneTypeMatches;
        }
        /// <summary>
        /// Matches one placeholder name against the item. A non-null ResultType decides the outcome
        /// alone, with ValueResultType passed along to check computation variables. Failing that, a
        /// non-null ValueResultType decides it.
        /// </summary>
        private static bool DoesPlaceholderTextMatchDataType(string placeholderText, HDScriptClipboardData data)
        {
            if(data.ResultType != null)
            {
                return DoesPlaceholderTextMatchReferenceResult(placeholderText, data.ResultType.Value, data.ValueResultType);
            }
            if(data.ValueResultType != null)
            {
                return DoesPlaceholderTextMatchValueResult(placeholderText, data.ValueResultType.Value);
            }
            //fall back on the paste text when there is neither a value nor a reference type
            if(placeholderText == "EXPRESSION" && data.PasteText == "UNANSWERED")
            {
                // An item with neither result type is accepted only by an EXPRESSION placeholder,
                // and only when its paste text is exactly UNANSWERED.
                return true;
            }
            // Every other untyped item is logged at debug level and refused.
            Logger.Log.Debug(SubSystem.TemplateEditing, "Unexpected -- HDScriptClipboareData Object Has neither Value or Reference result. DisplayText:{DisplayText}, PasteText:{PasteText}", data.DisplayText, data.PasteText);
            return false;
        }

        /// <summary>
        /// EXPRESSION defers to SimpleScriptItem.IsVariableComponentType, VAR accepts eight
        /// variable component types, DIALOG only variableListType, and each *_VAR name only its own
        /// component type.
        /// </summary>
        private static bool DoesPlaceholderTextMatchReferenceResult(string placeHolderText, CompType compType, ValType? valType)
        {
            if(placeHolderText == "EXPRESSION")
            {
                return SimpleScriptItem.IsVariableComponentType(compType);
            }
            // A VAR or DIALOG name that does not match falls through the later checks, none of
            // which apply to it, to the final false.
            if(placeHolderText == "VAR")
            {
                if(compType == CompType.textVarType || compType == CompType.numberVarType || compType == CompType.dateVarType || compType == CompType.trueFalseVarType || compType == CompType.multChoiceVarType || compType == CompType.tableVarType 
                || compType == CompType.multiSelectVarType || compType == CompType.recordVarType)
                {
                    return true;
                }
            }
            else if(placeHolderText == "DIALOG")
            {
                if(compType == CompType.variableListType)
                {
                    return true;
                }
            }
            if(placeHolderText == "DATE_VAR")
            {
                return (compType == CompType.dateVarType);
            }
            if(placeHolderText == "NUM_VAR")
            {
                return (compType == CompType.numberVarType);
            }
            if(placeHolderText == "TEXT_VAR")
            {
                return (compType == CompType.textVarType);
            }
            if(placeHolderText == "TRUE_FALSE_VAR")
            {
                return (compType == CompType.trueFalseVarType);
            }
            if(placeHolderText == "MULT_CHOICE_VAR")
            {
                return (compType == CompType.multChoiceVarType);
            }
            if(placeHolderText == "TABLE_VAR")
            {
                return (compType == CompType.tableVarType);
            }
            if(placeHolderText == "MULT_SELECT_VAR")
            {
                return (compType == CompType.multiSelectVarType);
            }
            if(placeHolderText == "COMPUTATION_VAR")
            {
                return (compType == CompType.compVarType);
            }
            if(placeHolderText == "TEXT")
            {
                switch(compType)
                {
                    case CompType.textVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                   case CompType.compVarType:
                   {
                        // A computation variable fits only when valType is known and equal; a null
                        // valType compares unequal, so the case breaks out and returns false.
                        if(valType == ValType.Text)
                        {
                            return true;
                        }
                   }
                   break;
               }
               return false;
            }
            if(placeHolderText == "NUM")
            {
                switch(compType)
                {
                    case CompType.numberVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                   case CompType.compVarType:
                   {
                        // Example: NUM with compVarType and ValType.Number returns true, while the
                        // same item with ValType.Text returns false.
                        if(valType == ValType.Number)
                        {
                            return true;
                        }
                   }
                   break;
                }
                return false;
            }
            if(placeHolderText == "DATE")
            {
                switch(compType)
                {
                    case CompType.dateVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                   case CompType.compVarType:
                   {
                        if(valType == ValType.Date)
                        {
                            return true;
                        }
                   }
                   break;
                }
                return false;
            }
            if(placeHolderText == "TRUE_FALSE")
            {
                switch(compType)
                {
                    case CompType.trueFalseVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                   case CompType.compVarType:
                   {
                        if(valType == ValType.TrueFalse)
                        {
                            return true;
                        }
                   }
                   break;
                }
                return false;
            }
            if(placeHolderText == "MULT_CHOICE")
            {
                // MULT_CHOICE, unlike TEXT or NUM, never accepts a computation variable, whatever
                // its value type.
                return(compType == CompType.multChoiceVarType || compType == CompType.personalInfoType);
            }
            if(placeHolderText == "RECORD")
            {
                switch(compType)
                {
                    case CompType.recordVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                }
                return false;
            }
            if(placeHolderText == "LIST")
            {
                // LIST accepts table and multi-select variables as well as personal info.
                switch(compType)
                {
                    case CompType.tableVarType:
                    case CompType.multiSelectVarType:
                    case CompType.personalInfoType:
                    {
                        return true;
                   }
                }
                return false;
            }
            if(placeHolderText == "PERSONAL_INFO")
            {
                return (compType == CompType.personalInfoType);
            }
            if(placeHolderText == "FormatExample")
            {
                return SimpleScriptItem.IsFormatComponentType(compType);
            }
            // Any name not handled above is refused.
            return false;
        }

        /// <summary>
        /// Used when the item has a value type but no component type. EXPRESSION accepts any value,
        /// and DATE, MULT_CHOICE, NUM, TEXT and TRUE_FALSE each accept only their own value type;
        /// every other name, VAR included, is refused. Example: TEXT with ValType.Text is true,
        /// with ValType.Number false.
        /// </summary>
        private static bool DoesPlaceholderTextMatchValueResult(string placeHolderText, ValType valueType)
        {
            if(placeHolderText == "EXPRESSION")
            {
                return(true);
            }
            if(placeHolderText == "DATE" && valueType == ValType.Date)
            {
                return(true);
            }
            if(placeHolderText == "MULT_CHOICE" && valueType == ValType.MultipleChoice)
            {
                return(true);
            }
            if(placeHolderText == "NUM" && valueType == ValType.Number)
            {
                return(true);
            }
            if(placeHolderText == "TEXT" && valueType == ValType.Text)
            {
                return(true);
            }
            if(placeHolderText == "TRUE_FALSE" && valueType == ValType.TrueFalse)
            {
                return(true);
            }
            return(false);
        }
    }
}
