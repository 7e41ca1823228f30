/*
 * Bundles the title, workspace properties and a read-only flag for the dialog that manages upload
 * destinations. UploadDestination is the only settable member and stays null until something
 * assigns it.
 */
using System;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public sealed class ManageUploadDestinationsRequestContext : RequestContextBase
    {
        public ManageUploadDestinationsRequestContext(string title, AuthorWorkspaceProperties properties, bool isReadOnly)
        {
            // Properties are required and are checked before any member is set, while a null title
            // is accepted.
            if (properties == null) throw new ArgumentNullException(nameof(properties));

            Title = title;
            WorkspaceProperties = properties;
            IsReadOnly = isReadOnly;
        }

        public override string Title { get; }
        
        public AuthorWorkspaceProperties WorkspaceProperties { get; }

        public UploadDestination UploadDestination { get; set; }

        public bool IsReadOnly { get; }
    }
}
