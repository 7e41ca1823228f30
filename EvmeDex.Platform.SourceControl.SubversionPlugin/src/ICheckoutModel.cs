/*
 * Declares one operation that takes a local path string and returns a Uri.
 */
using System;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
  public interface ICheckoutModel
  {
    Uri CheckForExistingRepository(string localPath);
  }
}
