/*
 * Opens a pop-out expression editor dialog seeded with the current expression and, if the user
 * confirms, passes the trimmed edited text to a caller-supplied setter. Either constructor builds
 * one edit context for the value type, and every popup from this instance reuses it.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
    public class PopOutExpressionEditorRequester : BindableBase
    {
        public PopOutExpressionEditorRequester(ValType valType, IScriptEditContextFactory scriptEditContextFactory)
        {
            _scriptEditContext = scriptEditContextFactory.CreateScriptEditContext(valType);
        }

        public PopOutExpressionEditorRequester(ValType valType, IEditorComponentContext context, IEventAggregator eventAggregator)
        {
            _scriptEditContext = new ScriptEditContext(context, valType, eventAggregator);
        }

        /// <summary>
        /// The getter runs once, before the dialog opens, so the editor starts from the expression
        /// as it stands at that moment.
        /// </summary>
        public void EditExpressionPopup(GetExpression expressionGetter, SetExpression expressionSetter, IEventAggregator eventAggregator, IDialogService dialogService)
        {
            var requestExpression = expressionGetter();

            var request = new PopOutExpressionEditorConfirmation(
                _scriptEditContext, requestExpression, eventAggregator, s_componentManagerResourceAccessor.GetLocalizedString("Expression"));
            dialogService.ShowNotification("PopOutExpressionEditorView", request, r =>
            {
                // Nothing is written back unless the dialog was confirmed, and a null
                // ExpressionText reaches the setter as null because the trim is null-conditional.
                if (request.Confirmed)
                {
                    expressionSetter(request.ExpressionText?.Trim());
                }
            });
        }

        private IScriptEditContext _scriptEditContext;
        private static readonly ResourceAccessor s_componentManagerResourceAccessor = new ResourceAccessor("ComponentManagerViewResources");
    }
}
