/*
 * Carries the inputs for a confirm-remove-templates dialog: a title, the deletion result
 * describing the affected templates, and how many templates are being removed.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public sealed class ConfirmRemoveTemplatesRequestContext : RequestContextBase 
    {
        public ConfirmRemoveTemplatesRequestContext(string title, TemplateDeletionResultDTO templateDeletionInfo, int removeCount) 
        {
            // A null deletion result is rejected here because the dialog's view model reads its
            // TemplatesWithDependents once a context exists, without checking it for null.
            if (templateDeletionInfo == null)
            {
                throw new ArgumentNullException(nameof(templateDeletionInfo));
            }

            Title = title;
            TemplateDeletionInfo = templateDeletionInfo;
            RemoveCount = removeCount;
        }

        public override string Title { get; }

        public int RemoveCount { get; }

        public TemplateDeletionResultDTO TemplateDeletionInfo { get; }
    }
}
