/*
 * Holds the user's save choice for a multiple-choice options change. A notification object is
 * handed to the view model through Notification, and MakeSelectionCommand writes the chosen
 * MCChangeSaveOption back into it for the caller to read once the interaction ends.
 */
using Prism.Commands;
using Prism.Mvvm;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Class represents the notification for multiple chioce options change
  /// </summary>
  public class MCOptionsChangeNotification : RequestContextBase
  {
    private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

    public MCChangeSaveOption MCChangeSaveOption { get; set; }

    public MCOptionsChangeNotification() : base()
    {
      // Starts at Default, so a caller that reads the option before any selection gets Default.
      MCChangeSaveOption = MCChangeSaveOption.Default;
      Title = s_resourceAccessor.GetLocalizedString("EvmeDex");
    }

    public override string Title { get; }

    public object Content { get; set; }
  }

  /// <summary>
  /// View model for multiple chioce options change
  /// </summary>
  public class MCOptionsChangeVM : BindableBase
  {
    private MCOptionsChangeNotification _notification;

    public MCOptionsChangeVM()
    {
      MakeSelectionCommand = new DelegateCommand<MCChangeSaveOption?>(MakeSelection);
    }

    public DelegateCommand<MCChangeSaveOption?> MakeSelectionCommand { get; private set; }

    private void MakeSelection(MCChangeSaveOption? option)
    {
      // A null command parameter is stored as Default.
      _notification.MCChangeSaveOption = option ?? MCChangeSaveOption.Default;
    }

    public RequestContextBase Notification
    {
      get => _notification;
      set
      {
        // A notification of any other RequestContextBase type is ignored: the previous
        // notification stays and no change is raised.
        if (value is MCOptionsChangeNotification mcOptionsNotification)
        {
          _notification = mcOptionsNotification;
          RaisePropertyChanged(nameof(Notification));
        }
      }
    }
  }
}
