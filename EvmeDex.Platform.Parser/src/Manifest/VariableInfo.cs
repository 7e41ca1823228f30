/*
 * Manifest entry for one answerable variable, with its type label, the options for select, choice
 * and table types, and its repeat depth.
 */
using EvmeDex.Platform.Components;
using System.Collections.Generic;

namespace EvmeDex.Platform.Parser.Manifest
{
  public class VariableInfo
  {
    public string Name { get; set; }
    public string Type { get; set; }
    public List<string> SelectOptions { get; set; }
    public string OptionSource { get; set; }
    public object TableOptions { get; set; }
    public int MaxRepeatDepth { get; set; }
  }
}
