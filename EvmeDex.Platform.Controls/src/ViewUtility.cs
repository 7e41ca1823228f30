using Microsoft.Xaml.Behaviors;
using Microsoft.Xaml.Behaviors.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EvmeDex.Platform.Controls
{
  /// <summary>
  /// This removes triggers from objects (like controls or windows) and recursively will remove it's
  /// children's triggers also
  /// This is a required step in removing any object in WPF and deallocating the memory
  /// </summary>
  public class ViewUtility
  {
    public static void RemoveTriggersAndBehaviorsRecursively(object current)
    {
      if (current is DependencyObject parent)
      {
        RemoveTriggersAndBehaviors(parent);

        //If this object is disposable, dispose it
        var parentDisposable = parent as IDisposable;
        // The parent is disposed before its visual children are walked.
        if (parentDisposable != null)
        {
          parentDisposable.Dispose();
        }

        for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++)
        {
          RemoveTriggersAndBehaviorsRecursively(VisualTreeHelper.GetChild(parent, index));
        }
      }
    }

    /// <summary>
    /// Works on one object only; RemoveTriggersAndBehaviorsRecursively covers its visual
    /// descendants.
    /// </summary>
    public static void RemoveTriggersAndBehaviors(DependencyObject parent)
    {
      //Remove triggers
      var triggerCollection = Interaction.GetTriggers(parent);
      // Actions are emptied and triggers disposed inside the loop. The collection itself is
      // cleared only afterward, because changing it during the foreach throws.
      foreach (Microsoft.Xaml.Behaviors.TriggerBase trigger in triggerCollection)
      {
        trigger.Actions.Clear();

        //If this object is disposable, dispose it
        var triggerDisposable = trigger as IDisposable;
        if (triggerDisposable != null)
        {
          triggerDisposable.Dispose();
        }
      }
      triggerCollection.Clear();

      //Remove behaviors
      var behaviorCollection = Interaction.GetBehaviors(parent);
      behaviorCollection.Clear();

      //Remove bindings
      BindingOperations.ClearAllBindings(parent);
    }
  }
}
