using EvmeDex.Platform.Components;
using EvmeDex.Platform.SourceControl;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Works out the template, config and component paths for a new template, adds them to source
    /// control, and can roll all of that back.
    /// </summary>
    public sealed class TemplateCreationHelper
    {
        // Fields
        private const string CONFIG_INVALID_POINTED_TO_CMP =
            "The config file '{0}' specifies a component file '{1}' " +
            "which is invalid: {2}";
        private readonly SourceControlRepository _sourceControlRepository;
        private readonly HashSet<string> _addedFiles;

        public TemplateCreationHelper(
            string workspaceFolderPath,
            string templateFileName,
            TemplateProperties templateProperties)
        {
            WorkspaceFolderPath = workspaceFolderPath;
            TemplateFileName = templateFileName;
            // Each path is worked out once here, and the existence flags record the state at
            // construction. Later changes on disk do not update them.
            TemplateFilePath = Path.Combine(WorkspaceFolderPath, TemplateFileName);
            TemplateFileExists = File.Exists(TemplateFilePath);

            ConfigFilePath = Util.GetTemplateConfigFilePath(TemplateFilePath);
            ConfigFileName = Path.GetFileName(ConfigFilePath);
            ConfigFileExists = File.Exists(ConfigFilePath);

            string componentFileName;
            // An invalid component reference stops construction with an ArgumentException that
            // names the config file, the bad value and the reason.
            if (!Util.IsValidPointedToCmp(
                templateProperties.PointedToCmp,
                out componentFileName,
                out string error))
            {
                throw new ArgumentException(string.Format(
                    CONFIG_INVALID_POINTED_TO_CMP,
                    ConfigFileName,
                    templateProperties.PointedToCmp,
                    error));
            }
            ComponentFilePath = Path.Combine(WorkspaceFolderPath, componentFileName);
            ComponentFileName = componentFileName;
            ComponentFileExists = File.Exists(ComponentFilePath);

            // If no repository is found this stays null, and every source control step is skipped.
            _sourceControlRepository = SourceControlResolver.GetCurrentSourceControlRepository(WorkspaceFolderPath);
            // Comparison ignores case, in keeping with Windows file names, so one file is never
            // added twice under different casing.
            _addedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public string WorkspaceFolderPath { get; }

        public bool TemplateFileExists { get; }

        /// <summary>
        /// the configured file name for the template
        /// </summary>
        public string TemplateFileName { get; }

        public string TemplateFilePath { get; }

        public bool ConfigFileExists { get; }

        /// <summary>
        /// the configured file name for the config file
        /// </summary>
        public string ConfigFileName { get; }

        public string ConfigFilePath { get; }

        public bool ComponentFileExists { get; }

        /// <summary>
        /// the component file name to which the config file points
        /// </summary>
        public string ComponentFileName { get; }

        public string ComponentFilePath { get; }

        public bool IsSourceControlEnabled => _sourceControlRepository != null;

        /// <summary>
        /// Adds a file to source control using the configured source control repository.
        /// Does nothing if source control is not enabled.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown when <paramref name="fileName"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="fileName"/> is a whitespace-only string.</exception>
        public void AddFileToSourceControl(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("Filename cannot be white space.", nameof(fileName));
            }

            // Each file is added at most once per instance, and is recorded only after AddFile
            // returns without throwing.
            if (IsSourceControlEnabled && !_addedFiles.Contains(fileName))
            {
                _sourceControlRepository.AddFile(fileName);
                _addedFiles.Add(fileName);
            }
        }

        /// <summary>
        /// Adds the template and its config file to source control using the
        /// configured source control repository.
        /// Does nothing if source control is not enabled.
        /// </summary>
        public void AddAllFilesToSourceControl()
        {
            AddFileToSourceControl(TemplateFileName);
            AddFileToSourceControl(ConfigFileName);
            // The component file is added only if it did not exist when this helper was created;
            // one that already existed is left alone.
            if (!ComponentFileExists)
            {
                AddFileToSourceControl(ComponentFileName);
            }
        }

        /// <summary>
        /// Removes all files from the workspace and source control that have been added to source control by this instance.
        /// </summary>
        public void Rollback()
        {
            // Reverts only the files this instance added, then forgets them so a second rollback
            // does not revert them again.
            if (IsSourceControlEnabled && _addedFiles.Any())
            {
                _sourceControlRepository.RevertFiles(_addedFiles.ToArray());
                _addedFiles.Clear();
            }
            // The template and config files are deleted even when source control is off. The
            // component file is deleted only if this helper would have created it.
            DeleteFile(TemplateFileName);
            DeleteFile(ConfigFileName);
            if (!ComponentFileExists)
            {
                DeleteFile(ComponentFileName);
            }
        }

        private void DeleteFile(string fileName)
        {
            try
            {
                var path = Path.Combine(WorkspaceFolderPath, fileName);

                // The file is made writable first, since a read-only file would make File.Delete
                // fail. Any failure here is ignored so the rest of the rollback still runs.
                Util.MakeFileWritable(path);
                File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
