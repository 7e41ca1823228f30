/*
 * Holds what the manifest gathers about one dialog: its parent and child dialogs, the variables it
 * lists, its repeat depth and the templates it belongs to.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Parser.Manifest
{
  internal class DialogInfo
  {
    public string Name { get; set; }
    public string ParentDialog { get; set; }
    public List<string> ChildDialogs { get; } = new List<string>();
    public List<string> Variables { get; } = new List<string>();
    public int MaxRepeatDepth { get; set; }
    public List<string> Templates { get; } = new List<string>();
  }
}
