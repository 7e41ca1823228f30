/*
 * Checks the template's lists of extra templates and other extra files, and packages the outcome
 * as an immutable result. Create walks each list in order. For each entry it checks the reference
 * syntax, rejects switches, resolves the path against the template's folder, then checks the file
 * type and whether the file can be accessed. Each failure becomes an error tagged with the
 * property name and the entry's zero-based position; unreachable files are also recorded as
 * missing, and accepted files become dependencies. When nothing at all was collected, the shared
 * Empty instance is returned instead of a new object.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Properties = EvmeDex.Platform.Parser.Properties;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// Represents the results of translating a template's Additional Templates
    /// and Other Additional Files properties to XML.
    /// </summary>
    public class TranslatedAdditionalFiles
    {
        /// <summary>
        /// An empty TranslatedAdditionalFiles instance.
        /// </summary>
        public static readonly TranslatedAdditionalFiles Empty = new TranslatedAdditionalFiles(string.Empty, string.Empty, Enumerable.Empty<ErrorInfo>(), Enumerable.Empty<FileDependency>(), Enumerable.Empty<FileDependency>(), Enumerable.Empty<KeyValuePair<string, DateTime?>>(), Enumerable.Empty<string>());

        /// <summary>
        /// Every argument must be non-null or ArgumentNullException is thrown. The sequences are
        /// stored as passed rather than copied, so a lazily evaluated errors sequence is enumerated
        /// once by Any() here and again by each later reader.
        /// </summary>
        public TranslatedAdditionalFiles(
            string additionalTemplatesProperty,
            string otherAdditionalFilesProperty,
            IEnumerable<ErrorInfo> errors,
            IEnumerable<FileDependency> templateDependencies,
            IEnumerable<FileDependency> additionalFilesDependencies,
            IEnumerable<KeyValuePair<string, DateTime?>> triggerFiles,
            IEnumerable<string> missingFiles)
        {
            // Checked on its own first because errors.Any() below needs a non-null source; this
            // way the exception names the parameter.
            if (errors == null)
                throw new ArgumentNullException(nameof(errors));

            AdditionalTemplatesProperty = additionalTemplatesProperty ?? throw new ArgumentNullException(nameof(additionalTemplatesProperty));
            OtherAdditionalFilesProperty = otherAdditionalFilesProperty ?? throw new ArgumentNullException(nameof(otherAdditionalFilesProperty));
            // HasErrors is a snapshot taken at construction. Later reads never re-evaluate the
            // sequence.
            HasErrors = errors.Any();
            Errors = errors;
            TemplateDependencies = templateDependencies ?? throw new ArgumentNullException(nameof(templateDependencies));
            AdditionalFilesDependencies = additionalFilesDependencies ?? throw new ArgumentNullException(nameof(additionalFilesDependencies));
            TriggerFiles = triggerFiles ?? throw new ArgumentNullException(nameof(triggerFiles));
            MissingFiles = missingFiles ?? throw new ArgumentNullException(nameof(missingFiles));
        }

        /// <summary>
        /// Raw text of the extra-templates property as Create reads it, with an empty string when
        /// unset. Empty also carries an empty string here.
        /// </summary>
        public string AdditionalTemplatesProperty { get; }

        /// <summary>
        /// Raw text of the other-files property, read the same way as AdditionalTemplatesProperty.
        /// </summary>
        public string OtherAdditionalFilesProperty { get; }

        public bool HasErrors { get; }

        public IEnumerable<ErrorInfo> Errors { get; }

        public IEnumerable<FileDependency> TemplateDependencies { get; }

        public IEnumerable<FileDependency> AdditionalFilesDependencies { get; }

        public IEnumerable<KeyValuePair<string, DateTime?>> TriggerFiles { get; }

        public IEnumerable<string> MissingFiles { get; }

        public static TranslatedAdditionalFiles Create(ITemplateContext templateContext)
        {
            if (templateContext == null) throw new ArgumentNullException(nameof(templateContext));

            // Dependencies go into hash sets, so entries that compare equal under FileDependency's
            // equality are kept once.
            List<ErrorInfo> errors = new List<ErrorInfo>();
            HashSet<FileDependency> templateDependencySet = new HashSet<FileDependency>();
            HashSet<FileDependency> additionalFileDependencySet = new HashSet<FileDependency>();
            // Trigger and missing-file paths compare case-insensitively, so "C:\T\a.docx" and
            // "c:\t\A.DOCX" count as one path.
            Dictionary<string, DateTime?> triggerFiles = new Dictionary<string, DateTime?>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Relative entries in both lists are resolved against this template file's folder.
            HDFileName templateFile = new HDFileName(templateContext.FilePath);

            //Validate the Additional Templates and Other Additional Files properties
            string prefix = "(ADDITIONAL_TEMPLATES)";
            // The index counts every entry, including rejected ones, so an error's index matches
            // the entry's position in the property list.
            int index = 0;
            foreach (string tplUsage in templateContext.TemplateProperties.AdditionalTemplates)
            {
                string filePath, switches, error;
                // Splits the entry into a path and any switch text. On failure, error holds the
                // reason, which is placed in the message.
                if (!Util.IsValidFileReference(tplUsage, out filePath, out switches, out error))
                {
                    string message = string.Format(Properties.Resources.ADDITIONAL_TPL, tplUsage, error);
                    errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                }
                else if (!string.IsNullOrEmpty(switches))
                {
                    // Any non-empty switch text makes the entry an error, even when the path
                    // itself is valid.
                    string message = string.Format(Properties.Resources.ADDITIONAL_TPL, tplUsage, Properties.Resources.NO_SWITCHES);
                    errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                }
                else
                {
                    // Builds the full path before the type and access checks, so both checks see
                    // the resolved location.
                    HDCmdLine cmdLine = new HDCmdLine(Util.MakeFullPath(filePath, templateFile.GetPath()));
                    FileType fileType = Util.GetFileType(cmdLine);

                    // Only the listed file types pass. Any other type gets an invalid-type error
                    // that names just the file name.
                    if (fileType != FileType.MSWordTemplateM && fileType != FileType.MSWordTemplateX && fileType != FileType.AutomatorPdfTemplate && fileType != FileType.AutomatorTemplate && fileType != FileType.MSWordTemplate && fileType != FileType.AutoInstallFile && fileType != FileType.ComponentFile && fileType != FileType.RichTextTemplate && fileType != FileType.LibraryFile)
                    {
                        string message = string.Format(Properties.Resources.ADDITIONAL_TPL_INVALID_TYPE, cmdLine.GetFileName());
                        errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                    }
                    else if (!cmdLine.CanAccess(0))
                    {
                        string message = string.Format(Properties.Resources.ADDITIONAL_TPL_CANNOT_ACCESS, cmdLine.GetFileName());
                        errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                        // An inaccessible file is reported as an error and is also added to the
                        // missing set under its full path.
                        missingFiles.Add(cmdLine.GetPathAndFileName());
                    }
                    else
                    {
                        // Reached only when syntax, switches, type and access all pass.
                        AddTemplateDependency(templateDependencySet, FileDependencyType.AdditionalTemplate, cmdLine.GetPathAndFileName());
                    }
                }
                // Runs after every branch, so the next entry gets the next position whether or not
                // this one failed.
                index++;
            }

            // The second list reuses the same pattern. The index restarts at 0, so positions are
            // counted separately for each property.
            prefix = "(OTHER_ADDITIONAL_FILES)";
            index = 0;
            foreach (string file in templateContext.TemplateProperties.OtherAdditionalFiles)
            {
                string filePath, switches, error;
                if (!Util.IsValidFileReference(file, out filePath, out switches, out error))
                {
                    string message = string.Format(Properties.Resources.ADDITIONAL_FILE, file, error);
                    errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                }
                else if (!string.IsNullOrEmpty(switches))
                {
                    string message = string.Format(Properties.Resources.ADDITIONAL_FILE, file, Properties.Resources.NO_SWITCHES);
                    errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                }
                else
                {
                    HDCmdLine cmdLine = new HDCmdLine(Util.MakeFullPath(filePath, templateFile.GetPath()));

                    // Unlike the first list, the type is judged by IsValidAdditionalFile on the
                    // full path rather than by a fixed list of file types.
                    if (!Util.IsValidAdditionalFile(cmdLine.GetPathAndFileName()))
                    {
                        string message = string.Format(Properties.Resources.ADDITIONAL_FILE_INVALID_TYPE, cmdLine.GetFileName());
                        errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                    }
                    else if (!cmdLine.CanAccess(0))
                    {
                        string message = string.Format(Properties.Resources.ADDITIONAL_FILE_CANNOT_ACCESS, cmdLine.GetFileName());
                        errors.Add(CParser.CreateTemplatePropertyError(templateContext, message, prefix, index));
                        missingFiles.Add(cmdLine.GetPathAndFileName());
                    }
                    else
                    {
                        // Accepted entries go to a separate set from the extra templates and are
                        // tagged as additional files.
                        AddTemplateDependency(additionalFileDependencySet, FileDependencyType.AdditionalFile, cmdLine.GetPathAndFileName());
                    }
                }
                index++;
            }

            // If any collection has content, a new result is built. For example, two empty lists
            // collect nothing and the call falls through to the shared Empty object.
            if (errors.Count > 0
                || templateDependencySet.Count > 0
                || additionalFileDependencySet.Count > 0
                || triggerFiles.Count > 0
                || missingFiles.Count > 0)
            {
                // The raw property strings are read only when a new result is built, with an
                // empty-string default when a property is absent.
                string additionalTemplatesProperty = templateContext.TemplateProperties.GetString("(ADDITIONAL_TEMPLATES)", "");
                string otherAdditionalFilesProperty = templateContext.TemplateProperties.GetString("(OTHER_ADDITIONAL_FILES)", "");
                return new TranslatedAdditionalFiles(additionalTemplatesProperty, otherAdditionalFilesProperty, errors, templateDependencySet, additionalFileDependencySet, triggerFiles, missingFiles);
            }

            return Empty;
        }

        /// <summary>
        /// Wraps a full path and dependency kind into a FileDependency. A duplicate is silently
        /// ignored by the set.
        /// </summary>
        private static void AddTemplateDependency(HashSet<FileDependency> set, FileDependencyType type, string filePath)
        {
            set.Add(new FileDependency(filePath, type));
        }
    }
}
