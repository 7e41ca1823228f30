using System;
using System.IO;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// Copies the Variable Dictionary file to the Author workspace.
    /// </summary>
    public class VariableDictionaryFileProvider : IVariableDictionaryFileProvider
    {
        /// <summary>
        ///     The name recommended for the Variable Dictionary File.
        /// </summary>
        /// 
        private string VariableDictionaryFileName { get; } = "variabledictionary.hvd";

        /// <summary>
        /// Does nothing when no dictionary path is configured. Otherwise the workspace path is
        /// checked before the dictionary file.
        /// </summary>
        public void CopyVariableDictionaryToWorkspace(string workspaceFolderPath)
        {
            var variableDictionaryFilePath = GetVariableDictionaryFilePath();

            // The path is trimmed when read, so a whitespace-only setting also counts as not
            // configured.
            if (variableDictionaryFilePath == string.Empty)
            {
                return;
            }

            var validationErrorMessage = string.Empty;

            // A bad workspace path raises ArgumentException, and a missing dictionary raises
            // FileNotFoundException.
            if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(workspaceFolderPath, out validationErrorMessage))
            {
                throw new ArgumentException(validationErrorMessage);
            }

            if (!IsVariableDictionaryPathValid(variableDictionaryFilePath, out validationErrorMessage))
            {
                throw new FileNotFoundException(validationErrorMessage);
            }

            // The copy always gets the fixed name, whatever the source file is called, and
            // overwrites any existing copy.
            File.Copy(variableDictionaryFilePath, Path.Combine(workspaceFolderPath, VariableDictionaryFileName), true);
        }

        /// <summary>
        /// Ensures that the Variable Dictionary File descript file path points to an existing file.
        /// </summary>
        /// 
        /// <param name="variableDictionaryPath">
        /// The full path to the Variable Dictionary File.
        /// </param>
        /// 
        /// <param name="errorMessage">
        /// If the provided descript file path does not point to an existing file this param is populated with a descriptive error message.
        /// </param>
        private static bool IsVariableDictionaryPathValid(string variableDictionaryPath, out string errorMessage)
        {
            if (variableDictionaryPath == null)
            {
                throw new ArgumentNullException(nameof(variableDictionaryPath));
            }

            if (!File.Exists(variableDictionaryPath))
            {
                errorMessage = $"Variable Dictionary file does not exist at {variableDictionaryPath}";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Gets the location of the Variable Dictionary File from HDRegString entry on the user machine.
        /// </summary>
        /// 
        /// <returns>
        /// A string which should contain the path to the variabledictionary.hvd file.
        /// </returns>
        private static string GetVariableDictionaryFilePath()
        {
            // Only this case supplies a fallback location. Otherwise the default passed is null.
            if (AuthorWorkspaceUtilities.RunningInAPC)
            {
                return Util.GetHDRegString("Locations", "Variable Dictionary File", "X:\\EvmeDex\\Workspaces").Trim();
            }
            else
            {
                return Util.GetHDRegString("Locations", "Variable Dictionary File", null).Trim();
            }
        }
    }
}
