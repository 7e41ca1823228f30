/*
 * Holds the data for a template-properties edit request. The title is fixed at construction. The
 * template properties, directory, file name, file type and component repository context are all
 * settable after creation.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer
{
	public sealed class TemplatePropertiesEditInteractionRequest : RequestContextBase
	{
		#region Constructor

		public TemplatePropertiesEditInteractionRequest(string title)
		{
			this.Title = title;
		}

		#endregion

		#region Properties

		public override string Title { get; }

		public TemplateProperties Properties { get; set; }

		public string TemplateDirectory { get; set; }

		public string TemplateFileName { get; set; }

		public FileType TemplateType { get; set; }

		public IComponentRepositoryContext ComponentRepositoryContext { get; set; }

		#endregion
	}
}
