/*
 * Turns parser translation metadata (TranslationMetadataDTO) into a Template entity graph in
 * ComponentTrackingContext and keeps that graph in step with later parses.
 * PreprocessTranslationMetadataDTO builds a new Template from the DTO. It resolves the component
 * file, template references, additional files and components against rows already in the context,
 * and saves some rows along the way. StoreTemplate inserts such a Template as new, while
 * UpdateTemplateAndDependencies merges one into an already stored template. The merge diffs each
 * collection with a comparer (intersect, then except on both sides), edits the stored collections
 * in place and reports whether anything changed, so saving and change events happen only on a real
 * change. File names are reduced to the bare name with Path.GetFileName; file and template lookups
 * ignore case, while component names compare ordinally.
 */
using EvmeDex.Platform.Database.Contexts;
using EvmeDex.Platform.Database.Models;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Database.Extensions
{
    /// <summary>
    /// Extension methods on ComponentTrackingContext; the only state shared across calls is the
    /// static comparer below.
    /// </summary>
    public static class ContextExtensions
    {
        /// <summary>
        /// Treats two ComponentIdDTO values as the same component when Name matches ordinally
        /// (case-sensitive) and Type is equal, so Distinct can collapse repeats when component
        /// lists from several entries are merged.
        /// </summary>
        private class ComponentIdDTOComparer : IEqualityComparer<ComponentIdDTO>
        {
            public bool Equals(ComponentIdDTO x, ComponentIdDTO y)
            {
                // The same reference, including both null, counts as equal; a single null never
                // equals a non-null value.
                if (ReferenceEquals(x, y)) return true;
                if (x is null) return false;
                if (y is null) return false;

                return string.Equals(x.Name, y.Name)
                    && x.Type == y.Type
                ;
            }

            public int GetHashCode(ComponentIdDTO obj)
            {
                // A null DTO hashes to 1 so it can still be placed in a set; a null Name
                // contributes 0.
                if (obj is null) return 1;

                // XOR of the name hash and the type hash; equal Name and Type always give equal
                // hashes, consistent with Equals.
                return (obj.Name == null ? 0 : obj.Name.GetHashCode())
                    ^ obj.Type.GetHashCode()
                ;
            }
        }

        /// <summary>
        /// One shared instance, used by the Distinct call in ProcessComponentDependencies; the
        /// class has no fields, so sharing it cannot carry anything between calls.
        /// </summary>
        static ComponentIdDTOComparer s_componentIdComparer = new ComponentIdDTOComparer();

        /// <summary>
        /// Builds a new, unsaved Template from parser metadata. templateInDb is used only as the
        /// Source of newly created template references in ProcessDependentFiles, so those
        /// references point at the stored row when one exists. Some steps write to the database
        /// before returning: a changed component-file timestamp and target templates missing from
        /// the database are saved at once.
        /// </summary>
        public static async Task<Template> PreprocessTranslationMetadataDTO(this ComponentTrackingContext context, TranslationMetadataDTO templateDTO, string evmeDexVersion, Template templateInDb, CancellationToken cancellation)
        {
            Logger.Log.WorkspaceServicesDebug($"Converting TranslationMetadataDTO to Template: {templateDTO.TemplateFilePath}");
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Missing timestamps become DateTimeOffset.MinValue so the comparisons in
            // UpdateTemplateDetails always see a value.
            var template = new Template
            {
                TemplateId = templateDTO.TemplateId,
                FileName = System.IO.Path.GetFileName(templateDTO.TemplateFilePath),
                Title = templateDTO.Title,
                Description = templateDTO.Description,
                IsAuxiliaryOnly = templateDTO.IsAuxiliaryOnly,
                LastModifiedTime = templateDTO.TemplateLastModifedTime ?? DateTimeOffset.MinValue,
                ConfigLastModifiedTime = templateDTO.ConfigLastModifiedTime ?? DateTimeOffset.MinValue,
                EvmeDexVersion = evmeDexVersion
            };

            // Only the bare file name is kept; GetFileName returns null for a null path and an
            // empty string for a path ending in a separator, and both skip the component file
            // step.
            var componentFileFilePath = System.IO.Path.GetFileName(templateDTO.EffectiveCmpFilePath);
            if (!string.IsNullOrEmpty(componentFileFilePath))
            {
                // Matched case-insensitively, so Foo.cmp and foo.CMP resolve to the same row.
                var componentFile = await context.ComponentFiles.FindByCriteriaAsync(comp => comp.FileName.Equals(componentFileFilePath, StringComparison.OrdinalIgnoreCase), cancellation);
                if (componentFile != null)
                {
                    template.ComponentFile = componentFile;
                    // The stored timestamp is overwritten and saved immediately, but only when the
                    // DTO carries a timestamp and it differs; a null DTO timestamp leaves the
                    // stored one untouched.
                    if (templateDTO.ComponentFileLastModifiedTime != null && (template.ComponentFile.LastModifiedTime != templateDTO.ComponentFileLastModifiedTime))
                    {
                        template.ComponentFile.LastModifiedTime = (DateTimeOffset)templateDTO.ComponentFileLastModifiedTime;
                        context.ComponentFiles.Update(template.ComponentFile);
                        _ = await context.SaveChangesAsync();
                    }
                }
                else
                {
                    // An unknown component file is handed to the context but not saved by this
                    // line; a later SaveChanges on the context writes it. Without a timestamp it
                    // gets MinValue.
                    template.ComponentFile = new ComponentFile { FileName = componentFileFilePath, LastModifiedTime = templateDTO.ComponentFileLastModifiedTime ?? DateTimeOffset.MinValue };
                    context.ComponentFiles.Insert(template.ComponentFile);
                }
            }
            // Cancellation is checked once here, after the component-file step and before the
            // remaining collections are built; the later awaits pass the token on.
            cancellation.ThrowIfCancellationRequested();
            // Parser errors and the translation error text are copied only when the DTO flags an
            // error.
            if (templateDTO.HasError)
            {
                ProcessErrors(templateDTO, template);
            }

            if (templateDTO.MissingFiles.Count > 0)
            {
                // One MissingFile per DTO path, holding only the bare file name.
                template.MissingFiles.AddRange(templateDTO.MissingFiles.Select(mf => new MissingFile { FileName = System.IO.Path.GetFileName(mf) }));
            }

            // Adds template references and image or additional-file links; targets not yet in the
            // database may be inserted and saved during this call.
            await ProcessDependentFiles(context, templateDTO, template, templateInDb, cancellation);

            // Component references and component dependencies are built only for metadata from the parser.
            // For other sources these collections stay empty.
            if(templateDTO.MetadataSource == TranslationMetadataSource.Parser)
            {
                await ProcessComponentReferences(context, templateDTO, template, cancellation);
                await ProcessComponentDependencies(context, templateDTO, template, cancellation);
            }
            stopWatch.Stop();
            // Elapsed ticks divided by Stopwatch.Frequency gives seconds, times 1000 gives
            // milliseconds; for example 2,500,000 ticks at a frequency of 10,000,000 is 0.25 s,
            // logged as 250.
            double duration = ((double)stopWatch.ElapsedTicks / (double)Stopwatch.Frequency) * 1000;
            Logger.Log.WorkspaceServicesAddOrUpdatePerformance("Preprocess TranslationMetadataDTO", template.FileName, duration);
            Logger.Log.WorkspaceServicesDebug($"TranslationMetadataDTO to Template Completed for template: {templateDTO.TemplateFilePath}");
            return template;
        }

        /// <summary>
        /// Inserts a template as new and saves synchronously, then queues change events: one added
        /// event for the template, an updated event for each template it references, and a
        /// database-updated event naming the template and its component file.
        /// </summary>
        public static void StoreTemplate(this ComponentTrackingContext context, string workspaceFolderPath, Template template, ITrackingDatabaseChangeNotifier changeNotifier, CancellationToken cancellation)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            context.Templates.Insert(template);
            // Saved before any event is queued, so every event below describes a stored template;
            // if the save throws, no event is queued.
            context.SaveChanges();
            var effectedTemplate = template.FileName;
            // Holds at most one name: the template's own component file, if it has one.
            var effectedComponentFiles = new HashSet<string>();
            if(template.ComponentFile != null)
            {
                effectedComponentFiles.Add(template.ComponentFile.FileName);
            }
            changeNotifier.AddTemplateAddedEvent(template.ToTemplateInfoDTO());
            
            // Each Target of the template's outgoing references gets an updated event; a target
            // with the template's own file name (case-insensitive) is skipped so the template is
            // not reported twice.
            foreach (var referencingTemplate in template.SourceTemplateRefs.Select(tref => tref.Target).Where(tref=> !string.Equals(template.FileName, tref.FileName, StringComparison.OrdinalIgnoreCase)))
            {
                changeNotifier.AddTemplateUpdatedEvent(referencingTemplate.ToTemplateInfoDTO());
            }

            changeNotifier.AddTrackingDatabaseUpdatedEvent(effectedTemplate, effectedComponentFiles.ToArray());
            stopWatch.Stop();
            double duration = ((double)stopWatch.ElapsedTicks / (double)Stopwatch.Frequency) * 1000;
            Logger.Log.WorkspaceServicesAddOrUpdatePerformance("Store Template", template.FileName, duration);
            Logger.Log.WorkspaceServicesDebug($"New template {template.FileName} has been saved in database");
        }

        /// <summary>
        /// Merges a freshly built template into the stored templateToBeUpdated. Each part is
        /// compared and copied onto the stored entity, and templateUpdated collects whether
        /// anything differed; only then is the entity saved, unreferenced components removed and
        /// change events queued. updateComponents decides whether component and
        /// component-to-component references are merged at all.
        /// </summary>
        public static async Task UpdateTemplateAndDependencies(this ComponentTrackingContext context, string workspaceFolderPath, Template templateToBeUpdated, Template template, bool updateComponents, ITrackingDatabaseChangeNotifier changeNotifier, CancellationToken cancellation)
        {
            var effectedTemplate = templateToBeUpdated.FileName;
            Logger.Log.WorkspaceServicesDebug($"Updating template \"{effectedTemplate}\" in \"{workspaceFolderPath}\"");
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Copies scalar fields onto the stored entity when any of them differ.
            bool templateUpdated = UpdateTemplateDetails(templateToBeUpdated, template);

            // Names of component files touched by this update, sent in the database-updated event;
            // the set drops repeats when old and new files share a name.
            var effectedComponentFiles = new HashSet<string>();
            // The stored template had no component file and the incoming one has: the incoming
            // file is attached.
            if(templateToBeUpdated.ComponentFile == null && template.ComponentFile != null)
            {
                effectedComponentFiles.Add(template.ComponentFile.FileName);
                templateUpdated = true;
                InsertComponentFileAndInsertComponents(context, templateToBeUpdated, template);
            }
            else if(templateToBeUpdated.ComponentFile != null && template.ComponentFile == null)
            {
                // The incoming template has no component file: the old file's name is still
                // reported, then the link is cleared.
                effectedComponentFiles.Add(templateToBeUpdated.ComponentFile.FileName);
                templateUpdated = true;
                templateToBeUpdated.ComponentFile = null;
            }
            else if (templateToBeUpdated.ComponentFile != null 
                    && template.ComponentFile != null 
                    && (!string.Equals(templateToBeUpdated.ComponentFile.FileName, template.ComponentFile.FileName, StringComparison.OrdinalIgnoreCase)
                        || templateToBeUpdated.ComponentFile.LastModifiedTime != template.ComponentFile.LastModifiedTime))
            {
                // Both have a component file but the name (case-insensitive) or the timestamp
                // differs: both names are reported and the incoming file replaces the stored one.
                // Example: stored a.cmp at 10:00, incoming a.cmp at 10:05 gives a single name in
                // the set and a swap to the incoming entity.
                effectedComponentFiles.Add(template.ComponentFile.FileName);
                effectedComponentFiles.Add(templateToBeUpdated.ComponentFile.FileName);
                templateUpdated = true;
                templateToBeUpdated.ComponentFile = template.ComponentFile;
                context.Templates.Update(templateToBeUpdated);
                InsertComponentFileAndInsertComponents(context, templateToBeUpdated, template);
            }
            
            // if template's component file did not change check if one of it's dependent file references
            // needs to be updated
            if(templateToBeUpdated.ComponentFile != null)
            {
                // Whenever a component file remains, its name is reported even if nothing about it
                // changed; the set ignores the repeat from the branches above.
                effectedComponentFiles.Add(templateToBeUpdated.ComponentFile.FileName);
                templateUpdated |= UpdateDependentFileReferences(templateToBeUpdated.ComponentFile.AdditionalFileRefs, templateToBeUpdated.ComponentFile.AdditionalFileRefs);
            }

            // The template's image and additional-file links become the incoming set, keeping
            // stored entries that match.
            templateUpdated |= UpdateDependentFileReferences(templateToBeUpdated.AdditionalFiles , template.AdditionalFiles);

            // Errors are compared only when at least one side has some; with none on either side
            // nothing is touched.
            if (templateToBeUpdated.Errors.Any() || template.Errors.Any())
            {
                // The helper returns false when the stored template has no errors, so incoming
                // errors are always added in that case.
                if (!CheckIfErrorsInCurrentTemplateAndTemplateInDatabaseAreEqual(templateToBeUpdated, template))
                {
                    if (templateToBeUpdated.Errors.Any())
                    {
                        // Old errors are cleared and deleted before the new ones are added, so the
                        // delete cannot pick up the incoming error entities.
                        ClearErrors(context, templateToBeUpdated);
                    }
                    if (template.Errors.Any())
                    {
                        AddedErrorsToTemplateInDatabase(templateToBeUpdated, template);
                    }

                    templateUpdated = true;
                }
            }

            if(templateToBeUpdated.MissingFiles.Any() || template.MissingFiles.Any())
            {
                // Missing files match by exact, case-sensitive file name. ToList snapshots the
                // selection so entries can be removed from the collection inside the loop.
                foreach (var mf in templateToBeUpdated.MissingFiles.Where(mf => !template.MissingFiles.Any(nmf => nmf.FileName == mf.FileName)).ToList())
                {
                    _ = templateToBeUpdated.MissingFiles.Remove(mf);
                    // Missing files that disappeared are deleted from the context, not only
                    // unlinked.
                    context.MissingFiles.Delete(mf);
                    templateUpdated = true;
                }

                // Incoming missing files not yet listed are linked to the stored template; they
                // are not inserted separately.
                foreach (var nmf in template.MissingFiles.Where(nmf => !templateToBeUpdated.MissingFiles.Any(mf => nmf.FileName == mf.FileName)).ToList())
                {
                    templateToBeUpdated.MissingFiles.Add(nmf);
                    templateUpdated = true;
                }
            }

            // When false, component and component-to-component references stay exactly as stored.
            if(updateComponents)
            {
                templateUpdated |= UpdateTemplateToComponentReferences(templateToBeUpdated.ComponentRefs, template.ComponentRefs);
                templateUpdated |= UpdateComponentToComponentReferences(context, templateToBeUpdated.ComponentToComponentRefs, template.ComponentToComponentRefs);
            }
            
            // The stored template references are synced with the incoming ones; each added or
            // removed reference is mapped to its other end (Target when the stored template is the
            // Source by reference, otherwise Source), giving the templates that need an updated
            // event.
            var updatedTemplateRefs = UpdatedTemplateToTemplateReferences(templateToBeUpdated.SourceTemplateRefs, template.SourceTemplateRefs).Select(tref => (tref.Source == templateToBeUpdated) ? tref.Target : tref.Source).ToList();

            // Any added or removed template reference counts as a change even if nothing else did.
            templateUpdated |= updatedTemplateRefs.Any();

            if (templateUpdated)
            {
                //update dependent files
                context.Templates.Update(templateToBeUpdated);
                // Saved before the cleanup so that references removed above are already stored
                // when RemoveDanglingComponents queries for components without references.
                await context.SaveChangesAsync(cancellation);
                await RemoveDanglingComponents(context, cancellation);

                //upate referenced files (templates)
                changeNotifier.AddTemplateUpdatedEvent(templateToBeUpdated.ToTemplateInfoDTO());

                // Self-references by file name are skipped because the template already got its
                // own event.
                foreach (var referencingTemplate in updatedTemplateRefs.Where(tref => !string.Equals(templateToBeUpdated.FileName, tref.FileName, StringComparison.OrdinalIgnoreCase)))
                {
                    // A referenced template is reported only if its file exists in the workspace
                    // folder, so templates known only as database rows without a file there raise
                    // no event.
                    if (System.IO.File.Exists(System.IO.Path.Combine(workspaceFolderPath, referencingTemplate.FileName)))
                    {
                        changeNotifier.AddTemplateUpdatedEvent(referencingTemplate.ToTemplateInfoDTO());
                    }
                }

                changeNotifier.AddTrackingDatabaseUpdatedEvent(effectedTemplate, effectedComponentFiles.ToArray());

                Logger.Log.WorkspaceServicesDebug($"Template \"{effectedTemplate}\" in \"{workspaceFolderPath}\" has been updated.");
            }
            // Timing is logged whether or not anything changed.
            stopWatch.Stop();
            double duration = ((double)stopWatch.ElapsedTicks / (double)Stopwatch.Frequency) * 1000;
            Logger.Log.WorkspaceServicesAddOrUpdatePerformance("Update Template and Dependencies", template.FileName, duration);
        }

        /// <summary>
        /// Removes every error from the template and deletes them from the context; nothing is
        /// saved here.
        /// </summary>
        public static void ClearErrors(this ComponentTrackingContext context, Template template)
        {
            // Copied first because Clear empties the collection that the delete needs.
            var errors = template.Errors.ToList();

            template.Errors.Clear();

            // With no errors nothing is deleted or logged.
            if(errors.Count > 0)
            {
                context.Errors.Delete(errors);
                Logger.Log.WorkspaceServicesDebug($"Clearing Errors for template {template.FileName}");
            }
        }

        /// <summary>
        /// Converts each parser error with ToErrorObject; a null translation error becomes an empty
        /// string so UpdateTemplateDetails never compares against null.
        /// </summary>
        private static void ProcessErrors(TranslationMetadataDTO templateDTO, Template template)
        {
            if (templateDTO.ParserErrors.Count > 0)
            {
                template.Errors.AddRange(templateDTO.ParserErrors.Select(pe => pe.ToErrorObject()));
            }

            template.TranslationError = templateDTO.TranslationError ?? string.Empty;
        }

        /// <summary>
        /// Resolves each dependent file by bare file name: the four template dependency types
        /// become template references, the two image types and AdditionalFile entries become
        /// AdditionalFile links. Existing rows are reused when found; new references and additional
        /// files are only attached to the template being built.
        /// </summary>
        private static async Task ProcessDependentFiles(this ComponentTrackingContext context, TranslationMetadataDTO templateDTO, Template template, Template templateInDb, CancellationToken cancellation)
        {
            var templateToTemplateRefsRepository = context.TemplateToTemplateRefs;
            var additionalFilesRepository = context.AdditionalFiles;

            foreach (var dependentFile in templateDTO.DependentFiles)
            {
                var filePath = System.IO.Path.GetFileName(dependentFile.FilePath);
               
                // These dependency types link to another template; the type number is stored on
                // the reference as TemplateType.
                if (dependentFile.DependencyType == FileDependencyType.AssembleWithInterview
                    || dependentFile.DependencyType == FileDependencyType.TemplateInsert
                    || dependentFile.DependencyType == FileDependencyType.Assemble
                    || dependentFile.DependencyType == FileDependencyType.AdditionalTemplate
                    )
                {
                    var templateRepository = context.Templates;
                    // Lookup by case-insensitive file name; SingleOrDefaultAsync throws if more
                    // than one stored template matches.
                    var templateFound = await templateRepository.SingleOrDefaultAsync(t => t.FileName.Equals(filePath, StringComparison.OrdinalIgnoreCase));
                    if (templateFound != null)
                    {
                        var templateFoundName = templateFound.FileName;
                        // An existing reference between the same source and target file names is
                        // reused rather than duplicated.
                        var tRef = await templateToTemplateRefsRepository.FirstOrDefaultAsync(tr => tr.Source.FileName.Equals(template.FileName, StringComparison.OrdinalIgnoreCase)
                                                && tr.Target.FileName.Equals(templateFoundName, StringComparison.OrdinalIgnoreCase), cancellation);
                        if (tRef != null)
                        {
                            template.SourceTemplateRefs.Add(tRef);
                        }
                        else
                        {
                            // A new reference uses the stored template as Source when one was
                            // passed in, otherwise the template being built.
                            var templateRef = new TemplateToTemplateRefs { Source = (templateInDb ?? template), Target = templateFound, TemplateType = (int)dependentFile.DependencyType };
                            template.SourceTemplateRefs.Add(templateRef);
                        }
                    }
                    else
                    {
                        Template additionalTemplate;
                        // A template that depends on itself links to itself rather than creating a
                        // second row with its own name.
                        if (string.Equals(filePath, template.FileName, StringComparison.OrdinalIgnoreCase))
                        {
                            additionalTemplate = template;
                        }
                        else
                        {
                            // A target template not yet in the database is inserted with only its
                            // file name and saved at once; because the lookup above queries the
                            // database, a later dependent file with the same name then finds this
                            // row instead of inserting another.
                            additionalTemplate = new Template { FileName = filePath };
                            templateRepository.Insert(additionalTemplate);
                            await context.SaveChangesAsync(cancellation);
                        }
                        var templateRef = new TemplateToTemplateRefs { Source = (templateInDb ?? template), Target = additionalTemplate, TemplateType = (int)dependentFile.DependencyType };
                        template.SourceTemplateRefs.Add(templateRef);
                    }
                }
                // The graphics a template depends on; stylesheets and interview rules have no
                // dependency type of their own.
                else if (dependentFile.DependencyType == FileDependencyType.InterviewImage
                    || dependentFile.DependencyType == FileDependencyType.ImageInsert
                    )
                {
                    // Images match on both file name and type, so one name used as InterviewImage
                    // and as ImageInsert gives two separate rows.
                    var file = await additionalFilesRepository.FirstOrDefaultAsync(t => t.FileName.Equals(filePath, StringComparison.OrdinalIgnoreCase) 
                                                                                        && ((int)t.Type) == (int)dependentFile.DependencyType, cancellation);
                    if (file != null)
                    {
                        template.AdditionalFiles.Add(file);
                    }
                    else
                    {
                        // An unknown image exists only as a link on the template; no Insert is
                        // called for it here.
                        var additionalFile = new AdditionalFile { FileName = filePath, Type = dependentFile.DependencyType };
                        template.AdditionalFiles.Add(additionalFile);
                    }
                }
            }

            foreach (var additionalFile in templateDTO.AdditionalFiles)
            {
                var fileName = System.IO.Path.GetFileName(additionalFile.FilePath);
                // Only AdditionalFile entries are taken from this list; every other type is ignored.
                if (additionalFile.DependencyType == FileDependencyType.AdditionalFile)
                {
                    // Same name-and-type match as the image lookup, with the type fixed to
                    // AdditionalFile.
                    var file = await additionalFilesRepository.FirstOrDefaultAsync(
                            t => t.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase)
                            && ((int)t.Type) == ((int)additionalFile.DependencyType),
                            cancellation);

                    if (file != null)
                    {
                        template.AdditionalFiles.Add(file);
                    }
                    else
                    {
                        var additionalfile = new AdditionalFile { FileName = fileName, Type = additionalFile.DependencyType };
                        template.AdditionalFiles.Add(additionalfile);
                    }
                }
            }
        }


        /// <summary>
        /// For each component library the template references, finds or creates the component file,
        /// links the referenced components to the template, creates components the file lacks and
        /// corrects the stored type of ones whose type changed.
        /// </summary>
        private static async Task ProcessComponentReferences(this ComponentTrackingContext context, TranslationMetadataDTO templateDTO, Template template, CancellationToken cancellation)
        {
            foreach (var componentLibrary in templateDTO.TemplateToComponentRefs)
            {
                var componentFileName = System.IO.Path.GetFileName(componentLibrary.FilePath);
                var componentFile = await context.ComponentFiles.FindByCriteriaAsync(cf => cf.FileName.Equals(componentFileName, StringComparison.OrdinalIgnoreCase), cancellation);

                // An unknown library is created with exactly the referenced components, all linked
                // to the template.
                if (componentFile == null)
                {
                    componentFile = new ComponentFile
                    {
                        FileName = componentFileName
                    };
                    context.ComponentFiles.Insert(componentFile);
                    var cmpList = componentLibrary.ReferencedComponents.Select(cmp => new Component
                    {
                        Name = cmp.Name,
                        Type = (int)cmp.Type
                    }).ToList();

                    componentFile.Components.AddRange(cmpList);
                    context.Components.Insert(cmpList);

                    template.ComponentRefs.AddRange(cmpList);
                }
                else
                {
                    // if found update components references 
                    var addCmpRefs = componentLibrary.ReferencedComponents.Where(c => !template.ComponentRefs.Any(cmp => cmp.Name.Equals(c.Name, StringComparison.Ordinal) && cmp.Type == (int)c.Type)).ToList();
                    // addCmpRefs holds referenced components not yet linked to the template by
                    // exact name and type; those already stored in the file with the same name and
                    // type are linked as they are. Example: file holds A(1) and B(1), the DTO
                    // references A(1), B(2), C(1), nothing linked yet: A is linked here, B gets
                    // its type changed to 2 below, C is created as new.
                    var existingCmpRefs = componentFile.Components.Where(cmp => addCmpRefs.Any(c => cmp.Name.Equals(c.Name, StringComparison.Ordinal) && cmp.Type == (int)c.Type)).ToList();
                    if (existingCmpRefs.Count > 0)
                    {
                        template.ComponentRefs.AddRange(existingCmpRefs);
                    }

                    // Stored components with a matching name but a different type take the
                    // referenced type. The final ToList forces the Select to run, which is where
                    // the type change and Update happen; Single needs exactly one referenced entry
                    // with that name.
                    var existingCmpRefsWChangedType = componentFile.Components.Where(cmp => addCmpRefs.Any(c => cmp.Name.Equals(c.Name, StringComparison.Ordinal) && cmp.Type != (int)c.Type))
                        .ToList()
                        .Select(cmp => {
                            cmp.Type = (int)addCmpRefs.Single(c => cmp.Name.Equals(c.Name, StringComparison.Ordinal)).Type;
                            context.Components.Update(cmp);
                            return cmp;
                            }
                        ).ToList();
                    if (existingCmpRefsWChangedType.Count > 0)
                    {
                        template.ComponentRefs.AddRange(existingCmpRefsWChangedType);
                    }

                    // Only names absent from the file entirely are created; a name present with
                    // any type was handled by one of the two cases above.
                    var newCmpRefs = addCmpRefs.Where(c => !componentFile.Components.Any(cmp => cmp.Name.Equals(c.Name, StringComparison.Ordinal)))
                        .Select(c => new Component
                            {
                                Name = c.Name,
                                Type = (int)c.Type,
                            }
                        ).ToList();
                    if (newCmpRefs.Count > 0)
                    {
                        componentFile.Components.AddRange(newCmpRefs);
                        context.Components.Insert(newCmpRefs);
                        template.ComponentRefs.AddRange(newCmpRefs);
                    }
                }
            }
        }

        /// <summary>
        /// Records component-to-component references: first every library appearing as a source or
        /// a target is found or created with the components it mentions, then each source component
        /// is linked to each matching target component.
        /// </summary>
        private static async Task ProcessComponentDependencies(this ComponentTrackingContext context, TranslationMetadataDTO templateDTO, Template template, CancellationToken cancellation)
        {
            // Resolved component files keyed by bare file name, so the second loop can look up
            // source and target libraries without querying again.
            var componentFiles = new Dictionary<string, ComponentFile>();


            // Get the union of SOURCE and TARGET component libraries, and group them by library file path.
            // Select the referenced components for each group; use LINQ Distinct to ensure uniqueness.
            var allComponentLibraries = 
                templateDTO.ComponentToComponentRefs.Select(cmp2cmp => new
                {
                    FilePath = cmp2cmp.FilePath,

                    Components = cmp2cmp.SourceComponents
                                    .Select(c => c.ComponentId)
                })
                .Union(
                    from src in templateDTO.ComponentToComponentRefs

                    from target in src.SourceComponents
                                            .SelectMany(source => source.TargetComponentLibraries)

                    select new
                    {
                        FilePath = target.FilePath,
                        Components = (IEnumerable<ComponentIdDTO>)target.ReferencedComponents
                    }
                )
                .GroupBy(a => a.FilePath)
                .Select(v => new
                {
                    FilePath = v.Key,
                    Components = v.SelectMany(b => b.Components).Distinct(s_componentIdComparer).ToList()
                });

            // Each library is one full file path with the distinct components named for it across
            // all source and target entries.
            foreach (var library in allComponentLibraries)
            {
                var componentFileName = System.IO.Path.GetFileName(library.FilePath);
                ComponentFile componentFile = await context.ComponentFiles.FindByCriteriaAsync(cf => cf.FileName.Equals(componentFileName, StringComparison.OrdinalIgnoreCase), cancellation);
                // A new file gets all the listed components.
                if (componentFile == null)
                {
                    componentFile = new ComponentFile
                    {
                        FileName = componentFileName
                    };
                    context.ComponentFiles.Insert(componentFile);
                    var cmpList = library.Components.Select(cmp => new Component
                    {
                        Name = cmp.Name,
                        Type = (int)cmp.Type
                    }).ToList();

                    componentFile.Components.AddRange(cmpList);
                    context.Components.Insert(cmpList);
                }
                else
                {
                    // For a known file only names it lacks are added; unlike
                    // ProcessComponentReferences, the stored type of an existing name is left
                    // unchanged.
                    var newCmpRefs = library.Components
                        .Where(c => !componentFile.Components.Any(cmp => cmp.Name.Equals(c.Name, StringComparison.Ordinal)))
                        .Select(c => new Component
                        {
                            Name = c.Name,
                            Type = (int)c.Type,
                        }).ToList();

                    if (newCmpRefs.Count > 0)
                    {
                        componentFile.Components.AddRange(newCmpRefs);
                        context.Components.Insert(newCmpRefs);
                    }
                }
                // Every source and target library passes through this loop, so the indexers below
                // find an entry for each of them.
                componentFiles[componentFileName] = componentFile;
            }

            foreach (var sc in templateDTO.ComponentToComponentRefs)
            {
                var componentFileName = System.IO.Path.GetFileName(sc.FilePath);
                var componentFile = componentFiles[componentFileName];

                foreach (var srcComponentDTO in sc.SourceComponents)
                {
                    // The source component matches by name only; SingleOrDefault gives null when
                    // the name is missing and throws when two components share it.
                    var srcComponent = componentFile.Components.SingleOrDefault(cmp => cmp.Name.Equals(srcComponentDTO.ComponentId.Name, StringComparison.Ordinal));

                    foreach (var tgtComponentLibrary in srcComponentDTO.TargetComponentLibraries)
                    {
                        var tgtComponentFileName = System.IO.Path.GetFileName(tgtComponentLibrary.FilePath);
                        // Target components must match both name and type of an entry the target
                        // library references.
                        var refComponents = componentFiles[tgtComponentFileName].Components.Where(cmp => tgtComponentLibrary.ReferencedComponents.Any(c => cmp.Name.Equals(c.Name, StringComparison.Ordinal) && cmp.Type == (int)c.Type)).ToList();

                        if (refComponents.Count > 0)
                        {
                            // One reference per source and matching target pair; a target library
                            // with no match adds nothing.
                            template.ComponentToComponentRefs.AddRange(refComponents
                                .Select(cmp => new ComponentToComponentRef
                                                {
                                                    SourceComponent = srcComponent,
                                                    TargetComponent = cmp
                                                })
                                        );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true and copies eight scalar fields onto templateToBeUpdated when any of them
        /// differ. Nulls are turned into empty strings first so that, for example, a stored null
        /// Title and an incoming empty Title compare equal and report no change.
        /// </summary>
        private static bool UpdateTemplateDetails(Template templateToBeUpdated, Template template)
        {
            if (template.Description == null)
            {
                template.Description = string.Empty;
            }
            if (templateToBeUpdated.Description == null)
            {
                templateToBeUpdated.Description = string.Empty;
            }

            if (templateToBeUpdated.Title == null)
            {
                templateToBeUpdated.Title = string.Empty;
            }
            if (template.Title == null)
            {
                template.Title = string.Empty;
            }

            if (template.TemplateId == null)
            {
                template.TemplateId = string.Empty;
            }

            if (template.TranslationError == null)
            {
                template.TranslationError = string.Empty;
            }

            // One differing field is enough to copy all eight.
            if (!string.Equals(templateToBeUpdated.Description, template.Description)
                            || !string.Equals(templateToBeUpdated.Title, template.Title)
                            || !string.Equals(templateToBeUpdated.TemplateId, template.TemplateId)
                            || templateToBeUpdated.IsAuxiliaryOnly != template.IsAuxiliaryOnly
                            || templateToBeUpdated.LastModifiedTime != template.LastModifiedTime
                            || templateToBeUpdated.ConfigLastModifiedTime != template.ConfigLastModifiedTime
                            || templateToBeUpdated.EvmeDexVersion != template.EvmeDexVersion
                            || templateToBeUpdated.TranslationError != template.TranslationError
                    )
            {
                //title or desc or templateId or isaux or lastmodified time or config time updated
                templateToBeUpdated.Description = template.Description;
                templateToBeUpdated.Title = template.Title;
                templateToBeUpdated.TemplateId = template.TemplateId;
                templateToBeUpdated.IsAuxiliaryOnly = template.IsAuxiliaryOnly;
                templateToBeUpdated.LastModifiedTime = template.LastModifiedTime;
                templateToBeUpdated.ConfigLastModifiedTime = template.ConfigLastModifiedTime;
                templateToBeUpdated.EvmeDexVersion = template.EvmeDexVersion;
                templateToBeUpdated.TranslationError = template.TranslationError;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Attaches the incoming component file to the stored template, inserting it when its Id is
        /// 0 and marking it updated otherwise.
        /// </summary>
        private static void InsertComponentFileAndInsertComponents(this ComponentTrackingContext context, Template templateToBeUpdated, Template template)
        {
            var cmpfile = template.ComponentFile;
            Logger.Log.WorkspaceServicesDebug($"Updating Component File {cmpfile.FileName}");
            if (cmpfile.Id == 0)
            {
                context.ComponentFiles.Insert(cmpfile);
            }
            else
            {
                context.ComponentFiles.Update(cmpfile);
            }
            templateToBeUpdated.ComponentFile = cmpfile;
        }

        /// <summary>
        /// Makes dBFileRefs hold the same files as fileRefs under AdditionalFileComparer, editing
        /// it in place and returning whether anything was added or removed. Matched entries keep
        /// the stored instance, since Intersect yields from the first sequence. Example: stored
        /// {a.png, b.png}, incoming {b.png, c.png}: b stays, a is removed, c is added, result true.
        /// Removed entries are only unlinked, not deleted.
        /// </summary>
        private static bool UpdateDependentFileReferences(ICollection<AdditionalFile> dBFileRefs, ICollection<AdditionalFile> fileRefs)
        {
            var matched = dBFileRefs.Intersect(fileRefs, new AdditionalFileComparer()).ToList();
            var fileRefsTobeRemoved = dBFileRefs.Except(matched, new AdditionalFileComparer()).ToList();
            // Left lazy; it is enumerated twice, to add and to count, and yields the same items
            // both times because matched is a fixed list.
            var newDependentFiles = fileRefs.Except(matched, new AdditionalFileComparer());

            foreach (var fileRef in fileRefsTobeRemoved)
            {
                _ = dBFileRefs.Remove(fileRef);
            }

            foreach (var fileRef in newDependentFiles)
            {
                dBFileRefs.Add(fileRef);
            }

            if (newDependentFiles.Count() > 0 || fileRefsTobeRemoved.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the stored template has errors, both sides have the same count and every
        /// stored error has an ErrorComparer match among the incoming ones. Example: two stored,
        /// two incoming, two matched gives true; two stored and three incoming gives false.
        /// </summary>
        private static bool CheckIfErrorsInCurrentTemplateAndTemplateInDatabaseAreEqual(Template templateDB, Template template)
        {
            if (!(templateDB.Errors.Any()))
            {
                return false;
            }

            var cntErrorsinDB = templateDB.Errors.Count();
            var cntErrorsFromParser = template.Errors.Count();

            var matchedErrors = templateDB.Errors.Intersect(template.Errors, new ErrorComparer()).ToList();

            if (cntErrorsinDB == cntErrorsFromParser && matchedErrors.Count() == cntErrorsinDB)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Links every incoming error to the stored template; true when there was at least one.
        /// </summary>
        private static bool AddedErrorsToTemplateInDatabase(Template templateInDb, Template template)
        {
            foreach (var error in template.Errors)
            {
                templateInDb.Errors.Add(error);
            }

            if (template.Errors.Any())
            {
                Logger.Log.WorkspaceServicesDebug($"Template {template.FileName} had {template.Errors.Count}.");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Same in-place diff as UpdateDependentFileReferences, for template references under
        /// TemplateToTemplateRefsComparer. Returns the added references followed by the removed
        /// ones, which the caller maps to the templates at their other ends.
        /// </summary>
        private static IEnumerable<TemplateToTemplateRefs> UpdatedTemplateToTemplateReferences(List<TemplateToTemplateRefs> dBSourceTemplateRefs, ICollection<TemplateToTemplateRefs> sourceTemplateRefs)
        {
            var matched = dBSourceTemplateRefs.Intersect(sourceTemplateRefs, new TemplateToTemplateRefsComparer()).ToList();
            var fileRefsTobeRemoved = dBSourceTemplateRefs.Except(matched, new TemplateToTemplateRefsComparer()).ToList();
            var newDepFiles = sourceTemplateRefs.Except(matched, new TemplateToTemplateRefsComparer()).ToList();

            if (fileRefsTobeRemoved.Count > 0)
            {
                // Contains uses default equality, but the removal list was taken from this same
                // list, so each of its items is found.
                dBSourceTemplateRefs.RemoveAll(rf => fileRefsTobeRemoved.Contains(rf));
            }

            if (newDepFiles.Count > 0)
            {
                dBSourceTemplateRefs.AddRange(newDepFiles);
            }

            return newDepFiles.Union(fileRefsTobeRemoved);
        }

        /// <summary>
        /// Syncs the stored template-to-component links with the incoming ones under
        /// ComponentKeyComparer; only the list changes, no component rows are inserted or deleted
        /// here. Components left without any link are removed by RemoveDanglingComponents after the
        /// save.
        /// </summary>
        private static bool UpdateTemplateToComponentReferences(List<Component> dbComponentRefs, ICollection<Component> componentRefs)
        {
            var comparer = new ComponentKeyComparer();
            var matched = dbComponentRefs.Intersect(componentRefs, comparer).ToList();
            var cmpRefsToBeRemoved = dbComponentRefs.Except(matched, comparer).ToList();
            var newCmpRefs = componentRefs.Except(matched, comparer).ToList();


            if (cmpRefsToBeRemoved.Count > 0)
            {
                dbComponentRefs.RemoveAll(rf => cmpRefsToBeRemoved.Contains(rf));
            }

            if (newCmpRefs.Count > 0)
            {
                dbComponentRefs.AddRange(newCmpRefs);
            }

            if (newCmpRefs.Count() > 0 ||
                cmpRefsToBeRemoved.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like UpdateTemplateToComponentReferences, but added component-to-component references
        /// are also inserted into the context; removed ones are only dropped from the list.
        /// </summary>
        private static bool UpdateComponentToComponentReferences(ComponentTrackingContext context, List<ComponentToComponentRef> dbComponentRefs, ICollection<ComponentToComponentRef> componentRefs)
        {
            var comparer = new ComponentToComponentRefComparer();
            var matched = dbComponentRefs.Intersect(componentRefs, comparer).ToList();
            var toBeRemoved = dbComponentRefs.Except(matched, comparer).ToList();
            var toBeAdded = componentRefs.Except(matched, comparer).ToList();


            if (toBeRemoved.Count() > 0)
            {
                dbComponentRefs.RemoveAll(rf => toBeRemoved.Contains(rf));
            }

            if (toBeAdded.Count > 0)
            {
                dbComponentRefs.AddRange(toBeAdded);
                context.ComponentToComponentRefs.Insert(toBeAdded);
            }

            if (toBeAdded.Count() > 0 ||
                toBeRemoved.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes every component that no template links to and that is neither source nor target
        /// of a component-to-component reference, saving only when at least one was found.
        /// </summary>
        public static async Task RemoveDanglingComponents(this ComponentTrackingContext context, CancellationToken cancellation)
        {
            var cmpsToBeDeleted = await context.Components.Get(cmp => cmp.TemplateRefs.Count == 0 && cmp.MeAsSourceReferences.Count == 0 && cmp.MeAsTargetReferences.Count == 0).ToListAsync(cancellation);

            if (cmpsToBeDeleted.Count > 0)
            {
                context.Components.Delete(cmpsToBeDeleted);
                _ = await context.SaveChangesAsync(cancellation);
            }
        }
    }
}
