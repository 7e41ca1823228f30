/*
 * Contract for copying a variable dictionary into the given workspace folder.
 */
namespace EvmeDex.Platform.WorkspaceServices
{
    public interface IVariableDictionaryFileProvider
    {
        void CopyVariableDictionaryToWorkspace(string workspaceFolderPath);
    }
}
