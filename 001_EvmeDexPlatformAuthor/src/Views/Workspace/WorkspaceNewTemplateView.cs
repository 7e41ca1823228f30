using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Author.Views.Workspace
{
	/// <summary>
	/// The new-template dialog of a workspace: the Views.Developer new-template view, registered under
	/// its own name with WorkspaceNewTemplateViewModel (a NewTemplateBaseViewModel).
	/// </summary>
	public class WorkspaceNewTemplateView : NewTemplateView
	{
	}
}
