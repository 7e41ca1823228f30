/*
 * Moves focus into the associated FindInScriptEditorView by calling its SetFocus whenever the
 * trigger fires.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public sealed class FindInSetFocusAction : TriggerAction<FindInScriptEditorView>
    {
        protected override void Invoke(object parameter)
        {
            AssociatedObject.SetFocus();
        }
    }
}
