/*
 * Represents one editable cell of a fixed-table data grid, wrapping its text in a
 * TemplatableTextPropertyViewModel bound to this cell's Content property. Changing Content raises
 * change notifications and the ContentChanged event. Changing ErrorText notifies FoundErrors and
 * raises the Validate event.
 */
using System;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class FixedTableDataGridCell : BindableBase, IFixedTableDataGridCell
    {
        private string _content = "";
        private string _errorText;

        public FixedTableDataGridCell(string content, ComponentPropertyTemplateModel template, IDialogService dialogService, ISchedulerProvider schedulerProvider, IEventAggregator eventAggregator)
        {
            // Content is set before TemplateViewModel exists, so no listener sees this first
            // ContentChanged.
            Content = content;
            TemplateViewModel = new TemplatableTextPropertyViewModel(schedulerProvider, dialogService, template, this, "Content", eventAggregator);
        }


        public string Content
        {
            get { return _content; }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    // ErrorText is announced without being changed, so bindings re-read it for the
                    // new content.
                    RaisePropertyChanged("ErrorText");
                    RaisePropertyChanged(nameof(Content));
                    RaiseContentChanged();
                }
            }
        }

        public TemplatableTextPropertyViewModel TemplateViewModel { get; }

        public event EventHandler<EventArgs> Validate;
        public event EventHandler<EventArgs> ContentChanged;

        public bool FoundErrors
        {
            get
            {
                // Derived from ErrorText: any non-empty text counts as an error.
                return !string.IsNullOrEmpty(ErrorText);
            }
        }

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                if (value != _errorText)
                {
                    _errorText = value;
                    RaisePropertyChanged("ErrorText");
                    RaisePropertyChanged("FoundErrors");
                    // Validate is raised only when the error text actually changes, after both
                    // property notifications.
                    Validate?.Invoke(this, new EventArgs());
                }
            }
        }

        private void RaiseContentChanged()
        {
            var eventHandler = ContentChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new EventArgs());
            }
        }
    }
}
