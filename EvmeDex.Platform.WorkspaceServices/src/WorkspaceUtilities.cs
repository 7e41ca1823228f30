using System;
using System.IO;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>Utilities for EvmeDex Workspace Services.</summary>
    internal static class WorkspaceUtilities
    {
        /// <summary>Returns whether or not a file is a valid EvmeDex file.</summary>
        /// <param name="filePath">Physical file path to evaluate.</param>
        /// <returns>Whether of not the file is a valid EvmeDex file.</returns>
        public static bool IsEvmeDexFile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            // A null path throws ArgumentNullException above, while an empty or whitespace path
            // throws ArgumentException here.
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath", "Must specifify a valid file path.");

            FileType ft = Util.GetFileType(filePath);
            // Temporary files whose name begins with "~TMP~" are rejected before any type test, so
            // a temporary copy never counts even when its extension matches a component or
            // configuration file.
            return (!Path.GetFileName(filePath).StartsWith("~TMP~") &&
                (ft == FileType.ComponentFile || ft == FileType.ConfigFile ||
                 IsEvmeDexTemplate(filePath)));
        }

        /// <summary>Returns whether or not a file is a valid EvmeDex template file.</summary>
        /// <param name="filePath">Physical file path to evaluate.</param>
        /// <returns>Whether of not the file is a valid EvmeDex template file.</returns>
        public static bool IsEvmeDexTemplate(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath", "Must specifify a valid file path.");

            // GetTemplateType, not GetFileType, picks the case here, so the template kind decides
            // which rule applies.
            switch (Util.GetTemplateType(filePath))
            {
                case FileType.MSWordTemplateX:
                case FileType.PlainTextTemplate:
                case FileType.IntakeTemplate:
                    // A template counts only when its configuration file sits beside it, named as
                    // the full template path plus the configuration extension; a template without
                    // one returns false.
                    return File.Exists(filePath + Util.GetFileExt(FileType.ConfigFile));

                case FileType.AutomatorPdfTemplate:
                    // HPT forms also need the UseHptForms setting on, so the configuration file
                    // alone is not enough for them.
                    return Util.UseHptForms && File.Exists(filePath + Util.GetFileExt(FileType.ConfigFile));

                // Every other template type is never treated as a workspace template, whether or
                // not a configuration file exists.
                default:
                    return false;
            }
        }

        /// <summary>Returns whether or not a file is a valid EvmeDex component file.</summary>
        /// <param name="filePath">Physical file path to evaluate.</param>
        /// <returns>Whether of not the file is a valid EvmeDex component file.</returns>
        public static bool IsEvmeDexComponentFile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath", "Must specifify a valid file path.");

            return (Util.GetFileType(filePath) == FileType.ComponentFile);
        }

        /// <summary>Returns whether or not a file is a valid EvmeDex config file.</summary>
        /// <param name="filePath">Physical file path to evaluate.</param>
        /// <returns>Whether of not the file is a valid EvmeDex config file.</returns>
        public static bool IsEvmeDexConfigFile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath", "Must specifify a valid file path.");

            return (Util.GetFileType(filePath) == FileType.ConfigFile);
        }
    }
}
