/*
 * Decides whether to show a warning that an If expression is empty, from the current selection
 * state and the expression field's choice. Bindings are told to re-read the flag whenever the
 * expression's resolved choice changes.
 */
using System.Windows;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer
{
    public class IfExpressionWarningVM : BindableBase, IIfExpressionWarningVM
    {
        private IFieldProperty<string> _expression;
        private ISelectionMonitor _selectionMonitor;

        /// <summary>
        /// True if the selection is in a field and the If Expression is empty.
        /// </summary>
        public bool IsEmptyWarningVisible
        {
            get
            {
                // Only a Choice exactly equal to the empty string counts, and the selection must
                // also be inside a field.
                return _selectionMonitor.IsSelectionInField && (_expression.Choice == "");
            }
        }

        public IfExpressionWarningVM(IFieldProperty<string> expression, ISelectionMonitor selectionMonitor)
        {
            _expression = expression;
            _selectionMonitor = selectionMonitor;

            _expression.AddResolvedChoiceChangedHandler((s, e) => { base.RaisePropertyChanged(nameof(this.IsEmptyWarningVisible)); });
        }
    }
}
