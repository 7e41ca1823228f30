/*
 * A parse item that carries a script's text, its CompType and an optional variable table, plus a
 * script component attached later through SetScriptComponent. The three constructors differ only
 * in what they pass to the base: a template context factory, a template context or a component
 * context.
 */
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser
{
	public class ScriptParseItem: CompLibParseItem
	{
		string _script;
		CompType _compType;
		HDStringTable _varList;
		/// <summary>
		/// Stays null until SetScriptComponent is called, so GetScriptComponent can return null.
		/// </summary>
		IScriptComponent _scriptComp;
		
		//Constructor
		public ScriptParseItem(
			string itemFilePath,
			TemplateContextFactory templateContextFactory,
			string script,
			CompType compType,
			HDStringTable varList = null,
			uint itemFlags = 0) :
		
			base (itemFilePath, templateContextFactory, itemFlags)
		{
			_script = script;
			_compType = compType;
			// Null when the caller gives no variable list; GetVarList returns it as stored.
			_varList = varList;
			_scriptComp = null;
		}
		
		public ScriptParseItem(
			string itemFilePath,
			ITemplateContext templateContext,
			string script,
			CompType compType,
			HDStringTable varList = null,
			uint itemFlags = 0) :
		
			base (itemFilePath, templateContext, itemFlags)
		{
			_script = script;
			_compType = compType;
			_varList = varList;
			_scriptComp = null;
		}
		
		public ScriptParseItem(
			string itemFilePath,
			IComponentContext componentContext,
			string script,
			CompType compType,
			HDStringTable varList = null,
			uint itemFlags = 0) :
		
			base (itemFilePath, componentContext, itemFlags)
		{
			_script = script;
			_compType = compType;
			_varList = varList;
			_scriptComp = null;
		}

		//Overrides
		public override ParseItemType ParseItemType 
        {
			get { return ParseItemType.ScriptItem;} 
        }

	    public string GetScript()  
		{ 
			return _script;
		}
		
		public CompType GetCompType()  
		{ 
			return _compType;
		}
		
		public HDStringTable GetVarList()  
		{ 
			return _varList;
		}

		public void SetScriptComponent(IScriptComponent scriptComp)
		{
			_scriptComp = scriptComp;
		}
		
		public IScriptComponent GetScriptComponent()  
		{ 
			return _scriptComp;
		}
        
	}
}
