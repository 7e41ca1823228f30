/*
 * Describes a component with script text, parameters and local variables. IsLocalName tells
 * whether a name is a parameter and at what index, and GetLocalName and GetLocalType then take
 * that pair.
 */
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Components
{
    public interface IScriptComponent : IComponent
    {
		bool HasParameters();
		int GetParamsCount();
		CompParameterDef GetParam(int i);
		bool HasLocalVars();
		int GetLocalVarsCount();
		ILocalVarDef GetLocalVar(int i);
		bool IsLocalName(string name, out bool isParam, out int index);
		bool HasLocals();
		string GetLocalName(bool isParam, int index);
		ValType GetLocalType(bool isParam, int index);
		string Script { get; set; }
	}
}
