/*
 * Converts a loaded component collection in place to the version 12 format, and reports removals,
 * renames and unsupported features to an IConversionLog. Convert is the single entry point. It
 * warns about or removes unsupported component kinds and replaces application links with text
 * elements. It then runs every text-bearing property and script through field and instruction
 * converters, and finally deletes legacy format and text pattern components, prunes preferences
 * and stamps the version. The private helpers share one scanner: each resets it with SetSourceText
 * before walking tokens and writes the script back only when the scanner reports a change.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
namespace EvmeDex.Platform.Import
{
    public class ComponentCollectionConverter
    {
        /// <summary>
        /// The collection being converted; every step of Convert reads and mutates it directly
        /// rather than building a new one.
        /// </summary>
        private readonly EvmeDex.Platform.Components.ComponentCollection _componentCollection;
        /// <summary>
        /// Shared dependency set handed to the instruction importer, the text template converter
        /// and legacy file resolution, so file references found anywhere in the conversion land in
        /// one set.
        /// </summary>
        private readonly ISet<FileDependency> _dependencies;
        /// <summary>
        /// Folder against which legacy file references are resolved; passed unchanged to the same
        /// helpers as the dependency set.
        /// </summary>
        private readonly string _sourceFolderPath;
        /// <summary>
        /// Sink for all info, warning and error entries produced during conversion; nothing here
        /// throws on unsupported content, it is logged instead.
        /// </summary>
        private readonly IConversionLog _reportLog;
        /// <summary>
        /// Converts ASSEMBLE and INSERT instructions found while scanning scripts; built once from
        /// the same dependencies and folder so its results feed the shared set.
        /// </summary>
        private readonly InstructionImporter _instructionImporter;
        /// <summary>
        /// One scanner reused by ConvertVariableScript, CommentOutOMIT and RenameDialogElement;
        /// each call replaces its source text, so these methods must not interleave their scans.
        /// </summary>
        private readonly IScanner _scanner;
        /// <summary>
        /// Validates the four arguments in order and throws ArgumentNullException for the first
        /// null one, before any helper objects are created.
        /// </summary>
        public ComponentCollectionConverter(
          EvmeDex.Platform.Components.ComponentCollection componentCollection,
          ISet<FileDependency> dependencies,
          string sourceFolderPath,
          IConversionLog reportLog)
        {
            this._componentCollection = componentCollection != null ? componentCollection : throw new ArgumentNullException(nameof(componentCollection));
            this._dependencies = dependencies != null ? dependencies : throw new ArgumentNullException(nameof(dependencies));
            this._sourceFolderPath = sourceFolderPath != null ? sourceFolderPath : throw new ArgumentNullException(nameof(sourceFolderPath));
            this._reportLog = reportLog != null ? reportLog : throw new ArgumentNullException(nameof(reportLog));
            this._instructionImporter = new InstructionImporter(dependencies, sourceFolderPath);
            // Created with empty source text; every user later supplies the real script through
            // SetSourceText.
            this._scanner = ScannerFactory.CreateTextScanner11("");
        }

        /// <summary>
        /// Runs the whole conversion once, mutating the collection and the log; after it returns,
        /// SaveAsVersion and FileVersion both mark version 12.
        /// </summary>
        public void Convert()
        {
            string invalidComponentNames;
            string invalidComponentNamesAsLegacyReferences;
            // Name problems are only reported, never corrected here; the two name lists are
            // concatenated into one warning when either is non-empty.
            _componentCollection.GetComponentFileConversionErrorsAndWarnings(SaveAsVersion.EVMEDEX12, out invalidComponentNames, out invalidComponentNamesAsLegacyReferences);
            if (!string.IsNullOrEmpty(invalidComponentNames) || !string.IsNullOrEmpty(invalidComponentNamesAsLegacyReferences))
                _reportLog.AddWarningEntry(string.Format(ImportReportMessages.Invalid_Component_Names, invalidComponentNames + invalidComponentNamesAsLegacyReferences));
            // Clause and database components are flagged as errors but left in the collection.
            if (_componentCollection.Any<Component>(c => c.CompType == CompType.clauseVarType))
                _reportLog.AddErrorEntry(ImportReportMessages.UnsupportedClauseComponent);
            if (_componentCollection.Any<Component>(c => c.CompType == CompType.dataBaseType))
                _reportLog.AddErrorEntry(ImportReportMessages.UnsupportedDatabaseComponent);
            // The span components are copied to a list first because the loop removes them from
            // the collection it would otherwise be iterating.
            List<Component> spanComponents = _componentCollection.Where<Component>(c => c.CompType == CompType.spanType).ToList<Component>();
            foreach (Component component in spanComponents)
            {
                _reportLog.AddWarningEntry(string.Format(ImportReportMessages.RemoveUnsupportedSpanComponent, component.Name));
                _componentCollection.RemoveComponent(component);
            }
            if (_componentCollection.Any<Component>(c => c.CompType == CompType.multChoiceVarType))
                _reportLog.AddWarningEntry(ImportReportMessages.MultipleChoiceDeprecatedWarning);
            // Renaming runs before the link, dialog and text passes below, so those passes see the
            // new element names and scripts already updated.
            RenameDialogElementsWithIllegalChars();
            // Selects application link elements among static text components; the list is
            // materialised because each one is removed and replaced inside the loop.
            List<ApplicationLinkDialogElement> applicationLinks = _componentCollection.Where<Component>(c => c.CompType == CompType.staticTextType).Where<Component>(c => c is ApplicationLinkDialogElement).OfType<ApplicationLinkDialogElement>().ToList<ApplicationLinkDialogElement>();
            foreach (ApplicationLinkDialogElement applicationLinkDialogElement in applicationLinks)
            {
                // The fifteen parts form one warning: header, executable, optional caption,
                // display type, style, environment, then button size only for Button display,
                // image file only for Image style, and notes only when an annotation exists.
                string[] strArray = new string[15];
                strArray[0] = string.Format(ImportReportMessages.RemoveUnsupportedAppLink_LogMsg, applicationLinkDialogElement.Name);
                strArray[1] = "***Executable file: ";
                strArray[2] = applicationLinkDialogElement.ExecutableFile;
                strArray[3] = "\n";
                strArray[4] = string.IsNullOrEmpty(applicationLinkDialogElement.Caption) ? string.Empty : "***Link text:\n" + applicationLinkDialogElement.Caption + "\n";
                strArray[5] = "***Display as: ";
                LinkDisplayType linkDisplayType = applicationLinkDialogElement.LinkDisplayType;
                strArray[6] = linkDisplayType.ToString();
                strArray[7] = "\n***Display using: ";
                LinkDisplayStyle linkDisplayStyle = applicationLinkDialogElement.LinkDisplayStyle;
                strArray[8] = linkDisplayStyle.ToString();
                strArray[9] = "\n***Display in: ";
                LinkDisplayEnvironment linkDisplayEnvironment = applicationLinkDialogElement.LinkDisplayEnvironment;
                strArray[10] = linkDisplayEnvironment.ToString();
                strArray[11] = "\n";
                string buttonSize;
                if (linkDisplayType != LinkDisplayType.Button)
                {
                    buttonSize = "";
                }
                else
                {
                    buttonSize = string.Format("***Width: {0}\n***Height: {1}\n", applicationLinkDialogElement.ButtonWidth, applicationLinkDialogElement.ButtonHeight);
                }
                strArray[12] = buttonSize;
                strArray[13] = linkDisplayStyle == LinkDisplayStyle.Image ? "***Image file: " + applicationLinkDialogElement.ImageFile + "\n" : "";
                strArray[14] = string.IsNullOrEmpty(applicationLinkDialogElement.Annotation) ? "" : "***Notes:\n" + applicationLinkDialogElement.Annotation;
                _reportLog.AddWarningEntry(string.Concat(strArray));
                // The link is removed before the replacement is added; the new text element reuses
                // the link's name and keeps the same details as its annotation, so nothing
                // recorded about the link is lost.
                _componentCollection.RemoveComponent(applicationLinkDialogElement);
                Component textElement = new TextDialogElement(applicationLinkDialogElement.Name);
                textElement.Annotation = ImportReportMessages.RemoveUnsupportedAppLink_Note + "***Executable file: " + applicationLinkDialogElement.ExecutableFile + "\n" + (string.IsNullOrEmpty(applicationLinkDialogElement.Caption) ? string.Empty : "***Link text:\n" + applicationLinkDialogElement.Caption + "\n") + "***Display as: " + applicationLinkDialogElement.LinkDisplayType + "\n***Display using: " + applicationLinkDialogElement.LinkDisplayStyle + "\n***Display in: " + applicationLinkDialogElement.LinkDisplayEnvironment + "\n" + (applicationLinkDialogElement.LinkDisplayType == LinkDisplayType.Button ? string.Format("***Width: {0}\n***Height: {1}\n", applicationLinkDialogElement.ButtonWidth, applicationLinkDialogElement.ButtonHeight) : string.Empty) + (applicationLinkDialogElement.LinkDisplayStyle == LinkDisplayStyle.Image ? "***Image file: " + applicationLinkDialogElement.ImageFile + "\n" : "") + (string.IsNullOrEmpty(applicationLinkDialogElement.Annotation) ? string.Empty : "***Notes:\n" + applicationLinkDialogElement.Annotation);
                this._componentCollection.AddComponent(textElement);
            }
            // Script, web and interview event links shown in the answer file are only warned
            // about; they stay in the collection unchanged.
            List<LinkDialogElement> answerFileLinks = _componentCollection.Where<Component>(c => c.CompType == CompType.staticTextType).Where<Component>(c => c is WebLinkDialogElement || c is ScriptLinkDialogElement || c is InterviewEventDialogElement).Cast<LinkDialogElement>().Where<LinkDialogElement>(c => c.LinkDisplayEnvironment == LinkDisplayEnvironment.InAnswerFile).ToList<LinkDialogElement>();
            foreach (LinkDialogElement linkDialogElement in answerFileLinks)
                _reportLog.AddWarningEntry(string.Format(ImportReportMessages.LinkDisplayEnvironmentWarning, linkDialogElement.Name));
            // Any dialog with a non-empty answer source gets a warning naming that source, after
            // which the source is cleared.
            foreach (Dialog dialog in _componentCollection.Where<Component>(c => c.CompType == CompType.variableListType).Cast<Dialog>().Where<Dialog>(c => !string.IsNullOrEmpty(c.AnswerSource)).ToList<Dialog>())
            {
                _reportLog.AddWarningEntry(string.Format(ImportReportMessages.AnswerSourceWarning, dialog.Name, dialog.AnswerSource));
                dialog.AnswerSource = string.Empty;
            }
            // Main per-component pass: every title, prompt, resource text, option, dialog text,
            // element caption and choice string goes through ConvertTextContainingFields with a
            // location string for log messages.
            foreach (Component component in _componentCollection)
            {
                component.Title = ConvertTextContainingFields(component.Title, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.ComponentTitle_DisplayName));
                if (component is Variable variable)
                {
                    // Legacy resources are stripped before the resource text conversion below, so
                    // HasResource then only sees resources that survive.
                    RemoveLegacyResourceFromVariable(variable);
                    variable.Prompt = ConvertTextContainingFields(variable.Prompt, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.VariablePrompt_DisplayName));
                    if (variable.HasResource())
                        variable.Resource.Text = ConvertTextContainingFields(variable.Resource.Text, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.VariableResource_DisplayName));
                    // A default format that names a format component is swapped for that format's
                    // text. This must happen before RemoveLegacyFormatComponents deletes those
                    // components, or the lookup would fail.
                    if (!string.IsNullOrEmpty(variable.DefFormat) && _componentCollection.FindComponent(variable.DefFormat, CompMask.M_TEXT_FORMAT | CompMask.M_NUMBER_FORMAT | CompMask.M_DATE_FORMAT | CompMask.M_TRUE_FALSE_FORMAT | CompMask.M_GROUP_FORMAT) is Format defaultFormat)
                        variable.DefFormat = defaultFormat.Text;
                    // Options are processed one by one; their removed resources are recorded in
                    // the owning variable's annotation.
                    if (variable is MultipleChoiceVariable mcVar)
                    {
                        foreach (Option option in (Collection<Option>)mcVar.Options)
                        {
                            RemoveLegacyResourcesFromMCOptions(mcVar, option);
                            option.Prompt = ConvertTextContainingFields(option.Prompt, GetLocation(component, "Option '" + option.Name + "' " + EvmeDex.Platform.Components.Properties.Resources.VariablePrompt_DisplayName));
                            if (option.HasResource())
                                option.Resource.Text = ConvertTextContainingFields(option.Resource.Text, GetLocation(component, "Option '" + option.Name + "' " + EvmeDex.Platform.Components.Properties.Resources.VariableResource_DisplayName));
                        }
                    }
                    // Computed variables and dialogs are the only script components converted;
                    // dialogs first have TO, OMIT, ASK and VALUE statements commented out, and the
                    // instruction conversion then runs on that edited script.
                    if (variable is ComputedVariable computedVariable)
                        ConvertVariableScript(computedVariable);
                    else if (variable is Dialog componentDialog)
                    {
                        CommentOutOMIT(componentDialog);
                        ConvertVariableScript(componentDialog);
                        componentDialog.RepeatTitle = ConvertTextContainingFields(componentDialog.RepeatTitle, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DI_RepeatTitle_DisplayName));
                        componentDialog.AddIterationButtonText = ConvertTextContainingFields(componentDialog.AddIterationButtonText, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DI_AddIterationButtonText_DisplayName));
                        componentDialog.ChildPrompt = ConvertTextContainingFields(componentDialog.ChildPrompt, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DI_ChildPrompt_DisplayName));
                    }
                }
                if (component is DialogElement dialogElement)
                {
                    if (dialogElement is TextDialogElement textDialogElement)
                        textDialogElement.Text = ConvertTextContainingFields(textDialogElement.Text, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DE_Text_DisplayName));
                    if (dialogElement is HorizontalDividerDialogElement dividerDialogElement)
                        dividerDialogElement.Caption = ConvertTextContainingFields(dividerDialogElement.Caption, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DE_Caption_DisplayName));
                    // Script, web and interview event links (application links were replaced
                    // above) are cast to LinkDialogElement; all three are link elements.
                    if (dialogElement.Type == DialogItemType.ScriptLinkDialogElement || dialogElement.Type == DialogItemType.WebLinkDialogElement || dialogElement.Type == DialogItemType.InterviewEventDialogElement)
                    {
                        LinkDialogElement linkDialogElement = (LinkDialogElement)dialogElement;
                        linkDialogElement.Caption = ConvertTextContainingFields(linkDialogElement.Caption, GetLocation(component, EvmeDex.Platform.Components.Properties.Resources.DE_Caption_DisplayName));
                        if (!string.IsNullOrEmpty(linkDialogElement.ImageFile))
                            linkDialogElement.ImageFile = LegacyFileReference.ResolveWithoutSwitches(linkDialogElement.ImageFile, GetLocation(component) + ": ", FileDependencyType.InterviewImage, _dependencies, _sourceFolderPath, _reportLog);
                    }
                    else if (dialogElement.Type == DialogItemType.ImageDialogElement)
                    {
                        ImageDialogElement imageDialogElement = (ImageDialogElement)dialogElement;
                        if (!string.IsNullOrEmpty(imageDialogElement.ImageFile))
                            imageDialogElement.ImageFile = LegacyFileReference.ResolveWithoutSwitches(imageDialogElement.ImageFile, GetLocation(component) + ": ", FileDependencyType.InterviewImage, _dependencies, _sourceFolderPath, _reportLog);
                    }
                }
                // Choice positions are reported one-based, so the element at index 0 is logged as
                // "Choice 1".
                if (component is MultipleChoiceFormat multipleChoiceFormat)
                {
                    for (int index = 0; index < multipleChoiceFormat.ChoicesCount; ++index)
                        multipleChoiceFormat.Choices[index] = ConvertTextContainingFields(multipleChoiceFormat.Choices[index], GetLocation(component, string.Format("Choice {0}", index + 1)));
                }
            }
            // Format and text pattern components are removed only after the loop above, which
            // still resolves DefFormat through them.
            RemoveLegacyFormatComponents();
            RemoveLegacyTextPatternComponents();
            // Brace checks run after all renames, so they report the names that will actually be
            // saved.
            CheckNamesForBraceChars();
            // Obsolete preferences are removed by name whether or not they are present.
            foreach (string preferenceName in TemplateProperties.GetObsoleteHD11PreferenceNames())
                _componentCollection.RemovePref(preferenceName);
            // REGISTER is kept when it holds a value; it is removed only when present with an
            // empty string.
            if (_componentCollection.ContainsPref("(REGISTER)") && string.IsNullOrEmpty(_componentCollection.GetPrefString("(REGISTER)", "")))
                _componentCollection.RemovePref("(REGISTER)");
            _componentCollection.SaveAsVersion = SaveAsVersion.EVMEDEX12;
            // FileVersion is written through reflection with public, non-public, static and
            // instance binding flags, so the property is set even without a public setter.
            SetFileVersion(_componentCollection, 12);
        }
        private static void SetFileVersion(
          EvmeDex.Platform.Components.ComponentCollection componentCollection,
          int fileVersion)
        {
            componentCollection.GetType().GetProperty("FileVersion", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).SetValue(componentCollection, fileVersion, null);
        }
        /// <summary>
        /// Maps a resource type to its display label for the removal messages; any type not listed
        /// returns an empty string, leaving the "***Type:" label blank.
        /// </summary>
        private static string GetReadableResourceType(ResourceType type)
        {
            switch (type)
            {
                case ResourceType.HtmlHelp:
                    return ImportReportMessages.ReadableResourceTypeName_HTMLHelp;
                case ResourceType.CustomProgram:
                    return ImportReportMessages.ReadableResourceTypeName_CustomProgram;
                case ResourceType.FolioInfobase:
                    return ImportReportMessages.ReadableResourceTypeName_FolioInfobase;
                case ResourceType.Text:
                    return ImportReportMessages.ReadableResourceTypeName_Text;
                case ResourceType.Url:
                    return ImportReportMessages.ReadableResourceTypeName_Url;
                case ResourceType.WindowsHelp:
                    return ImportReportMessages.ReadableResourceTypeName_WindowsHelp;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Builds the location text used in log entries: the full type name, the quoted component
        /// name, and optionally ", " plus a property label. For example, a component named Client
        /// with property "Choice 2" gives "&lt;type name&gt; 'Client', Choice 2".
        /// </summary>
        private static string GetLocation(IComponent comp, string propName = null)
        {
            string str = Component.CompTypeNameFull(comp.CompType) + " '" + comp.Name + "'";
            if (!string.IsNullOrEmpty(propName))
                str = str + ", " + propName;
            return str;
        }
        /// <summary>
        /// Walks a script's tokens and converts ASSEMBLE, INSERT and ASK instructions, and fields
        /// embedded in string literals. Component types other than computed variables and dialogs,
        /// and blank scripts, return with no change.
        /// </summary>
        private void ConvertVariableScript(IScriptComponent variable)
        {
            if (variable.CompType != CompType.compVarType && variable.CompType != CompType.variableListType)
                return;
            string script = variable.Script ?? string.Empty;
            if (string.IsNullOrWhiteSpace(script))
                return;
            string location = GetLocation(variable);
            _scanner.SetSourceText(script);
            // The importer calls receive the scanner positioned on the instruction keyword and
            // advance or edit it themselves; the loop then resumes from wherever they left the
            // scanner.
            for (Token token = _scanner.GetToken(true); token != Token.endOfSrcTkn; token = _scanner.GetToken(true))
            {
                switch (token)
                {
                    case Token.assembleTkn:
                        _instructionImporter.ConvertAssembleInstruction(_scanner, _reportLog, false, location);
                        continue;
                    case Token.insertTkn:
                        _instructionImporter.ConvertInsertInstruction(_scanner, _reportLog, false, location);
                        continue;
                    case Token.askTkn:
                        InstructionImporter.ConvertAskInstruction(_scanner, _reportLog, false, location);
                        continue;
                    case Token.textTkn:
                        string unescapedToken = _scanner.GetTokenText();
                        // The literal's line is computed from the token start; the +1 turns the
                        // zero-based value from GetLineNumber into the number shown in the log.
                        string convertedText = ConvertTextContainingFields(unescapedToken, string.Format("{0}, text literal on line {1}", location, Util.GetLineNumber(_scanner.GetSourceText(), _scanner.GetTokenStart()) + 1));
                        if (unescapedToken != convertedText)
                        {
                            // Converted text is turned back into a script literal before it
                            // replaces the token; unchanged literals are left alone, so an
                            // untouched script is never marked modified.
                            _scanner.SetTokenText(Util.StrToHDScriptLiteral(convertedText));
                            continue;
                        }
                        continue;
                    default:
                        continue;
                }
            }
            // The script is written back only if some token was replaced, which preserves the
            // original formatting of unchanged scripts.
            if (_scanner.SourceTextModified())
                variable.Script = _scanner.GetSourceText();
        }
        /// <summary>
        /// Comments out each TO, OMIT, ASK or VALUE keyword that is followed by an identifier,
        /// string literal or "=" token, and logs one info entry per statement. Scripts with no such
        /// statement are left untouched.
        /// </summary>
        private void CommentOutOMIT(Dialog dialog)
        {
            string script = dialog.Script ?? string.Empty;
            // copiedTo marks the end of the source text already copied into the builder; each copy
            // uses the range from copiedTo up to a token start.
            StringBuilder stringBuilder = new StringBuilder(script.Length);
            // Set once any statement is commented; without it the method returns early and the
            // dialog script is not reassigned.
            bool commented = false;
            int copiedTo = 0;
            if (string.IsNullOrWhiteSpace(script))
                return;
            _scanner.SetSourceText(script);
            Token token = _scanner.GetToken(true);
            while (token != Token.endOfSrcTkn)
            {
                Token nextToken;
                // For any other keyword, or a keyword without a matching operand, the scanner
                // simply advances one token.
                if (token == Token.toTkn || token == Token.omitTkn || token == Token.askTkn || token == Token.valueTkn)
                {
                    int keywordStart = _scanner.GetTokenStart();
                    string keywordText = _scanner.GetTokenText();
                    Token operandToken = _scanner.GetToken(true);
                    if (operandToken == Token.identTkn || operandToken == Token.textTkn || operandToken == Token.equalTkn)
                    {
                        commented = true;
                        int operandStart = _scanner.GetTokenStart();
                        string operandText = _scanner.GetTokenText();
                        // Copies the text up to the keyword, inserts "//", then copies the keyword
                        // and the spacing up to the operand. For example, "OMIT Name\nASK x"
                        // becomes "//OMIT Name\n//ASK x": the second statement is handled when its
                        // ASK token comes round.
                        stringBuilder.Append(script.Substring(copiedTo, keywordStart - copiedTo));
                        copiedTo = keywordStart;
                        stringBuilder.Append("//");
                        stringBuilder.Append(script.Substring(copiedTo, operandStart - copiedTo));
                        copiedTo = operandStart;
                        int keywordLine = Util.GetLineNumber(script, keywordStart);
                        int operandLine = Util.GetLineNumber(script, operandStart);
                        // When the operand sits on a later line than the keyword, that line needs
                        // its own "//". For example, "TO\nName" becomes "//TO\n//Name".
                        if (keywordLine != operandLine)
                            stringBuilder.Append("//");
                        Token followingToken = _scanner.GetToken(true);
                        if (followingToken != Token.endOfSrcTkn && followingToken != Token.commentTkn)
                        {
                            int followingStart = _scanner.GetTokenStart();
                            int followingLine = Util.GetLineNumber(script, followingStart);
                            // A token after the operand on the same line would otherwise fall
                            // inside the new line comment, so a line break is inserted before it.
                            // For example, "OMIT a HIDE b" becomes "//OMIT a " then "HIDE b" on
                            // the next line.
                            if (operandLine == followingLine)
                            {
                                stringBuilder.Append(script.Substring(copiedTo, followingStart - copiedTo));
                                copiedTo = followingStart;
                                stringBuilder.AppendLine();
                            }
                            // The token read after the operand becomes the next token examined
                            // rather than being skipped, so a keyword directly after a commented
                            // statement is itself checked.
                            nextToken = followingToken;
                        }
                        else
                            nextToken = followingToken;
                        _reportLog.AddInfoEntry(string.Format(ImportReportMessages.CommentedOutOMIT, Component.CompTypeNameFull(dialog.CompType), dialog.Name, keywordLine + 1, keywordText + " " + operandText));
                    }
                    else
                        nextToken = _scanner.GetToken(true);
                }
                else
                    nextToken = _scanner.GetToken(true);
                token = nextToken;
            }
            if (!commented)
                return;
            // The remaining tail after the last copy point is appended unchanged to complete the
            // new script.
            stringBuilder.Append(script.Substring(copiedTo));
            dialog.Script = stringBuilder.ToString();
        }
        /// <summary>
        /// Runs text through a plain-text form processor and the template converter to turn fields
        /// from the older form into the version 12 form. Null or whitespace text is returned as is.
        /// Any exception is logged as a generic error, and the original text is returned, so one
        /// bad field does not stop the conversion.
        /// </summary>
        private string ConvertTextContainingFields(string text, string location)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;
            try
            {
                using (PlainTextConverterFormProc formProc = new PlainTextConverterFormProc())
                {
                    formProc.SetText(text);
                    // The converter edits the text held by formProc in place; the result is read
                    // back from formProc, not from the converter.
                    new TextTemplateConverter(formProc, _componentCollection, _dependencies, _sourceFolderPath, _reportLog, false, location).ConvertFrom11To12();
                    return formProc.GetText();
                }
            }
            catch (Exception)
            {
                _reportLog.AddErrorEntry(ImportReportMessages.UnknownError_TextFieldConversions);
            }
            return text;
        }
        private void RemoveLegacyResourceFromVariable(Variable variable)
        {
            // && binds tighter than ||, so the method returns when there is no resource or its
            // type is none of HtmlHelp, CustomProgram, FolioInfobase or WindowsHelp; Text and Url
            // resources stay in place.
            if (!variable.HasResource() || variable.Resource.ResourceType != ResourceType.HtmlHelp && variable.Resource.ResourceType != ResourceType.CustomProgram && variable.Resource.ResourceType != ResourceType.FolioInfobase && variable.Resource.ResourceType != ResourceType.WindowsHelp)
                return;
            Resource resource = variable.Resource;
            // The detail block varies by type: HtmlHelp and FolioInfobase add a custom view line.
            // The topic value is labelled Topic for HtmlHelp and WindowsHelp, Link for
            // FolioInfobase and Parameters for CustomProgram.
            _reportLog.AddWarningEntry(string.Format(ImportReportMessages.RemoveUnsupportedResource_LogMsg, variable.Name) + "***Type: " + GetReadableResourceType(resource.ResourceType) + "\n***File: " + resource.FileName + "\n" + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.FolioInfobase ? "***Custom View: " + resource.CustomView + "\n" : string.Empty) + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.WindowsHelp ? "***Topic: " : string.Empty) + (resource.ResourceType == ResourceType.FolioInfobase ? "***Link: " : string.Empty) + (resource.ResourceType == ResourceType.CustomProgram ? "***Parameters: " : string.Empty) + resource.Topic + "\n");
            // The same details are appended to the annotation, after a line break when an
            // annotation already exists, so the removed resource stays visible in the component.
            variable.Annotation = (string.IsNullOrEmpty(variable.Annotation) ? string.Empty : variable.Annotation + "\n") + ImportReportMessages.RemoveUnsupportedResource_Note + "***Type: " + GetReadableResourceType(resource.ResourceType) + "\n***File: " + resource.FileName + "\n" + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.FolioInfobase ? "***Custom View: " + resource.CustomView + "\n" : string.Empty) + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.WindowsHelp ? "***Topic: " : string.Empty) + (resource.ResourceType == ResourceType.FolioInfobase ? "***Link: " : string.Empty) + (resource.ResourceType == ResourceType.CustomProgram ? "***Parameters: " : string.Empty) + resource.Topic + "\n";
            // The resource is replaced with a new Resource rather than set to null, so later
            // HasResource calls still work.
            variable.Resource = new Resource();
        }
        /// <summary>
        /// Same rule and detail layout as RemoveLegacyResourceFromVariable, but for one option; the
        /// warning names both the variable and the option.
        /// </summary>
        private void RemoveLegacyResourcesFromMCOptions(
          MultipleChoiceVariable variable,
          Option o)
        {
            if (!o.HasResource() || o.Resource.ResourceType != ResourceType.HtmlHelp && o.Resource.ResourceType != ResourceType.CustomProgram && o.Resource.ResourceType != ResourceType.FolioInfobase && o.Resource.ResourceType != ResourceType.WindowsHelp)
                return;
            Resource resource = o.Resource;
            _reportLog.AddWarningEntry(string.Format(ImportReportMessages.RemoveUnsupportedResourceMC_LogMsg, variable.Name, o.Name) + "***Type: " + GetReadableResourceType(resource.ResourceType) + "\n***File: " + resource.FileName + "\n" + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.FolioInfobase ? "***Custom View: " + resource.CustomView + "\n" : string.Empty) + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.WindowsHelp ? "***Topic: " : string.Empty) + (resource.ResourceType == ResourceType.FolioInfobase ? "***Link: " : string.Empty) + (resource.ResourceType == ResourceType.CustomProgram ? "***Parameters: " : string.Empty) + resource.Topic + "\n");
            // The note goes on the owning variable's annotation, since the option's annotation is
            // not touched here.
            variable.Annotation = (string.IsNullOrEmpty(variable.Annotation) ? string.Empty : variable.Annotation + "\n") + string.Format(ImportReportMessages.RemoveUnsupportedResourceMC_Note, o.Name) + "***Type: " + GetReadableResourceType(resource.ResourceType) + "\n***File: " + resource.FileName + "\n" + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.FolioInfobase ? "***Custom View: " + resource.CustomView + "\n" : string.Empty) + (resource.ResourceType == ResourceType.HtmlHelp || resource.ResourceType == ResourceType.WindowsHelp ? "***Topic: " : string.Empty) + (resource.ResourceType == ResourceType.FolioInfobase ? "***Link: " : string.Empty) + (resource.ResourceType == ResourceType.CustomProgram ? "***Parameters: " : string.Empty) + resource.Topic + "\n";
            o.Resource = new Resource();
        }
        /// <summary>
        /// Turns each date format pattern into the sample date as that pattern would render it, so
        /// legacy date format components can be compared by rendered text. Null or empty patterns
        /// are skipped, and the input is returned unchanged when no language info is found.
        /// </summary>
        private IEnumerable<string> GetActualDateFormats(IEnumerable<string> formats)
        {
            int inputDateWords;
            List<string> stringList = new List<string>();
            // A Date Detection setting of "Day Month Year" (any case) picks the eng language info;
            // any other value, including the default, picks enu.
            LangInfo langInfo = Lang.GetLangInfo(string.Equals(Util.GetHD11RegString("Interview", "Date Detection", "Month Day Year"), "Day Month Year", StringComparison.OrdinalIgnoreCase) ? LanguageCode.eng : LanguageCode.enu);
            if (langInfo == null)
                return formats;
            // The sample date comes from the Default Date Format setting. An empty value falls
            // back to the built-in text, and text that cannot be decoded falls back to
            // Util.CreateDate(3, 6, 1990).
            string defaultDateText = Util.GetHD11RegString("Assembly", "Default Date Format", "June 3, 1990");
            if (string.IsNullOrEmpty(defaultDateText))
                defaultDateText = "June 3, 1990";
            DateTime? sampleDate = new DateTime?(DateTime.Today);
            if (!Lang.DecodeDate(defaultDateText, langInfo, ref sampleDate, null))
                sampleDate = Util.CreateDate(3, 6, 1990);
            foreach (string format in formats)
            {
                if (!string.IsNullOrEmpty(format))
                {
                    Lang.ExtractDateFormat(format, out string dateFormat, langInfo, out inputDateWords);
                    // Each pattern is extracted with the language's rules and then applied to the
                    // same sample date, so every entry in the result describes one fixed date.
                    Lang.FormatDate(dateFormat, sampleDate, out string formattedDate, langInfo, inputDateWords);
                    stringList.Add(formattedDate);
                }
            }
            return stringList;
        }
        /// <summary>
        /// Deletes every text, number, date, true/false and group format component. An info entry
        /// is logged only when the format's text is not one of the built-in samples for its kind,
        /// so standard formats disappear silently.
        /// </summary>
        private void RemoveLegacyFormatComponents()
        {
            string[] textSamples = "LIKE THIS~Like This~Like this~like this~Like a This".Split('~');
            string[] numberSamples = "9999~9,999.00~9.9~9.9.a~abc~IX~9th~9 1/8~ninth~Nine Dollars and Twelve Cents~NINE~09~NONE~ZERO".Split('~');
            string[] dateSamples = "June 3, 1990~3 June 1990~03 JUN 90~6/3/90~06/03/90~3rd day of June, 1990~Third day of June, 1990~June Third, One Thousand Nine Hundred and Ninety~June 3rd~Sunday~Sunday, June 3, 1990".Split('~');
            string[] trueFalseSamples = "yes/no~true/false~x/~/x".Split('~');
            string[] groupSamples = "a, b and c~A, b and c~A, B and C~A, B AND C~a, b or c~a, b, and c~a; b; and c~a, and b~a, b".Split('~');
            HashSet<string> textSampleSet = new HashSet<string>(textSamples);
            HashSet<string> numberSampleSet = new HashSet<string>(numberSamples);
            // Date samples are first rendered through GetActualDateFormats, so date format text is
            // compared with rendered dates while the other kinds are compared with the raw sample
            // strings.
            HashSet<string> dateSampleSet = new HashSet<string>(this.GetActualDateFormats(dateSamples));
            HashSet<string> trueFalseSampleSet = new HashSet<string>(trueFalseSamples);
            HashSet<string> groupSampleSet = new HashSet<string>(groupSamples);
            foreach (TextFormat textFormat in this._componentCollection.Where<Component>(c => c.CompType == CompType.textFormatType).Cast<TextFormat>().ToList<TextFormat>())
            {
                string typeName = Component.CompTypeNameFull(textFormat.CompType);
                // The shorter message is used when the format's text equals its name; otherwise
                // both are logged.
                if (!textSampleSet.Contains(textFormat.Text))
                    this._reportLog.AddInfoEntry(textFormat.Text == textFormat.Name ? string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, textFormat.Text) : string.Format(ImportReportMessages.RemovedLegacyFormat2, typeName, textFormat.Text, textFormat.Name));
                this._componentCollection.RemoveComponent(textFormat);
            }
            foreach (NumberFormat numberFormat in this._componentCollection.Where<Component>(c => c.CompType == CompType.numberFormatType).Cast<NumberFormat>().ToList<NumberFormat>())
            {
                string typeName = Component.CompTypeNameFull(numberFormat.CompType);
                if (!numberSampleSet.Contains(numberFormat.Text))
                    this._reportLog.AddInfoEntry(numberFormat.Text == numberFormat.Name ? string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, numberFormat.Text) : string.Format(ImportReportMessages.RemovedLegacyFormat2, typeName, numberFormat.Text, numberFormat.Name));
                this._componentCollection.RemoveComponent(numberFormat);
            }
            foreach (DateFormat dateFormat in this._componentCollection.Where<Component>(c => c.CompType == CompType.dateFormatType).Cast<DateFormat>().ToList<DateFormat>())
            {
                string typeName = Component.CompTypeNameFull(dateFormat.CompType);
                if (!dateSampleSet.Contains(dateFormat.Text))
                    this._reportLog.AddInfoEntry(dateFormat.Text == dateFormat.Name ? string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, dateFormat.Text) : string.Format(ImportReportMessages.RemovedLegacyFormat2, typeName, dateFormat.Text, dateFormat.Name));
                this._componentCollection.RemoveComponent(dateFormat);
            }
            foreach (TrueFalseFormat trueFalseFormat in this._componentCollection.Where<Component>(c => c.CompType == CompType.trueFalseFormatType).Cast<TrueFalseFormat>().ToList<TrueFalseFormat>())
            {
                string typeName = Component.CompTypeNameFull(trueFalseFormat.CompType);
                if (!trueFalseSampleSet.Contains(trueFalseFormat.Text))
                    this._reportLog.AddInfoEntry(trueFalseFormat.Text == trueFalseFormat.Name ? string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, trueFalseFormat.Text) : string.Format(ImportReportMessages.RemovedLegacyFormat2, typeName, trueFalseFormat.Text, trueFalseFormat.Name));
                this._componentCollection.RemoveComponent(trueFalseFormat);
            }
            foreach (GroupFormat groupFormat in this._componentCollection.Where<Component>(c => c.CompType == CompType.groupFormatType).Cast<GroupFormat>().ToList<GroupFormat>())
            {
                string typeName = Component.CompTypeNameFull(groupFormat.CompType);
                if (!groupSampleSet.Contains(groupFormat.Text))
                    this._reportLog.AddInfoEntry(groupFormat.Text == groupFormat.Name ? string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, groupFormat.Text) : string.Format(ImportReportMessages.RemovedLegacyFormat2, typeName, groupFormat.Text, groupFormat.Name));
                this._componentCollection.RemoveComponent(groupFormat);
            }
        }
        /// <summary>
        /// Deletes all text validation components. It compares the component name, not any text,
        /// with the built-in pattern samples, and logs an info entry only when the name is not one
        /// of them.
        /// </summary>
        private void RemoveLegacyTextPatternComponents()
        {
            string[] patternSamples = "999-99-9999~(999) 999-9999~99:99 am~99:99 a.m.~99:99".Split('~');
            HashSet<string> patternSampleSet = new HashSet<string>(patternSamples);
            foreach (TextValidation textValidation in this._componentCollection.Where<Component>(c => c.CompType == CompType.textValidationType).Cast<TextValidation>().ToList<TextValidation>())
            {
                string typeName = "Text Pattern";
                if (!patternSampleSet.Contains(textValidation.Name))
                    this._reportLog.AddInfoEntry(string.Format(ImportReportMessages.RemovedLegacyFormat, typeName, textValidation.Name));
                this._componentCollection.RemoveComponent(textValidation);
            }
        }
        /// <summary>
        /// Null or empty names count as brace-free.
        /// </summary>
        private static bool ContainsBraceChar(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            return s.IndexOf('{') >= 0 || s.IndexOf('}') >= 0;
        }
        /// <summary>
        /// Renames by adding a deep copy under the new name and removing the original. Every
        /// dialog's item list and script are then updated. In scripts, identifiers matching the old
        /// name are replaced; string literals are replaced only when they directly follow one of
        /// the listed keywords, and are re-escaped as script literals.
        /// </summary>
        private void RenameDialogElement(Component comp, string newName)
        {
            string oldName = comp.Name;
            Component component = comp.DeepCopy(false);
            component.Name = newName;
            this._componentCollection.RemoveComponent(comp);
            this._componentCollection.AddComponent(component);
            foreach (Dialog dialog in this._componentCollection.Where<Component>(c => c.CompType == CompType.variableListType).Cast<Dialog>().ToList<Dialog>())
            {
                foreach (DialogItemInfo dialogItemInfo in (Collection<DialogItemInfo>)dialog.Items)
                {
                    if (dialogItemInfo.Name == oldName)
                        dialogItemInfo.Name = newName;
                }
                this._scanner.SetSourceText(dialog.Script);
                // Starts as the default token so a literal at the very start of a script is never
                // treated as a keyword argument.
                Token previousToken = default(Token);
                Token nextToken;
                for (Token token = this._scanner.GetToken(true); token != Token.endOfSrcTkn; token = nextToken)
                {
                    if (token == Token.identTkn && this._scanner.GetTokenText() == oldName)
                        this._scanner.SetTokenText(newName);
                    else if (token == Token.textTkn && (previousToken == Token.createTkn || previousToken == Token.curTkn || previousToken == Token.hideTkn || previousToken == Token.commentTkn || previousToken == Token.showTkn || previousToken == Token.omitTkn || previousToken == Token.toTkn || previousToken == Token.askTkn || previousToken == Token.valueTkn) && this._scanner.GetTokenText() == oldName)
                        this._scanner.SetTokenText(Util.StrToHDScriptLiteral(newName));
                    previousToken = token;
                    nextToken = this._scanner.GetToken(true);
                }
                // Only scripts that actually contained the old name are reassigned.
                if (this._scanner.SourceTextModified())
                    dialog.Script = this._scanner.GetSourceText();
            }
        }
        /// <summary>
        /// Returns wantedName when free, otherwise tries suffixes _2, _3 and so on until
        /// FindComponent finds nothing. For "_2", Util.Clip is given 98, leaving room for the
        /// two-character suffix within 100 characters.
        /// </summary>
        private static string FindUniqueName(IComponentCollection collection, string wantedName)
        {
            string name = wantedName;
            int suffixNumber = 2;
            while (collection.FindComponent(name) != null)
            {
                string suffix = string.Format("_{0}", suffixNumber++);
                name = Util.Clip(wantedName, 100 - suffix.Length) + suffix;
            }
            return name;
        }
        /// <summary>
        /// Only static text components are checked. Each name that NameChecker changes gets a
        /// unique valid name, is renamed through RenameDialogElement, and is logged with its old
        /// and new names.
        /// </summary>
        private void RenameDialogElementsWithIllegalChars()
        {
            // The candidates are listed first because RenameDialogElement removes and adds
            // components during the loop.
            foreach (Component component in this._componentCollection.Where<Component>(c => c.CompType == CompType.staticTextType).ToList<Component>())
            {
                string name = component.Name;
                string validName = NameChecker.FindValidName(name);
                if (name != validName)
                {
                    string uniqueName = FindUniqueName(this._componentCollection, validName);
                    this.RenameDialogElement(component, uniqueName);
                    this._reportLog.AddInfoEntry(string.Format(ImportReportMessages.RenamedDialogElementWithIllegalChars, Component.CompTypeNameFull(component.CompType), name, uniqueName));
                }
            }
        }
        /// <summary>
        /// Reports any component name containing "{" or "}" as an error without renaming it; it
        /// runs after all renames, so only names still holding braces are flagged.
        /// </summary>
        private void CheckNamesForBraceChars()
        {
            foreach (Component component in this._componentCollection)
            {
                if (ContainsBraceChar(component.Name))
                {
                    string compTypeNameFull = Component.CompTypeNameFull(component.CompType);
                    this._reportLog.AddErrorEntry(string.Format(ImportReportMessages.ComponentNameContainsBrace, compTypeNameFull, component.Name));
                }
            }
        }
    }
}
