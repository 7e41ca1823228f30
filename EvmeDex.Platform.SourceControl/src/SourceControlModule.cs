/*
 * Wraps one lazily created source control plugin and turns the raw repositories it returns into
 * SourceControlRepository objects bound to this module. Reading _plugin.Value is what instantiates
 * the plugin, so the first lookup creates it. Exceptions from the plugin are caught: repository
 * methods log them and return null, while IsUnderSourceControl returns false without logging.
 * Retrieval hands the plugin a validator that rejects over-long paths and paths already inside a
 * workspace.
 */
using EvmeDex.Platform.SourceControl.Resources;
using System;

namespace EvmeDex.Platform.SourceControl
{
    public class SourceControlModule
    {
        private ISourceControlIdentity _identity;
        private Lazy<ISourceModule, ISourceControlIdentity> _plugin;

        internal SourceControlModule(Lazy<ISourceModule, ISourceControlIdentity> plugin)
        {
            // Reads the identity from the export metadata, which does not create the plugin.
            _identity = new SourceControlIdentity(plugin.Metadata.Identifier, plugin.Metadata.Specifier);
            _plugin = plugin;
        }

        public ISourceControlIdentity Identity
        {
            get { return _identity; }
        }

        /// <summary>
        /// Returns the SourceControlRepository or null if one is not found.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public SourceControlRepository GetSourceControlRepository(string directoryPath)
        {
            try
            {
                // A null repository from the plugin falls through to the null return below.
                var repository = _plugin.Value.GetSourceControlRepository(directoryPath);

                if (repository != null)
                {
                    return new SourceControlRepository(this, repository);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the SourceControlRepository and adds the folder to the source control.
        /// </summary>
        /// <param name="dialogOwner">Parent window handle</param>
        /// <param name="localWorkspacePath">Local workspace folder path</param>
        /// <returns>SourceControlRepository instance or null if not successful.</returns>
        public SourceControlRepository AddToSourceControl(IntPtr dialogOwner, string localWorkspacePath)
        {
            try
            {
                // The invoker is built per call from the caller's window handle, so plugin UI
                // routed through it is owned by that window.
                var repository = _plugin.Value.AddToSourceControl(new DialogInvoker(dialogOwner), localWorkspacePath);

                if (repository != null)
                {
                    return new SourceControlRepository(this, repository);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Retrieves from SC the folder and subfolders  given parent folder path and the folder name.
        /// </summary>
        /// <param name="dialogOwner">Parent window handle</param>
        /// <param name="initialLocalFolderPath">Parent folder path</param>
        /// <returns>SourceControlRepository instance or null if not successful.</returns>
        public SourceControlRepository RetrieveFromSourceControl(IntPtr dialogOwner, string initialLocalFolderPath)
        {
            try
            {
                // The plugin calls LocalPathIsValidNewWorkspace to vet candidate folders before
                // retrieving into them.
                var repository = _plugin.Value.RetrieveFromSourceControl(new DialogInvoker(dialogOwner), LocalPathIsValidNewWorkspace, initialLocalFolderPath);

                if (repository != null)
                {
                    return new SourceControlRepository(this, repository);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns true if the directoryPath is controlled by this plugin.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public bool IsUnderSourceControl(string directoryPath)
        {
            // Logged before the plugin call, so the entry appears even when the plugin throws.
            Logging.Logger.Log.SourceControlPluginDebug($"{_identity}", $"Checking if '{directoryPath}' is under source control");

            try
            {
                return _plugin.Value.IsUnderSourceControl(directoryPath);
            }
            catch
            {
                // Any failure, including one while creating the plugin, counts as not controlled,
                // so the resolver moves on to the next module.
                return false;
            }
        }

        private static ILocalPathValidation LocalPathIsValidNewWorkspace(string localWorkspacePath)
        {
            // Checked first, so an over-long path reports the length error even if it also lies in
            // a workspace.
            if (localWorkspacePath.Length > AuthorWorkspaceUtilities.MaxWorkspaceFolderPathLength)
            {
                return new LocalValidationResult
                {
                    IsLocalPathValid = false,
                    ValidationErrorMessage = String.Format(Resources.SourceControlResources.LocalWorkspaceFolderExceedsMaxLength, AuthorWorkspaceUtilities.MaxWorkspaceFolderPathLength)
                };
            }

            // Rejects both a workspace folder itself and any folder beneath one.
            if (Platform.AuthorWorkspaceUtilities.IsWorkspaceFolder(localWorkspacePath) ||
                Platform.AuthorWorkspaceUtilities.IsDescendantOfWorkspace(localWorkspacePath))
            {
                var result = new LocalValidationResult
                {
                    IsLocalPathValid = false,
                    ValidationErrorMessage = Resources.SourceControlResources.LocalWorkspaceFolderIsInExisitngWorkspace
                };

                return result;
            }

            // A valid result carries an empty message rather than null.
            return new LocalValidationResult
            {
                IsLocalPathValid = true,
                ValidationErrorMessage = String.Empty
            };
        }

        /// <summary>
        /// Reaches plugins only through ILocalPathValidation.
        /// </summary>
        private class LocalValidationResult : ILocalPathValidation
        {
            public bool IsLocalPathValid { get; set; }
            public string ValidationErrorMessage { get; set; }
        }
    }
}
