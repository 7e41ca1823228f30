using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Controls.Extensions;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Behaviors
{
  /// <summary>
  /// Behavior to make a listbox scroll to the selected item, and optionally set focus
  /// </summary>
  public class ScrollListBoxItemIntoViewBehavior : Behavior<ListBox>
  {
    #region Public Attached Properties
    /// <summary>
    /// When true, the first TextBox found in the selected listbox item will receive focus
    /// </summary>
    public static readonly DependencyProperty AutoFocusProperty =
      DependencyProperty.RegisterAttached
      (
        "AutoFocus",
        typeof(bool),
        typeof(ScrollListBoxItemIntoViewBehavior),
        new PropertyMetadata(false)
      );

    /// <summary>
    /// When true, scrolling behavior is enabled.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
      DependencyProperty.RegisterAttached
      (
        "IsEnabled",
        typeof(bool),
        typeof(ScrollListBoxItemIntoViewBehavior),
        new PropertyMetadata(true)
      );
    #endregion

    #region Public Attached Property Getters/Setters
    public static void SetAutoFocus(DependencyObject obj, bool value)
    {
      obj.SetValue(AutoFocusProperty, value);
    }

    public static bool GetAutoFocus(DependencyObject obj)
    {
      return (bool)obj.GetValue(AutoFocusProperty);
    }

    /// <summary>
    /// The handler reads these instance values on the behavior itself, not the attached values set
    /// on the ListBox.
    /// </summary>
    public bool AutoFocus
    {
      get { return (bool)GetValue(AutoFocusProperty); }
      set { SetValue(AutoFocusProperty, value); }
    }

    public static void SetIsEnabled(DependencyObject obj, bool value)
    {
      obj.SetValue(IsEnabledProperty, value);
    }

    public static bool GetIsEnabled(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsEnabledProperty);
    }

    public bool IsEnabled
    {
      get { return (bool)GetValue(IsEnabledProperty); }
      set { SetValue(IsEnabledProperty, value); }
    }
    #endregion

    #region Overrides
    protected override void OnAttached()
    {
      base.OnAttached();
      this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
    }
    #endregion

    #region Private Methods
    private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // IsEnabled is checked on each selection change, so toggling it takes effect at the next
      // change.
      if (!this.IsEnabled)
      {
        return;
      }

      ListBox listBox = sender as ListBox;
      if (listBox != null)
      {
        //Note that we do this in an "InvokeAsync" block. If we don't, we end up executing this behavior before the new
        //item has exists in the visual tree. So we need to let the dispatcher run this after the UI thread has had a
        //chance to update.
        listBox.Dispatcher.InvokeAsync(() =>
        {
          // Forcing layout creates the item containers, which ScrollIntoView and
          // ContainerFromIndex below need.
          listBox.UpdateLayout();

          // Scrolling and focusing happen only for a single selection. With none or several items
          // selected, nothing happens.
          if (listBox.SelectedItem != null && listBox.SelectedItems.Count == 1)
          {
            listBox.ScrollIntoView(listBox.SelectedItem);

            if (this.AutoFocus)
            {
              // This is null when no container is realised for the index, and focus is then
              // skipped.
              ListBoxItem item = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.SelectedIndex) as ListBoxItem;
              if (item != null)
              {
                // Only visible text boxes count, so collapsed or hidden editors in the item
                // template are passed over.
                TextBox firstTextBox = item.GetFirstVisualChild<TextBox>((TextBox c) => { return c.IsVisible; });
                if (firstTextBox != null)
                {
                  firstTextBox.Focus();
                  // Focus() sets logical focus and Keyboard.Focus moves keyboard focus. SelectAll
                  // makes typing replace the existing text.
                  Keyboard.Focus(firstTextBox);
                  firstTextBox.SelectAll();
                }
                else
                {
                  // Without a visible TextBox the item itself takes focus, so keyboard navigation
                  // continues from the selection.
                  item.Focus();
                  Keyboard.Focus(item);
                }
              }
            }
          }
        });
      }
    }
    #endregion
  }
}
