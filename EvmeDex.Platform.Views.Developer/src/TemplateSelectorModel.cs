using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using static EvmeDex.Platform.AuthorWorkspaceUtilities;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Model behind the template chooser. It caches the workspace's template list and answers name,
    /// type, existence and error checks against it. Names passed in are treated as relative to
    /// WorkspaceFolderPath.
    /// </summary>
    public class TemplateSelectorModel : ITemplateSelectorModel
    {
        private readonly FileType[] _validTemplateTypes;
        private readonly FileType[] _canCreateTemplateTypes;
        private List<TemplateInfoDTO> _currentTemplates;
        private List<string> _cachedList;
        private string _newInsertedTemplate;
        private ITemplateTranslationService _translationService;
        private DateTime _lastUpdateDateTime = DateTime.MinValue;

        /// <summary>
        /// Without a separate creatable set, any type that may be inserted may also be created.
        /// </summary>
        public TemplateSelectorModel(ITemplateTranslationService translationService, string templatesFolder, FileType[] validTemplateTypes) : this(translationService, templatesFolder, validTemplateTypes, validTemplateTypes) { }

        public TemplateSelectorModel(ITemplateTranslationService translationService, string workspaceFolderPath, FileType[] validTemplateTypes, FileType[] canCreateTemplateTypes)
        {
            if (workspaceFolderPath == null)
                throw new ArgumentNullException(nameof(workspaceFolderPath));
            if (validTemplateTypes == null)
                throw new ArgumentNullException(nameof(validTemplateTypes));
            if (canCreateTemplateTypes == null)
                throw new ArgumentNullException(nameof(canCreateTemplateTypes));
            _translationService = translationService;
            WorkspaceFolderPath = workspaceFolderPath;
            _validTemplateTypes = validTemplateTypes;
            _canCreateTemplateTypes = canCreateTemplateTypes;
        }

        public string WorkspaceFolderPath { get; }

        public bool DoesFileNameExist(string templateName)
        {
            if (string.IsNullOrWhiteSpace(templateName))
                return false;
            // Blank names short-circuit here, because Path.Combine with only whitespace would test
            // the folder path itself.
            return File.Exists(Path.Combine(WorkspaceFolderPath, templateName));
        }

        public async Task<bool> DoesTemplateHaveErrors(string templateName)
        {
            // some important facts about this check:
            //   - if a template added an error due to bad file path, it will *not* find a template tracker.
            //   - if a template added a global error, it will validate to a template tracker.
            //   - if a template hasnt been opened maintains its original error from initial validation.
            //   - if a template has been opened, but not yet edited, it will validate to a template tracker.
            //   - if a template has been opened and new insert dependencies are added (and not saved) it will find a tracker.
            // This how this logic works:
            //   - First, check template tracker, it will have the most up to date error info.
            //   - If there is no template tracker, check the workspace, if there are errors on the template without a template tracker, it has not been validated yet.
            //   - The Translation Service only has access to Authoring Documents. The Authoring Document always keeps track of the validation errors of the template.
            if (_translationService != null)
            {
                // The tracker is asked first because an opened or edited template carries newer
                // error state than the workspace listing does.
                var trackerTemplate = _translationService.FindTemplateTracker(Path.Combine(WorkspaceFolderPath, templateName));
                var incrementalTemplate = trackerTemplate?.IncrementallyTranslatedTemplate;
                if (incrementalTemplate != null)
                {
                    return incrementalTemplate.HasErrors;
                }
            }
            // This falls back to the workspace listing, which holds the error state from the last
            // validation.
            await PopulateTemplateList(false);
            // A name that is not in the listing counts as having no errors.
            return _currentTemplates.FirstOrDefault(t => t.FileName.Equals(templateName, StringComparison.OrdinalIgnoreCase))?.HasError ?? false;
        }

        public string EnforceActualFileName(string templateName)
        {
            // Only the file name is returned, with its on-disk casing, so the result can be
            // compared with entries in _cachedList.
            return Path.GetFileName(Util.EnforceActualFileName(Path.Combine(WorkspaceFolderPath, templateName)));
        }

        public string GetFullTemplatePath(string templateName)
        {
            return Path.Combine(WorkspaceFolderPath, templateName);
        }

        public async Task<IList<string>> GetInsertableTemplates(bool refresh = false)
        {
            await PopulateTemplateList(refresh);
            return _cachedList;
        }

        public void NotifyOfNewInsertedTemplate(string templateName)
        {
            _newInsertedTemplate = templateName;
        }

        public bool IsValidFileName(string templateName)
        {
            // Separators are rejected so the name can't reach a subfolder or a parent folder.
            // "a\b.x" and "..\b.x" both fail.
            if (templateName.Contains(Path.DirectorySeparatorChar) || templateName.Contains(Path.AltDirectorySeparatorChar) || templateName.Contains(Path.PathSeparator))
                return false;
            char[] invalidChars = Path.GetInvalidFileNameChars();
            if (invalidChars.Any(c => templateName.Contains(c)))
                return false;
            // A bare extension such as ".x" has an empty stem and is rejected.
            if (Path.GetFileNameWithoutExtension(templateName) == string.Empty)
                return false;
            return Util.IsValidFilePath(templateName);
        }

        public async Task<bool> IsValidTemplate(string templateName)
        {
            await PopulateTemplateList(false);
            return _currentTemplates.Any(t => t.FileName.Equals(templateName, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsValidTemplateType(string templateName)
        {
            return _validTemplateTypes.Any(ft => Util.GetTemplateType(templateName) == ft);
        }

        public bool CanCreateTemplateType(string templateName)
        {
            return _canCreateTemplateTypes.Any(ft => Util.GetTemplateType(templateName) == ft);
        }

        public bool IsValidTemplateNameLength(string templateName, out string message)
        {
            // The length limit applies to the full combined path, not just the name. A short name
            // can still fail in a deeply nested workspace.
            var fullPath = Path.Combine(WorkspaceFolderPath, templateName);
            return IsTemplateFilePathLengthValid(fullPath, out message);
        }

        public string[] GetValidExtensions()
        {
            return _validTemplateTypes.Select(ft => Util.GetFileExt(ft)).ToArray();
        }

        private async Task PopulateTemplateList(bool refresh)
        {
            refresh = refresh || _cachedList == null || _currentTemplates == null;
            // The list is refetched when a refresh is forced, nothing is cached yet, or the
            // folder's last-write time is later than the previous fetch. Edits inside an existing
            // file may not touch the folder's time, so they can be missed until a forced refresh.
            if (refresh || _lastUpdateDateTime < Directory.GetLastWriteTime(WorkspaceFolderPath))
            {
                // The stamp is set before the awaited fetch. A fetch that throws leaves the old
                // lists in place, and later calls only refetch once the folder changes again or a
                // refresh is forced.
                _lastUpdateDateTime = DateTime.Now;
                var extensions = GetExtensionList();
                var templates = await GetTemplateList();
                // Sorting uses Windows logical order, so "T2" comes before "T10", matching
                // Explorer.
                _currentTemplates = templates.OrderBy(t => t.FileName, WindowsLogicalStringComparer.DefaultComparer).ToList();
                // _currentTemplates keeps every type and is used for the existence and error
                // checks. _cachedList keeps only the insertable extensions, with each name cased
                // as it is on disk, for display.
                _cachedList = _currentTemplates.Where(t => extensions.Contains(Path.GetExtension(t.FileName), StringComparer.OrdinalIgnoreCase)).Select(t => EnforceActualFileName(t.FileName)).ToList();
            }
        }

        private async Task<IEnumerable<TemplateInfoDTO>> GetTemplateList()
        {
            // The proxy is aborted on failure rather than only disposed. Closing a faulted WCF
            // channel during Dispose can throw and hide the original exception.
            using (var proxy = new TemplateComponentTrackingClient())
            {
                try
                {
                    var templates = new List<TemplateInfoDTO>(await proxy.GetTemplateListAsync(WorkspaceFolderPath));
                    if (_newInsertedTemplate != null && !templates.Any(t => t.FileName.Equals(_newInsertedTemplate, StringComparison.OrdinalIgnoreCase)))
                    {
                        templates.Add(CreateInsertedTemplateTemporaryDTO(_newInsertedTemplate));
                    }
                    return templates;
                }
                catch
                {
                    proxy.Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// This builds a placeholder listing entry that has no errors and no dependencies, marked
        /// as inserted and auxiliary-only.
        /// </summary>
        private TemplateInfoDTO CreateInsertedTemplateTemporaryDTO(string createdTemplate)
        {
            return new TemplateInfoDTO()
            {
                // passing along a bogus path here to get things to work. Don't trust this path since the template isnt saved to disk
                FileName = createdTemplate,
                Title = Path.GetFileNameWithoutExtension(createdTemplate),
                // also things to get things to work.
                IsAssembled = false,
                IsAuxiliaryOnly = true,
                IsInserted = true,
                // now lets actually add the useful info to get menus to work
                HasInsertDependencies = false,  // we remove this manually from templates we create. (otherwise we do not have a way to access the new content)
                Description = "",
                HasError = false,
                HasAssembleDependencies = false,                
            };
        }

        private string[] GetExtensionList()
        {
            return _validTemplateTypes.Select(ft => Util.GetFileExt(ft)).ToArray();
        }

        public string[] GetCreatableTemplateTypes()
        {
            return _canCreateTemplateTypes.Select(ft => Util.GetFileExt(ft)).ToArray();
        }
    }
}
