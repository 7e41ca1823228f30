/*
 * Holds one collection of parameter values and one of local-variable values for a script
 * component, each sized from the component's counts, plus a Variable view of that component. Value
 * access is routed by an isParam flag and an index. Name, type and lookup queries are forwarded to
 * the component and take the same (isParam, index) pair.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
	public class LocalValues
	{
		IScriptComponent _scriptComp;
		Variable _var;
		CParameters _params;
		CParameters _localVars;

		/// <summary>
		/// Local variables always receive one Undefined placeholder per slot. Parameter
		/// placeholders are appended only when initParams is true. _var is null when the component
		/// is not a Variable.
		/// </summary>
		public LocalValues(IScriptComponent scriptComp, bool initParams = false)
		{
			_scriptComp = scriptComp;
			_var = scriptComp as Variable;

			_params = new CParameters(scriptComp.GetParamsCount());
			_localVars = new CParameters(scriptComp.GetLocalVarsCount());

			int paramsCount = scriptComp.GetLocalVarsCount();
			for (int i = 0; i < paramsCount; i++)
				_localVars.AppendParam(new ValueParameter(Value.DummyValue(ValType.Undefined)));

			if (initParams)
			{
				paramsCount = scriptComp.GetParamsCount();
				for (int i = 0; i < paramsCount; i++)
					_params.AppendParam(new ValueParameter(Value.DummyValue(ValType.Undefined)));
			}
		}

		public Variable Var()
		{
			return _var;
		}

		public CParameters Params()
		{
			return _params;
		}

		public CParameters LocalVars()
		{
			return _localVars;
		}

		public ValueParameter GetValParam(bool isParam, int i)
		{
			return isParam ? _params.GetValParam(i) : _localVars.GetValParam(i);
		}

		public void SetValParam(bool isParam, int i, Value val)
		{
			if (isParam)
				_params.SetValParam(i, val);
			else
				_localVars.SetValParam(i, val);
		}

		public bool IsLocalName(string name, out bool isParam, out int index)
		{
			return _scriptComp.IsLocalName(name, out isParam, out index);
		}

		public string GetLocalName(bool isParam, int index)
		{
			return _scriptComp.GetLocalName(isParam, index);
		}

		public ValType GetLocalType(bool isParam, int index)
		{
			return _scriptComp.GetLocalType(isParam, index);
		}
	}
}
