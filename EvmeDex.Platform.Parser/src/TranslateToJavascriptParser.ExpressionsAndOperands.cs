/*
 * Translates the expression layer of the script grammar into JavaScript and type-checks it as it
 * goes. The levels nest in this order: comparison, plus/minus, multiply/divide, unary
 * prefix/postfix, then operands. Each level parses its operands through the level below and writes
 * JavaScript into the shared _invStrm. Infix operators become calls of the form $.<type
 * code>.<op>(left,right): after the left operand's code is already written, a prefix is inserted
 * at a remembered stream position. The parsing methods return a Value giving the static type of
 * what they parsed (mostly Value.DummyValue placeholders), or null once an error ends that branch;
 * the record-literal hooks must run in begin, per-field, end order so their block indentation
 * balances.
 */
using System.Collections.Immutable;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	//***************************************************************************
	// TranslateToJavascriptParser class
	//***************************************************************************

	public partial class TranslateToJavascriptParser : TranslationParser
	{
		//==========================================================================
		protected override Value ComparisonExpression(ValType expectedValType)
		{
			// Remember where the left operand's code begins, so that once a comparison operator
			// turns up, the call prefix can be inserted in front of code already written.
			int remark = _invStrm.GetPos();
			Value leftValue = TermExpression(expectedValType);

			if (leftValue == null)
				return null;
			// Any token other than these nine operators means there is no comparison, so the term
			// is returned unchanged and nothing is added to the stream.
			if (_token != Token.equalTkn && _token != Token.notEqualTkn && _token != Token.lessThanTkn &&
				 _token != Token.lessThanEquTkn && _token != Token.greaterThanTkn && _token != Token.greaterThanEquTkn &&
				 _token != Token.containsTkn && _token != Token.startsWithTkn && _token != Token.endsWithTkn)
				return leftValue;

			Token op = _token;
			ScriptRange range = GetTokenRange();
			GetNextToken(true);

			// The inserts build text in front of the left operand, while Append adds text after
			// it. So a=b ends up as $.<code>.Eq(a,b), and <code> is filled in at remark1 only
			// after the right operand is known.
			_invStrm.Insert(remark, "$.");

			int remark1 = _invStrm.GetPos();
			_invStrm.Insert(".");

			// A left operand of type None (for example the unanswered keyword, which emits null)
			// always gets the Nl method, whatever the operator is.
			if (leftValue.Type() == ValType.None)
				_invStrm.Insert("Nl");
			else if (op == Token.equalTkn)
				_invStrm.Insert("Eq");
			else if (op == Token.notEqualTkn)
				_invStrm.Insert("Ne");
			else if (op == Token.lessThanTkn)
				_invStrm.Insert("Lt");
			else if (op == Token.lessThanEquTkn)
				_invStrm.Insert("LtE");
			else if (op == Token.greaterThanTkn)
				_invStrm.Insert("Gt");
			else if (op == Token.greaterThanEquTkn)
				_invStrm.Insert("GtE");
			else if (op == Token.containsTkn && (Value.IsListType(leftValue.Type()) || leftValue.Type() == ValType.Text))
				_invStrm.Insert("Con");
			else if (op == Token.startsWithTkn && leftValue.Type() == ValType.Text)
				_invStrm.Insert("Sw");
			else if (op == Token.endsWithTkn)
			{
				if (leftValue.Type() == ValType.Text)
					_invStrm.Insert("Ew");
			}

			_invStrm.Insert("(");
			_invStrm.Append(",");

			// The right side is parsed with the left side's type as its expected type.
			Value rightValue = TermExpression(leftValue.Type());

			// The type code normally follows the left side. The exception is Text compared for
			// equality or inequality with a MultipleChoice right side, which takes the
			// MultipleChoice code; this is why the code insertion is put off until here.
			var param2Type = leftValue.Type();
			if (param2Type == ValType.Text && rightValue != null && rightValue.Type() == ValType.MultipleChoice)
			{
				if (op == Token.equalTkn || op == Token.notEqualTkn)
					param2Type = ValType.MultipleChoice;
			}

			_invStrm.Insert(remark1, HDToJSValueCode(param2Type));

			// When the right operand fails, the closing parenthesis is never written and null
			// travels upward.
			if (rightValue == null)
				return null;

			_invStrm.Append(")");

			// Undefined on either side is always reported as an error and yields null.
			if (leftValue.Type() == ValType.Undefined || rightValue.Type() == ValType.Undefined)
			{
				BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
				leftValue = null;
			}
			else if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
			{
				// This allows expressions that statically evaluate to null to
				// be legal.  The run-time value will typically be false.
				if (leftValue.Type() != ValType.None)
					leftValue = Value.DummyValue(ValType.None);
			}
			else
			{
				// Type table for the remaining pairs. BinaryOpError reports a mismatch, but
				// whether a TrueFalse placeholder or null comes back is decided afterwards by
				// ContParsing.
				switch (op)
				{
					case Token.equalTkn:
					case Token.notEqualTkn:
						switch (leftValue.Type())
						{
							case ValType.Text:
							case ValType.MultipleChoice:
								// Text and MultipleChoice can be compared with each other in
								// either order.
								if (rightValue.Type() != ValType.Text && rightValue.Type() != ValType.MultipleChoice)
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							case ValType.Number:
							case ValType.Date:
							case ValType.TrueFalse:
								if (leftValue.Type() != rightValue.Type())
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							case ValType.Record:
								if (rightValue.Type() != ValType.Record)
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								else
								{
									string error;
									// Equality between two records is checked further by
									// CanCompareRecordValues, and its message is reported through
									// SetError at the operator's range.
									if (!CanCompareRecordValues((RecordValue) leftValue, (RecordValue) rightValue, out error))
										SetError(error, range);
								}
								break;
							case ValType.TextList:
							case ValType.NumberList:
							case ValType.DateList:
							case ValType.TrueFalseList:
								if (leftValue.Type() != rightValue.Type() && rightValue.Type() != ValType.None)
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							case ValType.RecordList:
								if (rightValue.Type() != ValType.RecordList && rightValue.Type() != ValType.None)
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								else
								{
									string error;
									if (rightValue.Type() == ValType.RecordList &&
									    !CanCompareRecordListValues((RecordListValue) leftValue, (RecordListValue) rightValue, out error))
									{
										SetError(error, range);
									}
								}
								break;
							case ValType.None:
								if (!Value.IsListType(rightValue.Type()))
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							default:
								BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
						}
						break;
					case Token.lessThanTkn:
					case Token.lessThanEquTkn:
					case Token.greaterThanTkn:
					case Token.greaterThanEquTkn:
						switch (leftValue.Type())
						{
							case ValType.Text:
							case ValType.Number:
							case ValType.Date:
								if (leftValue.Type() != rightValue.Type())
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							default:
								BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
						}
						break;

					case Token.containsTkn:
						switch (leftValue.Type())
						{
							case ValType.Text:
								if (rightValue.Type() != ValType.Text)
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							case ValType.TextList:
							case ValType.NumberList:
							case ValType.DateList:
							case ValType.TrueFalseList:
							case ValType.RecordList:
								// contains on a list needs a right side of the list's item type,
								// as given by Value.GetListItemType; contains on Text needs Text.
								if (rightValue.Type() != Value.GetListItemType(leftValue.Type()))
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
							default:
								BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
								break;
						}
						break;

					case Token.startsWithTkn:
					case Token.endsWithTkn:
						if (leftValue.Type() == ValType.Text)
						{
							if (rightValue.Type() != ValType.Text)
								BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
						}
						else
							BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
						break;
				}

				// we always evaluate the whole factor here,
				// so a cascade of e.g. Not in relational expression
				// doesn't happen
				if (ContParsing())
					leftValue = Value.DummyValue(ValType.TrueFalse);
				else
					leftValue = null;
			}
			rightValue = null;
			return leftValue;
		}


		//==========================================================================
		protected override Value TermExpression(ValType expectedValType)
		{
			// remark marks the start of the whole term, not of the latest factor, so each turn of
			// the loop wraps everything parsed so far. For example, a+b-c becomes
			// $.X.Mns($.X.Pls(a,b),c), which makes the operators left-associative.
			int remark = _invStrm.GetPos();
			Value leftValue = FactorExpression(expectedValType);

			while (true)
			{
				if (leftValue == null || (_token != Token.plusTkn && _token != Token.minusTkn))
					break;

				Token op = _token;
				ScriptRange range = GetTokenRange();

				GetNextToken(true);

				_invStrm.Insert(remark, "$.");

				// Unlike comparisons, the type code here is taken from the left side straight
				// away.
				_invStrm.Insert(HDToJSValueCode(leftValue.Type()));

				_invStrm.Insert(".");

				if (leftValue.Type() == ValType.None)
					_invStrm.Insert("Nl");
				else if (op == Token.plusTkn)
					_invStrm.Insert("Pls");
				else if (op == Token.minusTkn)
					_invStrm.Insert("Mns");

				_invStrm.Insert("(");
				_invStrm.Append(",");

				// A Date left side expects a duration (DMY, as produced by the days, months and
				// years postfixes) on the right, so date + 3 days type-checks; every other type
				// expects its own type.
				Value rightValue = FactorExpression(leftValue.Type() == ValType.Date ? ValType.DMY : leftValue.Type());
				if (rightValue == null)
					return null;

				_invStrm.Append(")");

				if (leftValue.Type() == ValType.Undefined || rightValue.Type() == ValType.Undefined)
				{
					BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
					leftValue = null;
				}
				else if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
				{
					// This allows expressions that statically evaluate to null to
					// be legal.
					if (leftValue.Type() != ValType.None)
						leftValue = Value.DummyValue(ValType.None);
				}
				else
				{
					// returnType stays None whenever the pair is rejected, and that turns the
					// result into null below.
					var returnType = ValType.None;
					switch (op)
					{
						case Token.plusTkn:
							switch (leftValue.Type())
							{
								case ValType.Text:
								case ValType.Number:
								{
									if (leftValue.Type() != rightValue.Type())
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
										returnType = leftValue.Type();
									break;
								}
								case ValType.Date:
								{
									if (rightValue.Type() != ValType.DMY)
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
										returnType = ValType.Date;
									break;
								}
								case ValType.TextList:
								case ValType.NumberList:
								case ValType.DateList:
								case ValType.TrueFalseList:
								{
									if (leftValue.Type() != rightValue.Type() && rightValue.Type() != ValType.None)
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
										returnType = leftValue.Type();
									break;
								}
								case ValType.RecordList:
								{
									if (rightValue.Type() != ValType.RecordList && rightValue.Type() != ValType.None)
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
									{
										string error;
										// Record lists are joined only if
										// CanConcatRecordListValues allows it. The result then
										// comes from Plus rather than from a DummyValue
										// placeholder.
										if (rightValue.Type() == ValType.RecordList &&
											 !CanConcatRecordListValues((RecordListValue) leftValue, (RecordListValue) rightValue, out error))
										{
											SetError(error, range);
										}
										else
										{
											leftValue = leftValue.Plus(rightValue);
											returnType = ValType.RecordList;
										}
									}
									break;
								}
								case ValType.None:
								{
									if (!Value.IsListType(rightValue.Type()))
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else if (rightValue.Type() == ValType.None)
										returnType = ValType.None;
									else
									{
										leftValue = leftValue.Plus(rightValue);
										returnType = rightValue.Type();
									}
									break;
								}
								default:
								{
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									break;
								}
							}
							break;

						// Minus is defined only for Number - Number and Date - duration, and both
						// keep the left side's type.
						case Token.minusTkn:
							switch (leftValue.Type())
							{
								case ValType.Number:
									if (rightValue.Type() != ValType.Number)
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
										returnType = ValType.Number;
									break;
								case ValType.Date:
									if (rightValue.Type() != ValType.DMY)
										BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									else
										returnType = ValType.Date;
									break;
								default:
									BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
									break;
							}
							break;
					}

					// A halted parse or a rejected pair gives null. Otherwise a placeholder of the
					// result type replaces the left value only when the types differ; Date plus
					// DMY, for instance, stays Date and keeps leftValue.
					if (!ContParsing() || returnType == ValType.None)
						leftValue = null;
					else if (leftValue.Type() != returnType)
						leftValue = Value.DummyValue(returnType);
				}
				rightValue = null;
			}

			return leftValue;
		}

		//==========================================================================
		protected override Value FactorExpression(ValType expectedValType)
		{
			// Same wrapping scheme as TermExpression: a*b/c becomes $.X.Div($.X.Mul(a,b),c).
			int remark = _invStrm.GetPos();
			Value leftValue = UnaryExpression(expectedValType);

			while (true)
			{
				if (leftValue == null || (_token != Token.multiplyTkn && _token != Token.divideTkn))
					break;

				Token op = _token;
				ScriptRange range = GetTokenRange();
				GetNextToken(true);

				_invStrm.Insert(remark, "$.");

				_invStrm.Insert(HDToJSValueCode(leftValue.Type()));

				_invStrm.Insert(".");

				if (leftValue.Type() == ValType.None)
					_invStrm.Insert("Nl");
				else if (op == Token.multiplyTkn)
					_invStrm.Insert("Mul");
				else if (op == Token.divideTkn)
					_invStrm.Insert("Div");

				_invStrm.Insert("(");
				_invStrm.Append(",");

				Value rightValue = UnaryExpression(leftValue.Type());
				if (rightValue == null)
					return null;

				_invStrm.Append(")");

				if (leftValue.Type() == ValType.Undefined || rightValue.Type() == ValType.Undefined)
				{
					BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
					leftValue = null;
				}
				else if (leftValue.Type() == ValType.None || rightValue.Type() == ValType.None)
				{
					// This allows expressions that statically evaluate to null to
					// be legal.
					if (leftValue.Type() != ValType.None)
						leftValue = Value.DummyValue(ValType.None);
				}
				else
				{
					// Multiply and divide accept only Number on both sides; any other pair is an
					// error and yields null, which ends the loop.
					if (leftValue.Type() != ValType.Number ||
					    rightValue.Type() != ValType.Number)
					{
						BinaryOpError(leftValue.Type(), op, rightValue.Type(), range);
						leftValue = null;
					}
				}

				rightValue = null;
			}

			return leftValue;
		}

		//==========================================================================
		protected override Value UnaryExpression(ValType expectedValType)
		{
			Value result;
			int remark = _invStrm.GetPos();

			// A sign or not sends parsing to PrefixExpression; anything else is an operand parsed
			// against the expected type.
			if (_token == Token.minusTkn ||  _token == Token.plusTkn ||  _token == Token.plusTkn || _token == Token.notTkn)
				result = PrefixExpression();
			else
				result = Operand(expectedValType);
			if (result == null)
				return null;

			// Postfix keywords apply to the whole result, whether prefixed or plain.
			if (_token == Token.percentTkn || _token == Token.daysTkn || _token == Token.monthsTkn || _token == Token.yearsTkn)
			{
				Token op = _token;
				result = PostfixExpression(result);
				if (result != null)
				{
					// For duration keywords, PostfixExpression has already appended the unit
					// argument, so wrapping from remark turns 3 days into new $.Ts(3,"D"). Percent
					// needs no wrapper, because it only appends a division.
					if (op == Token.daysTkn || op == Token.monthsTkn || op == Token.yearsTkn)
					{
						_invStrm.Insert(remark, "new $.Ts(");
						_invStrm.Append(")");
					}
				}
			}
			return result;
		}

		//==========================================================================
		protected override Value PrefixExpression()
		{
			Token op = _token;
			ScriptRange range = GetTokenRange();
			GetNextToken(true);

			// Minus becomes a Neg call and not becomes a Not call. A leading plus writes nothing
			// and only parses a Number operand.
			if (op == Token.minusTkn)
				_invStrm.Append("$.",HDToJSValueCode(ValType.Number),".Neg(");
			else if (op == Token.notTkn)
				_invStrm.Append("$.",HDToJSValueCode(ValType.TrueFalse),".Not(");

			// The prefix applies to a single Operand, parsed against TrueFalse for not and against
			// Number for the signs.
			Value result = Operand(op == Token.notTkn ? ValType.TrueFalse : ValType.Number);
			if (result == null)
				return null;

			if (op == Token.notTkn || op == Token.minusTkn)
				_invStrm.Append(")");

			// A None operand passes either check; otherwise not needs TrueFalse and the signs need
			// Number.
			if (result.Type() != ValType.None)
			{
				if (op == Token.notTkn)
				{
					if (result.Type() != ValType.TrueFalse)
					{
						UnaryOpError(op, result.Type(), range);
						result = null;
					}
				}
				else if (result.Type() != ValType.Number)
				{
					UnaryOpError(op, result.Type(), range);
					result = null;
				}
			}
			return result;
		}

		//==========================================================================
		protected override Value PostfixExpression(Value result)
		{
			// Percent appends a division, so 50% is emitted as 50/100.0 and keeps the Number type.
			if (_token == Token.percentTkn)
			{
				if (result.Type() == ValType.Number || result.Type() == ValType.None)
				{
					_invStrm.Append("/100.0");
					GetNextToken(true);
				}
				else
				{
					SetError(Resources.OPER_PRECEDED_BY, GetTokenRange(), GetTokenText(), Value.ValueName(ValType.Number));
					result = null;
				}
			}
			else if (_token == Token.daysTkn || _token == Token.monthsTkn || _token == Token.yearsTkn)
			{
				if (result.Type() == ValType.Number || result.Type() == ValType.None)
				{
					// The unit letter becomes the second argument of the $.Ts wrapper that
					// UnaryExpression adds around the operand.
					if (_token == Token.daysTkn)
						_invStrm.Append(",\"D\"");
					else if (_token == Token.monthsTkn)
						_invStrm.Append(",\"M\"");
					else
						_invStrm.Append(",\"Y\"");
					GetNextToken(true);
					// A Number becomes a DMY duration placeholder. None stays None, so the paths
					// above that tolerate null still apply.
					if (result.Type() != ValType.None)
						result = Value.DummyValue(ValType.DMY);
				}
				else
				{
					// On this error the keyword token is not consumed.
					SetError(Resources.KEYWORD_PRECEDED_BY, GetTokenRange(), GetTokenText());
					result = null;
				}
			}
			return result;
		}
		
		//==========================================================================
		protected override Value TextLitOperand()
		{
			string s = GetTokenText();

			// Text without the » character is emitted as one quoted literal with its control
			// characters escaped.
			if (s.IndexOf('»') < 0)
				_invStrm.Append("\"", EscapeControlCharacters(s), "\"");
			else
			{
				// Otherwise the text is built at run time inside a function that is called at
				// once. ParseLiteralText writes its code between the declaration of the sb array
				// and the join, and .call(this) keeps the caller's this inside the function.
				_invStrm.Append("(function()", NEWL());
				_invStrm.Append(BeginBlock("{"));
				_invStrm.Append("var sb=[];", NEWL(), NEWL());
				ParseLiteralText(s);
				_invStrm.Append("return sb.join(\"\");", NEWL());
				_invStrm.Append(EndBlock("}"));
				_invStrm.Append(").call(this)");
			}

			GetNextToken(true);
			return Value.DummyValue(ValType.Text);
		}

		//==========================================================================
		protected override Value DecimalLitOperand()
		{
			string tokenText = GetTokenText();

			// The script gets the token text itself after escaping, while the returned NumberValue
			// holds the parsed number, or 0.0 if the text cannot be parsed.
			_invStrm.Append(Util.EscapeIllegalChars(tokenText, "<BR>", "<BR>", "\\'", true, "\\\""));

			var val = new NumberValue(Util.StrToDouble(GetTokenText(), 0.0));
			GetNextToken(true);
			return val;
		}
		
		//==========================================================================
		protected override Value IntegerLitOperand()
		{
			Value result = null;
			var tokenText = GetTokenText();

			// Integer text that int.TryParse rejects, such as a value beyond the int range, is
			// emitted and returned as a double.
			if (!int.TryParse(tokenText, out var dayOfMonth))
			{
				var dblVal = Util.StrToDouble(tokenText, 0.0);
				GetNextToken(true);


				_invStrm.Append(dblVal, 0);
				return new NumberValue(dblVal);
			}

			// accept the day
			GetNextToken(true);

			// An integer from 1 to 31 followed by a month token starts a date literal. The month
			// is the token's offset from janTkn, so janTkn gives 1 and decTkn gives 12, which
			// requires the month tokens to be consecutive.
			if (_token >= Token.janTkn && _token <= (Token.decTkn) &&
				 dayOfMonth >= 1 && dayOfMonth <= 31)
			{
				int day = dayOfMonth;
				int month = _token - Token.janTkn + 1;

				// accept the month
				GetNextToken(true);

				// A date literal must continue with an integer year token; anything else is a
				// syntax error.
				if (_token != Token.integerTkn)
				{
					SetSyntaxError(Resources.YEAR_EXPECTED);
					return null;
				}

				// A year that fails to parse becomes 0 and is then tested against MIN_YEAR and
				// MAX_YEAR like any other value.
				if (int.TryParse(GetTokenText(), out var yearIntTokenText))
					dayOfMonth = yearIntTokenText;
				else
					dayOfMonth = 0;
				if (dayOfMonth >= Util.MIN_YEAR && dayOfMonth <= Util.MAX_YEAR)
				{
					int year = dayOfMonth;  // dayOfMonth is really the year!
					if (Util.IsValidDate(day, month, year))
					{
						// JavaScript Date months count from zero, so day 5 of month 3 in year y is
						// written as new Date(y,2,5).
						_invStrm.Append("new Date(",
										year.ToString(),
										",",
										(month - 1).ToString(),
										",",
										day.ToString(),
										")");

						// accept the year
						GetNextToken(true);

						result = new DateValue(day, month, year);
					}
					else
						SetError(Resources.NOT_A_VALID_DATE, GetTokenRange());
				}
				else
					SetError(Resources.YEAR_RANGE, GetTokenRange());
			}
			else
			{
				// The integer is an ordinary number here. The day token was already consumed, and
				// the current token is left for the caller, so 32 followed by a month token parses
				// as the number 32 with the month token still pending.
				_invStrm.Append(dayOfMonth);
				result = new NumberValue(dayOfMonth);
			}

			return result;
		}
		
		//==========================================================================
		protected override Value BooleanLitOperand()
		{
			// Both the emitted literal and the returned TrueFalseValue come from whether the token
			// is trueTkn; any other token counts as false.
			_invStrm.Append(_token == Token.trueTkn);

			var val = new TrueFalseValue(_token == Token.trueTkn);
			GetNextToken(true);
			return val;
		}
		
		//==========================================================================
		protected override Value VariableOperand()
		{
			// Names are resolved in a fixed order: script locals first, then columns of the option
			// source component, then variables through ParseVariableName.
			bool zeroBased;
			int index;

			// inside a script, variables and answer columns take precedence over
			// answer file references
			if (_scriptComp != null && _token == Token.identTkn &&
			    InScriptParseContext() && _scriptComp.IsLocalName(GetTokenText(), out zeroBased, out index))
			{
				// A local is identified by the zeroBased and index pair from IsLocalName, and the
				// same pair gives its type through GetLocalType.
				_invStrm.Append(GetLocalIdent(zeroBased, index));
				GetNextToken(true);
				return Value.DummyValue(_scriptComp.GetLocalType(zeroBased, index));
			}

			// inside a script, columns take precedence over answer file references
			if (_optSrcComp != null && _token == Token.identTkn && InScriptParseContext() && _optSrcComp.IsLocalName(GetTokenText(), out index))
			{
				// parse source component reference for side effects
				ProcessComponentReference(_optSrcComp, _optSrcCompLocation);

				// A record source resolves the name as one of its columns; a Dialog source
				// resolves it as a component of any kind.
				if (_optSrcComp is IRecordComponent record)
					ProcessColumnReference(record, _optSrcCompLocation, GetTokenText());
				else if (_optSrcComp is Dialog)
					ProcessComponentReference(GetComponent(GetTokenText(), CompMask.M_ALL_COMPONENTS));

				_invStrm.Append(GetLocalColumnIdent(index));
				// The column index is recorded only when a column set is supplied; when it is null
				// this step is skipped.
				_optSrcCompColumns?.Add(index);
				GetNextToken(true);
				return Value.DummyValue(GetLocalType(_optSrcComp, index));
			}

			// Anything ParseVariableName returns that is not a Variable ends with null.
			if (!(ParseVariableName(CompMask.M_ALL_VARIABLES | CompMask.M_RECORD_VAR) is Variable variable))
				return null;

			// emit the variable reference code
			return EmitVariableReference(variable, false);
		}

		//==========================================================================
		protected override Value ResultOperand()
		{
			_invStrm.Append(Result);
			GetNextToken(true);
			// The type of Result comes from the script component when its CompType is compVarType,
			// and from _compVarType otherwise.
			var valType = (_scriptComp != null && _scriptComp.CompType == CompType.compVarType) ? _scriptComp.ValType : (_compVarType);
			return Value.DummyValue(valType == ValType.None ? ValType.None : valType);
		}

		//==========================================================================
		protected override Value ErrorTextOperand()
		{
			_invStrm.Append(ErrorText);
			GetNextToken(true);
			return Value.DummyValue(ValType.Text);
		}

		//==========================================================================
		protected override Value UnansweredOperand()
		{
			// Emits null with type None, which the comparison and arithmetic levels let through as
			// a null result.
			_invStrm.Append("null");
			GetNextToken(true);
			return Value.DummyValue(ValType.None);
		}

		//==========================================================================
		protected override Value CounterOperand()
		{
			// Inside a dialog script the counter is read with $.DgA for the escaped name of
			// _scriptComp; elsewhere $.TRN() is used.
			if (ParsingDialogScript())
				_invStrm.Append("$.DgA(\"", base.EscapeName(_scriptComp, null), "\")");
			else
				_invStrm.Append("$.TRN()");
			GetNextToken(true);
			return Value.DummyValue(ValType.Number);
		}

		//==========================================================================
		protected override Value PiOperand()
		{
			_invStrm.Append("Math.PI");
			GetNextToken(true);
			return Value.DummyValue(ValType.Number);
		}

		//==========================================================================
		protected override Value TauOperand()
		{
			_invStrm.Append("(2.0*Math.PI)");
			GetNextToken(true);
			return Value.DummyValue(ValType.Number);
		}

		//==========================================================================

		protected override Value ParaNumOperand()
		{
			// The argument is the offset from paraNum1Tkn, so paraNum1Tkn gives $.GPN(0); this
			// requires those tokens to be consecutive.
			_invStrm.Append("$.GPN(", (_token - Token.paraNum1Tkn).ToString(), ")");
			GetNextToken(true);
			return Value.DummyValue(ValType.Number);
		}

		//==========================================================================
		protected override Value MyOperand()
		{
			// This keyword is rejected here as a syntax error, and its token is not consumed.
			SetSyntaxError(Resources.EXPECTING_EXPRESSION);
			return null;
		}
		
		//==========================================================================
		protected override Value AnswerFileOperand()
		{
			// Rejected with a message naming the token text; the token is not consumed.
			SetError(Resources.CPT_NOT_ALLOWED_IN_SERVER, GetTokenRange(), GetTokenText());
			return null;
		}
		
		//==========================================================================
		protected override Value LanguageOperand()
		{
			_invStrm.Append("$.Lng()");
			GetNextToken(true);
			return Value.DummyValue(ValType.Text);
		}
		
		//==========================================================================
		protected override Value LanguageCodeOperand()
		{
			var langID = GetTokenText();
			// Known IDs are rewritten to the canonical form from Lang.GetLangID; IDs that map to
			// noLanguage are emitted exactly as written.
			LanguageCode code = Lang.GetLanguage(langID);

			// Convert the language ID into the canonical form if it's supported.
			if (code != LanguageCode.noLanguage)
				langID = Lang.GetLangID(code);

			_invStrm.Append("\"", langID, "\"");

			GetNextToken(true);
			return Value.DummyValue(ValType.Text);
		}

		//==========================================================================
		protected override Value ParensOperand(ValType expectedValType)
		{
			// Parenthesized expressions use the base class's parsing unchanged.
			return base.ParensOperand(expectedValType);
		}

		//==========================================================================
		// Record literal overrides
		//==========================================================================

		protected override void BeginRecordLiteral()
		{
			// Opens a JSON object one block level deeper. EndRecordLiteral takes this indent back,
			// so each call here needs exactly one matching end call.
			_invStrm.SetBlockIndent(_invStrm.GetBlockIndent() + 1);

			// emit the JSON object literal prefix
			_invStrm.Append(NEWL());
			_invStrm.Append(BeginJSONBlock("{"));
		}

		/// <summary>
		/// Each field is emitted as "name":function(){...}, so its value is computed only when that
		/// function is called. The field expression's code follows the result= written here, and
		/// EndRecordLiteralExpression closes it.
		/// </summary>
		protected override void BeginRecordLiteralExpression(string fieldName)
		{
			// emit the JSON field prefix
			_invStrm.Append("\"" + EscapeControlCharacters(fieldName) + "\"");
			_invStrm.Append(":function()", NEWL());
			// Inside the function, the local result is declared, $.PsU() marks the start of an
			// undo block, and result= waits for the field expression. EndRecordLiteralExpression
			// pairs this with $.PpU() and return result.
			_invStrm.Append(BeginBlock("{"));

			// emit the local Result variable declaration
			EmitLocalVariable(Result);

			// mark the current instruction as the beginning of an undo block
			_invStrm.Append("$.PsU();", NEWL());

			// assign to the local Result variable
			_invStrm.Append("result=");
		}

		protected override void EndRecordLiteralExpression()
		{
			// The semicolon ends the result= assignment begun in BeginRecordLiteralExpression.
			_invStrm.Append(";", NEWL());

			// end the undo block
			_invStrm.Append("$.PpU();", NEWL());

			// return the value of the local Result variable
			_invStrm.Append("return result;", NEWL());

			_invStrm.Append(EndBlock("}"));
			// Each field is followed by a comma that separates it from the next.
			_invStrm.Append(',');
		}

		protected override void EndRecordLiteral(int fieldCount)
		{
			// A literal with fields closes through EndJSONBlock and an empty one through EndBlock;
			// the indent step added by BeginRecordLiteral is then removed.
			_invStrm.Append(fieldCount > 0 ? EndJSONBlock("}") : EndBlock("}"));
			_invStrm.SetBlockIndent(_invStrm.GetBlockIndent() - 1);
		}
	}
}
