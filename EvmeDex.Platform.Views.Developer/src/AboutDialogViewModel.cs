/*
 * Turns an about-dialog request into bindable display properties, with both version values
 * prefixed by "Version " and null or empty values when no request is set. Setting Notification or
 * opening the dialog raises change notifications for every derived property, so the view re-reads
 * them from the current context.
 */
using System;
using System.Reflection;
using Prism.Services.Dialogs;
using System.Windows.Media;

namespace EvmeDex.Platform.Views.Developer
{
  public class AboutDialogViewModel : DialogViewModelBase<AboutDialogInteractionRequest>
  {
    public AboutDialogInteractionRequest Notification
    {
      get { return Context; }
      set
      {
        // A null request throws, and Context keeps its previous value.
        if (value == null)
        {
          throw new Exception(string.Format("Attempt to create an AboutDialogViewModel for an interaction request type of '{0}' when expecting a type of '{1}'.",
            value?.GetType().AssemblyQualifiedName, typeof(AboutDialogInteractionRequest).AssemblyQualifiedName));
        }

        Context = value;
        UpdatePropertyBindings();
        RaisePropertyChanged(nameof(Notification));
      }
    }

    public ImageSource DisplayIcon => Context?.DisplayIcon;

    public string DisplayName => Context?.DisplayName;

    public string AssemblyTitle => Context?.AssemblyTitle;

    public string AssemblyVersion
    {
      get
      {
        return Context?.AssemblyVersion != null ? String.Format("Version {0}", Context.AssemblyVersion) : String.Empty;
      }
    }

    public string AssemblyFileVersion
    {
      get
      {
        return Context?.AssemblyFileVersion != null ? "Version " + Context.AssemblyFileVersion : String.Empty;
      }
    }

    public string ProductTitle => Context?.Product;

    public string CopyrightNotice => Context?.Copyright;

    public string Trademark => Context?.Trademark;

    public override void OnDialogOpened(IDialogParameters parameters)
    {
      base.OnDialogOpened(parameters);

      UpdatePropertyBindings();
    }

    /// <summary>
    /// Each derived property is listed by name here. A new property computed from Context must be
    /// added, or bound views will not refresh it.
    /// </summary>
    private void UpdatePropertyBindings()
    {
      RaisePropertyChanged(nameof(DisplayIcon));
      RaisePropertyChanged(nameof(DisplayName));
      RaisePropertyChanged(nameof(AssemblyTitle));
      RaisePropertyChanged(nameof(AssemblyVersion));
      RaisePropertyChanged(nameof(AssemblyFileVersion));
      RaisePropertyChanged(nameof(ProductTitle));
      RaisePropertyChanged(nameof(CopyrightNotice));
      RaisePropertyChanged(nameof(Trademark));
    }
  }
}
