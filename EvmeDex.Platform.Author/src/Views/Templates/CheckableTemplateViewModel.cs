/*
 * Wraps a template's data from the workspace with a nullable checked state, so the template can
 * appear in a checkable list. The data-object constructor turns the template's error flag into a
 * status and forwards every value to the full constructor. The full constructor requires the
 * owning list view model. Each property change the item raises is routed back to that list: a
 * change of IsChecked refreshes only the list's selected count, and any other change refreshes the
 * whole list.
 */
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using Prism.Events;
using System;
using System.ComponentModel;

namespace EvmeDex.Platform.Author.Views.Templates
{
    /// <summary>
    /// This type is an adapter from <see cref="TemplateInfoDTO"/>.
    /// </summary>
    public sealed class CheckableTemplateViewModel : Workspace.WorkspaceTemplateViewModel, ICheckableListItem
    {
        private bool? _isChecked;

        /// <summary>
        /// A template with HasError becomes TemplateStatus.Error and any other becomes
        /// TemplateStatus.OK; the source control status comes in as its own argument.
        /// </summary>
        internal CheckableTemplateViewModel(TemplateInfoDTO templateInfo, SCFileStatus sourceControlStatus, IEventAggregator eventAggregator, TemplateListViewModel templateListViewModel) :
            this(templateInfo.FileName, templateInfo.Title, templateInfo.Description, templateInfo.HasError ? TemplateStatus.Error : TemplateStatus.OK, eventAggregator, templateInfo.IsAuxiliaryOnly, templateInfo.IsInserted, templateInfo.IsAssembled, sourceControlStatus, templateListViewModel) { }

        internal CheckableTemplateViewModel(string filename, string title, string description, TemplateStatus templateStatus, IEventAggregator eventAggregator, bool isAuxiliaryOnly, bool isInserted, bool isAssembled, SCFileStatus sourceControlStatus, TemplateListViewModel templateListViewModel) : base(filename, title, description, templateStatus, eventAggregator, isAuxiliaryOnly, isInserted, isAssembled, sourceControlStatus)
        {
            // The check runs before the handler is attached, so the list captured by the handler
            // is never null.
            if (templateListViewModel == null)
                throw new ArgumentNullException(nameof(templateListViewModel));

            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(IsChecked))
                {
                    templateListViewModel.UpdateList();
                }
                else
                {
                    templateListViewModel.UpdateSelectedCountList();
                }

            };
            // Set on the field, not the property, so no change event fires and the list gets no
            // update during construction; the item starts unchecked rather than null.
            _isChecked = false;
        }

        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Equal values, including null to null, are ignored, so setting the same state
                // again raises no event and causes no list update.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                }
            }
        }
    }
}
