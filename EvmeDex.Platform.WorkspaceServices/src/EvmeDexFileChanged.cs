/*
 * Delegate signature for a callback that receives one changed file's path.
 */
using System;

namespace EvmeDex.Platform.WorkspaceServices
{
    internal delegate void EvmeDexFileChanged(String filePath);
}
