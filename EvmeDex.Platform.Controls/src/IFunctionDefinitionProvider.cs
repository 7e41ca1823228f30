using System;
using System.Collections.Generic;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// The functions the script editor knows: their declarations, for completion lists and parameter tips.
	/// </summary>
	public interface IFunctionDefinitionProvider
	{
		Dictionary<string, FunctionDeclaration> FunctionDeclarations { get; }

		void AddFunctionInfo(Tuple<string, IFunctionDef, ScriptItemCategory, ScriptEditorListRestriction> declaration);

		IEnumerable<IScriptItem> ScriptItemFunctions { get; }

		List<FunctionDeclaration> GetFunctionDeclarations(ScriptItemCategory category);
	}
}
