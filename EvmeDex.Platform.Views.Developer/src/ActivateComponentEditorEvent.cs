/*
 * Prism publish/subscribe event that carries a Component payload to subscribers.
 */
using Prism.Events;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
  public class ActivateComponentEditorEvent : PubSubEvent<Component>
  {
  }
}
