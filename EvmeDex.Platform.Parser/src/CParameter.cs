/*
 * Models the arguments of a parsed call in two kinds. A ValueParameter carries an Answers.Value by
 * value. A VariableParameter points at a Components.Variable by reference, optionally with a
 * repeat pointer stack and a record field name. Callers branch on the virtual PassType() and then
 * cast, through CParameters.GetValParam or GetVarParam, to the matching subclass. A
 * VariableParameter can also be built from any CParameter; it then carries over either the
 * source's variable reference or its wrapped value. The typed accessors on both classes are
 * unchecked casts.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Base of both parameter kinds; because PassType reports by-value here, a bare CParameter
    /// looks like a value parameter to any code that branches on PassType.
    /// </summary>
    public class CParameter
    {
        public               CParameter()                         {}
        public virtual       ParameterDef.PassType PassType() => ParameterDef.PassType.passByValue;
    } // CParameter

    public class ValueParameter : CParameter
    {
        /// <summary>
        /// Null until the value constructor or SetVal assigns it; GetValType dereferences it, so it
        /// must be set before that call.
        /// </summary>
        private Answers.Value _val;

        public ValueParameter()                      { _val = null; }
        public ValueParameter(Answers.Value val)     { _val = val;  }

        public override ParameterDef.PassType PassType() => ParameterDef.PassType.passByValue;

        public Answers.ValType    GetValType() => _val.Type();
        public Answers.Value       Val() => _val;
        /// <summary>
        /// Each typed accessor is a plain cast: the wrong value subtype throws
        /// InvalidCastException, and a null value comes back as null.
        /// </summary>
        public Answers.TextValue   TextVal() => (Answers.TextValue)_val;
        public Answers.DateValue   DateVal() => (Answers.DateValue)_val;
        public Answers.NumberValue NumberVal() => (Answers.NumberValue)_val;
        public Answers.TrueFalseValue TrueFalseVal() => (Answers.TrueFalseValue)_val;
        public Answers.MultipleChoiceValue MultChoiceVal() => (Answers.MultipleChoiceValue)_val;

        public void SetVal(Answers.Value val) { _val = val; }

    } // ValueParameter

    /// <summary>
    /// In every constructor at most one of _variable and _val ends up non-null, so callers test
    /// Var() for null to tell a variable reference from a carried value.
    /// </summary>
    public class VariableParameter : CParameter
    {
        private Components.Variable     _variable;
        private Answers.RepeatPtrStack _indexInfo;
        private string      _recordFieldName;
        private ValueParameter _val;

        public VariableParameter()
        {
            _variable        = null;
            _indexInfo       = null;
            _recordFieldName = null;
            _val             = null;
        } // default ctor

        public VariableParameter(Components.Variable variable, Answers.RepeatPtrStack indexInfo = null, string recordFieldName = null)
        {
            _variable        = variable;
            _indexInfo       = indexInfo;
            _recordFieldName = recordFieldName;
            _val             = null;
        }

        public VariableParameter(CParameter param)
        {
            // A by-value source is kept whole as _val, so a by-reference slot can still carry a
            // literal; the source must really be a ValueParameter here or the cast throws
            // InvalidCastException.
            if (param.PassType() == ParameterDef.PassType.passByValue)
            {
                _variable        = null;
                _indexInfo       = null;
                _recordFieldName = null;
                _val             = (ValueParameter)param;
            }
            else if (param.PassType() == ParameterDef.PassType.passByReference)
            {
                var p2 = (VariableParameter)param;
                if (p2.Var() != null)
                {
                    _variable        = p2.Var();
                    // The index stack is rebuilt as a new RepeatPtrStack from the source's stack,
                    // so the two parameters do not hold the same stack object.
                    _indexInfo       = p2.GetRepeatPtrStack() != null ? new Answers.RepeatPtrStack(p2.GetRepeatPtrStack()) : null;
                    _recordFieldName = p2.GetRecordFieldName();
                    _val             = null;
                }
                else
                {
                    // A by-reference source with no variable is itself only a wrapper around a
                    // value, so its ValueParameter is passed on and the reference fields stay
                    // null.
                    _variable        = null;
                    _indexInfo       = null;
                    _recordFieldName = null;
                    _val             = p2.Val();
                }
            }
            else
            {
                // Any other pass type leaves every field null.
                _variable        = null;
                _indexInfo       = null;
                _recordFieldName = null;
                _val             = null;
            }
        }

        public override ParameterDef.PassType PassType() => ParameterDef.PassType.passByReference;

        /// <summary>
        /// Throws NullReferenceException when the parameter holds no variable, for example one
        /// built from a by-value source.
        /// </summary>
        public Components.CompType VarType() => _variable.CompType;

        public Components.Variable Var() => _variable;
        public string      GetRecordFieldName() => _recordFieldName;
        public Components.TextVariable        TextVar() => (Components.TextVariable)_variable;
        public Components.DateVariable        DateVar() => (Components.DateVariable)_variable;
        public Components.NumberVariable      NumberVar() => (Components.NumberVariable)_variable;
        public Components.TrueFalseVariable   TrueFalseVar() => (Components.TrueFalseVariable)_variable;
        public Components.MultipleChoiceVariable MultChoiceVar() => (Components.MultipleChoiceVariable)_variable;
        public Components.ComputedVariable    ComputedVar() => (Components.ComputedVariable)_variable;
        public Components.RecordVariable      RecordVar() => (Components.RecordVariable)_variable;
        public Components.TableVariable       TableVar() => (Components.TableVariable)_variable;
        public Components.Dialog              VarList() => (Components.Dialog)(object)_variable;

        public Answers.RepeatPtrStack GetRepeatPtrStack() => _indexInfo;
        public ValueParameter         Val() => _val;

    } // VariableParameter

    /// <summary>
    /// The constructor argument only sets list capacity: new CParameters(3) starts with Count 0, so
    /// parameters must be appended before any index-based accessor is used.
    /// </summary>
    public class CParameters : List<CParameter>
    {
        public CParameters(int numParams) : base(numParams) {; }
        public void              AppendParam(CParameter param)  => Add(param);
        public int               NumParams() => Count;
        public ParameterDef.PassType GetPassType(int i) => this[i].PassType();
        public CParameter        GetParam(int i) => this[i];
        /// <summary>
        /// GetValParam and GetVarParam cast without checking; test GetPassType(i) first, since a
        /// mismatch throws InvalidCastException.
        /// </summary>
        public ValueParameter    GetValParam(int i) => (ValueParameter)this[i];
        public VariableParameter GetVarParam(int i) => (VariableParameter)this[i];
        /// <summary>
        /// Replaces the value inside the existing ValueParameter at index i, so every holder of
        /// that same object sees the new value.
        /// </summary>
        public void              SetValParam(int i, Answers.Value val) => ((ValueParameter)this[i]).SetVal(val);
    } // CParameters
} // EvmeDex.Platform.Parser
