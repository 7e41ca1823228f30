/*
 * Prism pub-sub event with no payload; publishing it only notifies its subscribers.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views {
    public class CloseTutorialPaneEvent : PubSubEvent { }
}
