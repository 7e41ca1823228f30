/*
 * Describes a parse item for one named component in a file, built on the component-library item.
 * Each constructor forwards its context to the base and stores the component name and an optional
 * override component. The name is appended to the item's name and is used to look the component
 * up. The override component is only stored and returned here.
 */
using System;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;


namespace EvmeDex.Platform.Parser
{
	public class CompParseItem : CompLibParseItem
	{
		/// <summary>
		/// Null unless it is passed to a constructor or set later through SetOverrideComponent.
		/// </summary>
		private Component				_overrideComp;
		/// <summary>
		/// Protected so that derived items can read or replace the name used for lookup and naming.
		/// </summary>
		protected string				_compName;

		#region Constructors

		public CompParseItem(string itemFilePath, TemplateContextFactory templateContextFactory, string compName, Component overrideComp = null, uint itemFlags = 0) :
			base(itemFilePath, templateContextFactory, itemFlags)
		{
			_compName = compName;
			_overrideComp = overrideComp;
		}

		public CompParseItem(string itemFilePath, EvmeDex.Platform.Components.ITemplateContext templateContext, string compName, Component overrideComp = null, uint itemFlags = 0) :
			base(itemFilePath, templateContext, itemFlags)
		{
			_compName = compName;
			_overrideComp = overrideComp;
		}

		public CompParseItem(string itemFilePath, IComponentContext componentContext, string compName, Component overrideComp = null, uint itemFlags = 0) :
			 base(itemFilePath, componentContext, itemFlags)
		{
			_compName = compName;
			_overrideComp = overrideComp;
		}

		public CompParseItem(string itemFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, string compName, Component overrideComp = null, uint itemFlags = 0) :
			base(itemFilePath, partiallyTranslatedTemplate, itemFlags)
		{
			 _compName = compName;
			 _overrideComp = overrideComp;
		}

		#endregion
		#region Overrides

		public override ParseItemType ParseItemType
		{
			get
			{
				return ParseItemType.CompItem;
			}
		}

		/// <summary>
		/// Gives the base name plus a colon and the component name, for example base name then
		/// ":Amount" for a component named Amount.
		/// </summary>
		public override String GetName()
		{
			return base.GetName() + ":" + _compName;
		}

		#endregion
		#region Public methods

		public String GetCompName()
		{
			return _compName;
		}

		/// <summary>
		/// Looks the component up by the stored name across every component kind, so the result
		/// depends on what the base context holds when this is called.
		/// </summary>
		public Component GetItemComponent()
		{
			return GetComponent(_compName, CompMask.M_ALL_COMPONENTS);
		}

		
		public Component GetOverrideComponent()
		{
			return _overrideComp;
		}

		public void SetOverrideComponent(Component comp)
		{
			_overrideComp = comp;
		}

		#endregion
	}
}
