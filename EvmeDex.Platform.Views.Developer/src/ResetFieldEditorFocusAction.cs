/*
 * XAML trigger action that resets focus on its attached field editor view.
 */
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Developer {
	public class ResetFieldEditorFocusAction : TriggerAction<FieldEditorView>
	{
		protected override void Invoke(object parameter) {
			AssociatedObject.ResetFocus();
		}
	}
}
