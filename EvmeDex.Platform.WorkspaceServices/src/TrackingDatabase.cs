/*
 * Answers template and component queries for one workspace from its component-tracking database,
 * and adds, updates and removes template rows. Every method opens a fresh context from the stored
 * connection string and disposes it before returning, so no context or tracked entity is shared
 * between calls. Template and component names are compared without regard to case, after the rows
 * are loaded into memory. Metadata writes collect change notices in a notifier and post them only
 * after the context has been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Database;
using EvmeDex.Platform.Database.Contexts;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Database.Extensions;
using EvmeDex.Platform.Database.Models;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The component-tracking database of one workspace (EvmeDex.Platform.Database's context over the workspace's LocalDB file),
    /// answering the queries TemplateService makes. Each call opens its own context.
    /// </summary>
    internal sealed class TrackingDatabase
    {
        private readonly string _workspaceFolderPath;
        private readonly string _connectionString;

        public TrackingDatabase(string workspaceFolderPath)
        {
            _workspaceFolderPath = workspaceFolderPath;
            // The connection string is built once; each Open call makes a new context from it.
            _connectionString = Database.Database.CreateConnectionString(workspaceFolderPath);
        }

        /// <summary>
        /// A null context is taken to mean that LocalDB is not installed, and is raised as an
        /// exception instead of a null dereference later.
        /// </summary>
        private ComponentTrackingContext Open() =>
            Database.Database.CreateContext(_connectionString) ?? throw new Exception("Microsoft LocalDB is not installed.");

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Every template is loaded and then filtered in memory, so the file-name match is ordinal
        /// and case-insensitive whatever collation the database uses.
        /// </summary>
        private static Template Find(ComponentTrackingContext context, string templateFileName) =>
            context.Templates.Get().ToList().FirstOrDefault(t => Same(t.FileName, templateFileName));

        /// <summary>
        /// Stores a new template or merges the metadata into the stored one (EvmeDex.Platform.Database's ContextExtensions), then posts the
        /// change notices to the authoring programs. Component links are merged only for the parser's metadata, the
        /// only source PreprocessTranslationMetadataDTO builds them for.
        /// </summary>
        public async Task AddOrUpdateTemplateMetadataAsync(TranslationMetadataDTO templateDTO, string evmeDexVersion, CancellationToken cancellation)
        {
            // Collects the notices that StoreTemplate or UpdateTemplateAndDependencies add, so
            // they can be posted after the context is disposed.
            var notifier = new TrackingDatabaseChangeNotifier(_workspaceFolderPath);
            using (var context = Open())
            {
                // Rows are keyed by file name, so any folder in the DTO's path is dropped before
                // the lookup.
                var templateInDb = Find(context, System.IO.Path.GetFileName(templateDTO.TemplateFilePath));
                var template = await context.PreprocessTranslationMetadataDTO(templateDTO, evmeDexVersion, templateInDb, cancellation).ConfigureAwait(false);
                // No stored row means a new template. Otherwise the update merges component links
                // only when the parser produced the metadata.
                if (templateInDb == null)
                    context.StoreTemplate(_workspaceFolderPath, template, notifier, cancellation);
                else
                    await context.UpdateTemplateAndDependencies(_workspaceFolderPath, templateInDb, template,
                        templateDTO.MetadataSource == TranslationMetadataSource.Parser, notifier, cancellation).ConfigureAwait(false);
            }
            // Fired outside the using block, so the notices go out only after the database work is
            // done and the context has been disposed.
            await notifier.FireEventsAsync(cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the templates' rows: their errors and their references from and to other templates (which do not
        /// cascade), the templates (the rest cascades), then the components no template uses any more.
        /// </summary>
        public async Task RemoveTemplatesAsync(ICollection<string> templateFileNames, ITrackingDatabaseChangeNotifier notifier, CancellationToken cancellation)
        {
            using (var context = Open())
            {
                // Names are matched without regard to case, and names with no stored row are
                // skipped without error.
                foreach (var template in context.Templates.Get().ToList().Where(t => templateFileNames.Contains(t.FileName, StringComparer.OrdinalIgnoreCase)))
                {
                    context.ClearErrors(template);
                    context.TemplateToTemplateRefs.Delete(template.SourceTemplateRefs.Concat(template.TargetTemplateRefs).ToList());
                    // Each removed template yields one notice naming its component file, or no
                    // files when it has none.
                    notifier.AddTrackingDatabaseUpdatedEvent(template.FileName, template.ComponentFile == null ? new string[0] : new[] { template.ComponentFile.FileName });
                    context.Templates.Delete(template);
                }
                // Saved before dangling components are looked for, so the deleted templates no
                // longer count as users of their components.
                await context.SaveChangesAsync(cancellation).ConfigureAwait(false);
                await context.RemoveDanglingComponents(cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>Each stored template with the time of the file it was translated from.</summary>
        public List<FileChangeInfo> GetTemplateChangeInfo()
        {
            using (var context = Open())
                return context.Templates.Get().ToList().Select(t => new FileChangeInfo { FileName = t.FileName, LastModifiedTime = t.LastModifiedTime.UtcDateTime }).ToList();
        }

        public TranslationMetadataDTO GetTemplateMetadata(string templateFileName)
        {
            using (var context = Open())
                return Find(context, templateFileName)?.ToTranslationMetadataDTO(_workspaceFolderPath);
        }

        public IEnumerable<string> GetDependenciesForTemplate(string templateFileName)
        {
            using (var context = Open())
            {
                // Reduced to a file name so that a full path finds the row too.
                var template = Find(context, System.IO.Path.GetFileName(templateFileName));
                if (template == null) return Enumerable.Empty<string>();
                // Lists the templates this one references, then its additional files, then its
                // component file, with duplicates removed without regard to case. An unknown
                // template gives an empty list.
                return template.SourceTemplateRefs.Select(r => r.Target.FileName)
                    .Concat(template.AdditionalFiles.Select(f => f.FileName))
                    .Concat(template.ComponentFile == null ? Enumerable.Empty<string>() : new[] { template.ComponentFile.FileName })
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public Task<IEnumerable<string>> GetAllDependentTemplatesAsync(IEnumerable<string> templateFileNames, CancellationToken cancellation)
        {
            using (var context = Open())
            {
                // A breadth-first walk from the given templates to every template that uses them,
                // directly or through others. If B uses A and C uses B, starting from A gives A, B
                // and C.
                var pending = new Queue<string>(templateFileNames ?? Enumerable.Empty<string>());
                // The given templates stay in the selection that Author extends with their users.
                var found = new HashSet<string>(pending, StringComparer.OrdinalIgnoreCase);
                var templates = context.Templates.Get().ToList();
                while (pending.Count > 0)
                {
                    cancellation.ThrowIfCancellationRequested();
                    var name = pending.Dequeue();
                    // The users of a template are the templates with a reference targeting it.
                    // Because found only accepts new names, a cycle of references cannot loop
                    // forever.
                    foreach (var user in templates.Where(t => t.SourceTemplateRefs.Any(r => Same(r.Target.FileName, name))))
                        if (found.Add(user.FileName)) pending.Enqueue(user.FileName);
                }
                // All the work is synchronous, so the result is wrapped in an already-completed
                // task.
                return Task.FromResult<IEnumerable<string>>(found.ToList());
            }
        }

        public Task<IEnumerable<TemplateInfoDTO>> GetTemplateListAsync()
        {
            using (var context = Open())
                return Task.FromResult<IEnumerable<TemplateInfoDTO>>(context.Templates.Get().ToList().Select(t => t.ToTemplateInfoDTO()).ToList());
        }

        public Task<TemplateDetailsDTO> GetTemplateDetailsAsync(string templateFileName)
        {
            using (var context = Open())
            {
                var t = Find(context, templateFileName);
                // An unknown template gives null details, not an exception.
                return Task.FromResult(t == null ? null : new TemplateDetailsDTO
                {
                    TemplateFilePath = t.FileName, // Author reads it as the workspace file name (its statuses and events name files so)
                    Title = t.Title,
                    Description = t.Description,
                    EffectiveCmpFileName = t.ComponentFile?.FileName,
                    TranslationError = t.TranslationError,
                    IsAuxiliaryOnly = t.IsAuxiliaryOnly,
                    ParserErrors = t.Errors.Select(e => e.ToParserErrorInfo()).ToList(),
                    DependentFiles = t.SourceTemplateRefs.Select(r => Dependency(r.Target, r.TemplateType)).ToList(),
                    HaveDependencyOnFiles = t.TargetTemplateRefs.Select(r => Dependency(r.Source, r.TemplateType)).ToList()
                });
            }
        }

        /// <summary>A template the details name as using, or used by, another one, and how.</summary>
        private static TemplateDependencyInfoDTO Dependency(Template template, int dependencyType)
        {
            var info = template.ToTemplateInfoDTO();
            // The dependency type is stored as an int and is cast directly to FileDependencyType.
            return new TemplateDependencyInfoDTO
            {
                FileName = info.FileName, Title = info.Title, Description = info.Description, HasError = info.HasError, IsAuxiliaryOnly = info.IsAuxiliaryOnly,
                HasInsertDependencies = info.HasInsertDependencies, HasAssembleDependencies = info.HasAssembleDependencies,
                IsInserted = info.IsInserted, IsAssembled = info.IsAssembled, DependencyType = (FileDependencyType)dependencyType
            };
        }

        public Task<TemplateDeletionResultDTO> GetTemplateDetailsFilteredForDeleteAsync(string[] templateFileNames)
        {
            using (var context = Open())
            {
                // A null list of names deletes nothing, so no template is reported.
                var deleting = new HashSet<string>(templateFileNames ?? new string[0], StringComparer.OrdinalIgnoreCase);
                var templates = context.Templates.Get().ToList();
                // Every template is either remaining or deleted, split by the case-insensitive set
                // of names being deleted.
                var remaining = templates.Where(t => !deleting.Contains(t.FileName)).ToList();
                var deleted = templates.Where(t => deleting.Contains(t.FileName)).ToList();
                return Task.FromResult(new TemplateDeletionResultDTO
                {
                    // A template still used by a template that stays cannot go without its users.
                    TemplatesWithDependents = deleted.Where(t => t.TargetTemplateRefs.Any(r => !deleting.Contains(r.Source.FileName)))
                        .Select(t => t.FileName).ToList(),
                    OrphanedComponentFiles = deleted.Where(t => t.ComponentFile != null).Select(t => t.ComponentFile.FileName)
                        .Where(c => !remaining.Any(t => t.ComponentFile != null && Same(t.ComponentFile.FileName, c)))
                        .Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                    OrphanedAdditionalFiles = deleted.SelectMany(t => t.AdditionalFiles).Select(f => f.FileName)
                        .Where(f => !remaining.Any(t => t.AdditionalFiles.Any(a => Same(a.FileName, f))))
                        .Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                });
            }
        }

        public Task UpdateTemplateTitleAndDescriptionAsync(string templateFileName, string templateTitle, string templateDescription)
        {
            using (var context = Open())
            {
                // Unlike the queries, an unknown template throws here instead of giving null.
                var template = Find(context, templateFileName) ?? throw new ArgumentException($"Template '{templateFileName}' is not in the workspace database.");
                template.Title = templateTitle;
                template.Description = templateDescription;
                // Saved at once; this method sends no change notice.
                context.SaveChanges();
            }
            return Task.CompletedTask;
        }

        private static IEnumerable<Component> Matching(ComponentTrackingContext context, ComponentIdentifierDTO component) =>
            context.Components.Get().ToList().Where(c => Same(c.Name, component.Name) && c.Type == component.Type
                && (component.FileName == null || (c.ComponentFile != null && Same(c.ComponentFile.FileName, component.FileName))));

        public Task<ComponentDependencyDTO> GetComponentDependenciesAsync(ComponentIdentifierDTO component)
        {
            using (var context = Open())
            {
                // Several components can match when no file name is given, and the results of all
                // of them are combined.
                var matches = Matching(context, component).ToList();
                return Task.FromResult(new ComponentDependencyDTO
                {
                    TemplateDependencies = matches.SelectMany(c => c.TemplateRefs).Select(t => t.FileName).ToList(),
                    ComponentDependencies = matches.SelectMany(c => c.MeAsTargetReferences).Select(r => r.SourceComponent)
                        .Select(c => new ComponentIdentifierDTO { FileName = c.ComponentFile?.FileName, Name = c.Name, Type = c.Type }).ToList()
                });
            }
        }

        public Task<IEnumerable<string>> GetComponentTemplateDependenciesAsync(ComponentIdentifierDTO component, IEnumerable<string> excludedTemplates)
        {
            using (var context = Open())
            {
                // Exclusions are compared without regard to case. The result is not deduplicated,
                // so a template using several matched components appears once for each.
                var excluded = new HashSet<string>(excludedTemplates ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                return Task.FromResult<IEnumerable<string>>(Matching(context, component).SelectMany(c => c.TemplateRefs)
                    .Select(t => t.FileName).Where(n => !excluded.Contains(n)).ToList());
            }
        }
    }
}
