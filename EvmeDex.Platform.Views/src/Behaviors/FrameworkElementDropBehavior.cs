/*
 * Makes an element a drop target for a DataContext that implements IDropable. The four drag events
 * are routed to virtual handlers, and every handler marks its event handled. The handlers set the
 * drag effect from the formats the data context accepts and show or hide an optional adorner that
 * subclasses supply through CreateAdorner. On drop, they pass the dropped data and the final
 * effect to IDropable.OnDrop.
 */
using System.Linq;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Behaviors
{
  public interface IDropable
  {
    string[] DropFormats { get; }

    void OnDrop(IDataObject dataObject, DragDropEffects effect);
  }

  public class FrameworkElementDropBehavior : Behavior<FrameworkElement>
  {
    /// <summary>
    /// Read from the DataContext on the first DragEnter that finds an IDropable, then kept for
    /// later drags. While no IDropable has been found it stays null, which makes every effect None.
    /// </summary>
    private string[] _dropFormats;
    private FrameworkElementAdorner _adorner;

    #region Private Methods
    private void AssociatedObject_DragEnter(object sender, DragEventArgs e)
    {
      this.OnDragEnter(sender, e);
    }

    private void AssociatedObject_DragOver(object sender, DragEventArgs e)
    {
      this.OnDragOver(sender, e);
    }

    private void AssociatedObject_DragLeave(object sender, DragEventArgs e)
    {
      this.OnDragLeave(sender, e);
    }

    private void AssociatedObject_Drop(object sender, DragEventArgs e)
    {
      this.OnDrop(sender, e);
    }
    #endregion

    protected override void OnAttached()
    {
      base.OnAttached();
      this.AssociatedObject.AllowDrop = true;
      this.AssociatedObject.DragEnter += AssociatedObject_DragEnter;
      this.AssociatedObject.DragOver += AssociatedObject_DragOver;
      this.AssociatedObject.DragLeave += AssociatedObject_DragLeave;
      this.AssociatedObject.Drop += AssociatedObject_Drop;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      this.AssociatedObject.AllowDrop = false;
      this.AssociatedObject.DragEnter -= AssociatedObject_DragEnter;
      this.AssociatedObject.DragOver -= AssociatedObject_DragOver;
      this.AssociatedObject.DragLeave -= AssociatedObject_DragLeave;
      this.AssociatedObject.Drop -= AssociatedObject_Drop;
    }

    protected virtual FrameworkElementAdorner CreateAdorner()
    {
      return null;
    }

    /// <summary>
    /// Chooses Copy when the source allows copying and Ctrl is held, Move for any other match on an
    /// accepted format, and None when no format matches. For example, with formats ["Text"], Ctrl
    /// held and Copy allowed, the result is Copy; releasing Ctrl gives Move.
    /// </summary>
    protected virtual void SetDragDropEffects(DragEventArgs e)
    {
      if (_dropFormats != null)
      {
        string found = _dropFormats.FirstOrDefault(f => e.Data.GetDataPresent(f));
        if (found != null)
        {
          e.Effects = (e.AllowedEffects.HasFlag(DragDropEffects.Copy) && e.KeyStates.HasFlag(DragDropKeyStates.ControlKey)) ? DragDropEffects.Copy : DragDropEffects.Move;
          return;
        }
      }

      e.Effects = DragDropEffects.None;
    }

    protected virtual void OnDragEnter(object sender, DragEventArgs e)
    {
      if (_dropFormats == null)
      {
        if (this.AssociatedObject.DataContext != null)
        {
          IDropable dropable = this.AssociatedObject.DataContext as IDropable;
          if (dropable != null)
          {
            _dropFormats = dropable.DropFormats;
          }
        }
      }

      SetDragDropEffects(e);

      // CreateAdorner returns null in this class, so without an override no adorner is shown and
      // the later Update and Remove calls are skipped.
      if (_adorner == null)
      {
        this._adorner = CreateAdorner();
      }

      e.Handled = true;
    }

    protected virtual void OnDragOver(object sender, DragEventArgs e)
    {
      SetDragDropEffects(e);

      if (this._adorner != null)
      {
        this._adorner.Update();
      }

      e.Handled = true;
    }

    protected virtual void OnDragLeave(object sender, DragEventArgs e)
    {
      SetDragDropEffects(e);

      if (this._adorner != null)
      {
        this._adorner.Remove();
      }

      e.Handled = true;
    }

    protected virtual void OnDrop(object sender, DragEventArgs e)
    {
      // Effects are recomputed at drop time, so OnDrop receives the effect that matches the key
      // state at release.
      SetDragDropEffects(e);

      IDropable dropable = this.AssociatedObject.DataContext as IDropable;
      if (dropable != null)
      {
        dropable.OnDrop(e.Data, e.Effects);
      }

      if (this._adorner != null)
      {
        this._adorner.Remove();
      }

      e.Handled = true;
    }
  }
}
