/*
 * Extends the new-template request with a service that gets open documents, passing the title,
 * repository and template properties on to the base request. A null service is rejected at
 * construction, so GetOpenDocumentsService is never null once the request exists.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Components;
using System;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public sealed class WorkspaceNewTemplateRequestContext : NewTemplateRequestContext
    {
        public WorkspaceNewTemplateRequestContext(
            string title, 
            IContentRepository contentRepository, 
            TemplateProperties templateProperties, 
            IGetOpenDocumentsService getOpenDocumentsService) :
        base(title, contentRepository, templateProperties)
        {
            GetOpenDocumentsService = getOpenDocumentsService ?? throw new ArgumentNullException(nameof(getOpenDocumentsService));
        }

        public IGetOpenDocumentsService GetOpenDocumentsService { get; }
    }
}
