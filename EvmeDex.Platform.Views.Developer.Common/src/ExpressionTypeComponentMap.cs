/*
 * Translates expression value field types into component types and tells which field types are
 * variable types. GetCompType and IsVarType switch over the same enum and agree on nine variable
 * members, each mapping to the CompType of the same name; none has a mapping but is not a variable
 * type. A new ExpressionValueFieldType member must be added to both switches, or GetCompType
 * throws for it and IsVarType reports false.
 */
using EvmeDex.Platform.Components;
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public static class ExpressionTypeComponentMap
    {
        public static CompType GetCompType(ExpressionValueFieldType fieldType)
        {
            switch (fieldType)
            {
                case ExpressionValueFieldType.textVarType:
                    return CompType.textVarType;
                case ExpressionValueFieldType.numberVarType:
                    return CompType.numberVarType;
                case ExpressionValueFieldType.dateVarType:
                    return CompType.dateVarType;
                case ExpressionValueFieldType.imageVarType:
                    return CompType.imageVarType;
                case ExpressionValueFieldType.trueFalseVarType:
                    return CompType.trueFalseVarType;
                case ExpressionValueFieldType.multChoiceVarType:
                    return CompType.multChoiceVarType;
                case ExpressionValueFieldType.compVarType:
                    return CompType.compVarType;
                case ExpressionValueFieldType.singleSelectVarType:
                    return CompType.singleSelectVarType;
                case ExpressionValueFieldType.multiSelectVarType:
                    return CompType.multiSelectVarType;
                // none is the only non-variable member with a mapping, and it yields a static text
                // component.
                case ExpressionValueFieldType.none:
                    return CompType.staticTextType;
                // Reached for any other value, including an integer cast to the enum that matches
                // no named member.
                default:
                    throw new ArgumentException(string.Format("The field type {0} does not map to a component type.", fieldType), nameof(fieldType));
            }
        }

        public static bool IsVarType(ExpressionValueFieldType fieldType)
        {
            switch (fieldType)
            {
                case ExpressionValueFieldType.textVarType:
                case ExpressionValueFieldType.numberVarType:
                case ExpressionValueFieldType.dateVarType:
                case ExpressionValueFieldType.imageVarType:
                case ExpressionValueFieldType.trueFalseVarType:
                case ExpressionValueFieldType.multChoiceVarType:
                case ExpressionValueFieldType.compVarType:
                case ExpressionValueFieldType.singleSelectVarType:
                case ExpressionValueFieldType.multiSelectVarType:
                    return true;
                default:
                    return false;
            }
        }
    }
}
