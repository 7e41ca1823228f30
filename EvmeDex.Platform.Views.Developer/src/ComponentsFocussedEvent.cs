using Prism.Events;
using System.Collections.Generic;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Event carrying the set of components that currently have focus.
  /// </summary>
  public class ComponentsFocussedEvent : PubSubEvent<IEnumerable<IComponentDescriptor>>
  {
  }
}
