/*
 * Holds the state passed between the caller and the new-workspace dialog: the title, the folder
 * location and name, and the source-control choice. The view model reads these properties on open
 * and writes into them while the dialog is open.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.SourceControl;
using System.Collections.Generic;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public sealed class NewWorkspaceRequestContext : RequestContextBase 
    {
        public NewWorkspaceRequestContext(string title) 
        {
            Title = title;
        }

        public override string Title { get; }

        public string WorkspaceFolderLocation { get;set;}

        public string WorkspaceFolderName { get;set; }

        public bool AddToSourceControl { get; set; }

        public ICollection<ISourceControlIdentity> AvailableSourceControls { get; set; }

        public ISourceControlIdentity SelectedSourceControl { get; set; }
    }
}
