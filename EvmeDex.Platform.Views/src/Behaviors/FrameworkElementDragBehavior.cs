/*
 * Starts a drag-and-drop operation from an element whose DataContext implements IDragable. The
 * behavior sets a flag when the left button is pressed. If the pointer then leaves the element
 * while the flag is still set, it asks the data context for the data object and allowed effects
 * and hands them to DragDrop.DoDragDrop.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Behaviors
{
  public interface IDragable
  {
    void OnBeginDrag(out IDataObject dataObject, out DragDropEffects allowedEffects);
  }

  public class FrameworkElementDragBehavior : Behavior<FrameworkElement>
  {
    private bool _isLeftMouseButtonDown;

    protected override void OnAttached()
    {
      base.OnAttached();
      this.AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
      this.AssociatedObject.MouseLeftButtonUp += AssociatedObject_MouseLeftButtonUp;
      this.AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      this.AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
      this.AssociatedObject.MouseLeftButtonUp -= AssociatedObject_MouseLeftButtonUp;
      this.AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
    }

    protected virtual void BeginDrag()
    {
      // If the DataContext is not IDragable, no drag starts, even though the button was down.
      IDragable dragable = this.AssociatedObject.DataContext as IDragable;
      if (dragable != null)
      {
        IDataObject dataObject;
        DragDropEffects allowedEffects;

        dragable.OnBeginDrag(out dataObject, out allowedEffects);
        DragDrop.DoDragDrop(this.AssociatedObject, dataObject, allowedEffects);
      }
    }

    #region Private Methods
    private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this._isLeftMouseButtonDown = true;
      // Marking the press handled stops it from bubbling to parent elements.
      e.Handled = true;
    }

    private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this._isLeftMouseButtonDown = false;
    }

    private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
    {
      if (this._isLeftMouseButtonDown)
      {
        BeginDrag();
      }

      // The flag is cleared after every leave, so at most one drag starts per press, and
      // re-entering with the button held does not start another.
      this._isLeftMouseButtonDown = false;
    }
    #endregion
  }
}
