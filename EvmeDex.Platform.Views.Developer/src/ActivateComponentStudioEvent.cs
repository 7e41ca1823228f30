/*
 * Prism publish/subscribe event whose payload is a single string.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
  public class ActivateComponentStudioEvent : PubSubEvent<string>
  {
  }
}
