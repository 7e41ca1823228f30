using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
    //
    //--------------------------------------------------------------------
    //
    // PARAMETER DEFINITIONS
    //--------------------------------------------------------------------
    //
    // Since many of the functional definition classes need to store
    // parameter definition info, we define the basic types of parameter
    // definitions here. A parameter (excluding the RECVAR pseudo-parameter)
    // will either be defined as being pass-by-value or pass-by-reference.
    // A pass-by-value parameter is defined by its value type. A pass-by-
    // reference parameter is defined by its variable mask and whether personal
    // info is allowed. (RECVAR is defined by its variable mask.)
    // 
    //

    /// <summary>
    /// This class represents a parameter of a function or operator internal to the template language.
    /// </summary>
    public abstract class ParameterDef
    {
        /// <summary>
        /// This enumeration captures the two means by which parameters may be passed to functions and operators:
        /// by value or by reference.
        /// </summary>
        public enum PassType
        {
            /// <summary>
            /// A parameter whose passing type is <c>passByValue</c> represents a function or operator parameter that is passed by value.
            /// Typically such a value is an answer value and may be unanswered.
            /// </summary>
            passByValue,

            /// <summary>
            /// A parameter whose passing type is <c>passByReference</c> represents a function or operator parameter that is passed by reference.
            /// Typically such a value is a variable of a particular component type.
            /// </summary>
            passByReference
        };

        /// <summary>
        /// Returns the type of parameter passing used for this function or operator parameter.
        /// </summary>
        /// <returns></returns>
        public abstract PassType GetPassType();
    }

    // Represents a pass-by-value parameter.
    /// <summary>
    /// This class represents a value that may be passed to a template language function or operator.
    /// </summary>
    public class ValueParamDef : ParameterDef
    {
        // General param properties.
        private readonly ValType _paramType;
        /// <summary>
        /// Accepted value types as a bit mask; for the single-type constructor this is derived from
        /// the one type, so callers can test membership without special-casing.
        /// </summary>
        private readonly ValueMask _paramTypeMask;
        /// <summary>
        /// Index of an earlier parameter whose type this one takes; -1 means the type is fixed by
        /// the constructor instead.
        /// </summary>
        private readonly int _paramBasedOnParamIndex;
        /// <summary>
        /// Assumed values indexed by the numeric value of ValType, so the array must be long enough
        /// to cover every type a caller will ask for; null marks the parameter as required.
        /// </summary>
        private readonly string[] _defValues;

        /// <summary>
        /// Constructs a value with the specified type that can be passed to a template language function or operator.
        /// </summary>
        /// <param name="paramType">The type of the value accepted by the function or operator (text, number, date, true/false, or multiple choice).</param>
        /// <param name="defValues">An array of assumed values that the function or operator should use if no value of the specified type
        /// is provided by the template or if a value cannot be converted into the desired type. Defaults to <c>null</c> meaning
        /// that no assumed values are provided.</param>
        public ValueParamDef(ValType paramType, string[] defValues = null)
        {
            _paramType = paramType;
            // Kept in step with _paramType so that both accessors describe the same single type.
            _paramTypeMask = Value.ValueTypeToMask(paramType);
            _paramBasedOnParamIndex = -1;
            _defValues = defValues;
        }

        /// <summary>
        /// Constructs a value with the specified type mask that can be passed to a template language function or operator.
        /// </summary>
        /// <param name="paramTypeMask">A bit mask representing all the value types accepted by the function or operator. The accepted value types may be
        /// text, number, date, true/false, or multiple choice).</param>
        public ValueParamDef(ValueMask paramTypeMask)
        {
            // A mask-defined parameter has no single type, so vtAny stands in and the mask is what
            // callers should test.
            _paramType = ValType.Undefined;
            _paramTypeMask = paramTypeMask;
            _paramBasedOnParamIndex = -1;
            _defValues = null;
        }

        /// <summary>
        /// Constructs a value whose type is determined based on a previous parameter that can be passed to a template language function or operator.
        /// </summary>
        /// <param name="paramBasedOnParamIndex">The index of the previous parameter on which this parameter's type should be based.</param>
        /// <param name="defValues">An array of assumed values that the function or operator should use if no value matching the type of the
        /// parameter on which this parameter's type is based is provided by the template or if a value cannot be converted into that type.
        /// Defaults to <c>null</c> meaning that no assumed values are provided.</param>
        public ValueParamDef(int paramBasedOnParamIndex, string[] defValues = null)
        {
            _paramType = ValType.Undefined;
            // The real type comes from the earlier parameter at parse time, so every type is
            // accepted here.
            _paramTypeMask = Value.ValueTypeToMask(ValType.Undefined);
            _paramBasedOnParamIndex = paramBasedOnParamIndex;
            _defValues = defValues;
        }

        public override PassType GetPassType()
        {
            return PassType.passByValue;
        }
        public ValType GetParamType()
        {
            return _paramType;
        }
        public ValueMask GetParamTypeMask()
        {
            return _paramTypeMask;
        }
        public int GetParamBasedOnParamIndex()
        {
            return _paramBasedOnParamIndex;
        }
        // Is this param delcared with an assummed value?
        public bool IsOptional()
        {
            // Optional means assumed values exist; there is no separate flag, so passing an empty
            // array still counts as optional.
            return _defValues != null;
        }
        public string GetDefValue(ValType valType)
        {
            // Throws on a required parameter (null array) or when the type's numeric value is past
            // the end of the array; check IsOptional first.
            return _defValues[(int)valType];
        }
    }

    // Represents a pass-by-reference parameter.
    /// <summary>
    /// This class represents a variable that may be passed by reference to a template language function or operator.
    /// </summary>
    public class ReferenceParamDef : ParameterDef
    {
        // Fields
        /// <summary>
        /// A bit mask representing different types of components that may be passed by reference to the function.
        /// Component types include text, number, date, categorical, etc.
        /// </summary>
        private readonly CompMask _validVarMask;

        /// <summary>
        /// Determines whether or not components that may contain personal infomration can be passed to this reference parameter
        /// </summary>
        private readonly bool _allowPersonalInfo;

        /// <summary>
        /// Determines whether a component on the interview that the function is applied to gets asked in order
        /// to supply a valid reference to the function.
        /// </summary>
        /// <remarks>
        /// In cases where an explicit component cannot be determined by the function, the user will be prompted
        /// for the explicit component if this field is true.
        /// </remarks>
        private readonly bool _askVariable;

        /// <summary>
        /// Determines whether components that are local to a particular LOOP will be recognized.
        /// </summary>
        /// <remarks>
        /// Local variables are only relevant in the context of a template.
        /// </remarks>
        private readonly bool _allowLocals;

        /// <summary>
        /// Determines whether references to fields of records will be recognized.
        /// </summary>
        private readonly bool _allowRecordFields;

        /// <summary>
        /// By default a reference parameter rejects personal info, locals and record fields, and
        /// asks for the variable when none can be determined.
        /// </summary>
        public ReferenceParamDef(CompMask validVarMask, bool allowPersonalInfo = false, bool askVariable = true, bool allowLocals = false, bool allowRecordFields = false)
        {
            _validVarMask = validVarMask;
            _allowPersonalInfo = allowPersonalInfo;
            _askVariable = askVariable;
            _allowLocals = allowLocals;
            _allowRecordFields = allowRecordFields;
        }

        public override PassType GetPassType()
        {
            return PassType.passByReference;
        }
        public CompMask ValidVarMask()
        {
            return _validVarMask;
        }
        public bool AllowPersonalInfo()
        {
            return _allowPersonalInfo;
        }
        public bool AskVariable()
        {
            return _askVariable;
        }
        public bool AllowLocals()
        {
            return _allowLocals;
        }
        public bool AllowRecordFields()
        {
            return _allowRecordFields;
        }
    }
}
