/*
 * Declares operations for creating, duplicating and renaming components, and for finding and
 * replacing references to renamed names in templates and components. Each operation receives the
 * repositories, dialog service and other services it works with as parameters. Rename work reports
 * its progress through IProgress<RenameComponentsProgressReport>.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer.Services
{
    public interface IComponentManagementService
    {
        /// <summary>
        /// This list is settable state, while RenameComponents takes its rename entries as a
        /// separate argument.
        /// </summary>
        List<RenameData> RenameDataList { get; set; }

        string NewComponentDialogTitle(object compType);

        Task RaiseCreateNewComponentRequest(AddComponentEventArg eventArg, IComponentRepositoryContext context, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IEventAggregator eventAggregator);

        void ReportRenameFinalError(IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter, bool convertMultipleChoice = false);

        /// <summary>
        /// The template pass is asynchronous and also needs an IEditTemplateService and a window
        /// handle, while FindReplaceRefsInComponents is synchronous. Both take the same name list,
        /// conversion flags and format list.
        /// </summary>
        Task<bool> FindReplaceRefsInTemplates(IEditTemplateService editTemplateService, IEnumerable<string> templateFilesNeedingRefsUpdated, FindReplaceNameList findReplaceNameList, bool convertMultipleChoice, bool createTextVar, bool readOnly, List<string> mcFormats, IntPtr windowHandle, IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter);

        bool FindReplaceRefsInComponents(IComponentRepositoryContext componentContext, FindReplaceNameList findReplaceNameList, bool convertMultipleChoice, bool createTextVar, bool readOnly, List<string> mcFormats, IProgress<RenameComponentsProgressReport> renameComponentsProgressReporter);

        void RenameComponents(IComponentRepository componentRepository, IEnumerable<RenameData> renameData, Action<Component> onCompCreatedCallback);

        /// <summary>
        /// onCreateCallback is optional and defaults to null.
        /// </summary>
        void RaiseDuplicateComponentsRequest(IDialogService dialogService, IEnumerable<IComponentDescriptor> components, IComponentRepositoryContext context, Action<Component> onCreateCallback = null);
    }
}
