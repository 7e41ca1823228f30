/*
 * Builds the parser's static catalogue of built-in functions. Shared ParameterDef instances
 * describe argument types, default arrays or accepted component kinds. Each IFunctionDef combines
 * a result ValType, an ordered list of named parameters and optional type-mapping delegates.
 * SelectionFuncDef and ValueFuncDef declare Undefined as their result; every other definition
 * declares a fixed type. The two mapping methods are handed only to SelectionFuncDef and
 * UnionFuncDef. Everything is built by static field initializers, which run in textual order, so
 * the Parameters region must stay above the Function Definitions region that reads it.
 */
using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
	public static class Intrinsics
	{
		#region Component Masks
		/// <summary>
		/// A raw numeric mask cast to CompMask rather than built from named flags; it is private
		/// and read only by AnsweredParamDef. As a const it is inlined at compile time, so its
		/// position relative to the readonly fields has no effect on initialization order.
		/// </summary>
		private const CompMask AnsweredFuncCompMask = (CompMask)4202271;
		#endregion Component Masks

		#region Functions
		/// <summary>
		/// Result-type mapper handed to SelectionFuncDef. A MultipleChoice input yields Text, a
		/// list type yields its item type through Value.GetListItemType, and any other type is
		/// returned unchanged. The MultipleChoice test runs first, so it decides the result before
		/// the list check is reached.
		/// </summary>
		public static ValType MapSelectionRefParamTypeToResType(ValType paramType)
		{
			if (paramType == ValType.MultipleChoice)
				return ValType.Text;
			if (Value.IsListType(paramType))
				return Value.GetListItemType(paramType);
			return paramType;
		}

		/// <summary>
		/// Result-type mapper handed to UnionFuncDef; it reads only the first two entries, so an
		/// array shorter than two throws IndexOutOfRangeException. MultipleChoice on either side
		/// wins. Otherwise the first type is used unless it is Undefined or None, in which case the
		/// second is returned unchecked. Examples: (None, TextList) gives TextList, (TextList,
		/// MultipleChoice) gives MultipleChoice, and (Undefined, None) gives None.
		/// </summary>
		public static ValType MapUnionValParamsToResType(ValType[] paramTypes)
		{
			var paramType1 = paramTypes[0];
			var paramType2 = paramTypes[1];

			if ((paramType1 == ValType.MultipleChoice) || (paramType2 == ValType.MultipleChoice))
				return ValType.MultipleChoice;

			if ((paramType1 == ValType.Undefined) || (paramType1 == ValType.None))
				return paramType2;
			return paramType1;
		}
		#endregion Functions

		#region Parameters
		// Single value parameters
		public static readonly ParameterDef TextValParam = new ValueParamDef(ValType.Text, null);
		/// <summary>
		/// These plain definitions pass null in place of a default array, unlike the
		/// function-specific ones below. ListValParam is declared as TextList, which is the type
		/// both union arguments carry.
		/// </summary>
		public static readonly ParameterDef DateValParam = new ValueParamDef(ValType.Date, null);
		public static readonly ParameterDef NumberValParam = new ValueParamDef(ValType.Number, null);
		public static readonly ParameterDef TrueFalseValParam = new ValueParamDef(ValType.TrueFalse, null);
		public static readonly ParameterDef MultChoiceValParam = new ValueParamDef(ValType.MultipleChoice, null);
		public static readonly ParameterDef ListValParam = new ValueParamDef(ValType.TextList, null);
		public static readonly ParameterDef FormattableValParam = new ValueParamDef(ValType.Formattable, null);

		// Function-specific parameters
		private static string[] s_stripDefValues = new string[] { "", "", "", "", "", "TRUE", "" };
		/// <summary>
		/// StripFuncDef uses this one instance for both its at beginning and at end arguments, so
		/// both share the same default from s_stripDefValues.
		/// </summary>
		public static readonly ParameterDef StripPositionParamDef = new ValueParamDef(ValType.TrueFalse, s_stripDefValues);
		private static string[] s_spaceDefValues = new string[] { "", " ", "", "", "", "", "" };
		public static readonly ParameterDef SpaceSeparatorParamDef = new ValueParamDef(ValType.Text, s_spaceDefValues);
		/// <summary>
		/// Each default array has seven entries with only certain positions filled, and the whole
		/// array is handed to ValueParamDef. Keep the length and the position of each value when
		/// editing. NumberDefValues and FormatItemDefValues hold identical content but are separate
		/// arrays.
		/// </summary>
		public static readonly string[] NumberDefValues = new string[] { "", "", "0", "", "", "", "" };
		/// <summary>
		/// Differs from NumberValParam only by carrying NumberDefValues. The definitions below use
		/// it for trailing arguments such as to places, present value, future value and type.
		/// </summary>
		public static readonly ParameterDef DfltNumberValParam = new ValueParamDef(ValType.Number, NumberDefValues);
		private static string[] s_positionDefValues = new string[] { "", "", "", "", "", "FALSE", "" };
		/// <summary>
		/// Its array fills the same position as s_stripDefValues, but with FALSE instead of TRUE;
		/// PositionFuncDef uses it for its last instance argument.
		/// </summary>
		public static readonly ParameterDef PositionParamDef = new ValueParamDef(ValType.TrueFalse, s_positionDefValues);

		// Reference parameters
		public static readonly ParameterDef CountParamDef =
			new ReferenceParamDef(CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR | CompMask.M_MULTI_SELECT_VAR | CompMask.M_VARIABLE_LIST,
								  false, true, false, true);

		/// <summary>
		/// Accepts number or computed variable references. Its boolean flags match OtherParamDef's,
		/// and SumNumFuncDef is its only user.
		/// </summary>
		public static readonly ParameterDef SumNumParamDef =
			new ReferenceParamDef(CompMask.M_NUMBER_VAR | CompMask.M_COMPUTED_VAR,
								  false, true, false, false);

		/// <summary>
		/// The only reference definition built from the private mask. Its flag pattern (true,
		/// false, true, true) differs from every other ReferenceParamDef in this class.
		/// </summary>
		public static readonly ParameterDef AnsweredParamDef =
			new ReferenceParamDef(AnsweredFuncCompMask, true, false, true, true);

		public static readonly string[] FormatItemDefValues = new string[] { "", "", "0", "", "", "", "" };
		public static readonly ParameterDef FormatItemParamDef = new ValueParamDef(ValType.Text, FormatItemDefValues);
		public static readonly ParameterDef OtherParamDef = new ReferenceParamDef(
																	CompMask.M_TEXT_VAR | CompMask.M_MULT_CHOICE_VAR,
																	false, true, false, false);
		/// <summary>
		/// 2147483647 is Int32.MaxValue written as text, placed at the same position as the "0" in
		/// NumberDefValues; ReplaceFuncDef uses it for its replace count.
		/// </summary>
		private static string[] s_replaceDefValues = new string[] { "", "", "2147483647", "", "", "", "" };
		public static readonly ParameterDef ReplaceCountParamDef = new ValueParamDef(ValType.Number, s_replaceDefValues);
		/// <summary>
		/// Same component kinds and flags as CountParamDef, except that M_VARIABLE_LIST is left
		/// out, so SelectionFuncDef accepts one fewer kind of reference than CountFuncDef.
		/// </summary>
		public static readonly ParameterDef SelectionParamDef =
			new ReferenceParamDef(CompMask.M_MULT_CHOICE_VAR | CompMask.M_TABLE_VAR | CompMask.M_MULTI_SELECT_VAR,
								  false, true, false, true);
		/// <summary>
		/// This field is distinct from the ValueParamDef class. In the new expressions the name
		/// resolves to the type, so they still compile, but inside this class ValueParamDef used as
		/// a value means this field. It accepts text, number, date, true/false, multiple-choice or
		/// clause variable references.
		/// </summary>
		public static readonly ParameterDef ValueParamDef =
			new ReferenceParamDef(CompMask.M_TEXT_VAR | CompMask.M_NUMBER_VAR | CompMask.M_DATE_VAR | CompMask.M_TRUE_FALSE_VAR | CompMask.M_MULT_CHOICE_VAR | CompMask.M_CLAUSE_VAR,
								  true, false, false, false);
		/// <summary>
		/// Fills three positions rather than one; the definition built from it is declared with
		/// ValType.Undefined, not a single value type.
		/// </summary>
		private static string[] s_valueDefValues = new string[] { "", "", "0", "1/1/1800", "", "FALSE", "" };
		public static readonly ParameterDef ValueDefaultParamDef = new ValueParamDef(ValType.Undefined, s_valueDefValues);
		#endregion Parameters

		#region Function Definitions
		/// <summary>
		/// Each definition passes, in order, a result type, -1 (0 only for SelectionFuncDef and
		/// ValueFuncDef), a flag, ordered (name, parameter) pairs and two delegate slots. Parameter
		/// objects are shared, so changing one ParameterDef changes every function that lists it.
		/// </summary>
		public static readonly IFunctionDef MaxFuncDef = new FunctionDef(ValType.Number, -1, false,
																		 new (string, ParameterDef)[] {
																			 ("n1", NumberValParam),
																			 ("n2", NumberValParam) },
																		 null, null);
		public static readonly IFunctionDef MinFuncDef = new FunctionDef(ValType.Number, -1, false,
																		 new (string, ParameterDef)[] {
																			 ("n1", NumberValParam),
																			 ("n2", NumberValParam) },
																		 null, null);
		/// <summary>
		/// Round and Truncate have identical signatures; the second argument falls back to
		/// NumberDefValues.
		/// </summary>
		public static readonly IFunctionDef RoundFuncDef = new FunctionDef(ValType.Number, -1, false,
																		   new (string, ParameterDef)[] {
																			   ("n", NumberValParam),
																			   ("to places", DfltNumberValParam) },
																		   null, null);
		public static readonly IFunctionDef TruncateFuncDef = new FunctionDef(ValType.Number, -1, false,
																			  new (string, ParameterDef)[] {
																				  ("n", NumberValParam),
																				  ("to places", DfltNumberValParam) },
																			  null, null);
		public static readonly IFunctionDef RemainderFuncDef = new FunctionDef(ValType.Number, -1, false,
																			   new (string, ParameterDef)[] {
																				   ("dividend", NumberValParam),
																				   ("divisor", NumberValParam) },
																			   null, null);
		/// <summary>
		/// The third argument uses PositionParamDef, a true/false parameter with its own default
		/// array.
		/// </summary>
		public static readonly IFunctionDef PositionFuncDef = new FunctionDef(ValType.Number, -1, false,
																			  new (string, ParameterDef)[] {
																				  ("in", TextValParam),
																				  ("search for", TextValParam),
																				  ("last instance", PositionParamDef) },
																			  null, null);
		public static readonly IFunctionDef IntegerFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("t", TextValParam) }, null, null);
		/// <summary>
		/// The flag is true here and only in SpaceFuncDef, UnionFuncDef and ValueFuncDef; all the
		/// other definitions pass false.
		/// </summary>
		public static readonly IFunctionDef ZeroFuncDef = new FunctionDef(ValType.Number, -1, true, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef CountFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("v", CountParamDef) }, null, null);
		public static readonly IFunctionDef DaysFromFuncDef = new FunctionDef(ValType.Number, -1, false,
																			  new (string, ParameterDef)[] {
																				  ("start", DateValParam),
																				  ("finish", DateValParam) },
																			  null, null);
		public static readonly IFunctionDef MonthsFromFuncDef = new FunctionDef(ValType.Number, -1, false,
																				new (string, ParameterDef)[] {
																					("start", DateValParam),
																					("finish", DateValParam) },
																				null, null);
		public static readonly IFunctionDef YearsFromFuncDef = new FunctionDef(ValType.Number, -1, false,
																			   new (string, ParameterDef)[] {
																				   ("start", DateValParam),
																				   ("finish", DateValParam) },
																			   null, null);
		public static readonly IFunctionDef AgeFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("d", DateValParam) }, null, null);
		public static readonly IFunctionDef AbsoluteValueFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef PowerFuncDef = new FunctionDef(ValType.Number, -1, false,
																		   new (string, ParameterDef)[] {
																			   ("base", NumberValParam),
																			   ("exponent", NumberValParam) },
																		   null, null);
		public static readonly IFunctionDef ExpFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef LnFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef LogFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef SqrtFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef FloorFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		public static readonly IFunctionDef CeilingFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("n", NumberValParam) }, null, null);
		/// <summary>
		/// The five financial definitions share a shape: three NumberValParam arguments followed by
		/// two DfltNumberValParam ones. Each one leaves out the quantity its own name refers to,
		/// for example this one takes no future value.
		/// </summary>
		public static readonly IFunctionDef FutureValueFuncDef = new FunctionDef(ValType.Number, -1, false,
																				 new (string, ParameterDef)[] {
																					 ("rate", NumberValParam),
																					 ("term", NumberValParam),
																					 ("payment", NumberValParam),
																					 ("present value", DfltNumberValParam),
																					 ("type", DfltNumberValParam) },
																				 null, null);
		public static readonly IFunctionDef PresentValueFuncDef = new FunctionDef(ValType.Number, -1, false,
																				  new (string, ParameterDef)[] {
																					  ("rate", NumberValParam),
																					  ("term", NumberValParam),
																					  ("payment", NumberValParam),
																					  ("future value", DfltNumberValParam),
																					  ("type", DfltNumberValParam) },
																				  null, null);
		public static readonly IFunctionDef RateFuncDef = new FunctionDef(ValType.Number, -1, false,
																		  new (string, ParameterDef)[] {
																			  ("term", NumberValParam),
																			  ("payment", NumberValParam),
																			  ("present value", NumberValParam),
																			  ("future value", DfltNumberValParam),
																			  ("type", DfltNumberValParam) },
																		  null, null);
		public static readonly IFunctionDef TermFuncDef = new FunctionDef(ValType.Number, -1, false,
																		  new (string, ParameterDef)[] {
																			  ("rate", NumberValParam),
																			  ("payment", NumberValParam),
																			  ("present value", NumberValParam),
																			  ("future value", DfltNumberValParam),
																			  ("type", DfltNumberValParam) },
																		  null, null);
		public static readonly IFunctionDef PaymentFuncDef = new FunctionDef(ValType.Number, -1, false,
																			 new (string, ParameterDef)[] {
																				 ("rate", NumberValParam),
																				 ("term", NumberValParam),
																				 ("present value", NumberValParam),
																				 ("future value", DfltNumberValParam),
																				 ("type", DfltNumberValParam) },
																			 null, null);
		public static readonly IFunctionDef DayOfFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("d", DateValParam) }, null, null);
		public static readonly IFunctionDef DayOfWeekFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("d", DateValParam) }, null, null);
		public static readonly IFunctionDef MonthOfFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("d", DateValParam) }, null, null);
		public static readonly IFunctionDef YearOfFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("d", DateValParam) }, null, null);
		public static readonly IFunctionDef LengthFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { ("t", TextValParam) }, null, null);
		/// <summary>
		/// The single parameter has a null name, the only unnamed parameter in this class.
		/// </summary>
		public static readonly IFunctionDef SumNumFuncDef = new FunctionDef(ValType.Number, -1, false, new (string, ParameterDef)[] { (null, SumNumParamDef) }, null, null);
		/// <summary>
		/// Takes no arguments; Array.Empty supplies a shared zero-length list.
		/// </summary>
		public static readonly IFunctionDef TodayFuncDef = new FunctionDef(ValType.Date, -1, false, Array.Empty<(string, ParameterDef)>(), null, null);
		public static readonly IFunctionDef DateOfFuncDef = new FunctionDef(ValType.Date, -1, false,
																			new (string, ParameterDef)[] {
																				("day", NumberValParam),
																				("month", NumberValParam),
																				("year", NumberValParam) },
																			null, null);
		/// <summary>
		/// Returns TrueFalse, and its single reference argument is matched against
		/// AnsweredFuncCompMask.
		/// </summary>
		public static readonly IFunctionDef AnsweredFuncDef = new FunctionDef(ValType.TrueFalse, -1, false, new (string, ParameterDef)[] { ("v", AnsweredParamDef) }, null, null);
		public static readonly IFunctionDef FirstFuncDef = new FunctionDef(ValType.Text, -1, false,
																		   new (string, ParameterDef)[] {
																			   ("in", TextValParam),
																			   ("count", NumberValParam) },
																		   null, null);
		public static readonly IFunctionDef LastFuncDef = new FunctionDef(ValType.Text, -1, false,
																		  new (string, ParameterDef)[] {
																			  ("in", TextValParam),
																			  ("count", NumberValParam) },
																		  null, null);
		public static readonly IFunctionDef MidFuncDef = new FunctionDef(ValType.Text, -1, false,
																		 new (string, ParameterDef)[] {
																			 ("in", TextValParam),
																			 ("start at", NumberValParam),
																			 ("count", NumberValParam) },
																		 null, null);
		/// <summary>
		/// The third argument uses FormatItemParamDef, which is Text-typed but carries the same
		/// default content as NumberDefValues.
		/// </summary>
		public static readonly IFunctionDef FormatFuncDef = new FunctionDef(ValType.Text, -1, false,
																			new (string, ParameterDef)[] {
																				("v", FormattableValParam),
																				("example", TextValParam),
																				("list format", FormatItemParamDef) },
																			null, null);
		public static readonly IFunctionDef OtherFuncDef = new FunctionDef(ValType.Text, -1, false, new (string, ParameterDef)[] { ("t", OtherParamDef) }, null, null);
		/// <summary>
		/// Only the last of the four arguments has a default array; the first three are plain text.
		/// </summary>
		public static readonly IFunctionDef ReplaceFuncDef = new FunctionDef(ValType.Text, -1, false,
																			 new (string, ParameterDef)[] {
																				 ("in", TextValParam),
																				 ("search for", TextValParam),
																				 ("replace with", TextValParam),
																				 ("replace count", ReplaceCountParamDef) },
																			 null, null);
		public static readonly IFunctionDef SpaceFuncDef = new FunctionDef(ValType.Text, -1, true,
																		   new (string, ParameterDef)[] {
																			   ("t", TextValParam),
																			   ("append", SpaceSeparatorParamDef) },
																		   null, null);
		public static readonly IFunctionDef StripFuncDef = new FunctionDef(ValType.Text, -1, false,
																		   new (string, ParameterDef)[] {
																			   ("t", TextValParam),
																			   ("characters", TextValParam),
																			   ("at beginning", StripPositionParamDef),
																			   ("at end", StripPositionParamDef) },
																		   null, null);
		public static readonly IFunctionDef TrimFuncDef = new FunctionDef(ValType.Text, -1, false, new (string, ParameterDef)[] { ("t", TextValParam) }, null, null);

		/// <summary>
		/// Declares Undefined and passes MapSelectionRefParamTypeToResType in the fifth position, a
		/// mapper that takes a single ValType. For example, a MultipleChoice input maps to Text.
		/// </summary>
		public static readonly IFunctionDef SelectionFuncDef = new FunctionDef(ValType.Undefined, 0, false,
																			   new (string, ParameterDef)[] {
																				   ("m", SelectionParamDef),
																				   ("index", NumberValParam) },
																			   MapSelectionRefParamTypeToResType,
																			   null);

		/// <summary>
		/// Declares TextList and passes MapUnionValParamsToResType in the sixth position, a mapper
		/// that takes an array of types and reads the first two. Both arguments use ListValParam.
		/// </summary>
		public static readonly IFunctionDef UnionFuncDef = new FunctionDef(ValType.TextList, -1, true,
																		   new (string, ParameterDef)[] {
																			   ("l1", ListValParam),
																			   ("l2", ListValParam) },
																		   null,
																		   MapUnionValParamsToResType);

		/// <summary>
		/// Declares Undefined without any mapping delegate. It pairs a variable reference with
		/// ValueDefaultParamDef, the Undefined-typed parameter whose default array has three
		/// positions filled.
		/// </summary>
		public static readonly IFunctionDef ValueFuncDef = new FunctionDef(ValType.Undefined, 0, true,
																		   new (string, ParameterDef)[] {
																			   ("v", ValueParamDef),
																			   ("default", ValueDefaultParamDef) },
																		   null, null);
		#endregion Function Definitions
	}
}
