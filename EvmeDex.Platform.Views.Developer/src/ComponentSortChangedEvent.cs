using Prism.Events;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer
{
  /// <summary>
  /// Internal event raised when the component sort order changes.
  /// </summary>
  internal sealed class ComponentSortChangedEvent : PubSubEvent<SortChangedEventArgs>
  {
  }
}
