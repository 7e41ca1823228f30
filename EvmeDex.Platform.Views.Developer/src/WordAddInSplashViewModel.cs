/*
 * Splash screen view model that shows a localized status line, starting from the "Initializing"
 * resource string. The constructor subscribes at once to two aggregator events: one replaces the
 * message and the other appends to it. UnSubscribeFromEvents removes the same two handlers.
 */
using Prism.Events;
using System;

namespace EvmeDex.Platform.Views.Developer
{
  public class WordAddInSplashViewModel : ManagedEventsBaseViewModel
  {
    /// <summary>
    /// Static, so every instance shares one accessor for the "WordAddInSplashResources" set.
    /// </summary>
    private static readonly EvmeDex.Platform.Views.Common.ResourceAccessor s_resourceAccessor = new EvmeDex.Platform.Views.Common.ResourceAccessor("WordAddInSplashResources");

    private string _statusMessage = s_resourceAccessor.GetLocalizedString("Initializing");

    public WordAddInSplashViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
    {
      // This check runs only after the base constructor has already received the aggregator.
      if (null == eventAggregator) { throw new ArgumentNullException("eventAggregator"); }

      SubscribeToEvents();
    }

    public string StatusMessage
    {
      get { return _statusMessage; }
      internal set
      {
        // An equal value raises no notification, so resending the same status leaves bindings
        // untouched.
        if (value != _statusMessage)
        {
          _statusMessage = value;
          this.RaisePropertyChanged("StatusMessage");
        }
      }
    }

    public override void SubscribeToEvents( )
    {
      _eventAggregator.SubscribeToEvent<SplashStatusUpdateMessageEvent, string>(SetStatusMessage, ref _refCount);
      _eventAggregator.SubscribeToEvent<SplashStatusUpdateMessageAppendEvent, string>(AppendStatusMessage, ref _refCount);
    }

    public override void UnSubscribeFromEvents( )
    {
      _eventAggregator.UnSubscribeFromEvent<SplashStatusUpdateMessageEvent, string>(SetStatusMessage, ref _refCount);
      _eventAggregator.UnSubscribeFromEvent<SplashStatusUpdateMessageAppendEvent, string>(AppendStatusMessage, ref _refCount);
    }

    // Named handlers, so that unsubscribing removes the very delegates subscribed.
    private void SetStatusMessage(string s) => StatusMessage = s;
    /// <summary>
    /// Appending goes through the setter, so "Loading" plus "..." becomes "Loading..." with one
    /// notification, while an empty append raises none.
    /// </summary>
    private void AppendStatusMessage(string s) => StatusMessage += s;
  }
}
