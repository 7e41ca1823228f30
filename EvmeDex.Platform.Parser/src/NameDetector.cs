using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Encapsulates the state machine that detects component names.
    /// </summary>
    public class NameDetector
    {

        /// <summary>
        /// Provides a reference to the <see cref="IComponentCollection"/> instance being used to parse the template.
        /// </summary>
        private readonly IComponentCollection _collection;

        /// <summary>
        /// Provides a reference to the <see cref="IScanner"/> instance being used to parse the template.
        /// </summary>
        private readonly IScanner _scanner;

        /// <summary>
        /// Provides a reference to the <see cref="IScriptComponent"/> in which the parsing is being done.
        /// </summary>
        private readonly IScriptComponent _scriptComp;

        /// <summary>
        /// Provides a reference to the <see cref="IOptionSourceComponent"/> in which the parsing is being done.
        /// </summary>
        private readonly IOptionSourceComponent _optSrcComp;

        /// <summary>
        /// Provides the path of the answer collection origin that "points" at the option source component.
        /// </summary>
        private readonly Component[] _optSrcCompLocation;

        /// <summary>
        /// The current state.
        /// </summary>
        private LitState _lstate;

        /// <summary>
        /// Parse state for matching record fields and keeps track of the last encountered record variable.
        /// </summary>
        private FldState _state;

        /// <summary>
        /// The most recent record, detail or selection variable component encountered by the state machine.
        /// </summary>
        private Variable _prevRecordVar;

        /// <summary>
        /// The stack used to "remember" the end token of nested parts of the NIL syntax.
        /// </summary>
        private Stack<Token> _stack = new Stack<Token>();

        /// <summary>
        /// The current end token (including for parts of the NIL syntax).
        /// </summary>
        private Token _endToken = Token.endOfSrcTkn;

        /// <summary>
        /// Parse state for <see cref="NameDetector"/>
        /// </summary>
        private enum FldState
        {
            /// <summary>
            /// Start means no field context. Ident means a record-like variable was just named. Dot
            /// means a dot followed that variable, so the next identifier is a field.
            /// </summary>
            Start,
            Ident,
            Dot
        }

        /// <summary>
        /// Literal state for <see cref="NameDetector"/>
        /// </summary>
        private enum LitState
        {
            /// <summary>
            /// None means outside any angle-bracket literal. Start means expecting the literal's
            /// name, Ident means the name was seen, and Expr means inside an expression within a
            /// literal.
            /// </summary>
            None,
            Start,
            Ident,
            Expr
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameDetector"/> class.
        /// </summary>
        /// <param name="collection">An <see cref="IComponentCollection"/> instance to use for the parse.</param>
        /// <param name="scanner">An <see cref="IScanner"/> to provide tokens to the parser.</param>
        /// <param name="scriptComp">An optional <see cref="IScriptComponent"/> for the template being parsed.</param>
        /// <param name="optSrcComp">An optional <see cref="IOptionSourceComponent"/> for the template being parsed.</param>
        /// <param name="optSrcCompLocation">An optional path of the answer collection origin that points at the option source component.</param>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="collection"/> or <paramref name="scanner"/> parameters is <c>null</c>.</exception>
        public NameDetector(IComponentCollection collection, IScanner scanner, IScriptComponent scriptComp, IOptionSourceComponent optSrcComp = null, Component[] optSrcCompLocation = null)
        {
            // The collection and scanner are required. The script component, option source and its
            // location are optional, and when they are null the matching lookups are skipped.
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
            _scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
            _scriptComp = scriptComp;
            _optSrcComp = optSrcComp;
            _optSrcCompLocation = optSrcCompLocation;
        }

        /// <summary>
        /// Advances the name detector by consuming tokens.
        /// </summary>
        /// <param name="token">The token to consume.</param>
        /// <param name="nameKind">When leaving via <c>true</c>, the kind of name the name detector detected.</param>
        /// <param name="nameExists">When leaving via <c>true</c>, whether the name exists in the template.</param>
        /// <returns>Returns <c>true</c> if the name detector has finished whatever detection that just concluded. If it returns <c>false</c>, the <paramref name="nameKind"/> and <paramref name="nameExists"/> parameters have no meaningful values and the parser should keep feeding the name detector tokens.</returns>
        public bool TryDetectName(Token token, out NameKind nameKind, out bool nameExists)
        {
            // The shorter overloads forward to the full overload and discard the outputs they do
            // not expose. Detection state advances the same way whichever overload is used.
            string dummy1;
            IRecordComponent dummy2;
            Component[] dummy3;
            int dummy4;
            bool dummy5;
            return TryDetectName(token, out nameKind, out nameExists, out dummy1, out dummy2, out dummy3, out dummy4, out dummy5);
        }

        /// <summary>
        /// Advances the name detector by consuming tokens.
        /// </summary>
        /// <param name="token">The token to consume.</param>
        /// <param name="nameKind">When leaving via <c>true</c>, the kind of name the name detector detected.</param>
        /// <param name="nameExists">When leaving via <c>true</c>, whether the name exists in the template.</param>
        /// <param name="extraName">When leaving via <c>true</c>, the canonical name when different from <c>_scanner.GetTokenText()</c>. Otherwise <c>_scanner.GetTokenText()</c>.</param>
        /// <returns>Returns <c>true</c> if the name detector has finished whatever detection that just concluded. If it returns <c>false</c>, the <paramref name="nameKind"/> and <paramref name="nameExists"/> parameters have no meaningful values and the parser should keep feeding the name detector tokens.</returns>
        public bool TryDetectName(Token token, out NameKind nameKind, out bool nameExists, out string extraName)
        {
            IRecordComponent dummy1;
            Component[] dummy2;
            int dummy3;
            bool dummy4;
            return TryDetectName(token, out nameKind, out nameExists, out extraName, out dummy1, out dummy2, out dummy3, out dummy4);
        }

        /// <summary>
        /// Advances the name detector by consuming tokens.
        /// </summary>
        /// <param name="token">The token to consume.</param>
        /// <param name="nameKind">When leaving via <c>true</c>, the kind of name the name detector detected.</param>
        /// <param name="nameExists">When leaving via <c>true</c>, whether the name exists in the template.</param>
        /// <param name="extraName">When leaving via <c>true</c>, the canonical name when different from <c>_scanner.GetTokenText()</c>. Otherwise <c>_scanner.GetTokenText()</c>.</param>
        /// <param name="recordComp">When leaving via <c>true</c>, the option source for the field name, or <c>null</c>.</param>
        /// <param name="recordCompLocation">When leaving via <c>true</c>, the path of the answer collection origin that "points" at the containing option source component, or <c>null</c></param>
        /// <param name="index">When leaving via <c>true</c>, the index of the record or default rule field, or <c>0</c> to represent something else.</param>
        /// <returns>Returns <c>true</c> if the name detector has finished whatever detection that just concluded. If it returns <c>false</c>, the <paramref name="nameKind"/> and <paramref name="nameExists"/> parameters have no meaningful values and the parser should keep feeding the name detector tokens.</returns>
        public bool TryDetectName(Token token, out NameKind nameKind, out bool nameExists, out string extraName, out IRecordComponent recordComp, out Component[] recordCompLocation, out int index)
        {
            bool dummy1;
            return TryDetectName(token, out nameKind, out nameExists, out extraName, out recordComp, out recordCompLocation, out index, out dummy1);
        }

        /// <summary>
        /// Advances the name detector by consuming tokens.
        /// </summary>
        /// <param name="token">The token to consume.</param>
        /// <param name="nameKind">When leaving via <c>true</c>, the kind of name the name detector detected.</param>
        /// <param name="nameExists">When leaving via <c>true</c>, whether the name exists in the template.</param>
        /// <param name="extraName">When leaving via <c>true</c>, the canonical name when different from <c>_scanner.GetTokenText()</c>. Otherwise <c>_scanner.GetTokenText()</c>.</param>
        /// <param name="recordComp">When leaving via <c>true</c>, the option source for the field name, or <c>null</c>.</param>
        /// <param name="recordCompLocation">When leaving via <c>true</c>, the path of the answer collection origin that "points" at the containing option source component, or <c>null</c></param>
        /// <param name="index">When leaving via <c>true</c>, the index of the field.</param>
        /// <param name="isSelVar">When leaving via <c>true</c>, a flag indicating whether the field is that of a <see cref="SelectionVariable"/>.</param>
        /// <returns>Returns <c>true</c> if the name detector has finished whatever detection that just concluded. If it returns <c>false</c>, the <paramref name="nameKind"/> and <paramref name="nameExists"/> parameters have no meaningful values and the parser should keep feeding the name detector tokens.</returns>
        public bool TryDetectName(Token token, out NameKind nameKind, out bool nameExists, out string extraName, out IRecordComponent recordComp, out Component[] recordCompLocation, out int index, out bool isSelVar)
        {
            string name;
            var concluded = false;

            // Every out value gets a default so that callers see defined values even when the
            // method returns false. Those values carry no meaning in that case.
            nameKind = NameKind.Component;
            nameExists = false;
            extraName = null;
            recordComp = null;
            recordCompLocation = null;
            index = 0;
            isSelVar = false;

            switch (token)
            {
                case Token.textTkn:
                case Token.identTkn:
                    // While inside an angle-bracket literal, identifiers and string literals are
                    // handled by the literal states, not by name lookup. Only the first one after
                    // Start concludes, and it is reported as Unknown with nameExists true.
                    if (_lstate != LitState.None && _lstate != LitState.Expr)
                    {
                        switch (_lstate)
                        {
                            case LitState.Start:
                                nameKind = NameKind.RecordField;
                                nameExists = true;
                                concluded = true;
                                // Moving to Ident means further identifiers in the same literal
                                // conclude nothing.
                                _lstate = LitState.Ident;
                                break;
                        }
                    }
                    else if (_state == FldState.Start || _state == FldState.Ident)
                    {
                        // Reset before the lookup so that only a record, detail or selection
                        // variable moves the state to Ident. Any other name cannot be followed by
                        // a field reference.
                        _state = FldState.Start;
                        name = _scanner.GetTokenText();
                        bool isLocal;
                        int localIndex;
                        // Script locals and temporaries take precedence over option-source locals
                        // and template components that have the same name.
                        if (_scriptComp != null && _scriptComp.IsLocalName(name, out isLocal, out localIndex))
                        {
                            nameKind = isLocal ? NameKind.LocalVariable : NameKind.Parameter;
                            nameExists = true;
                            concluded = true;
                        }
                        else if (_optSrcComp != null && _optSrcComp.IsLocalName(name, out localIndex))
                        {
                            // A Dialog option source reports its names as ordinary answers. Any
                            // other option source reports them as owner answers.
                            nameKind = _optSrcComp is Dialog ? NameKind.Component : NameKind.TableColumn;
                            recordComp = _optSrcComp as IRecordComponent;
                            recordCompLocation = _optSrcCompLocation;
                            index = localIndex;
                            nameExists = true;
                            concluded = true;
                        }
                        else
                        {
                            // A name that is not local to the script or the option source is
                            // looked up among referenceable template components.
                            var comp = _collection.FindComponent(name, CompMask.M_ALL_COMPONENTS);
                            if (comp != null)
                            {
                                nameKind = NameKind.Component;
                                nameExists = true;
                                concluded = true;
                                // Only these component types can have fields, so only they arm the
                                // Dot transition. A later DOT then makes the following identifier
                                // a field lookup on this variable.
                                if (comp.CompType == CompType.singleSelectVarType ||
                                    comp.CompType == CompType.multiSelectVarType ||
                                    comp.CompType == CompType.recordVarType ||
                                    comp.CompType == CompType.fixedTableType)
                                {
                                    _prevRecordVar = (Variable)comp;
                                    _state = FldState.Ident;
                                }
                            }
                            else
                            {
                                /*
                                 * The reference is to an unresolvable name, so we're done.
                                 * We know it's an answer but in actuality nothing was found.
                                 */
                                nameKind = NameKind.Component;
                                nameExists = false;
                                concluded = true;
                            }
                        }
                    }
                    else if (_state == FldState.Dot)
                    {
                        // Dot is only entered from Ident, and Ident is only set after
                        // _prevRecordVar has been assigned, so a record or selection variable is
                        // always available here.
                        if (IsRecordFieldName(_collection, _prevRecordVar, _scanner.GetTokenText(), out nameKind, out extraName, out recordComp, out recordCompLocation, out index, out isSelVar))
                        {
                            nameExists = true;
                            concluded = true;
                        }
                        else
                        {
                            nameExists = false;
                            concluded = true;
                        }
                        _state = FldState.Start;
                    }
                    else
                    {
                        _state = FldState.Start;
                    }
                    break;

                case Token.periodTkn:
                    if (_state == FldState.Ident)
                    {
                        _state = FldState.Dot;
                    }
                    else
                    {
                        _state = FldState.Start;
                    }
                    break;

                case Token.lessThanTkn:
                    // The current end token is saved so the matching closing token can restore it.
                    // Nesting depth is limited only by the stack.
                    Push();
                    _endToken = Token.greaterThanTkn;
                    // Opening an angle bracket always starts a literal, whatever the previous
                    // literal state.
                    _lstate = LitState.Start;
                    _state = FldState.Start;
                    break;

                case Token.greaterThanTkn:
                    // A closing token that does not match the innermost expected end token leaves
                    // the stack untouched. It only resets field matching.
                    if (_endToken == Token.greaterThanTkn)
                    {
                        Pop();
                        // After restoring the enclosing end token, a surrounding RANGLE means we
                        // are back inside an outer angle-bracket literal's expression. Any other
                        // end token means we have left literal handling.
                        _lstate = (_endToken == Token.greaterThanTkn) ? LitState.Expr : LitState.None;
                    }
                    _state = FldState.Start;
                    break;

                case Token.leftParenTkn:
                    Push();
                    _endToken = Token.rightParenTkn;
                    // Parentheses and braces only change the literal state when already inside a
                    // literal. Outside one, _lstate stays None, so names inside are still looked
                    // up normally.
                    if (_lstate != LitState.None)
                    {
                        _lstate = LitState.Expr;
                    }
                    _state = FldState.Start;
                    break;

                case Token.rightParenTkn:
                    if (_endToken == Token.rightParenTkn)
                    {
                        Pop();
                        _lstate = (_endToken == Token.greaterThanTkn) ? LitState.Expr : LitState.None;
                    }
                    _state = FldState.Start;
                    break;

                case Token.leftBraceTkn:
                    Push();
                    _endToken = Token.rightBraceTkn;
                    if (_lstate != LitState.None)
                    {
                        _lstate = LitState.Expr;
                    }
                    _state = FldState.Start;
                    break;

                case Token.rightBraceTkn:
                    if (_endToken == Token.rightBraceTkn)
                    {
                        Pop();
                        _lstate = (_endToken == Token.greaterThanTkn) ? LitState.Expr : LitState.None;
                    }
                    _state = FldState.Start;
                    break;

                default:
                    // Tokens in this range can follow a record or selection variable directly and
                    // are treated as a field reference. Outside that context they only reset field
                    // matching.
                    if (Token.punctBeginDotCmdTkn <= token && token <= Token.mergeParagraphReverseDotCmdTkn)
                    {
                        if (_state == FldState.Ident)
                        {
                            // Only reached right after a record or selection variable name. The
                            // field name is taken from the source text, skipping the token's first
                            // character. For example, a token of length 6 starting at offset 10
                            // yields the 5 characters at offsets 11 to 15.
                            if (IsRecordFieldName(_collection, _prevRecordVar, _scanner.GetSourceText().Substring(_scanner.GetTokenStart() + 1, _scanner.GetTokenText().Length - 1), out nameKind, out extraName, out recordComp, out recordCompLocation, out index, out isSelVar))
                            {
                                nameExists = true;
                                concluded = true;
                            }
                            else
                            {
                                nameExists = false;
                                concluded = true;
                            }
                            token = Token.identTkn;
                        }
                        _state = FldState.Start;
                    }
                    else
                    {
                        _state = FldState.Start;
                    }
                    break;
            }

            return concluded;
        }

        /// <summary>
        /// Method that handles the details of pushing saved state when handling parts of the NIL syntax.
        /// </summary>
        private void Push()
        {
            _stack.Push(_endToken);
        }

        /// <summary>
        /// Method that handles the details of popping saved state when handling parts of the NIL syntax.
        /// </summary>
        private void Pop()
        {
            // An unbalanced closing token on an empty stack falls back to EOF instead of throwing.
            // This leaves the detector outside any nested part.
            _endToken = _stack.Count > 0 ? _stack.Pop() : Token.endOfSrcTkn;
        }

        /// <summary>
        /// Determines whether the specified variable and the specified name form a record field reference.
        /// </summary>
        /// <param name="collection">The <see cref="IComponentCollection"/> being used to do the parse.</param>
        /// <param name="variable">The <see cref="Variable"/> that may or may not be a record or default rule record field.</param>
        /// <param name="name">The name that may or may not be a record or default rule record field name.</param>
        /// <param name="nameKind">When returning <c>true</c>, the kind of name.</param>
        /// <param name="extraName">When returning <c>true</c> and the resolved containing option source of a record or detail variable differs from its name, the other name.</param>
        /// <param name="recordCompLocation">When returning <c>true</c>, the path of the answer collection origin that "points" at the containing option source component, or <c>null</c></param>
        /// <param name="index">When returning <c>true</c>, the field index.</param>
        /// <param name="recordComp">When returning <c>true</c>, the record or default rule.</param>
        /// <param name="isSelVar">When returning <c>true</c>, a flag indicating whether the field is that of a <see cref="SelectionVariable"/>.</param>
        /// <returns>Returns <c>true</c> if the variable and name form a record reference; otherwise <c>false</c>.</returns>
        private static bool IsRecordFieldName(IComponentCollection collection, Variable variable, string name, out NameKind nameKind, out string extraName, out IRecordComponent recordComp, out Component[] recordCompLocation, out int index, out bool isSelVar)
        {
            extraName = null;
            recordComp = null;
            recordCompLocation = null;
            index = 0;
            isSelVar = false;

            if (variable.CompType == CompType.recordVarType || variable.CompType == CompType.fixedTableType)
            {
                // Fields of a Record are reported as Unknown, and fields of a Detail as owner
                // answers. The result comes solely from the record's own local-name lookup.
                nameKind = variable.CompType == CompType.recordVarType ? NameKind.RecordField : NameKind.TableColumn;
                recordComp = (IRecordComponent)variable;
                return recordComp.IsLocalName(name, out index);
            }
            else if (variable.CompType == CompType.singleSelectVarType || variable.CompType == CompType.multiSelectVarType)
            {
                var selVar = (SelectionVariable)variable;
                if (!String.IsNullOrEmpty(selVar.OptionSource))
                {
                    // An option source defined as a child of the selection variable is preferred
                    // over one found in the collection by the same name.
                    var optSrcComp = selVar.FindChildComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;

                    // if null, the option source is not a child component of the variable; find it in the collection
                    if (optSrcComp == null)
                    {
                        optSrcComp = collection.FindComponent(selVar.OptionSource, CompMask.M_ALL_OPTION_SOURCES) as IOptionSourceComponent;
                        // extraName is only set when the option source comes from the collection.
                        // It is null if nothing was found there.
                        extraName = optSrcComp?.Name;
                    }
                    // otherwise, set the path of the answer collection origin that "points" at the containing option source component
                    else
                    {
                        // A location is only produced for a child option source. One found in the
                        // collection leaves recordCompLocation null.
                        recordCompLocation = Component.CombineLocation(selVar, null, (Component)optSrcComp);
                    }
                    // if found, determine the name kind
                    if (optSrcComp != null)
                    {
                        nameKind = optSrcComp is Dialog ? NameKind.Component : NameKind.TableColumn;
                        recordComp = optSrcComp as IRecordComponent;
                        isSelVar = true;
                        // isSelVar is set to true before the name test, so it is true even when
                        // the field name is not found.
                        return optSrcComp.IsLocalName(name, out index);
                    }
                }
            }

            // if the variable wasn't a record or selection variable, or the selection var references a missing option source,
            // return false with an unknown kind of name
            nameKind = NameKind.RecordField;
            return false;
        }
    }

}
