using EvmeDex.Platform.Controls.Extensions;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Provides attached properties and methods related to a concept we term 
  /// <b>enhanced focus scopes</b>. Enhanced focus scopes extend the default 
  /// WPF focus model, allowing an element inside a focus scope to 
  /// <b>know</b> whether it was focused previously whenever the parent 
  /// focus scope gets focused.
  /// </summary>
  public static class EnhancedFocusScope
  {
    /// <summary>
    /// Identifies the IsEnhancedFocusScope attached property, which can 
    /// be applied to control instances through XAML and can be retrieved 
    /// or set programmatically using the <see cref="GetIsEnhancedFocusScope"/> 
    /// and <see cref="SetIsEnhancedFocusScope"/> methods.
    /// </summary>
    public static readonly DependencyProperty IsEnhancedFocusScopeProperty =
      DependencyProperty.RegisterAttached("IsEnhancedFocusScope",
        typeof(bool), typeof(EnhancedFocusScope),
        new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsEnhancedFocusScopeChanged)));

    /// <summary>
    /// Sets the current focus within the specified scope.
    /// </summary>
    /// <param name="scope">
    /// Focus scope for which to set focus on an active element.
    /// </param>
    public static void SetFocusOnActiveElementInScope(UIElement scope)
    {
      // The element WPF stored as focused in this scope, kept up to date by OnGotKeyboardFocus for
      // enhanced scopes.
      IInputElement focusedElement = FocusManager.GetFocusedElement(scope);

      if (focusedElement != null)
      {
        Keyboard.Focus(focusedElement);
      }
      else
      {
        // Nothing stored yet, so focus goes to the first focusable element in the scope.
        scope.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
      }
    }

    /// <summary>
    /// Returns the value of the IsEnhancedFocusScope attached property 
    /// for the specified target element.
    /// </summary>
    /// <param name="element">Object for which to retrieve the value.</param>
    /// <returns>True if the element is an enhanced focus scope; otherwise, false.</returns>
    public static bool GetIsEnhancedFocusScope(UIElement element)
    {
      return (bool)element.GetValue(IsEnhancedFocusScopeProperty);
    }

    /// <summary>
    /// Sets the value of the IsEnhancedFocusScope attached property 
    /// for the specified target element.
    /// </summary>
    /// <param name="element">Object for which to set the value.</param>
    /// <param name="value">Value to set for the object.</param>
    public static void SetIsEnhancedFocusScope(UIElement element, bool value)
    {
      element.SetValue(IsEnhancedFocusScopeProperty, value);
    }

    /// <summary>
    /// Invoked when the IsEnhancedFocusScope attached property is being
    /// set on a specified element.
    /// </summary>
    /// <param name="depObj">Target element on which we are setting the property.</param>
    /// <param name="e">Information about the old and new property values.</param>
    private static void OnIsEnhancedFocusScopeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      // Setting the property on a non-UIElement has no effect.
      UIElement element = depObj as UIElement;

      //Ignore any value that's not a UIElement
      if (element == null)
      {
        return;
      }

      //If we are adding an enhanced focus scope
      if ((bool)e.NewValue)
      {
        //Enable the "default" focus scope properties
        FocusManager.SetIsFocusScope(element, true);

        //Hook into the GotKeyboardFocus event so we can keep track of the
        //focused element
        element.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus);
      }
      //Otherwise, we are removing an enhanced focus scope
      else
      {
        //Disable the "default" focus scope properties
        FocusManager.SetIsFocusScope(element, false);

        //Stop listening for the GotKeyboardFocus event since we don't have
        //to keep track of the focused element anymore
        element.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus);
      }
    }

    /// <summary>
    /// Handles the GotKeyboardFocus event by keeping track of the focused
    /// element within individual enhanced focus scopes.
    /// </summary>
    /// <param name="sender">Object sending the event.</param>
    /// <param name="e">Event-specific arguments.</param>
    private static void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      //Keep track of the element that WPF saves as the focus scope's focused
      //element
      IInputElement focusScopeFocusedElement = null;

      //The proposed new focus element (the element that's going to get
      //the focus)
      IInputElement proposedNewFocus = e.NewFocus;

      //If the source element is not the actually focussed element (usually this means that the control has lost its focus too!), and if its visual child is
      //not the actually kyboard focussed element,
      //however still has a keyboard focus within,
      //its visual child
      //is probably the element that is currently focused,
      //hence retrieve it and use it for the "new focussed element" in our enhanced focus scope implementation.
      if ( proposedNewFocus is FrameworkElement frameworkElement && !frameworkElement.IsKeyboardFocused && frameworkElement.IsKeyboardFocusWithin )
      {
        // When the target only has focus within it, the focused visual child is stored instead, so
        // later restoring focus reaches that child and not its container.
        focusScopeFocusedElement = frameworkElement.GetFirstVisualChild<FrameworkElement>( child => child.IsKeyboardFocused );
      }

      // Fall back to the proposed element when no focused child was found or the target already
      // holds focus itself.
      if ( focusScopeFocusedElement == null )
      {
        focusScopeFocusedElement = proposedNewFocus;
      }

      //Walk up the tree from the proposed new focus
      for (DependencyObject depObj = proposedNewFocus as DependencyObject; depObj != null; depObj = VisualTreeHelper.GetParent(depObj))
      {
        //If WPF's native focus scopes are enabled on this element (recall
        //that they are enabled on all enhanced focus scopes)
        if (FocusManager.GetIsFocusScope(depObj))
        {
          // Do not change the FocusScope.FocusedElement for SyntaxEditors and DataGridCells. If the selected row is switched away from and then back to that row, we'd end up with weird behavior here,
          // where the cell isn't actually focused, the row is focused which shouldn't be. currently selected row would be confused with Focus().
          if ( !(proposedNewFocus is SyntaxEditor) && !(proposedNewFocus is System.Windows.Controls.DataGridCell) )
          {
            //We store what WPF thinks has focus within the focus scope
            //because it will use this to restore the focus to a scope whenever
            //we focus the focus scope itself later on
            depObj.SetValue(FocusManager.FocusedElementProperty, focusScopeFocusedElement);
          }

          //Stop walking up the tree as soon as we find the first focus scope
          //that is not an enhanced focus scope
          if (!(bool)depObj.GetValue(IsEnhancedFocusScopeProperty))
          {
            // Ordinary focus scopes get the stored element but end the walk, so only a chain of
            // enhanced scopes up to and including the first plain scope is updated.
            break;
          }
        }
      }
    }
  }
}
