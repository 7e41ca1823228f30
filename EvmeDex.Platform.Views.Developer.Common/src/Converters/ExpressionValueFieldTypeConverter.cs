/*
 * Maps between the editor's ExpressionValueFieldType values and the component model's CompType
 * values in both directions through one shared ValueMap. The ten type pairs below are listed once,
 * so each pair serves both ToCompType and ToExpressionValueFieldType.
 * ExpressionValueFieldType.none and CompType.lastType are also passed to the map, and ValueMap
 * decides how a value without a pair is handled.
 */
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
        /// The static initializer fills map before either method first reads it, even though it is
        /// declared below them. A new pair added here converts both ways.
        /// </summary>
        private static readonly ValueMap<ExpressionValueFieldType, CompType> map =
            new ValueMap<ExpressionValueFieldType, CompType>(new[]
                {
                    Tuple.Create(ExpressionValueFieldType.textVarType, CompType.textVarType),
                    Tuple.Create(ExpressionValueFieldType.numberVarType, CompType.numberVarType),
                    Tuple.Create(ExpressionValueFieldType.dateVarType, CompType.dateVarType),
                    Tuple.Create(ExpressionValueFieldType.imageVarType, CompType.imageVarType),
                    Tuple.Create(ExpressionValueFieldType.trueFalseVarType, CompType.trueFalseVarType),
                    Tuple.Create(ExpressionValueFieldType.singleSelectVarType, CompType.singleSelectVarType),
                    Tuple.Create(ExpressionValueFieldType.multiSelectVarType, CompType.multiSelectVarType),
                    Tuple.Create(ExpressionValueFieldType.multChoiceVarType, CompType.multChoiceVarType),
                    Tuple.Create(ExpressionValueFieldType.compVarType, CompType.compVarType),
                    Tuple.Create(ExpressionValueFieldType.expressionType, CompType.expressionType)
                },
                ExpressionValueFieldType.none,
                CompType.lastType);
    }
}
