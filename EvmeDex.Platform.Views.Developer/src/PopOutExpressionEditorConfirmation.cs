using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.EventArgs;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction context that supports editing an expression.
    /// Specific implementation for Advanced Editor.
    /// </summary>
    public sealed class PopOutExpressionEditorConfirmation : RequestContextBase
    {
        /// <summary>
        /// Interaction context passed to the pop-out expression editor, carrying the script
        /// context, the text being edited and the event aggregator.
        /// </summary>
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

        public PopOutExpressionEditorConfirmation(IScriptEditContext scriptEditContext, string expressionText, IEventAggregator eventAggregator, string title)
        {
            // Both the script context and the aggregator are required because the editor view
            // model dereferences them; the expression text and title may be null.
            if (scriptEditContext == null)
            {
                throw new System.ArgumentNullException("scriptEditContext"); // must never be null!
            }
            if (eventAggregator == null)
            {
                throw new System.ArgumentNullException("eventAggregator");
            }
            ScriptEditContext = scriptEditContext;
            ExpressionText = expressionText;
            EventAggregator = eventAggregator;
            Title = title;
        }

        public override string Title { get; }

        /// <summary>
        /// ScriptEditContext for a popped out expression editor.
        /// </summary>
        public IScriptEditContext ScriptEditContext { get; private set; }

        /// <summary>
        /// Gets or sets the expression text that's being edited.
        /// </summary>
        public string ExpressionText { get; set; }
        public IEventAggregator EventAggregator { get; }
    }
}
