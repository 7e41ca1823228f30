/*
 * Trigger action that opens either a folder picker or a standard open-file dialog, as chosen by
 * the request context in the trigger's event arguments. Settings flow from the context into the
 * dialog, the dialog runs modally, and when the user accepts, the chosen path or paths are copied
 * back into the same context. The owner window comes from Owner, else from the nearest Window
 * above VisualOwner in the visual tree, else the dialog runs unowned.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.SourceControl.SubversionPlugin;
using EvmeDex.Platform.Views.Triggers;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Actions
{
  public class OpenFileDialogAction : TriggerAction<FrameworkElement>
  {
    public static readonly DependencyProperty OwnerProperty =
      DependencyProperty.Register("Owner", typeof(Window), typeof(OpenFileDialogAction), new PropertyMetadata(null));

    /// <summary>
    /// Fallback used to find an owner when Owner is not set: the action walks up from this control
    /// to its enclosing Window.
    /// </summary>
    public static readonly DependencyProperty VisualOwnerProperty =
      DependencyProperty.Register("VisualOwner", typeof(UserControl), typeof(OpenFileDialogAction), new PropertyMetadata(null));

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

    public UserControl VisualOwner
    {
      get
      {
        return (UserControl)GetValue(VisualOwnerProperty);
      }

      set
      {
        SetValue(VisualOwnerProperty, value);
      }
    }

    protected override void Invoke(object parameter)
    {
      OpenFileDialogEventArgs args = parameter as OpenFileDialogEventArgs;
      if (args != null)
      {
        OpenFileDialogRequestContext context = args.Context;

        // Owner wins over VisualOwner. If both are null, or VisualOwner has no Window ancestor,
        // owner stays null and the unowned ShowDialog overload is used.
        Window owner = null;
        if (this.Owner != null)
        {
          owner = this.Owner;
        }
        else if (this.VisualOwner != null)
        {
          owner = this.VisualOwner.GetVisualParent<Window>();
        }

        if (context.IsFolderSelect)
        {
          FolderSelectDialog folderSelectDialog = new FolderSelectDialog
          {
            Title = context.Title,
            InitialDirectory = context.InitialDirectory,
            ValidateFolder = context.FolderValidator
          };
          if (owner != null)
          {
            context.DialogResult = folderSelectDialog.ShowDialog(owner);
          }
          else
          {
            context.DialogResult = folderSelectDialog.ShowDialog();
          }
          // Only an accepted selection overwrites FileName; on cancel the context keeps the
          // FileName it already held.
          if (context.DialogResult == true)
          {
            context.FileName = folderSelectDialog.FolderName;
          }
        }
        else
        {
          // FileName and FilterIndex from the context seed the dialog and are read back after
          // acceptance, so they make a round trip: a filter the user picks at index 2 comes back
          // as FilterIndex 2.
          OpenFileDialog fileDialog = new OpenFileDialog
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
            ValidateNames = context.ValidateNames,
            Multiselect = context.Multiselect,
            ShowReadOnly = context.ShowReadOnly
          };
          if (owner != null)
          {
            // GetValueOrDefault maps a null dialog result to false, so DialogResult is true only
            // when the user confirmed.
            context.DialogResult = fileDialog.ShowDialog(owner).GetValueOrDefault();
          }
          else
          {
            context.DialogResult = fileDialog.ShowDialog().GetValueOrDefault();
          }
          if (context.DialogResult)
          {
            context.FileName = fileDialog.FileName;
            context.FileNames = fileDialog.FileNames;
            context.FilterIndex = fileDialog.FilterIndex;
          }
        }
      }
    }
  }
}
