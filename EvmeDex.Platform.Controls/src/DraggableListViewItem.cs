/*
 * Holds back the mouse-down on an already selected item when no Shift or Ctrl key is pressed, so
 * pressing it keeps the current multi-selection intact for a drag. The skipped down handling runs
 * on button-up instead.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace EvmeDex.Platform.Controls
{
	internal class DraggableListViewItem : ListViewItem
	{
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			if (!IsSelected || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl)) {
				base.OnMouseLeftButtonDown(e);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			if (!IsSelected || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl)) {
				base.OnMouseLeftButtonUp(e);
			} else {
				base.OnMouseLeftButtonDown(e);
			}
		}
	}
}
