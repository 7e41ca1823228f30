/*
 * Holds the inputs of a template publish request as get-only properties set once by the
 * constructor, and supplies the Title that RequestContextBase requires by overriding it.
 */
using EvmeDex.Platform.Author.Models;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.WorkspaceServices.Client;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Triggers;
using System.ServiceModel;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Author.Triggers;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Author.Views.Publishing
{
    /// <summary>
    /// Everything the publish dialog needs, fixed at construction; every argument except the title
    /// must be non-null.
    /// </summary>
    public sealed class PublishTemplatesRequestContext : RequestContextBase
    {
        public PublishTemplatesRequestContext(string title,
            IEnumerable<string> templateFilePaths,
            IPackageTemplatesModel packageTemplatesModel,
            UploadDestination publishDestination,
            IAdvanceAuthorization advanceAuthorization)
        {
            Title = title;
            // Null is rejected here so the view model can use these members without checks.
            TemplateFilePaths = templateFilePaths ?? throw new ArgumentNullException(nameof(templateFilePaths));
            // If several arguments are null, the exception names the first of them in parameter
            // order, because each check throws before the next one runs.
            PackageTemplatesModel = packageTemplatesModel ?? throw new ArgumentNullException(nameof(packageTemplatesModel));
            PublishDestination = publishDestination ?? throw new ArgumentNullException(nameof(publishDestination));
            AdvanceAuthorization = advanceAuthorization ?? throw new ArgumentNullException(nameof(advanceAuthorization));
        }

        /// <summary>
        /// Being get-only, the override keeps the title fixed after construction.
        /// </summary>
        public override string Title { get; }

        /// <summary>
        /// Only the reference to the caller's sequence is stored, so later changes to that
        /// collection, or a lazy query that runs again, show up each time this is enumerated.
        /// </summary>
        public IEnumerable<string> TemplateFilePaths { get; }

        public IPackageTemplatesModel PackageTemplatesModel { get; }

        public UploadDestination PublishDestination { get; }

        public IAdvanceAuthorization AdvanceAuthorization { get; }
    }
}
