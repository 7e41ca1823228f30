using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser.Fields;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer {
    /// <summary>
    /// Works out which top-level field kinds can be inserted at the current template selection and
    /// which one to suggest. It also checks that the fields in the selection are balanced and
    /// detects date or number formats in selected text.
    /// </summary>
    public class FieldSuggester : IFieldSuggester {
        #region Fields
        readonly IFieldEditorTemplateModel _model;
        readonly IEditorComponentContext _context;
        readonly IFieldEditorRegistry _registry;
        readonly ISelectionValidator _selectionValidator;

        /// <summary>
        /// Captured on the first variable update so the choice-changed handler registered there can
        /// reach the current spec; the handler is registered only once per instance.
        /// </summary>
        IFieldProperty<ExpressionValueFieldType> _mergeFieldType;
        IVariableFieldSpecification _varSpec;
        #endregion

        #region Constructors
        public FieldSuggester(IFieldEditorTemplateModel model, IEditorComponentContext context, IFieldEditorRegistry registry, ISelectionValidator selectionValidator) {
            _model = model;
            _context = context;
            _registry = registry;
            _selectionValidator = selectionValidator;
        }
        #endregion

        #region Properties

        IComponentRepositoryContext ComponentContext {
            get { return _context.ComponentRepositoryContext; }
        }
        #endregion

        /// <summary>
        /// Called before each variable update so that a format detected for an earlier selection is
        /// never copied into the format for a later one.
        /// </summary>
        void ClearDetectedFormats() {
            _detectedNumberFormat = null;
            _detectedDateFormat = null;
        }

        /// <summary>
        /// Set only when the selection holds no fields and no date or number type has been chosen
        /// yet; the type-change handler copies these into the variable format.
        /// </summary>
        string _detectedNumberFormat;
        string _detectedDateFormat;

        #region Public Methods

        /// <summary>
        ///  This does not generate the children of the choices, but updates the choices
        ///  available and the suggested choices.
        /// </summary>
        /// <param name="decisionTree">The FieldSpecification which needs updating.</param>
        /// <param name="error">Set to an error message if the selection is invalid.</param>
        /// <returns>Whether the process was successful.</returns>
        public bool UpdateDecisionTreeFromSelection(IFieldSpecification decisionTree, out string error) {
            // Callers must only use this when the selection is not inside a field; editing inside
            // a field takes a different path.
            if(_model.SelectedField != null) {
                throw new Exception("UpdateDecisionTreeFromSelection called with the selection inside a field.");
            }

            error = String.Empty;

            List<Field> rangeFields = _model.GetSelectedFields();
            FieldInsertionOptions options = new FieldInsertionOptions();

            _selectionValidator.GetFieldInsertionOptionsFromSelection(_model, options);

            if(options.IsModelReadOnly) {
                error = FieldEditorLocResources.SELERROR_TemplateIsReadOnly;
                return false;
            }

            if(options.HasInvalidTableSelection) {
                if(options.SelectionInNonUniformTable) {
                    error = FieldEditorLocResources.SELERROR_InvalidTableSelectionInNonUniformTable;
                }
                else {
                    error = FieldEditorLocResources.SELERROR_InvalidTableSelection;
                }
                return false;
            }

            //Make sure we always have a member available
            TopFieldType availableTypes = options.AvailableTopFieldTypes & ~TopFieldType.SharedContent;
            availableTypes |= TopFieldType.Merge;

            // Field kinds the validator reports as missing from the template are offered even if
            // the insertion options left them out.
            foreach(FieldType missing in _selectionValidator.GetMissingFields(_model)) {
                availableTypes |= FieldSpecification.ToTopFieldType(missing);
            }

            //remove variable decision points if conditional fields outside selection would make component reference unresolvable
            if(!_model.IsSelectionInsertableLocation) {
                availableTypes &= ~TopFieldType.Merge;
            }

            //set initial type suggestion to empty
            TopFieldType suggestedRootType = TopFieldType.None;

            //Must only contain complete fields (no partial field) (can start with endif.)
            //Must be balanced
            //Has to contain fields

            //find a single endif in the selection, if present
            EndIfField allowedStartingEndIf = null;

            // This runs before the balance check, so a selection cutting through a field fails
            // with the partial-field error even when the fields would otherwise be balanced.
            if(ArePartialFieldsSelected(rangeFields, out error)) {
                return false;
            }

            if(rangeFields.Count > 0) {
                if(!AreFieldsBalanced(rangeFields, out allowedStartingEndIf, out error)) {
                    return false;
                }

                // A selection that starts with an endif only allows modifying that conditional, so
                // every other kind is dropped and this one becomes the only kind available.
                if(allowedStartingEndIf != null) {
                    availableTypes = TopFieldType.ModifyConditionalRegion;
                    suggestedRootType = TopFieldType.ModifyConditionalRegion;
                }
                else {
                    Component repeatCmp;
                    // Both helpers currently always return false, so this branch always suggests
                    // ConditionalRegion.
                    if(HasRepeatedMergeField(out repeatCmp) && !InContainingRepeatBlock(repeatCmp)) {
                        suggestedRootType = TopFieldType.Repeat;
                    }
                    else {
                        suggestedRootType = TopFieldType.ConditionalRegion;
                        // Passing null asks whether the selection sits directly inside an if
                        // structure. With nothing to extend or close, modifying a conditional
                        // region is not offered.
                        if(GetAllowableOptionClosers(null) == IfFieldTypes.None) {
                            availableTypes &= ~TopFieldType.ModifyConditionalRegion;
                        }
                    }

                    // Format, list and external content cannot wrap a selection that already
                    // contains fields.
                    availableTypes &= ~(TopFieldType.ListSeparatorMarker | TopFieldType.Punctuation | TopFieldType.SharedContent);

                    //remove things that can't go around other fields
                    availableTypes &= ~TopFieldType.FormattingMarker;

                }
            }
            else {
                // With no fields in the selection, wrapping text in a variable is the default
                // suggestion.
                suggestedRootType = TopFieldType.Merge;
                if(GetAllowableOptionClosers(null) == IfFieldTypes.None) {
                    availableTypes &= ~TopFieldType.ModifyConditionalRegion;
                }
                int selStart;
                int selEnd;
                _model.GetSelection(out selStart, out selEnd);

                // A non-empty text selection rules out the point-like kinds. List stays available
                // only when the selected text is one of the supported punctuation tokens, compared
                // case-insensitively; for example "," or "AN".
                if(selEnd > selStart) {
                    availableTypes &= ~(TopFieldType.ListSeparatorMarker | TopFieldType.FormattingMarker);
                    if(!_supportedPunctuations.Contains(_model.GetSelectedText())) {
                        availableTypes &= ~TopFieldType.Punctuation;
                    }
                }
                // Format is kept only when the selection lies between a begin and an end list
                // punctuation marker and the begin marker's format contains the selected text. An
                // empty selection passes the text test only if Contains accepts an empty string,
                // which String.Contains does.
                if(!(SelectionInListMarkers(out var beginField) && beginField.Format.Contains(_model.GetSelectedText()))) {
                    availableTypes &= ~TopFieldType.ListSeparatorMarker;
                }
            }

            //This gets the top level flags, but not the children (that comes later.)


            decisionTree.AvailableTopFieldTypes = availableTypes;

            // Zero means nothing was suggested, so any existing suggestion on the tree is left
            // alone.
            if(suggestedRootType != TopFieldType.None)
                decisionTree.TopFieldType.SetSuggestion(suggestedRootType);

            // When exactly one kind is available it is suggested automatically, and this overrides
            // the suggestion set just above.
            if(FieldSpecUtil.GetFlagCount((long)(int)availableTypes) == 1) {
                decisionTree.TopFieldType.SetSuggestion(availableTypes);
            }

            // A choice or suggestion carried over from an earlier selection is cleared once it is
            // no longer available. This stops the tree resolving to a kind that cannot be inserted
            // here.
            if(decisionTree.TopFieldType.Choice != TopFieldType.None && !availableTypes.HasFlag(decisionTree.TopFieldType.Choice)) {
                decisionTree.TopFieldType.ClearChoice();
            }

            if(decisionTree.TopFieldType.Suggestion != TopFieldType.None && !availableTypes.HasFlag(decisionTree.TopFieldType.Suggestion)) {
                decisionTree.TopFieldType.ClearSuggestion();
            }

            bool success = true;

            // The children are refreshed only for the kind that resolves; other branches keep
            // their state from earlier updates.
            switch(decisionTree.TopFieldType.GetResolvedChoice(true)) {
                case TopFieldType.Merge:
                    success = UpdateVariableDecisionTree(decisionTree.MergeValueFieldType, decisionTree.VariableFieldSpec, rangeFields);
                    break;
                case TopFieldType.ConditionalRegion:
                    UpdateConditionalRegionDecisionTreeInternal(decisionTree.IfFieldSpec, allowedStartingEndIf);
                    break;
                case TopFieldType.ModifyConditionalRegion:
                    UpdateModifyConditionalRegionDecisionTree(decisionTree.IfFieldSpec, allowedStartingEndIf);
                    break;
                case TopFieldType.Repeat:
                    break;
            }

            return success;
        }

        /// <summary>
        /// Refreshes the merge value type, the variable name suggestion and the available
        /// expression types for a variable field. It always returns true.
        /// </summary>
        bool UpdateVariableDecisionTree(IFieldProperty<ExpressionValueFieldType> mergeFieldType, IVariableFieldSpecification varSpec, List<Field> rangeFields) {
            int otherMergeFieldCount = 0;

            int rangeFieldsCount = rangeFields.Count;

            string selText = _model.GetSelectedText();

            // The count is never raised above zero here, so this early exit is never taken.
            if(otherMergeFieldCount > 0) {
                mergeFieldType.SetSuggestion(ExpressionValueFieldType.textVarType);
                return true;
            }

            string format = "";

            ClearDetectedFormats();

            //On changing the type from the ui, copy the detected format of that type to the variable format.
            if(_mergeFieldType == null) {
                _mergeFieldType = mergeFieldType;
                _varSpec = varSpec;
                // The handler captures the fields rather than the parameters, so it always acts on
                // the spec stored on the first call.
                mergeFieldType.AddResolvedChoiceChangedHandler((s, e) => {
                    if(_mergeFieldType.HasResolvedChoice && _mergeFieldType.ResolvedChoice != ExpressionValueFieldType.none) {
                        if(_mergeFieldType.ResolvedChoice == ExpressionValueFieldType.dateVarType && _detectedDateFormat != null) {
                            _varSpec.VariableFormat.ResolvedChoice = _detectedDateFormat;
                        }
                        else if(_mergeFieldType.ResolvedChoice == ExpressionValueFieldType.numberVarType && _detectedNumberFormat != null) {
                            _varSpec.VariableFormat.ResolvedChoice = _detectedNumberFormat;
                        }
                    }
                });
            }

            // Formats are only detected from plain text; a selection that holds fields has no
            // single text value to parse.
            if(rangeFieldsCount == 0) {
                // If Date or Number is already chosen, the matching format is applied at once.
                // Otherwise both kinds are detected and kept for the handler to apply if the user
                // switches type later.
                if(mergeFieldType.HasResolvedChoice && mergeFieldType.ResolvedChoice != ExpressionValueFieldType.none) {
                    if(mergeFieldType.ResolvedChoice == ExpressionValueFieldType.dateVarType) {
                        //date choice: is there a date format?
                        if(SelectionMatchesDate(selText, out format)) {
                            varSpec.VariableFormat.ResolvedChoice = format;
                        }
                    }
                    else if(mergeFieldType.ResolvedChoice == ExpressionValueFieldType.numberVarType) {
                        if(SelectionMatchesNumber(selText, out format)) {
                            varSpec.VariableFormat.ResolvedChoice = format;
                        }
                    }
                }
                else {
                    string numberFormat;

                    if(SelectionMatchesNumber(selText, out numberFormat)) {
                        _detectedNumberFormat = numberFormat;
                    }

                    string dateFormat;
                    if(SelectionMatchesDate(selText, out dateFormat)) {
                        _detectedDateFormat = dateFormat;
                    }
                }
            }

            // The component name is suggested only when the user has not entered one and the
            // resolved type maps to a variable component.
            if(!varSpec.VariableName.HasChoice && ExpressionTypeComponentMap.IsVarType(mergeFieldType.GetResolvedChoice(true))) {
                CompType compType = ExpressionTypeComponentMap.GetCompType(mergeFieldType.GetResolvedChoice(true));
                varSpec.VariableName.SetSuggestion(GetSuggestedComponentName(compType));
            }

            // The list is rebuilt from scratch so that types allowed for an earlier selection do
            // not linger.
            varSpec.AvailableFieldTypes.Clear();

            foreach(ExpressionValueFieldType exType in Enum.GetValues(typeof(ExpressionValueFieldType))) {
                if(IsAllowed(exType, rangeFieldsCount))
                    varSpec.AvailableFieldTypes.Add(exType);
            }

            // Same pruning as at the top level: a choice or suggestion that is no longer allowed
            // is dropped.
            if(mergeFieldType.HasChoice && !IsAllowed(mergeFieldType.Choice, rangeFieldsCount)) {
                mergeFieldType.ClearChoice();
            }

            if(mergeFieldType.HasSuggestion && !IsAllowed(mergeFieldType.Suggestion, rangeFieldsCount)) {
                mergeFieldType.ClearSuggestion();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds only the available expression types for the current selection, using the same
        /// IsAllowed rules as the full update.
        /// </summary>
        public void ResetAvailableFieldTypes(IFieldSpecification decisionTree) {
            var rangeFields = _model.GetSelectedFields();
            decisionTree.VariableFieldSpec.AvailableFieldTypes.Clear();
            foreach(ExpressionValueFieldType exType in Enum.GetValues(typeof(ExpressionValueFieldType))) {
                if(IsAllowed(exType, rangeFields.Count))
                    decisionTree.VariableFieldSpec.AvailableFieldTypes.Add(exType);
            }
        }

        /// <summary>
        /// Whether the given expression value type may be chosen for the current selection.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fieldCount">Number of fields in the selection.</param>
        /// <returns></returns>
        private bool IsAllowed(ExpressionValueFieldType type, int fieldCount) {
            //If there are already children, no expression choices are allowed
            if(fieldCount > 0)
                return false;

            // Images need model support for images as well as an insertable location.
            if(type == ExpressionValueFieldType.imageVarType) {
                return _model.SupportsImages && _model.IsSelectionInsertableLocation;
            }

            // MultipleChoice is offered only when the "Use MC variables" registry flag is set, and
            // it defaults to off.
            return type != ExpressionValueFieldType.multChoiceVarType || Util.GetHDRegBool("Internal", "Use MC variables", false);
        }

        /// <summary>
        /// Returns the available If field choices for the given field.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public IfFieldTypes GetIfFieldTypeOptions(Field field) {
            if(field is IfExpressionField) {
                return IfFieldTypes.If;
            }

            // -if "then"
            // -"else if" if first found sibling is "else if" or "else"
            // -"end if*" if first found sibling is "endif"
            if(field is ElseIfExpressionField) {
                IfFieldTypes ret = IfFieldTypes.ElseIf;

                Field sibling = GetNextIfSiblingField(field);

                // An elseif that is followed by no later sibling, or whose next sibling is the
                // endif, is the last branch, so Else may take its place.
                if(sibling == null || sibling is EndIfField) {
                    ret |= IfFieldTypes.Else;
                }

                return ret;
            }

            // -"else", "else if"
            if(field is ElseField) {
                return IfFieldTypes.ElseIf | IfFieldTypes.Else;
            }

            if(field is EndIfField) {
                IfFieldTypes ret = IfFieldTypes.EndIf;

                // An endif can be turned into a new branch only while its conditional has no else.
                if(!EndIfHasElse((EndIfField)field)) {
                    ret |= IfFieldTypes.ElseIf | IfFieldTypes.Else;
                }

                return ret;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Scans forward from the field to the first else, elseif or endif at the same nesting
        /// level, stepping over nested if, repeat and span blocks. It returns null when a nested
        /// endif or endspan closes something it did not open.
        /// </summary>
        private Field GetNextIfSiblingField(Field openField) {
            Field siblingField = null; //the sibling field we're looking for

            int fieldCount = _model.GetFieldCount(); //get total num fields in template

            //complex states to go in and out of if
            Stack<FieldType> fieldStack = new Stack<FieldType>();

            Field curField = null;

            //Examine fields following the if field. Assume the first siblingfield is the one
            //which presents the "else/endif/elseif" option. If we find another sibling field, do
            //not offer the option. If we find any open or close field first, return null.
            for(int curIndex = _model.GetFieldIndex(openField) + 1; curIndex < fieldCount && siblingField == null; curIndex++) {
                curField = _model.GetField(curIndex);

                switch(curField.FieldType) {
                    case FieldType.IfExpression:
                        fieldStack.Push(FieldType.IfExpression);
                        break;
                    case FieldType.Else:
                    case FieldType.ElseIfExpression:
                        if(fieldStack.Count == 0) {
                            siblingField = curField;
                        }
                        //else: else inside of another if: skip it
                        break;
                    case FieldType.EndIf:
                        if(fieldStack.Count == 0) {
                            siblingField = curField;
                        }
                        else if(fieldStack.Peek() == FieldType.IfExpression)
                            fieldStack.Pop();
                        else
                            return null;
                        break;
                    case FieldType.Repeat:
                        fieldStack.Push(FieldType.Repeat);
                        break;
                    case FieldType.EndRepeat:
                        // Pop is called without a check. An endrepeat with nothing open throws
                        // InvalidOperationException, unlike the guarded endif and endspan cases.
                        fieldStack.Pop();
                        break;
                    case FieldType.Span:
                        fieldStack.Push(FieldType.Span);
                        break;
                    case FieldType.EndSpan:
                        //any unmatched begin or end in the closing phase is an error
                        if(fieldStack.Count > 0 && fieldStack.Peek() == FieldType.Span)
                            fieldStack.Pop();
                        else
                            return null;
                        break;
                }
            }

            // This returns the last field examined, not the sibling found. If no sibling is found,
            // it is the last field in the template, or null when no field follows.
            return curField;
        }

        /// <summary>
        /// Populates decisiontree options for EndIfExpressionField, ElseIfExpressionField
        /// and ElseExpressionField selections passed in, including preselections if applicable.
        /// </summary>
        /// <param name="ifSpec">IfFieldSpecification storing options</param>
        /// <param name="curField">the if field being examined for options</param>
        public void UpdateConditionalRegionDecisionTree(IIfFieldSpecification ifSpec, Field curField) {
            IfFieldTypes availFieldTypes = IfFieldTypes.None;
            IfFieldTypes suggestedFieldType = IfFieldTypes.None;

            if(curField is EndIfField) {
                suggestedFieldType = IfFieldTypes.EndIf;
                availFieldTypes = IfFieldTypes.EndIf;
            }
            else if(curField is ElseField) {
                suggestedFieldType = IfFieldTypes.Else;
                availFieldTypes = IfFieldTypes.ElseIf | IfFieldTypes.Else;
            }
            else if(curField is ElseIfExpressionField) {
                suggestedFieldType = IfFieldTypes.ElseIf;
                availFieldTypes = IfFieldTypes.ElseIf;
                // Else is offered only when this branch's conditional has no else further on.
                if(!ElseIfHasElse((ElseIfExpressionField)curField))
                    availFieldTypes |= IfFieldTypes.Else;
            }
            else if(curField is IfExpressionField) {
                suggestedFieldType = IfFieldTypes.If;
                availFieldTypes = IfFieldTypes.If;
            }

            ifSpec.AvailableIfFieldTypes = availFieldTypes;

            if(!ifSpec.IfFieldType.HasChoice)
                ifSpec.IfFieldType.SetSuggestion(suggestedFieldType);

            // This always resets, because the chosen field's own structure sets the options here
            // rather than an endif just before the selection.
            ifSpec.HasPrecedingExtendibleEndIf = false;
        }

        /// <summary>
        /// Analagous version of UpdateConditionalRegionDecisionTreeInternal, where any non-if
        /// choice is acceptable and the operation is a "modify", but available options depend
        /// on a matching nearby EndIfField if present.
        /// allowedStartingEndIf still used to do this.
        /// </summary>
        /// <param name="ifSpec"></param>
        /// <param name="allowedStartingEndIf"></param>
        void UpdateModifyConditionalRegionDecisionTree(IIfFieldSpecification ifSpec, EndIfField allowedStartingEndIf) {
            // Modifying never creates a new if, so If is removed from the set and from any
            // existing choice.
            IfFieldTypes availIfFields = GetAllowableIfFieldTypes(allowedStartingEndIf);
            availIfFields &= ~IfFieldTypes.If;

            if(ifSpec.IfFieldType.Choice == IfFieldTypes.If)
                ifSpec.IfFieldType.ClearChoice();

            //Clearing the suggestion is here because of delayed execution of the field editor.
            //When inserting an 'if' from the top of the root decision tree,
            //the tree is updated prior to the actual insertion - so no selection
            //has happened yet, and the dialog doesn't know the subtype yet. The tree thinks they're
            //editing an existing if, and clears the demand for the 'IfField' suggestion since there's
            //a choice of If in it. By clearing the suggestion, we can add IfExpression back in once
            //the editor is active and the update is running again.
            ifSpec.IfFieldType.ClearSuggestion();

            bool prevExtendible = false;

            Field lastPrecField = _model.GetLastFieldPrecedingSelection();

            // An endif directly before the selection whose conditional has no else can be extended
            // over the selection.
            if(lastPrecField is EndIfField && !EndIfHasElse((EndIfField)lastPrecField))
                prevExtendible = true;

            ifSpec.SetAvailableIfFieldTypes(availIfFields, false);
            ifSpec.HasPrecedingExtendibleEndIf = prevExtendible;
        }

        /// <summary>
        /// 
        /// Populates decisiontree options for if, elseif, else and endif depending on structure
        /// </summary>
        void UpdateConditionalRegionDecisionTreeInternal(IIfFieldSpecification ifSpec, EndIfField allowedStartingEndIf) {
            // Unlike the modify variant, If stays available here and the current choice and
            // suggestion are left untouched.
            IfFieldTypes availIfFields = GetAllowableIfFieldTypes(allowedStartingEndIf);

            bool prevExtendible = false;

            Field lastPrecField = _model.GetLastFieldPrecedingSelection();

            if(lastPrecField is EndIfField && !EndIfHasElse((EndIfField)lastPrecField))
                prevExtendible = true;


            ifSpec.SetAvailableIfFieldTypes(availIfFields, false);
            ifSpec.HasPrecedingExtendibleEndIf = prevExtendible;
        }

        /// <summary>
        /// Same as GetAllowableIfFieldTypes, restricted to the Else, ElseIf and EndIf options
        /// </summary>
        IfFieldTypes GetAllowableOptionClosers(EndIfField allowedStartingEndIf) {
            // If is masked out, so the result is None exactly when the selection can neither
            // extend nor close an existing conditional.
            IfFieldTypes closers = GetAllowableIfFieldTypes(allowedStartingEndIf);

            return closers & (IfFieldTypes.ElseIf | IfFieldTypes.Else | IfFieldTypes.EndIf);
        }

        /// <summary>
        /// Gets If sub-choices in addition to existing If choice for conditional regions.
        /// always includes choice of if
        /// ElseIf, Else, or EndIf are omitted if no balanced if structure is directly above
        /// and below the selection
        /// </summary>
        IfFieldTypes GetAllowableIfFieldTypes(EndIfField allowedStartingEndIf) {
            IfFieldTypes allowedOptions = IfFieldTypes.None;

            //Given an endif, if, elseif, else is allowed iff that endif has no else.
            if(allowedStartingEndIf != null) {
                // A leading endif can be turned into an else or elseif only while its conditional
                // has no else yet; EndIf itself is not added on this path.
                if(!EndIfHasElse(allowedStartingEndIf)) {
                    allowedOptions |= IfFieldTypes.ElseIf | IfFieldTypes.Else;
                }
            }
            else {
                Field openField;
                Field closeField;
                EndIfField endIfField;

                //Otherwise if a balanced statement exists above and below entire selection
                //follow the normal process of allowing if, elseif, else, endif
                if(IsRangeDirectlyInsideIfStructure(out openField, out closeField, out endIfField)) {
                    //Edge case. If coincidentally 1) containing ModifyConditionalRegion is selected
                    //and 2) completely containing element is if, elseif, or else, you get the
                    //option to edit an existing conditional regionc. Make the endif always allowed
                    //to prevent structures from being completely destroyed.
                    if(closeField == null) {
                        // This is an assignment, not an or, but allowedOptions is still None at
                        // this point so nothing is lost. A null closeField means no sibling field
                        // followed the selection before the matching endif, which is itself always
                        // set as closeField, so this branch is not reached by the shown search.
                        allowedOptions = IfFieldTypes.EndIf;
                    }

                    allowedOptions |= IfFieldTypes.If;

                    // A selection directly after an else cannot open another branch, because else
                    // must be the last branch.
                    if(!(openField is ElseField)) {
                        allowedOptions |= IfFieldTypes.ElseIf;

                        //  No way to detect change to endif, so endifs there aren't allowed
                        //  to have an else (only way to do this would be sticking stuff in the
                        //  endif - much too complicated)
                        if((closeField is EndIfField || closeField == null) &&
                            (endIfField == null || !EndIfHasElse(endIfField))) {
                            allowedOptions |= IfFieldTypes.Else;
                        }
                    }
                }
                //if no balanced structure is around the selection: always allow if
                else {
                    allowedOptions |= IfFieldTypes.If;
                }
            }

            return allowedOptions;
        }

        /// <summary>
        /// Whether the selection holds a repeating merge field; currently never reported.
        /// </summary>
        private bool HasRepeatedMergeField(out Component repeatCmp) {
            repeatCmp = null;

            return false;
        }

        /// <summary>
        /// Whether the selection lies in a repeat block for the given component; currently never reported.
        /// </summary>
        /// <param name="repeatCmp">The repeat component we're looking for.</param>
        /// <returns></returns>
        private bool InContainingRepeatBlock(Component repeatCmp) {
            return false;
        }

        /// <summary>
        /// Returns true if the endifField passed in contains an ElseExpressionField
        /// that is not contained by any preceding elements or in itself, otherwise false.
        /// </summary>
        /// <param name="endIfField"></param>
        /// <returns></returns>
        public bool EndIfHasElse(EndIfField endIfField) {
            int selIndex = _model.GetFieldIndex(endIfField);

            //bracket count corresponds to closing brackets of prior inner ifs
            int bracketCount = 1;

            //Iterate backwards
            for(int i = selIndex - 1; i >= 0 && bracketCount > 0; i--) {
                Field curField = _model.GetField(i);
                if(curField is IfExpressionField) {
                    bracketCount--;
                }
                else if(curField is EndIfField) {
                    bracketCount++;
                }
                else if(curField is ElseField && bracketCount == 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the elseIfField passed in contains an ElseExpressionField
        /// not contained by any previous elements or by itself, otherwise false.
        /// </summary>
        /// <param name="elseIfField"></param>
        /// <returns></returns>
        private bool ElseIfHasElse(ElseIfExpressionField elseIfField) {
            int selIndex = _model.GetFieldIndex(elseIfField);

            //bracket count corresponds to closing brackets of prior inner ifs
            int bracketCount = 1;
            int fieldCount = _model.GetFieldCount();

            // The scan starts at the elseif itself, which is neither an if nor an endif, so the
            // count starts at one for the enclosing conditional.
            for(int i = selIndex; i < fieldCount && bracketCount > 0; i++) {
                Field curField = _model.GetField(i);
                if(curField is IfExpressionField) {
                    bracketCount++;
                }
                else if(curField is EndIfField) {
                    bracketCount--;
                }
                else if(curField is ElseField && bracketCount == 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the selection lies directly inside an if structure, returning the
        /// opening field before the selection, the closing field after it and the matching endif.
        /// 
        /// Assumes selection is balanced won't crash if selection is unbalanced.
        /// </summary>
        /// <param name="openField"></param>
        /// <param name="closeField"></param>
        /// <param name="endIfField"></param>
        /// <returns></returns>
        private bool IsRangeDirectlyInsideIfStructure(out Field openField, out Field closeField, out EndIfField endIfField) {
            openField = null;
            closeField = null;
            endIfField = null;

            //Iterate fields preceding selection, tracking the stack of field openings passed.
            IList<Field> precedingFields = _model.GetFieldsPrecedingSelection();

            int fieldCount = precedingFields.Count;

            Stack<FieldType> fieldSets = new Stack<FieldType>();

            //Iterate backwards from the end of the set of previous fields to beginning
            for(int i = fieldCount - 1; i >= 0 && openField == null; i--) {
                Field curField = precedingFields[i];

                switch(curField.FieldType) {
                    case FieldType.IfExpression:
                        // An if at depth zero opens the block that contains the selection. A
                        // deeper if closes a block that an endif pushed earlier in this backward
                        // scan.
                        if(fieldSets.Count == 0) {
                            openField = curField;
                        }
                        else {
                            // This assumes the top of the stack is an if; a mismatched nesting is
                            // not checked here.
                            fieldSets.Pop();
                        }
                        break;
                    case FieldType.Else:
                    case FieldType.ElseIfExpression:
                        if(fieldSets.Count == 0) {
                            openField = curField;
                        }
                        break;
                    case FieldType.EndIf:
                        fieldSets.Push(FieldType.IfExpression);
                        break;
                    case FieldType.Repeat:
                        // A repeat or span that is not closed before the selection encloses it.
                        // The selection is then inside that block and not directly inside an if.
                        if(fieldSets.Count > 0 && fieldSets.Peek() == FieldType.Repeat) {
                            fieldSets.Pop();
                        }
                        //repeat field not in a matching spot: not the exposed area (doesn't contain the selection.)
                        else {
                            return false;
                        }
                        break;
                    case FieldType.EndRepeat:
                        fieldSets.Push(FieldType.Repeat);
                        break;
                    case FieldType.Span:
                        if(fieldSets.Count > 0 && fieldSets.Peek() == FieldType.Span) {
                            fieldSets.Pop();
                        }
                        //span field not in a matching spot: not the exposed area (doesn't contain the selection.)
                        else {
                            return false;
                        }
                        break;
                    case FieldType.EndSpan:
                        fieldSets.Push(FieldType.Span);
                        break;
                }
            }

            if(openField == null)
                return false;

            //Iterate fields following selection, tracking the stack of field openings passed.
            IList<Field> followingFields = _model.GetFieldsFollowingSelection();
            fieldSets.Clear();
            foreach(Field curField in followingFields) {
                if(endIfField != null)
                    break;

                switch(curField.FieldType) {
                    case FieldType.IfExpression:
                        fieldSets.Push(FieldType.IfExpression);
                        break;
                    case FieldType.Else:
                    case FieldType.ElseIfExpression:
                        // Only the first sibling at depth zero becomes closeField; later branches
                        // are ignored until the endif.
                        if(fieldSets.Count == 0 && closeField == null) {
                            closeField = curField;
                        }
                        break;
                    case FieldType.EndIf:
                        if(fieldSets.Count == 0) {
                            if(closeField == null) {
                                closeField = curField;
                            }
                            // The endif found at depth zero is always returned through endIfField,
                            // even when an earlier else or elseif became closeField.
                            endIfField = (EndIfField)curField;

                            return true;
                        }
                        else if(fieldSets.Peek() == FieldType.IfExpression) {
                            fieldSets.Pop();
                        }
                        //endif field not in a matching spot: not the exposed area (contained by opening fields.)
                        else {
                            return false;
                        }
                        break;
                    case FieldType.Repeat:
                        fieldSets.Push(FieldType.Repeat);
                        break;
                    case FieldType.EndRepeat:
                        if(fieldSets.Count > 0 && fieldSets.Peek() == FieldType.Repeat) {
                            fieldSets.Pop();
                        }
                        //endrepeat field not in a matching spot: not the exposed area (contained by opening fields.)
                        else {
                            return false;
                        }
                        break;
                    case FieldType.Span:
                        fieldSets.Push(FieldType.Span);
                        break;
                    case FieldType.EndSpan:
                        if(fieldSets.Count > 0 && fieldSets.Peek() == FieldType.Span) {
                            fieldSets.Pop();
                        }
                        //endspan field not in a matching spot: not the exposed area (contained by opening fields.)
                        else {
                            return false;
                        }
                        break;
                }
            }

            // Reached when no matching endif follows the selection. The result is true with a null
            // endIfField, and closeField may be null too.
            return true;
        }

        /// <summary>
        /// Returns true if the selection starts or ends inside a field that is not wholly
        /// contained in the selection.
        /// </summary>
        /// <param name="selectionFields"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool ArePartialFieldsSelected(IList<Field> selectionFields, out string error) {
            error = "";

            if((_model.SelectionStartingField != null && !selectionFields.Contains(_model.SelectionStartingField)) ||
                (_model.SelectionEndingField != null && !selectionFields.Contains(_model.SelectionEndingField))) {
                error = FieldEditorResources.Resources.GetLocalizedString("PartialFieldError");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the selection contains a balanced structure. Determines and
        /// separates a single leading endif from the selection group.
        /// The endif is optionally used to "modify" the conditional statement identified
        /// by said endif.
        /// 
        /// Skip past prefix endif (since we can modify it if present) and verify that all
        /// remaining fields are closed, unified fields (if, repeat, span)
        /// Success: fields are balanced
        ///     prefixEndIf in selection and allows modification of conditional statement
        /// Failure: fields are unbalanced
        /// </summary>
        /// <param name="rangeFields"></param>
        /// <param name="allowedStartingEndIf"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool AreFieldsBalanced(IList<Field> rangeFields, out EndIfField allowedStartingEndIf, out string error) {
            allowedStartingEndIf = null;
            error = "";
            //short circuit: empty fields
            int rangeFieldCount = rangeFields.Count;

            if(rangeFieldCount <= 0)
                return true;

            //Check if first field is an endif.
            int i = 0;

            Field curField = rangeFields[i];

            // A leading endif is allowed only when the selection starts exactly at that field. It
            // is then returned and skipped, so the rest can be checked on its own. For example,
            // endif followed by if and endif is balanced.
            if(curField is EndIfField) {
                if(_model.SelectionStartsWithField)
                    allowedStartingEndIf = (EndIfField)curField;
                else {
                    error = FieldEditorResources.Resources.GetLocalizedString("UnbalancedFieldsError");
                    return false;
                }

                i++;
            }

            //List of opened If/Repeat/Span fields awaiting matching closing fields
            Stack<FieldType> openedFields = new Stack<FieldType>();

            //Iterate remaining fields
            for(; i < rangeFieldCount; i++) {
                curField = rangeFields[i];

                switch(curField.FieldType) {
                    //an opened field that needs to be closed as part of the conditional
                    case FieldType.IfExpression:
                        openedFields.Push(FieldType.IfExpression);
                        break;

                    //any lone else or lone elseif without an if is invalid
                    case FieldType.Else:
                    case FieldType.ElseIfExpression:
                        // Else and elseif must sit directly under an if; one under a repeat or
                        // span inside the selection fails here.
                        if(!(openedFields.Count > 0 && openedFields.Peek() == FieldType.IfExpression)) {
                            error = FieldEditorResources.Resources.GetLocalizedString("ElseOnlyFieldError");
                            return false;
                        }
                        break;

                    //any lone endif without an if is invalid
                    case FieldType.EndIf:
                        if(openedFields.Count > 0 && openedFields.Peek() == FieldType.IfExpression)
                            openedFields.Pop();
                        else {
                            error = FieldEditorResources.Resources.GetLocalizedString("EndIfOnlyFieldError");
                            return false;
                        }
                        break;

                    //an opened field that needs to be closed as part of the repeat
                    case FieldType.Repeat:
                        openedFields.Push(FieldType.Repeat);
                        break;

                    //any lone endrepeat without a repeat is invalid
                    case FieldType.EndRepeat:
                        if(openedFields.Count > 0 && openedFields.Peek() == FieldType.Repeat)
                            openedFields.Pop();
                        else {
                            error = FieldEditorResources.Resources.GetLocalizedString("EndRepeatOnlyFieldError");
                            return false;
                        }
                        break;

                    //an opened field that needs to be closed as part of the Span
                    case FieldType.Span:
                        openedFields.Push(FieldType.Span);
                        break;

                    //any lone endSpan without a Span is invalid
                    case FieldType.EndSpan:
                        if(openedFields.Count > 0 && openedFields.Peek() == FieldType.Span)
                            openedFields.Pop();
                        else {
                            error = FieldEditorResources.Resources.GetLocalizedString("EndSpanOnlyFieldError");
                            return false;
                        }
                        break;
                }
            }

            // Only the innermost unclosed field sets the error message. For example, if then
            // repeat reports the repeat error.
            if(openedFields.Count > 0) {
                FieldType openType = openedFields.Peek();

                if(openType == FieldType.IfExpression) {
                    error = FieldEditorResources.Resources.GetLocalizedString("IfOnlyFieldError");
                }
                else if(openType == FieldType.Repeat) {
                    error = FieldEditorResources.Resources.GetLocalizedString("RepeatOnlyFieldError");
                }
                else if(openType == FieldType.Span) {
                    error = FieldEditorResources.Resources.GetLocalizedString("SpanOnlyFieldError");
                }

                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        private string GetSuggestedComponentName(CompType compType) {
            // With a read-only repository no new component can be created, so no name is
            // suggested.
            if(ComponentContext.IsReadOnly)
                return String.Empty;

            // Name suggestions can be switched off through a registry setting.
            if(!_registry.ReadShowSuggestion())
                return String.Empty;

            string suggestedName = ComponentContext.Repository.GetDefaultName(compType);

            // Callers always get an empty string rather than null.
            if(suggestedName == null)
                suggestedName = String.Empty;

            return suggestedName;
        }

        /// <summary>
        /// Format detection always uses en-US language info, whatever the template's language.
        /// </summary>
        bool SelectionMatchesDate(string text, out string format) {
            LangInfo langInfo = Lang.GetLangInfo(LanguageCode.enu);
            if(FormatUtil.TryParseDateFormat(text, langInfo, out format))
                return true;

            // The format is cleared here, so any partial result from the failed parse is not kept.
            format = "";
            //Text that parses as a date but has no recognized date format
            DateTime placeholder;
            // DateTime.TryParse uses the current culture. Text it accepts still counts as a date,
            // even with no format.
            if(!DateTime.TryParse(text, out placeholder))
                return false;

            // Invariant month names are matched case-sensitively; a match picks a long-form
            // example format. Without one the method returns true with an empty format, and an
            // empty format is then applied or stored as a real value.
            foreach(var monthname in DateTimeFormatInfo.InvariantInfo.MonthNames) {
                if(text.Contains(monthname)) {
                    format = "June 3, 1990";
                    break;
                }
            }

            return true;
        }

        bool SelectionMatchesNumber(string text, out string format) {
            LangInfo langInfo = Lang.GetLangInfo(LanguageCode.enu);
            if(FormatUtil.TryParseNumberFormat(text, langInfo, out format))
                return true;

            format = "";
            return false;
        }

        #endregion

        /// <summary>
        /// Checks whether a saved decision tree may be reapplied to the current selection. Any
        /// selection end that falls in a field blocks it.
        /// </summary>
        public bool IsDecisionTreeRestorationAllowedForSelection(IFieldSpecification tree, out string errMsg) {
            errMsg = "";

            //can't restore over a choice while editing fields
            var startingField = _model.SelectionStartingField;
            var endingField = _model.SelectionEndingField;
            if(startingField != null || endingField != null) {
                // Both ends in the same field means the selection is wholly inside one field,
                // which is a different case from a partial selection.
                if(startingField == endingField) {
                    errMsg = "Cannot restore choices when inside a field.";
                    return false;
                }
                else {
                    errMsg = "The current selection is not valid. If the selection starts or ends in a field, the selection must start and end in the same field.";
                    return false;
                }
            }

            //if no choice was made by otherwise valid restoration, allowed - we're reopening lost choices.
            if(!tree.TopFieldType.HasChoice) {
                return true;
            }

            //return false if selection contains fields, and the field type we're using is not paired or the fields are not balanced
            List<Field> rangeFields = _model.GetSelectedFields();

            //if there are existing fields inside the selection, allow a restore neither to unbalanced fields nor to non-paired field types
            if(rangeFields.Count > 0) {
                TopFieldType choice = tree.TopFieldType.Choice;
                // Only paired kinds can wrap existing fields; any other choice is refused here.
                if(!IsFieldTypePaired(choice)) {
                    errMsg = "Cannot insert a non-paired field when existing fields are selected.";
                    return false;
                }

                EndIfField allowedStartingEndIf;
                if(!AreFieldsBalanced(rangeFields, out allowedStartingEndIf, out errMsg))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only ConditionalRegion and Repeat may wrap selected fields; any other kind returns false.
        /// </summary>
        bool IsFieldTypePaired(TopFieldType fieldType) {
            if(fieldType == TopFieldType.ConditionalRegion ||
                fieldType == TopFieldType.Repeat)
                return true;

            if(fieldType == TopFieldType.Merge)
                return false;

            return false;
        }

        /// <summary>
        /// True only when an unclosed begin list marker comes before the selection and an unmatched
        /// end list marker comes after it. On false, beginField is always null.
        /// </summary>
        bool SelectionInListMarkers(out BeginListPunctMarkerField beginField) {
            beginField = null;
            IList<Field> fieldsBeforeSel = _model.GetFieldsPrecedingSelection();

            //marker count corresponds to closing list markers of prior inner lists
            int punctCount = 0;

            bool selectedIn = false;
            bool selectedOut = false;

            //Iterate backwards
            foreach(Field curField in fieldsBeforeSel.Reverse()) {
                // End markers are matched by field type; both this check and the begin check also
                // test the class type.
                if(curField is MarkerField && curField.FieldType == FieldType.EndListPunctuation) {
                    punctCount++;
                }
                else if(curField is BeginListPunctMarkerField) {
                    if(punctCount == 0) {
                        selectedIn = true;
                        beginField = curField as BeginListPunctMarkerField;
                        break;
                    }
                    // This begin marker closes a nested list whose end marker was counted earlier
                    // in the backward scan.
                    punctCount--;
                }
            }

            if(selectedIn) {
                IList<Field> fieldsAfterSel = _model.GetFieldsFollowingSelection();

                //marker count corresponds to opening list markers of later inner lists
                punctCount = 0;

                //Iterate forwards
                foreach(Field curField in fieldsAfterSel) {
                    if(curField is BeginListPunctMarkerField) {
                        punctCount++;
                    }
                    else if(curField is MarkerField && curField.FieldType == FieldType.EndListPunctuation) {
                        // The first end marker not used up by a nested begin closes the list that
                        // contains the selection.
                        if(punctCount == 0) {
                            selectedOut = true;
                            break;
                        }
                        punctCount--;
                    }
                }
            }

            if(!selectedIn || !selectedOut)
                beginField = null;

            return selectedIn && selectedOut;
        }
        /// <summary>
        /// Case-insensitive, so "A" and "AN" also match. The entries are the only selected texts
        /// for which List stays available.
        /// </summary>
        private static readonly HashSet<string> _supportedPunctuations = new
            HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".", ",", ";", ":", "!", "?", "a", "an" };
    }
}
