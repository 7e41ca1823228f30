/*
 * Defines an internal Prism pub-sub event that delivers SortChangedEventArgs payloads to its
 * subscribers.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Prism.Events;

namespace EvmeDex.Platform.Author.Sorting;

internal sealed class TemplateSortChangedEvent : PubSubEvent<SortChangedEventArgs>
{
}
