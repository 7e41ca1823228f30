/*
 * Holds one ResourceAccessor for FieldEditorLocResources, created once and shared by all callers.
 */
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources
{
  public static class FieldEditorResources
  {
    public static ResourceAccessor Resources { get; } = new ResourceAccessor("FieldEditorLocResources");
  }
}
