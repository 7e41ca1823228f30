/*
 * Delegate signature for a callback that receives the paths of several deleted files.
 */
using System;

namespace EvmeDex.Platform.WorkspaceServices
{
    internal delegate void EvmeDexFilesDeleted(String[] filePaths);
}
