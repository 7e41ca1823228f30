using EvmeDex.Platform.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Parser
{
    // This is what we return to peoples who call our function definition query.
    /// <summary>
    /// This interface represents a function in the template language.
    /// </summary>
    public interface IFunctionDef
    {

        /// <summary>
        /// Returns the number of parameters accepted by the function definition.
        /// </summary>
        /// <returns>The number of parameters accepted by the function definition.</returns>
        int GetNumParams();

        /// <summary>
        /// Gets the name of the specified function parameter.
        /// </summary>
        /// <param name="paramIndex">The position of the parameter name to retrieve. Note that the first parameter has an index of 0.</param>
        /// <returns>The name of the function parameter at the specified position.</returns>
        string GetParamName(int paramIndex);

        /// <summary>
        /// Query a parameter's definition. If passing by reference, a ParamDef will always be returned.
        /// If passing by value, a ReferenceParamDef <b>may</b> be returned or a ValueParamDef <b>may</b> be returned.
        /// The distinction between whether the paramdef returned is a reference-type def or a value-type def cannot
        /// be determined here. The caller will know this. This function may return null to signify the desire for
        /// the caller to bind to a given parameter.
        /// </summary>
        /// <param name="paramIndex"></param>
        /// <returns></returns>
        ParameterDef GetParamDef(int paramIndex);

        /// <summary>
        /// Does this function allow parameter values to have an unanswered value? Note that this is specific to parameters
        /// that are <b>value</b>-based, that is, their ParamDef::PassType is ParamDef::passByValue. Parameters whose PassType
        /// is PassType::passByReference are ALWAYS answered. The caller must pass in a variable that is known.
        /// </summary>
        /// <returns></returns>
        bool AllowUnans();

        /// <summary>
        /// Returns the result type of this function definition. This type is guaranteed to be valid.
        /// </summary>
        /// <returns></returns>
        ValType GetResType();

        /// <summary>
        /// Returns the index of the parameter that this function's result type is based on. Errors during compilation of function-call expressions
        /// would result in the result of the function being an unanswered value of this type.
        /// </summary>
        /// <returns></returns>
        int GetResBasedOnParamIndex();

        /// <summary>
        /// Figures out the result type of this function definition based on the ref-param type passed in. For many functions,
        /// the output type is based solely on the type of the ref-param passed in. In which case it may return the result type.
        /// In other cases, this function needs to consider the actual types of value parameters that were passed in.
        /// </summary>
        /// <param name="paramType"></param>
        /// <returns></returns>
        ValType GetResTypeBasedOnRefParamType(ValType paramType);

        /// <summary>
        /// Figures out the result type of this function definition based on the val-param types passed in. For many functions,
        /// the output type is not based on the types of value parameters passed in. In which case it must return the result type.
        /// In other cases, this function needs to consider the actual types of value parameters that were passed in.
        /// </summary>
        /// <param name="paramTypes"></param>
        /// <returns></returns>
        ValType GetResTypeBasedOnValParamTypes(ValType[] paramTypes);

        /// <summary>
        /// Returns true if this function definition is built in (intrinsic) to the platform.
        /// </summary>
        /// <returns></returns>
        bool IsIntrinsic();
    }

    // Maximum number of parameters that we handle in intrinsic functions. Arbitrarily set at 8.
    /// <summary>
    /// This class represents a function intrinsic to the template language. For example, FIND is an intrinsic function in the
    /// template language.
    /// </summary>
    public class FunctionDef : IFunctionDef
    {
        // constants
        const int MAX_FUNC_PARAMS = 8;

        // fields

        /// <summary>
        /// An ordered list of function parameters. Each item in the list contains the ordered pair <c>(name, ParameterDef)</c>, where
        /// <c>name</c> is the name of the parameter and <c>ParameterDef</c> is the description of the parameter.
        /// </summary>
        private readonly IList<(string, ParameterDef)> _parameters;

        /// <summary>
        /// The result type of the function. This type is always valid.
        /// </summary>
        private readonly ValType _resValType;

        /// <summary>
        /// The position of the function parameter on which the result type of this function is based. For
        /// opeartors where the result type is always the same, this is set to 0.
        /// </summary>
        /// <remarks>
        /// The <see cref="GetResTypeBasedOnRefParamType(ValType)"/> and <see cref="GetResTypeBasedOnValParamTypes(ValType[])"/> methods
        /// actually calculate the result type based on the arguments they are passed. HOWEVER, this field is used in cases where the
        /// argument to the function is itself the output of another intrinsic function defition. In this case, we do not go ask
        /// the OTHER function definition for an output type.
        /// </remarks>
        private readonly int _resBasedOnParamIndex;

        /// <summary>
        /// Determines whether unanswered values can be passed as arguments to this function.
        /// </summary>
        private readonly bool _allowUnans;

        /// <summary>
        /// Delegate used to calculate the result <see cref="ValType">type</see>, which is passed <see cref="ValType">types</see>
        /// by reference.
        /// </summary>
        private readonly Func<ValType, ValType> _mapRefParamTypeToResType;

        /// <summary>
        /// Delegate used to calculate the result <see cref="ValType">type</see>, which is passed <see cref="ValType">types</see>
        /// by value.
        /// </summary>
        private readonly Func<ValType[], ValType> _mapValParamTypesToResType;

        /// <summary>
        /// Constructs a <see cref="FunctionDef"/>.
        /// </summary>
        /// <param name="resValType">The <see cref="ValType">result type</see> value.</param>
        /// <param name="resBasedOnParamIndex">The <see cref="int">index</see> of the (value) argument on which the result type is based.
        /// For example, if the function takes in two parameters (<see cref="string">text</see> and a <see cref="float">number</see> return a
        /// <see cref="string">text</see> property, then this value is set to 0, since text property is based on the first (value) arguement.
        /// </param>
        /// <param name="allowUnans">If set to <c>true</c>, unanswered values can be passed in as parameters to the function.</param>
        /// <param name="paramDef">An ordered list of tuples (paramName, <see cref="ParameterDef">parameter definition</see>).</param>
        /// <param name="mapRefParamTypeToResType">Delegate used to calculate the result <see cref="ValType">type</see>,
        /// which is passed <see cref="ValType">types</see> by reference.</param>
        /// <param name="mapValParamTypesToResType">Delegate used to calculate the result <see cref="ValType">type</see>,
        /// which is passed <see cref="ValType">types</see> by value.</param>
        public FunctionDef(ValType resValType, int resBasedOnParamIndex, bool allowUnans,
            IEnumerable<(string, ParameterDef)> paramDef, Func<ValType, ValType> mapRefParamTypeToResType = null,
            Func<ValType[], ValType> mapValParamTypesToResType = null)
        {
            // A null parameter list is treated as a function with no parameters, so _parameters is
            // never null.
            var paramsList = paramDef?.ToList();
            if (paramsList == null)
                paramsList = new List<(string, ParameterDef)>();

            // The input is copied into a new list, so later changes to the caller's sequence do
            // not alter this definition.
            _parameters = paramsList;
            _resValType = resValType;
            _resBasedOnParamIndex = resBasedOnParamIndex;
            _allowUnans = allowUnans;
            _mapRefParamTypeToResType = mapRefParamTypeToResType;
            _mapValParamTypesToResType = mapValParamTypesToResType;
        }

        /// <summary>
        /// Returns the number of parameters accepted by this function definition.
        /// </summary>
        /// <returns>The number of parameters accepted by this function definition.</returns>
        public int GetNumParams()
        {
            return _parameters.Count;
        }

        /// <summary>
        /// Given the index of the parameter this function returns the name of the parameter.
        /// </summary>
        /// <param name="paramIndex">The index of the function parameter whose name is sought.</param>
        /// <returns>This function returns the name of the parameter if it exists in the collection of parameters for
        /// this function definition; otherwise it returns an empty string.</returns>
        public string GetParamName(int paramIndex)
        {
            // Out-of-range indexes, including negative ones, give an empty name rather than
            // throwing.
            return paramIndex < _parameters.Count && paramIndex >= 0 ? _parameters[paramIndex].Item1 : string.Empty;
        }

        /// <summary>
        /// Returns the definition of the index'th parameter.
        /// </summary>
        /// <param name="paramIndex">The index of the function parameter whose definition is sought.</param>
        /// <returns>The definition of the index'th parameter.</returns>
        public ParameterDef GetParamDef(int paramIndex)
        {
            // Unlike GetParamName, this has no range check and throws for an index outside the
            // parameter list.
            return _parameters[paramIndex].Item2;
        }

        /// <summary>
        /// Returns <c>true</c> if unanswered value arguments can be passed to this function; otherwise <c>false</c>.
        /// </summary>
        /// <returns><c>true</c> if unanswered value arguments can be passed to this function; otherwise <c>false</c>.</returns>
        public bool AllowUnans()
        {
            return _allowUnans;
        }

        /// <summary>
        /// Return the <see cref="ValType">value type</see> of the result of this function.
        /// </summary>
        /// <returns>The <see cref="ValType">value type</see> of the result of this function.</returns>
        public ValType GetResType()
        {
            return _resValType;
        }

        /// <summary>
        /// Returns the position of the function parameter that the resultant type of this function is based on.
        /// For simple functions, this is set to 0 (always the first parameter). For complex functions, this is
        /// the position of the parameter on which the result is based. There would not be any complex functions
        /// initially. However, this is flexible enough to model and route parameter results to other functions of
        /// the same nature.
        /// </summary>
        /// <returns>The position of the function parameter that the resultant type of this function is based on.</returns>
        public int GetResBasedOnParamIndex()
        {
            return _resBasedOnParamIndex;
        }

        /// <summary>
        /// Based on the value type of the parameter, this function returns the resultant value type of the function.
        /// </summary>
        /// <param name="paramType">The <see cref="ValType">value type</see> of the parameter.</param>
        /// <returns>The resultant <see cref="ValType">value type</see> of the function.</returns>
        public ValType GetResTypeBasedOnRefParamType(ValType paramType)
        {
            // Without a mapping delegate the result type is simply the referenced variable's type.
            return _mapRefParamTypeToResType != null ? _mapRefParamTypeToResType(paramType) : paramType;
        }

        // We'll call this function to map value params to result types.
        /// <summary>
        /// Based on the <see cref="ValType">value types</see> of the value parameters, this function returns the resultant
        /// <see cref="ValType">value type</see> of this function.
        /// </summary>
        /// <param name="paramTypes">A list of the value types.</param>
        /// <returns>The resultant <see cref="ValType">value type</see> of this function.</returns>
        public ValType GetResTypeBasedOnValParamTypes(ValType[] paramTypes)
        {
            // Without a mapping delegate the result takes the first value parameter's type, so the
            // array must hold at least one element.
            return _mapValParamTypesToResType != null
                ? _mapValParamTypesToResType(paramTypes)
                : paramTypes[0];
        }

        /// <summary>
        /// Returns <c>true</c> if this function is an intrinsic function, that is, it is defined in the platform.
        /// This method always returns <c>true</c> for the <see cref="FunctionDef"/> class.
        /// </summary>
        /// <returns>Returns <c>true</c> if this function is an intrinsic function, that is, it is defined in the platform.</returns>
        public bool IsIntrinsic()
        {
            return true;
        }
    }

    // Here we act as a proxy to the OPS interface style component function and
    // present the same interface as an intrinsic function.
    /// <summary>
    /// This class represents a component defined function as a function (in the template language).
    /// </summary>
    public class CompFunctionDef : IFunctionDef
    {
        private readonly ComputedVariable _compVar;

        /// <summary>
        /// Constructs a new component function defined by a computed component variable.
        /// </summary>
        /// <param name="compVar">The <see cref="ComputedVariable"/> that governs this component function.</param>
        public CompFunctionDef(ComputedVariable compVar)
        {
            _compVar = compVar;
        }

        /// <inheritdoc/>
        public int GetNumParams()
        {
            return _compVar.GetParamsCount();
        }

        /// <inheritdoc/>
        public string GetParamName(int paramIndex)
        {
            return _compVar.GetParam(paramIndex).Name;
        }

        // We need to handle the conversion from a computed function parameter
        // to a "parameter definition".
        /// <inheritdoc/>
        public ParameterDef GetParamDef(int paramIndex)
        {
            // Stays null for any parameter type not listed below, such as vtAny, which the
            // interface documents as asking the caller to bind the parameter.
            ParameterDef res = null;

            switch (_compVar.GetParam(paramIndex).Type)
            {
                case ValType.Text:
                    res = Intrinsics.TextValParam;
                    break;
                case ValType.Number:
                    res = Intrinsics.NumberValParam;
                    break;
                case ValType.Date:
                    res = Intrinsics.DateValParam;
                    break;
                case ValType.TrueFalse:
                    res = Intrinsics.TrueFalseValParam;
                    break;
                case ValType.MultipleChoice:
                    res = Intrinsics.MultChoiceValParam;
                    break;
            }

            return res;
        }

        /// <inheritdoc/>
        public bool AllowUnans()
        {
            // Computed-variable functions always accept unanswered values.
            return true;
        }

        /// <inheritdoc/>
        public ValType GetResType()
        {
            // A computed variable typed vtAny reports vtUnknown, since its result type cannot be
            // fixed ahead of time.
            return _compVar.ValType == ValType.Undefined ? ValType.Undefined : _compVar.ValType;
        }
        /// <inheritdoc/>
        public int GetResBasedOnParamIndex()
        {
            // -1 signals that the result type is not tied to any parameter.
            return -1;
        }
        /// <inheritdoc/>
        public ValType GetResTypeBasedOnRefParamType(ValType paramType)
        {
            return paramType;
        }
        /// <inheritdoc/>
        public ValType GetResTypeBasedOnValParamTypes(ValType[] paramTypes)
        {
            // The result type does not depend on the value parameter types.
            return GetResType();
        }
        /// <inheritdoc/>
        public bool IsIntrinsic()
        {
            return false;
        }
    }
}
