/*
 * Represents one template in the workspace's template list. It adds auxiliary-only, inserted and
 * assembled flags and a source control status to the base template entry. Every constructor ends
 * in the full one, which stores these four values in their fields, while the base keeps path,
 * title, description, status and dependency type. Update later refreshes the entry in place from a
 * newer template record. Selecting the entry publishes the file name through the shared event
 * aggregator.
 */
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Events;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class WorkspaceTemplateViewModel : TemplateViewModel
    {
        /// <summary>
        /// The constructor assigns these fields directly, so building an entry raises no change
        /// notifications; later changes go through the properties.
        /// </summary>
        private bool _isAuxiliaryOnly;
        private bool _isInserted;
        private bool _isAssembled;
        private SCFileStatus _sourceControlStatus;

        /// <summary>
        /// Builds the entry from a dependency record; HasError maps to TemplateStatus.Error,
        /// otherwise TemplateStatus.OK.
        /// </summary>
        internal WorkspaceTemplateViewModel(TemplateDependencyInfoDTO templateDependencyInfo, SCFileStatus sourceControlStatus, IEventAggregator eventAggregator)
            : this(
                filePath: templateDependencyInfo.FileName,
                title: templateDependencyInfo.Title,
                description: templateDependencyInfo.Description,
                templateStatus: templateDependencyInfo.HasError ? TemplateStatus.Error : TemplateStatus.OK,
                fileDependencyType: templateDependencyInfo.DependencyType,
                eventAggregator: eventAggregator,
                isAuxiliaryOnly: templateDependencyInfo.IsAuxiliaryOnly,
                isInserted: templateDependencyInfo.IsInserted,
                isAssembled: templateDependencyInfo.IsAssembled,
                sourceControlStatus: sourceControlStatus)
        {
        }

        /// <summary>
        /// Overload for callers without a dependency type; it uses FileDependencyType.NoDependency.
        /// </summary>
        internal WorkspaceTemplateViewModel(string filePath, string title, string description, TemplateStatus templateStatus, IEventAggregator eventAggregator,
            bool isAuxiliaryOnly, bool isInserted, bool isAssembled, SCFileStatus sourceControlStatus)
            : this(filePath, title, description, templateStatus, FileDependencyType.NoDependency, eventAggregator, isAuxiliaryOnly, isInserted, isAssembled, sourceControlStatus)
        {
        }

        /// <summary>
        /// The dependency type is kept by the base only, and nothing in this class changes it after
        /// construction.
        /// </summary>
        internal WorkspaceTemplateViewModel(string filePath, string title, string description, TemplateStatus templateStatus, FileDependencyType fileDependencyType, IEventAggregator eventAggregator,
            bool isAuxiliaryOnly, bool isInserted, bool isAssembled, SCFileStatus sourceControlStatus)
            : base(filePath, title, description, templateStatus, fileDependencyType, eventAggregator, 0)
        {
            _isAuxiliaryOnly = isAuxiliaryOnly;
            _isInserted = isInserted;
            _isAssembled = isAssembled;
            _sourceControlStatus = sourceControlStatus;
        }

        public bool IsAuxiliaryOnly
        {
            get { return _isAuxiliaryOnly; }
            // The setter is protected, so outside code changes this flag only through Update.
            protected set
            {
                // A value equal to the current one raises no notification, so an Update that
                // carries the same data leaves bound views untouched.
                if (_isAuxiliaryOnly != value)
                {
                    _isAuxiliaryOnly = value;
                    RaisePropertyChanged(nameof(IsAuxiliaryOnly));
                }
            }
        }

        public bool IsInserted
        {
            get { return _isInserted; }
            protected set
            {
                if (_isInserted != value)
                {
                    _isInserted = value;
                    RaisePropertyChanged(nameof(IsInserted));
                }
            }
        }

        public bool IsAssembled
        {
            get { return _isAssembled; }
            protected set
            {
                if (_isAssembled != value)
                {
                    _isAssembled = value;
                    RaisePropertyChanged(nameof(IsAssembled));
                }
            }
        }

        public SCFileStatus SourceControlStatus
        {
            get { return _sourceControlStatus; }
            // Unlike the three flags, this setter is public, so callers can change the source
            // control status on its own without a full template record.
            set
            {
                if (_sourceControlStatus != value)
                {
                    _sourceControlStatus = value;
                    RaisePropertyChanged(nameof(SourceControlStatus));
                }
            }
        }

        /// <summary>
        /// Refreshes everything but the file path and dependency type, which stay as built. As in
        /// the dependency constructor, HasError maps to Error and anything else to OK. Each
        /// property raises its own notification only when its value actually changes.
        /// </summary>
        public void Update(TemplateInfoDTO templateInfo, SCFileStatus sourceControlStatus)
        {
            Title = templateInfo.Title;
            Description = templateInfo.Description;
            TemplateStatus = templateInfo.HasError ? TemplateStatus.Error : TemplateStatus.OK;
            IsAuxiliaryOnly = templateInfo.IsAuxiliaryOnly;
            IsInserted = templateInfo.IsInserted;
            IsAssembled = templateInfo.IsAssembled;
            SourceControlStatus = sourceControlStatus;
        }

        protected override void TemplateSelected()
        {
            // The published identifier carries only the file name, so subscribers find the
            // template by its path.
            TemplateIdentifier templateID = new TemplateIdentifier() { FileName = this.FileName };
            this.EventAggregator.GetEvent<TemplateSelectedEvent>().Publish(templateID);
        }
    }
}
