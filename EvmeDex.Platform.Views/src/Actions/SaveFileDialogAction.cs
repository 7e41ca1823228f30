/*
 * Trigger action that shows a standard save-file dialog configured from the request context in the
 * trigger's event arguments. When the user confirms, it copies the chosen name back into that
 * context; a parameter of any other type is ignored.
 */
using System.Windows;
using EvmeDex.Platform.Views.Triggers;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Actions
{
  public class SaveFileDialogAction : TriggerAction<FrameworkElement>
  {
    public static readonly DependencyProperty OwnerProperty =
      DependencyProperty.Register("Owner", typeof(Window), typeof(SaveFileDialogAction), new PropertyMetadata(null));

    public Window Owner
    {
      get
      {
        return (Window)GetValue(OwnerProperty);
      }

      set
      {
        SetValue(OwnerProperty, value);
      }
    }

    protected override void Invoke(object parameter)
    {
      SaveFileDialogEventArgs args = parameter as SaveFileDialogEventArgs;
      if (args != null)
      {
        SaveFileDialogRequestContext context = args.Context;

        SaveFileDialog fileDialog = new SaveFileDialog
        {
          Title = context.Title,
          AddExtension = context.AddExtension,
          CheckFileExists = context.CheckFileExists,
          CheckPathExists = context.CheckPathExists,
          DefaultExt = context.DefaultExt,
          DereferenceLinks = context.DereferenceLinks,
          FileName = context.FileName,
          Filter = context.Filter,
          FilterIndex = context.FilterIndex,
          InitialDirectory = context.InitialDirectory,
          OverwritePrompt = context.OverwritePrompt,
          ValidateNames = context.ValidateNames
        };
        // Unlike the open-file action, the owner comes only from Owner; with none set, the dialog
        // is shown unowned.
        if (this.Owner != null)
        {
          context.DialogResult = fileDialog.ShowDialog(this.Owner).GetValueOrDefault();
        }
        else
        {
          context.DialogResult = fileDialog.ShowDialog().GetValueOrDefault();
        }
        // A null or false dialog result leaves FileName and FileNames untouched, so the context
        // still holds its initial suggestion.
        if (context.DialogResult)
        {
          context.FileName = fileDialog.FileName;
          context.FileNames = fileDialog.FileNames;
        }
      }
    }
  }
}
