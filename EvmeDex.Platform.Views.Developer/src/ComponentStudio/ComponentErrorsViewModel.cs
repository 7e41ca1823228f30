/*
 * Shows component errors in a docked tool window and lets the user jump to where each error
 * occurred. ComponentErrorsViewModel holds a collection of ComponentErrorViewModel wrappers, and
 * the error count and the title are both derived from that collection. GotoErrorCommand takes one
 * wrapper and looks up the descriptor for the wrapper's top-level component name. It then
 * publishes an event asking for that component to be opened and awaits the completion task carried
 * by the event args. Only after that does it publish a second event carrying the parser stack
 * entry, so the editor is open when the location arrives.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Events;

using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ComponentErrorsViewModel : ToolItemViewModel
    {
        public ComponentErrorsViewModel(IComponentRepositoryContext context, IEventAggregator eventAggregator, Side dockSide, DockingWindowState state)
            : base(dockSide, state, null, s_resourceAccessor.GetLocalizedString("Errors"))
        {
            // The tool item's Data refers back to this view model itself.
            Data = this;
            ComponentRepositoryContext = context;
            EventAggregator = eventAggregator;
            // The command parameter is the clicked error wrapper, passed straight to
            // GotoErrorLocation.
            GotoErrorCommand = new DelegateCommand<ComponentErrorViewModel>(GotoErrorLocation);
        }

        private IComponentRepositoryContext ComponentRepositoryContext { get; }
        public IEventAggregator EventAggregator { get; }
        public DelegateCommand<ComponentErrorViewModel> GotoErrorCommand { get; }

        private ObservableCollection<ComponentErrorViewModel> _errors;
        public ObservableCollection<ComponentErrorViewModel> Errors
        {
            get
            {
                return _errors;
            }

            set
            {
                // This is a reference comparison, so assigning the same instance raises nothing.
                // Adding items to the current collection also raises none of these notifications;
                // only replacing the collection refreshes ErrorCount and Title.
                if (_errors != value)
                {
                    _errors = value;

                    // ErrorCount and Title are computed from _errors, so they are re-announced
                    // together with Errors.
                    RaisePropertyChanged("Errors");
                    RaisePropertyChanged("ErrorCount");
                    RaisePropertyChanged("Title");

                    // A null or empty collection leaves IsOpen as it is, so clearing the errors
                    // does not close the window.
                    if (_errors?.Count > 0)
                    {
                        IsOpen = true;
                    }
                }
            }
        }

        public int ErrorCount
        {
            get
            {
                // A null collection counts as zero errors.
                return _errors?.Count ?? 0;
            }
        }

        public override string Title
        {
            get
            {
                // For example, with three errors the title is the localized "Errors" text followed
                // by " (3)"; with none, there is no count suffix.
                if (ErrorCount == 0)
                {
                    return s_resourceAccessor.GetLocalizedString("Errors");
                }
                return s_resourceAccessor.GetLocalizedString("Errors") + $" ({ErrorCount})";
            }

            // The setter ignores its value, so the title is always computed from ErrorCount.
            protected set
            {
            }
        }

        /// <summary>
        /// Returns a one-element sequence holding the component's descriptor, or null when no
        /// component has that name. Callers treat null as "nothing to open".
        /// </summary>
        private IEnumerable<IComponentDescriptor> GetSingleDescriptorInIEnumerable(string componentName)
        {
            var comp = ComponentRepositoryContext.FindComponent(componentName);
            if (comp != null)
            {
                return Enumerable.Repeat(ComponentRepositoryContext.GetDescriptor(comp), 1);
            }

            return null;
        }

        private async void GotoErrorLocation(ComponentErrorViewModel error)
        {
            // A null wrapper, a null ErrorInfo or a missing top stack entry ends the command
            // without doing anything.
            var stackEntry = error?.Error?.TopAsStackEntry;

            if (stackEntry == null)
            {
                return;
            }

            // Each of the three handled stack entry types follows the same steps: open the
            // component, wait, then publish the matching location event. Stack entries of any
            // other type are ignored.
            if (stackEntry is ComponentScriptParserStackEntry)
            {
                var scriptParserEntry = stackEntry as ComponentScriptParserStackEntry;
                var descriptors = GetSingleDescriptorInIEnumerable(error.ComponentName);
                // If the component can no longer be found, neither event is published.
                if (descriptors != null)
                {
                    var eventArgs = new OpenComponentsWithTaskEventArgs
                    {
                        ComponentDescriptors = descriptors
                    };

                    EventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(eventArgs);
                    // The open event's subscriber supplies this task. Awaiting it ensures the
                    // component's editor exists before the location event below is sent.
                    await eventArgs?.CompletionTask;

                    // The editor uses this script parser entry to move to the error position.
                    EventAggregator.GetEvent<GoToComponentScriptErrorLocation>().Publish(scriptParserEntry);
                }
            }
            else if (stackEntry is ComponentTextParserStackEntry)
            {
                var textParserEntry = stackEntry as ComponentTextParserStackEntry;
                var descriptors = GetSingleDescriptorInIEnumerable(error.ComponentName);
                if (descriptors != null)
                {
                    var eventArgs = new OpenComponentsWithTaskEventArgs()
                    {
                        ComponentDescriptors = descriptors
                    };

                    EventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(eventArgs);
                    await eventArgs?.CompletionTask;

                    // Same open-wait-publish order, here carrying the text parser entry.
                    EventAggregator.GetEvent<GoToComponentTextErrorLocation>().Publish(textParserEntry);
                }
            }
            else if (stackEntry is VariableListParserStackEntry)
            {
                var varListStackEntry = stackEntry as VariableListParserStackEntry;
                var descriptors = GetSingleDescriptorInIEnumerable(error.ComponentName);
                if (descriptors != null)
                {
                    var eventArgs = new OpenComponentsWithTaskEventArgs
                    {
                        ComponentDescriptors = descriptors
                    };

                    EventAggregator.GetEvent<OpenComponentsWithTaskEvent>().Publish(eventArgs);
                    await eventArgs?.CompletionTask;

                    // Same open-wait-publish order, here carrying the variable list parser entry.
                    EventAggregator.GetEvent<GoToVariableListErrorLocation>().Publish(varListStackEntry);
                }
            }
        }

        /// <summary>
        /// A single static accessor, shared by all instances, supplies the localized title text.
        /// </summary>
        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
    }

    /// <summary>
    /// A read-only wrapper around one ErrorInfo, exposing its message and the top-level component
    /// name used for navigation.
    /// </summary>
    public class ComponentErrorViewModel
    {
        public ComponentErrorViewModel(ErrorInfo error)
        {
            if (error == null)
            {
                // Rejecting null here lets both properties dereference Error without checks.
                throw new ArgumentNullException("error");
            }

            Error = error;
        }

        public string ComponentName
        {
            get
            {
                // This is the name GotoErrorLocation passes to FindComponent, so errors raised in
                // nested parts lead to their top-level component.
                return Component.GetTopLevelName(Error.ComponentName);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return Error.Message;
            }
        }

        public ErrorInfo Error { get; }
    }
}
