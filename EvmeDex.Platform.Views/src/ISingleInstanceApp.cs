/*
 * Interface with one method that takes a list of string arguments.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.Views
{
  public interface ISingleInstanceApp
  {
    void SignalExternalCommandLineArgs(IList<string> args);
  }
}
