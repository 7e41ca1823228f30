using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	///  A variable that is defined by a computation.
	/// </summary>
	/// <remarks>
	///  Computed variables have a <see cref="Component.Name">Name</see>
	///  and <see cref="ValType">ValType</see> just like all other variables.
	///  However, instead of prompting the interviewee for an answer,
	///  a computed variable executes a script to arrive at its value.
	///  <para></para>
	///  The computation script for a computed variable is stored in the 
	///  <see cref="Script">Script</see> property.  Assuming there are no 
	///  errors, the last statement executed in the script determines the value 
	///  of the variable.  The following are examples of valid scripts for 
	///  computed variables:
	///  <br></br>
	///  <code language="CPP">
	///    1
	///    "Hello " + Name
	///    a + b * 2
	///    Age &gt; 65
	///    &lt;#FirstResidence.QualifyingTimeInHome&gt; &gt; 24 || &lt;#SecondResidence.QualifyingTimeInHome&gt; &gt; 24
	///  </code>
	///  <para></para>
	///  <b>Parameterized Computed Variables</b>
	///  <br></br>
	///  <see cref="ComputedVariable">ComputedVariables</see> can also have 
	///  parameters.  Parameters are a list of names and types, stored the
	///  <see cref="Parameters">Parameters</see> property.  Parameters can
	///  be thought of as a list of local variables that have already been 
	///  assigned a value at the beginning of the script.
	///  <para></para>
	///  Below is an example of a computed variable that defines
	///  several parameters.
	///  <br></br>
	///  <code language="CPP">
	///    ComputedVariable cnvtFahrenheitToCelsius = new ComputedVariable("celsius", ValType.Number);
	///	 cnvtFahrenheitToCelsius.AddParameter("degrees", ValType.Number);
	///    cnvtFahrenheitToCelsius.Script = "( degrees - 32 ) / 1.8;";
	///  </code>
	///  In addition to a computed variable's parameters, it can also declare
	///  local variables using the <see cref="LocalVars">LocalVars</see>
	///  property, similar to declaring local variables inside a function.
	///  Since local variables do not have a valid assigned value when the
	///  script begins execution, they must be explicitly initialized by writing
	///  <syntaxhilite>var</syntaxhilite> statements in the script before they are 
	///  used:
	///  <para></para>
	///  <code language="CPP">
	///    result = a;  // Error - Initializer for 'a' is invalid
	///    var a = 2;  // Error - Duplicate declaration of 'a'
	///    var result = 0;  // Error - Duplicate declaration of 'result'
	///    var b = 1;  // OK
	///  </code>
	///  <para></para>
	///  To use a computed variable that has parameters, look at the 
	///  <see cref="Prompt">Variable.Prompt</see> property.  It will contain a 
	///  string that represents the use of the computed variable as a function.
	///  For example, using the sample above might have a prompt value like the 
	///  following:
	///  <code language="CPP">
	///    "cnvFahrenheitToCelsius(DegreesF)"
	///  </code>
	/// </remarks>
	public class ComputedVariable : Variable, EvmeDex.Platform.Components.IScriptComponent
	{
		#region Constructors

		/// <summary>
		/// Construct a computed variable
		/// </summary>
		/// <remarks>
		/// Creates a <b>ComputedVariable</b> and sets its <see cref="Component.Name">Name</see>
		///  to <b>null</b> and its <see cref="ValType">ValType</see> to <b>Text</b>.
		///  The Name property must be set before this computed variable can be added
		///  to a <see cref="ComponentCollection">ComponentCollection</see>.
		/// </remarks>
		public ComputedVariable()
		   : base()
		{
			_script = string.Empty;
			_resultType = DefaultResultType;
		}

		/// <summary>
		/// Construct a computed variable by name
		/// </summary>
		/// <remarks>
		/// Creates a <b>ComputedVariable</b> and sets its <see cref="Component.Name">Name</see>
		///  to the given name and its <see cref="ValType">ValType</see> to <b>Text</b>.
		/// </remarks>
		/// <param name="name">the name of the variable</param>
		public ComputedVariable(string name)
		   : base(name)
		{
			_script = string.Empty;
			_resultType = DefaultResultType;
		}

		/// <summary>
		/// Construct a computed variable by name and valType
		/// </summary>
		/// <remarks>
		/// Creates a <b>ComputedVariable</b> and sets its <see cref="Component.Name">Name</see>
		///  to the given name and its <see cref="ValType">ValType</see> to the given type.
		/// </remarks>
		/// <param name="name">the name of the variable</param>
		/// <param name="resultType">the ValType of the variable</param>
		public ComputedVariable(string name, ValType resultType)
			: base(name)
		{
			_script = string.Empty;
			_resultType = GetEffectiveResultType(resultType);
		}

		public ComputedVariable(ComputedVariable other, bool readOnly = false)
			: base(other, readOnly)
		{
			if (other._params != null)
			{
				// A read-only copy shares the source's read-only snapshot and does not take
				// ownership of it. An editable copy gets its own list, owned by this variable, so
				// its changes reach this variable's InvalidateLocalMap.
				_params = (readOnly) ? other._params.Snapshot() : new CompParametersDef(other._params, readOnly);
				if (!readOnly)
					_params.Owner = this;
			}
			if (other._localVars != null)
			{
				// Same rule as for parameters: read-only copies share the snapshot, editable
				// copies own a new list.
				_localVars = (readOnly) ? other._localVars.Snapshot() : new LocalVarsDef(other._localVars, readOnly);
				if (!readOnly)
					_localVars.Owner = this;
			}

			_script = other._script;
			_resultType = other._resultType;

			// The map is copied, not shared, so dropping it in one variable leaves the other
			// intact. It stays valid because the names are copied along with it.
			if (other._localMap != null)
				_localMap = new Dictionary<string, int>(other._localMap);
		}

		public override Component DeepCopy(bool readOnly = false)
		{
			return new ComputedVariable(this, readOnly);
		}

		#endregion

		#region Component Properties (Overrides)

		/// <summary>
		/// Description of purpose of the component without markup
		/// </summary>
		[Browsable(false)]
		public override string Prompt
		{
			get { return base.Prompt; }
			set { base.Prompt = value; }
		}

		/// <summary>
		/// Descriptive text for pagination, without markup
		/// </summary>
		[Browsable(false)]
		public override string Title
		{
			get { return base.Title; }
			set { base.Title = value; }
		}

		/// <summary>
		/// Returns the type of the component
		/// </summary>
		public override CompType CompType
		{
			get { return CompType.compVarType; }
		}

		/// <summary>
		/// Returns the type of the component
		/// </summary>
		public override DialogItemType Type { get { return DialogItemType.ComputedVariable; } }

		#endregion

		#region Variable Properties (Overrides)

		/// <summary>
		/// Data type of the component's value
		/// </summary>
		/// <value>The <see cref="EvmeDex.Platform.Answers.ValType">ValType</see> type.</value>
		[Browsable(false)]
		public override ValType ValType { get { return _resultType; } }

		// Ensure a valid value for resultType parameter.
		// For results of invalid valType values, return non-null (Text).
		private static ValType GetEffectiveResultType(ValType resultType)
		{
			// Only text, number, true/false, date and image are kept as result types; any other
			// value becomes DefaultResultType (Text), for example a value from a type outside
			// these five.
			switch (resultType)
			{
				case ValType.Text:
				case ValType.Number:
				case ValType.TrueFalse:
				case ValType.Date:
				case ValType.Image:
					break;
				default:
					resultType = ComputedVariable.DefaultResultType;
					break;
			}
			return resultType;
		}

		#endregion

		/// <summary>
		/// The ValType of this ComputedVariable
		/// </summary>
		[LocalizedCategory("General_Category")]
		[LocalizedDisplayName("CO_ResultType_DisplayName")]
		[LocalizedDescription("CO_ResultType_Description")]
		public ValType ResultType
		{
			get { return _resultType; }
			// The value is normalised before it is stored, so ResultType and ValType always hold
			// one of the five accepted types.
			set { SetValue<ValType>(ref _resultType, GetEffectiveResultType(value), "ResultType", "ResultType", "ValType"); }
		}

		#region Parameters

		/// <summary>
		/// Parameters list
		/// </summary>
		[LocalizedCategory("Script_Category")]
		[LocalizedDisplayName("CO_Parameters_DisplayName")]
		[LocalizedDescription("CO_Parameters_Description")]
		public CompParametersDef Parameters
		{
			get
			{
				// Created on first access. A read-only variable gets the shared empty read-only
				// list, which it does not own; an editable one gets a new list with this variable
				// as its owner.
				if (_params == null)
				{
					_params = (_isReadOnly) ? CompParametersDef.Empty : new CompParametersDef();
					if (!_isReadOnly)
						_params.Owner = this;
				}
				return _params;
			}
			// The existing list is refilled with AssignItems rather than replaced, so the owner
			// link and change notification stay in place.
			set { Parameters.AssignItems(value); }
		}

		/// <summary>
		/// Set the parameters list
		/// </summary>
		/// <param name="parameters">New parameters list</param>
		public void SetParameters(CompParametersDef parameters)
		{
			Parameters = parameters;
		}

		/// <summary>
		/// Set the parameters list
		/// </summary>
		/// <param name="parameters">New parameters list</param>
		public void SetParameters(IEnumerable<CompParameterDef> parameters)
		{
			// A null argument is passed on to the setter as null, and AssignItems decides what
			// that does.
			Parameters = (parameters != null) ? new CompParametersDef(parameters) : null;
		}

		/// <summary>
		/// Remove all parameters from computation
		/// </summary>
		public void ClearParameters()
		{
			// Clears only when there are parameters, so this does not create the list.
			if (HasParameters())
				_params.Clear();
		}

		/// <summary>
		/// Add a given parameter to the end of the parameter list
		/// </summary>
		/// <param name="parameter">CompParameterDef object</param>
		public void AddParameter(CompParameterDef parameter)
		{
			Parameters.Add(parameter);
		}

		/// <summary>
		/// Create and add a new parameter to the end of the parameter list
		/// </summary>
		/// <param name="name">Parameter name</param>
		/// <param name="paramType">ValType of parameter</param>
		public void AddParameter(string name, ValType paramType)
		{
			AddParameter(new CompParameterDef(name, paramType));
		}

		/// <summary>
		/// Get the parameters list
		/// </summary>
		/// <returns>Parameter list; null if list is empty</returns>
		public CompParametersDef GetParameters()
		{
			// Unlike Parameters, this does not create the list; it returns null when none has been
			// made yet.
			return _params;
		}

		/// <summary>
		/// Whether there are any parameters in the parameters list
		/// </summary>
		/// <returns>True if there are any parameters in the parameters list</returns>
		public bool HasParameters()
		{
			return (_params != null && _params.Count > 0);
		}

		/// <summary>
		/// Number of parameters in the parameters list
		/// </summary>
		/// <returns>The number of parameters in the list; 0, if list is empty</returns>
		public int GetParamsCount()
		{
			return ((_params != null) ? _params.Count : 0);
		}

		/// <summary>
		/// Return the parameter specified by the index.
		/// </summary>
		/// <param name="i">The index into the parameter list of the parameter of interest.</param>
		/// <returns>The parameter at index i.</returns>
		public CompParameterDef GetParam(int i)
		{
			// Throws if no parameter list has been created yet or if i is out of range.
			return _params[i];
		}

		#endregion

		#region Local Variables

		/// <summary>
		/// Local variable list
		/// </summary>
		[LocalizedCategory("Script_Category")]
		[LocalizedDisplayName("CO_LocalVars_DisplayName")]
		[LocalizedDescription("CO_LocalVars_Description")]
		public LocalVarsDef LocalVars
		{
			get
			{
				if (_localVars == null)
				{
					// Same lazy creation and ownership rule as Parameters.
					_localVars = (_isReadOnly) ? LocalVarsDef.Empty : new LocalVarsDef();
					if (!_isReadOnly)
						_localVars.Owner = this;
				}
				return _localVars;
			}
			set { LocalVars.AssignItems(value); }
		}

		/// <summary>
		/// Set the local variable list
		/// </summary>
		/// <param name="vars">The new local variable list</param>
		public void SetLocalVars(LocalVarsDef vars)
		{
			LocalVars = vars;
		}

		/// <summary>
		/// Set the local variable list
		/// </summary>
		/// <param name="vars">The new local variable list</param>
		public void SetLocalVars(IEnumerable<LocalVarDef> vars)
		{
			LocalVars = (vars != null) ? new LocalVarsDef(vars) : null;
		}

		/// <summary>
		/// Remove all local variables from computation
		/// </summary>
		public void ClearLocalVars()
		{
			if (HasLocalVars())
				_localVars.Clear();
		}

		/// <summary>
		/// Add a given local variable to the end of the list
		/// </summary>
		/// <param name="localVar">LocalVarDef</param>
		public void AddLocalVar(LocalVarDef localVar)
		{
			LocalVars.Add(localVar);
		}

		/// <summary>
		/// Create and add a new local variable to the end of the list
		/// </summary>
		/// <param name="name">Variable name</param>
		/// <param name="varType">ValType of variable</param>
		public void AddLocalVar(string name, ValType varType)
		{
			AddLocalVar(new LocalVarDef(name, varType));
		}

		/// <summary>
		/// Get the local variables list
		/// </summary>
		/// <returns>Local variable list; null if list is empty</returns>
		public LocalVarsDef GetLocalVars()
		{
			// Returns null when no local variable list has been created yet.
			return _localVars;
		}

		/// <summary>
		/// Whether there are any local variables in the list
		/// </summary>
		/// <returns>True if there are any local variables in the list</returns>
		public bool HasLocalVars()
		{
			return (_localVars != null && _localVars.Count > 0);
		}

		/// <summary>
		/// Number of local variables in the list
		/// </summary>
		/// <returns>The number of local variables in the list; 0 if list is empty</returns>
		public int GetLocalVarsCount()
		{
			return ((_localVars != null) ? _localVars.Count : 0);
		}

		/// <summary>
		/// Return the local variable specified by the index.
		/// </summary>
		/// <param name="i">The index into the list of the local variable of interest.</param>
		/// <returns>The local variable at index i.</returns>
		public ILocalVarDef GetLocalVar(int i)
		{
			// Throws if no local variable list has been created yet or if i is out of range.
			return _localVars[i];
		}

		#endregion

		#region Predicates

		/// <summary>
		/// Called by the owned parameter list when it changes; the map is rebuilt on the next
		/// IsLocalName call.
		/// </summary>
		internal override void InvalidateLocalMap()
		{
			_localMap = null;
		}

		/// <summary>
		/// Indicates whether the specified name is one of the script variable params or locals.
		/// </summary>
		/// <param name="name">the name to test</param>
		/// <param name="isParam">if the name is a param name, is set to true, otherwise false (set only if named local is defined)</param>
		/// <param name="index">if the name is a param or local name, is set to the index of the param or local (set only if named local is defined)</param>
		/// <returns>if the name is a script variable param or local, returns true, otherwise false</returns>
		/// <remarks>This is intended to be used by the Script Composer.</remarks>
		public bool IsLocalName(string name, /* OUT */ out bool isParam, /* OUT */ out int index)
		{
			// The map is built lazily. Parameters take indices 0 to p-1 and locals take p onwards.
			// With 2 parameters and 3 locals, the local at list position 1 is stored as 3.
			Dictionary<string, int> localMap = _localMap;
			if (localMap == null)
			{
				int numParams = (_params == null) ? 0 : _params.Count;
				int numLocals = (_localVars == null) ? 0 : _localVars.Count;
				int mapSize = numParams + numLocals;

				localMap = new Dictionary<string, int>(mapSize);
				for (int i = 0; i < numParams; ++i)
					localMap[_params[i].Name] = i;
				for (int i = 0; i < numLocals; ++i)
					localMap[_localVars[i].Name] = numParams + i;
				_localMap = localMap;
			}

			if (localMap.Count > 0)
			{
				if (localMap.TryGetValue(name, out int __index))
				{
					// The stored index is split back into the param or local flag and the position
					// within its own list: 3 with 2 parameters becomes local index 1.
					int _numParams = GetParamsCount();
					isParam = (__index < _numParams);
					index = (isParam) ? __index : __index - _numParams;
					return true;
				}
			}
			isParam = false;
			index = 0;
			return false;
		}

		/// <summary>
		/// Determine whether there are any parameters or local variable.
		/// </summary>
		/// <returns>Returns true if there are any parameters or local variables in the script.</returns>
		public bool HasLocals()
		{
			return HasParameters() || HasLocalVars();
		}

		/// <summary>
		/// Returns the name of the local or parameter.
		/// </summary>
		/// <param name="isParam">This should be true if this is a parameter.</param>
		/// <param name="index">This represents which param or local to look for the name of. It is the index into the appropriate list.</param>
		/// <returns>Returns the name of the variable.</returns>
		public string GetLocalName(bool isParam, int index)
		{
			// The index refers to the list chosen by isParam, as returned by IsLocalName.
			return (!isParam) ? GetLocalVar(index).Name : GetParam(index).Name;
		}

		/// <summary>
		/// Returns the ValType of the local or parameter.
		/// </summary>
		/// <param name="isParam">This should be true if this is a parameter.</param>
		/// <param name="index">This represents which param or local to look for the ValType of. It is the index into the appropriate list.</param>
		/// <returns>Returns the ValType of the variable.</returns>
		public ValType GetLocalType(bool isParam, int index)
		{
			return (!isParam) ? GetLocalVar(index).Type : GetParam(index).Type;
		}
		#endregion

		#region IScriptComponent interface

		/// <summary>
		/// HotDoc script string
		/// </summary>
		[LocalizedCategory("Script_Category")]
		[LocalizedDisplayName("CO_Script_DisplayName")]
		[LocalizedDescription("CO_Script_Description")]
		public string Script
		{
			get { return _script; }
			set { SetValue<string>(ref _script, value, "Script"); }
		}

		#endregion

		#region Public data

		/// <summary>
		///  DefaultResultType is used when the result type given is invalid.
		///  This value is Text.
		/// </summary>
		public const ValType DefaultResultType = ValType.Text;

		#endregion

		#region Private data

		private CompParametersDef _params;
		private LocalVarsDef _localVars;
		private string _script;
		private ValType _resultType;
		private Dictionary<string, int> _localMap;
		#endregion
	}
}
