/*
 * Describes a component-library parse item whose four constructors only forward to CParseItem, one
 * for each way of supplying context: a template context factory, a template context, a component
 * context, or a partially translated template. The only behaviour it adds is reporting its parse
 * item type.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.Parser
{
	public class CompLibParseItem : CParseItem
	{
		#region Constructors

		public CompLibParseItem(string itemFilePath, TemplateContextFactory templateContextFactory, uint itemFlags = 0) :
			base(itemFilePath, templateContextFactory, itemFlags)
		{
		}

		/// <summary>
		/// Passes null for the base argument that sits between the context and the flags.
		/// </summary>
		public CompLibParseItem(string itemFilePath, EvmeDex.Platform.Components.ITemplateContext templateContext, uint itemFlags = 0) :
			base(itemFilePath, templateContext, null, itemFlags)
		{
		}

		public CompLibParseItem(string itemFilePath, IComponentContext componentContext, uint itemFlags = 0) :
			base(itemFilePath, componentContext, itemFlags)
		{
		}

		public CompLibParseItem(string itemFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, uint itemFlags = 0) :
			base(itemFilePath, partiallyTranslatedTemplate, itemFlags)
		{
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Reports FirstParseItem, not a library-specific value.
		/// </summary>
		public override ParseItemType ParseItemType
		{
			get
			{
				return ParseItemType.FirstParseItem;
			}
		}

		#endregion
	}
}
