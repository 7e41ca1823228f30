/*
 * Decides whether component definitions contain a search string, for a find-in-components request.
 * The request chooses the matching mode: whole words and/or case-sensitive. It also chooses which
 * areas to search: name, display text, merge text, scripts, resources, references and notes. Both
 * public entry points build one text-matching function from the request and pass it, with the
 * resolved component, to the private area checks. Those checks run in a fixed order and stop at
 * the first hit. Each area method tries the component against several concrete component types and
 * tests only the string properties that type carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Content;
using StringComparison = System.StringComparison;
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public static class FindInComponentExtensions
    {
        /// <summary>
        /// Regex metacharacters that EscapeForRegex prefixes with a backslash. The backslash comes
        /// first so that backslashes added for later characters are not escaped a second time.
        /// </summary>
        private static readonly char[] specialChars = "\\.$^{[(|)*+?".ToCharArray();

        /// <summary>
        /// Filters a sequence of descriptors lazily. Because this is an iterator, nothing runs, not
        /// even building the match function, until the result is enumerated. Descriptors are
        /// resolved and tested one at a time as the caller pulls them.
        /// </summary>
        public static IEnumerable<T> FindInMatchingComponents<T>(this IEnumerable<T> components, FindInComponentsInteractionRequest request) where T : IComponentDescriptor
        {
            // Built once per call and shared by every component, so the pattern and comparison
            // mode are worked out only once.
            Func<string, bool> findText = CreateFindTextFunc(request);

            foreach (T componentDescriptor in
                components.Where(componentDescriptor =>
                {
                    // Each descriptor's component is fetched only when the enumerator reaches it,
                    // so a caller that stops early never resolves the rest.
                    Component component = componentDescriptor.GetComponent();
                    return IsComponentMatched(component, request, findText);
                }))
            {
                yield return componentDescriptor;
            }
        }

        /// <summary>
        /// Single-component form of the same test. Unlike the sequence filter, it validates its
        /// arguments immediately and throws ArgumentNullException for a null descriptor or request.
        /// </summary>
        public static bool IsComponentMatched(this IComponentDescriptor componentDescriptor, FindInComponentsInteractionRequest request)
        {
            if (componentDescriptor == null) throw new ArgumentNullException("componentDescriptor");
            if (request == null) throw new ArgumentNullException("request");

            var component = componentDescriptor.GetComponent();
            Func<string, bool> findText = CreateFindTextFunc(request);

            return IsComponentMatched(component, request, findText);
        }

        /// <summary>
        /// Returns a predicate that reports whether one property value contains the search text.
        /// Null or empty values never match. Whole-word searches use a regular expression bounded
        /// by word boundaries. Other searches use a plain substring search under the invariant
        /// culture, ignoring case unless MatchCase is set.
        /// </summary>
        private static Func<string, bool> CreateFindTextFunc(FindInComponentsInteractionRequest request)
        {
            if (request.WholeWords)
            {
                // The search text is escaped so it is matched literally inside the word
                // boundaries. For example, SearchText "a.b" becomes the pattern \ba\.b\b. That
                // pattern matches "x a.b y" but not "xa.b".
                string pattern = @"\b" + EscapeForRegex(request.SearchText) + @"\b";

                var regexPopts = RegexOptions.None;
                if (!request.MatchCase) regexPopts |= RegexOptions.IgnoreCase;

                return target => string.IsNullOrEmpty(target) ? false : Regex.IsMatch(target, pattern, regexPopts);
            }
            else
            {
                string text = request.SearchText;

                var comparisonType = StringComparison.InvariantCulture;
                if (!request.MatchCase) comparisonType = StringComparison.InvariantCultureIgnoreCase;

                // A substring search: "name" matches "FirstName" here, but not in whole-word mode.
                return target => string.IsNullOrEmpty(target) ? false : target.IndexOf(text, comparisonType) >= 0;
            }
        }

        /// <summary>
        /// Tries each area the request enables, in the order shown. Every later area is skipped
        /// once an earlier one matches, so the result is true as soon as any enabled area contains
        /// the text. If the request enables no area, the result is false.
        /// </summary>
        private static bool IsComponentMatched(Component component, FindInComponentsInteractionRequest request, Func<string, bool> findText)
        {
            bool retValue = false;

            if (!retValue && request.LookInName)
            {
                retValue = FindInName(component, findText);
            }

            if (!retValue && request.LookInDisplayText)
            {
                retValue = FindTextInDisplayText(component, findText);
            }

            if (!retValue && request.LookInMergeText)
            {
                retValue = FindTextInMergeText(component, findText);
            }

            if (!retValue && request.LookInScripts)
            {
                retValue = FindTextInScript(component, findText);
            }

            if (!retValue && request.LookInResources)
            {
                retValue = FindTextInResource(component, findText);
            }

            if (!retValue && request.LookInReferences)
            {
                retValue = FindInReferences(component, findText);
            }

            if (!retValue && request.LookInNotes)
            {
                // Notes are the component's annotation, tested directly with no type-specific
                // handling.
                retValue = findText(component.Annotation);
            }

            return retValue;
        }

        /// <summary>
        /// Searches identifiers rather than visible text. It checks the component's own name, then
        /// the field names of record components. For selection variables, it also checks the field
        /// names of their built-in option table.
        /// </summary>
        private static bool FindInName(Component component, Func<string, bool> findText)
        {
            if (findText(component.Name))
            {
                return true;
            }

            var record = component as IRecordComponent;
            if (record != null && record.Fields.Any(f => findText(f.Name)))
            {
                return true;
            }

            var svar = component as SelectionVariable;
            // The built-in table is read only when OptionSource is exactly "BUILTIN". This is an
            // ordinal, case-sensitive comparison.
            if (svar != null && svar.OptionSource == "BUILTIN" && svar.BuiltIn.Fields.Any(f => findText(f.Name)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches the text a user would see. Every component's Title is checked first. After
        /// that, a component is handled as a Variable, a DataBase or a DialogElement, and in that
        /// priority order. A component that is a Variable never reaches the DataBase or
        /// dialog-element checks. Within the dialog-element chain, only the first type test that
        /// succeeds is used.
        /// </summary>
        private static bool FindTextInDisplayText(Component component, Func<string, bool> findText)
        {
            bool retValue = false;

            if (!retValue)
            {
                retValue = findText(component.Title);
            }

            var variable = component as Variable;
            if (variable != null)
            {
                if (!retValue)
                {
                    retValue = findText(variable.Prompt);
                }
                var mcVariable = variable as MultipleChoiceVariable;
                if (!retValue && mcVariable != null)
                {
                    // A multiple-choice variable matches if any single option's name or prompt
                    // contains the text.
                    retValue = mcVariable.Options.Any(o => findText(o.Name) || findText(o.Prompt));
                }

                // Dialogs are handled as a kind of Variable, so their repeat title, child prompt
                // and add-iteration button text are searched after the variable prompt.
                var dialog = variable as Dialog;
                if (dialog != null)
                {
                    if (!retValue)
                    {
                        retValue = findText(dialog.RepeatTitle);
                    }
                    if (!retValue)
                    {
                        retValue = findText(dialog.ChildPrompt);
                    }
                    if (!retValue)
                    {
                        retValue = findText(dialog.AddIterationButtonText);
                    }
                }
            }
            else
            {
                var data = component as DataBase;
                if (data != null)
                {
                    if (!retValue)
                    {
                        retValue = findText(data.Prompt);
                    }
                }
                else
                {
                    // Among dialog elements, image, link and event elements also expose their
                    // image file path, target file or URL as display text. Types not listed here
                    // contribute only their Title.
                    if (component is DialogElement)
                    {
                        if (component is TextDialogElement)
                        {
                            var dialogElem = (TextDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.Text);
                            }
                        }
                        else if (component is HorizontalDividerDialogElement)
                        {
                            var dialogElem = (HorizontalDividerDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.Caption);
                            }
                        }
                        else if (component is ImageDialogElement)
                        {
                            var dialogElem = (ImageDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ImageFile);
                            }
                        }
                        else if (component is ScriptLinkDialogElement)
                        {
                            var dialogElem = (ScriptLinkDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ComputedVariableName);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ImageFile);
                            }
                        }
                        else if (component is InterviewEventDialogElement)
                        {
                            var dialogElem = (InterviewEventDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.VariableName);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ImageFile);
                            }
                        }
                        else if (component is ApplicationLinkDialogElement)
                        {
                            var dialogElem = (ApplicationLinkDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.Caption);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ExecutableFile);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ImageFile);
                            }
                        }
                        else if (component is WebLinkDialogElement)
                        {
                            var dialogElem = (WebLinkDialogElement) component;
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.Caption);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.Url);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.ImageFile);
                            }
                            if (!retValue)
                            {
                                retValue = findText(dialogElem.WindowOpenFeatures);
                            }
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Searches formatting and merge-related text. Unlike the display-text checks, the type
        /// tests here do not exclude each other. A component that is both a Format and a Variable,
        /// for example, has both sets of properties searched, in turn, until one matches.
        /// </summary>
        private static bool FindTextInMergeText(Component component, Func<string, bool> findText)
        {
            bool retValue = false;

            var format = component as Format;
            if (format != null)
            {
                if (!retValue)
                {
                    retValue = findText(format.Text);
                }

                var mcFormat = format as MultipleChoiceFormat;
                if (!retValue && mcFormat != null)
                {
                    // A multiple-choice format is enumerated as a sequence of strings, and each
                    // string is tested.
                    retValue = mcFormat.Any(c => findText(c));
                }
            }

            var variable = component as Variable;
            if (variable != null)
            {
                if (!retValue)
                {
                    retValue = findText(variable.DefUnansText);
                }
                if (!retValue)
                {
                    retValue = findText(variable.DefFormat);
                }

                var textVar = variable as TextVariable;
                if (!retValue && textVar != null)
                {
                    retValue = findText(textVar.Validation);
                }
            }

            // A TextValidation matches on its title in this area, as well as in the display-text
            // area.
            var tv = component as TextValidation;
            if (!retValue && tv != null)
            {
                retValue = findText(tv.Title);
            }

            return retValue;
        }

        /// <summary>
        /// Searches script-like content. This covers the script bodies of dialogs and computed
        /// variables and their local variable and parameter names. It also covers every cell of
        /// fixed tables and of built-in selection option tables, and the column names used for
        /// display and answer suggestions. Checks stop at the first match.
        /// </summary>
        private static bool FindTextInScript(Component component, Func<string, bool> findText)
        {
            bool retValue = false;

            var dialog = component as Dialog;
            if (dialog != null)
            {
                if (!retValue)
                {
                    retValue = findText(dialog.Script);
                }

                if (!retValue && dialog.LocalVars.Any(l => findText(l.Name)))
                {
                    retValue = true;
                }
            }

            var computedVariable = component as ComputedVariable;
            if (computedVariable != null)
            {
                if (!retValue)
                {
                    retValue = findText(computedVariable.Script);
                }

                if (!retValue && computedVariable.LocalVars.Any(l => findText(l.Name)))
                {
                    retValue = true;
                }
                if (!retValue && computedVariable.Parameters.Any(p => findText(p.Name)))
                {
                    retValue = true;
                }
            }

            var fixedTable = component as FixedTable;
            if (!retValue && fixedTable != null)
            {
                // Any cell in any row is enough. A table matches if one cell value contains the
                // text.
                retValue = fixedTable.Rows.Any(r => r.Cells.Any(c => findText(c)));
            }

            var svar = component as SelectionVariable;
            if (!retValue && svar != null)
            {
                if (!retValue)
                {
                    retValue = findText(svar.DisplayColumn);
                }

                // Only built-in option sources have rows available here. Other sources contribute
                // only the display column.
                if (!retValue && svar.OptionSource == "BUILTIN")
                {
                    retValue = svar.BuiltIn.Rows.Any(r => r.Cells.Any(c => findText(c)));
                }
            }

            var textVariable = component as TextVariable;
            if (!retValue && textVariable != null)
            {
                retValue = findText(textVariable.AnswerSuggestionSourceColumn);
            }

            return retValue;
        }

        /// <summary>
        /// Searches the names of the external sources a variable draws its answers or options from.
        /// Because OptionSource holds the literal "BUILTIN" for built-in tables, searching for
        /// "BUILTIN" (or "built" without MatchCase) matches every selection variable that uses a
        /// built-in table.
        /// </summary>
        private static bool FindInReferences(Component component, Func<string, bool> findText)
        {
            bool retValue = false;

            var textVariable = component as TextVariable;
            if (!retValue && textVariable != null)
            {
                retValue = findText(textVariable.AnswerSuggestionSourceName);
            }

            var svar = component as SelectionVariable;
            if (!retValue && svar != null)
            {
                retValue = findText(svar.OptionSource);
            }

            return retValue;
        }

        /// <summary>
        /// Only variables carry a resource. An empty resource is skipped without testing its
        /// fields. Otherwise, any one of text, file name, topic, URL or anchor tag is enough to
        /// match.
        /// </summary>
        private static bool FindTextInResource(Component component, Func<string, bool> findText)
        {
            var variable = component as Variable;
            if (variable == null)
            {
                return false;
            }
            return !variable.Resource.IsEmpty && (findText(variable.Resource.Text) || findText(variable.Resource.FileName) || findText(variable.Resource.Topic) || findText(variable.Resource.Url) || findText(variable.Resource.AnchorTag));
        }

        /// <summary>
        /// Escapes special characters in the supplied string for inclusion in a regular expression pattern
        /// </summary>
        private static string EscapeForRegex(string source)
        {
            // Applies one Replace per metacharacter in array order. For example, "a\b." becomes
            // "a\\b." after the first pass, then "a\\b\." after the dot pass.
            foreach (var c in specialChars)
            {
                source = source.Replace(c.ToString(), @"\" + c.ToString());
            }
            return source;
        }
    }
}
