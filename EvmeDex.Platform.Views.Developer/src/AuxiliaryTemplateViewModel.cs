using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// View model for a tree node that may be contained within a parent tree node, such as a template assembly, and is
	/// not a Part.
	/// </summary>
	internal class AuxiliaryTemplateViewModel : TemplateViewModel
	{
		internal AuxiliaryTemplateViewModel( string filePath, string title, string description, TemplateStatus templateStatus, FileDependencyType fileDependencyType, IEventAggregator eventAggregator, int level ) :
			base( filePath, title, description, templateStatus, fileDependencyType, eventAggregator, level )
		{
		}

		/// <summary>
		/// Choosing this node publishes its file path for editing rather than any part-specific
		/// handling.
		/// </summary>
		protected override void TemplateSelected()
		{
			EventAggregator.GetEvent<EditTemplateEvent>().Publish( FilePath );
		}
	}
}
