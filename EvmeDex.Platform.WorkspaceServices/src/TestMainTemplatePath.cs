/*
 * Identifies a test package by a workspace folder and a main template file name. The constructor
 * validates both, so an instance exists only for a pair that passes every check. ToString joins
 * them into the main template's full path.
 */
using EvmeDex.Core;
using EvmeDex.Platform.Utility;
using System;
using System.IO;

namespace EvmeDex.Platform.WorkspaceServices
{
    public class TestMainTemplatePath : IPackageIdentifier
    {
        public TestMainTemplatePath(string workspaceFolderPath, string templateFileName) {
            // The folder is checked first, so an invalid folder is reported even when the file
            // name is also bad.
            if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathValid(workspaceFolderPath, out _)) {
                throw new ArgumentException($"The path '{workspaceFolderPath}' does not specify a valid workspace path.", nameof(workspaceFolderPath));
            }
            if (templateFileName == null) {
                throw new ArgumentNullException(nameof(templateFileName));
            }
            // Reached only for non-null names, so an empty or white-space name gets
            // ArgumentException, while null gets ArgumentNullException above.
            if (string.IsNullOrWhiteSpace(templateFileName)) {
                throw new ArgumentException("Template file name cannot be white-space.", nameof(templateFileName));
            }
            // Validates the combined path, catching names that are fine alone but form an invalid
            // path with the folder. This exception names no parameter.
            if (!Util.IsValidFilePath(Path.Combine(workspaceFolderPath, templateFileName))) {
                throw new ArgumentException("The package ID is invalid for test.");
            }

            WorkspaceFolderPath = workspaceFolderPath;
            TemplateFileName = templateFileName;
        }
        public string WorkspaceFolderPath { get; }
        public string TemplateFileName { get; }

        public override string ToString() {
            // For example, folder C:\ws and name main.xml give C:\ws\main.xml.
            return Path.Combine(WorkspaceFolderPath, TemplateFileName);
        }
    }
}
