/*
 * Prism publish/subscribe event that carries a RecordFieldDef payload to subscribers.
 */
using Prism.Events;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
  public class ColumnRenameEvent : PubSubEvent<RecordFieldDef>
  {
  }
}
