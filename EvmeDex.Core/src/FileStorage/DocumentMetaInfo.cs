namespace EvmeDex.Core.FileStorage;

/// <summary>
/// An assembled document of a session: the file name it is stored under and its title.
/// </summary>
public class DocumentMetaInfo
{
  public string FileName { get; set; }
  public string Title { get; set; }
  public bool AllReferencedVariablesAnswered { get; set; }
  public System.Collections.Generic.IEnumerable<string> UnansweredVariables { get; set; }
}
