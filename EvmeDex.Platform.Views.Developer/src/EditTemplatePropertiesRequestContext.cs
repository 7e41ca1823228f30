/*
 * Request data for the template properties dialog. The constructor rejects a null or blank file
 * path, a null template properties object and a null content repository. It stores the focus hints
 * and the flag asking whether to create a component. It also builds a localized title, adding a
 * read-only suffix when the properties cannot be edited.
 */
using System;
using System.Text;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
	//--------------------------------------------------------------------------
	public class EditTemplatePropertiesRequestContext : RequestContextBase
	{
		//--------------------------------------------------------------------------
		public EditTemplatePropertiesRequestContext(string templateFilePath, TemplateProperties templateProperties,
			bool propertiesAreReadOnly, IContentRepository contentRepository, bool askCreateCmp, string propertyToFocus = null,
			int indexToFocus = -1)
		{
			// A null path throws ArgumentNullException here, while an empty or whitespace-only
			// path passes this line and is rejected by the next check.
			TemplateFilePath = templateFilePath ?? throw new ArgumentNullException(nameof(templateFilePath));
			if (string.IsNullOrWhiteSpace(templateFilePath))
			{
				throw new ArgumentException($"Cannot be only white space.", nameof(templateFilePath));
			}

			TemplateProperties = templateProperties ?? throw new ArgumentNullException(nameof(templateProperties));
			ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
			AskCreateCmp = askCreateCmp;
			PropertyToFocus = propertyToFocus;
			// By default no property is focused: the name is null and the index is -1.
			IndexToFocus = indexToFocus;

			// The title is the localized TemplateProperties text, and for read-only properties the
			// localized ReadOnly text follows after one space.
			var builder = new StringBuilder(s_resourceAccessor.GetLocalizedString(("TemplateProperties")));
			if (propertiesAreReadOnly)
			{
				builder.AppendFormat(" {0}", s_resourceAccessor.GetLocalizedString(("ReadOnly")));
			}

			Title = builder.ToString();
		}

		//--------------------------------------------------------------------------
		public override string Title { get; }

		public string TemplateFilePath { get; }

		public TemplateProperties TemplateProperties { get; }

		public IContentRepository ContentRepository { get; }

		public bool AskCreateCmp { get; }

		public IComponentRepositoryContext ComponentRepositoryContext { get; }

		public string PropertyToFocus { get; }

		public int IndexToFocus { get; }

		static private ResourceAccessor s_resourceAccessor = new ResourceAccessor("TemplateChooserViewResources");
	}
}
