/*
 * Wraps a failure to save a component file, keeping the path (empty if null) and the inner
 * exception, and builds its message from a resource format.
 */
using System;
using EvmeDex.Platform.Views.Developer.Properties;

namespace EvmeDex.Platform.Views.Developer
{
  public sealed class ComponentFileSaveException : Exception
  {
    public ComponentFileSaveException(string componentFilePath, Exception innerException) : base(string.Empty, innerException)
    {
      ComponentFilePath = componentFilePath ?? string.Empty;
    }

    public override string Message =>
      string.Format(Resources.ComponentFileSaveError, ComponentFilePath);

    public string ComponentFilePath { get; }
  }
}
