/*
 * Extends the component studio window so it shares a component repository context held by the
 * content repository. On closing, it first closes all editor windows and cancels if any remain
 * open. The user is prompted to save components only when this window holds the last reference to
 * the context. After the window closes, its context reference is released back to the repository.
 */
using System.ComponentModel;
using EvmeDex.Platform.Content;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using Prism.Events;
using System;
using EvmeDex.Platform.Views.Developer.ComponentStudio;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    internal sealed class WorkspaceComponentStudioViewModel : ComponentStudioViewModel
    {
        internal WorkspaceComponentStudioViewModel(IContentRepository contentRepository,
                                                          IComponentRepositoryContext componentRepositoryContext,
                                                          IEditTemplateService editTemplateService,
                                                          IDialogService dialogService,
                                                          IMergeTextService mergeTextService,
                                                          IAdvancedMergeFieldService advancedMergeFieldService,
                                                         IComponentManagementService componentManagementService,
                                                         IEventAggregator eventAggregator,
                                                          IntPtr windowHandle,
                                                          IComponentTranslationService componentTranslationService,
                                                          ITestBrowserService testBrowserService)
            : base(componentRepositoryContext,
                   editTemplateService,
                   dialogService,
                   mergeTextService,
                   advancedMergeFieldService,
                   eventAggregator,
                   windowHandle,
                  componentTranslationService,
                  testBrowserService,
                  componentManagementService)
        {
            // The repository is required because both Closing and Closed call into it.
            ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));

        }

        protected override void Closing(CancelEventArgs e)
        {
            CloseAll();
            // Any editor window still open after CloseAll cancels the whole close, and no save
            // prompt is shown.
            if (OpenComponentEditorWindows.Count > 0)
            {
                e.Cancel = true;
                return;
            }

            // A reference count of exactly 1 means this window is the only holder of the context.
            // With other holders, no save prompt is shown.
            if (ContentRepository.GetComponentRepositoryContextReferenceCount(ComponentRepositoryContext) == 1)
            {
                if (PromptToSaveComponents() == SaveComponentsResult.Cancel)
                {
                    // Choosing Cancel in the save prompt keeps the window open.
                    e.Cancel = true;
                }
            }
        }

        protected override void Closed()
        {
            base.Closed();
            // The reference is released only after the base close handling, and only on an actual
            // close; a cancelled Closing keeps it.
            ContentRepository.ReleaseComponentRepositoryContext(ComponentRepositoryContext);
        }

        private IContentRepository ContentRepository { get; }
    }
}
