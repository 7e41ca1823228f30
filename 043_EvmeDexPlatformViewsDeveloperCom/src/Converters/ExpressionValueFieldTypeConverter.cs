using System;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.Common.Converters
{
    public static class ExpressionValueFieldTypeConverter
    {
        public static CompType ToCompType(ExpressionValueFieldType type)
        {
            return map.Convert(type);
        }

        public static ExpressionValueFieldType ToExpressionValueFieldType(CompType compType)
        {
            return map.Convert(compType);
        }

        /// <summary>
        /// This is a two-way map between the two enums, with one pair per type. The none and None
        /// pair is passed apart from the list, and when a pair is added to one enum it must be
        /// added here too, or conversions in either direction will not cover it.
        /// </summary>
        private static readonly ValueMap<ExpressionValueFieldType, CompType> map =
            new ValueMap<ExpressionValueFieldType, CompType>(new[]
                {
                    Tuple.Create(ExpressionValueFieldType.textVarType, CompType.Text),
                    Tuple.Create(ExpressionValueFieldType.numberVarType, CompType.Number),
                    Tuple.Create(ExpressionValueFieldType.dateVarType, CompType.Date),
                    Tuple.Create(ExpressionValueFieldType.imageVarType, CompType.Image),
                    Tuple.Create(ExpressionValueFieldType.trueFalseVarType, CompType.TrueFalse),
                    Tuple.Create(ExpressionValueFieldType.singleSelectVarType, CompType.SingleSelect),
                    Tuple.Create(ExpressionValueFieldType.multiSelectVarType, CompType.MultiSelect),
                    Tuple.Create(ExpressionValueFieldType.multChoiceVarType, CompType.MultipleChoice),
                    Tuple.Create(ExpressionValueFieldType.compVarType, CompType.Component),
                    Tuple.Create(ExpressionValueFieldType.expressionType, CompType.Expression)
                },
                ExpressionValueFieldType.none,
                CompType.None);
    }
}
