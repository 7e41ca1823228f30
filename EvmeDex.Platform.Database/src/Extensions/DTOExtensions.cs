/*
 * Maps a tracking-database Template entity to the two transfer objects the workspace services use.
 * ToTemplateInfoDTO builds a short summary whose error and dependency flags are read from the
 * template's error rows and reference collections. ToTranslationMetadataDTO builds a full record
 * in which every file path is joined onto the workspace folder and every time is converted to UTC.
 * The component-reference graph is read only when the caller asks for it; otherwise those two
 * lists come back empty.
 */
using EvmeDex.Platform.Database.Models;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvmeDex.Platform.Database.Extensions
{
    public static class DTOExtensions
    {
        /// <summary>
        /// To TemplateInfoDTO.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>ToTemplateInfoDTO.</returns>
        public static TemplateInfoDTO ToTemplateInfoDTO(this Template template)
        {
            // A null Title becomes an empty string. Description is null-safe and capped at 4096
            // characters, so a 5000-character description comes back as its first 4096. HasError
            // is set when translation error text exists or when any parser error row is attached.
            // HasInsertDependencies and HasAssembleDependencies read SourceTemplateRefs, while
            // IsInserted and IsAssembled read TargetTemplateRefs. AssembleWithInterview and
            // Assemble both count as assembly. A null template throws at the first property read.
            return new TemplateInfoDTO
            {
                FileName = template.FileName,
                Title = template.Title ?? string.Empty,
                Description = template.Description == null ? string.Empty : (template.Description.Length > 4096 ? template.Description.Substring(0, 4096) : template.Description),
                IsAuxiliaryOnly = template.IsAuxiliaryOnly,
                HasError = !string.IsNullOrEmpty(template.TranslationError) || template.Errors.Any(),
                HasInsertDependencies = template.SourceTemplateRefs.Where(tref => tref.TemplateType == (int)FileDependencyType.TemplateInsert).Any(),
                HasAssembleDependencies = template.SourceTemplateRefs.Where(tref => tref.TemplateType == (int)FileDependencyType.AssembleWithInterview || tref.TemplateType == (int)FileDependencyType.Assemble).Any(),
                IsInserted = template.TargetTemplateRefs.Where(tref => tref.TemplateType == (int)FileDependencyType.TemplateInsert).Any(),
                IsAssembled = template.TargetTemplateRefs.Where(tref => tref.TemplateType == (int)FileDependencyType.AssembleWithInterview || tref.TemplateType == (int)FileDependencyType.Assemble).Any()
            };
        }

        /// <summary>
        /// To TranslationMetadataDTO.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="workspaceFolderPath">The workspace folder path.</param>
        /// <param name="includeReferences">if set to <c>true</c> [include references].</param>
        /// <returns>ToTranslationMetadataDTO.</returns>
        public static TranslationMetadataDTO ToTranslationMetadataDTO(this Template template, string workspaceFolderPath, bool includeReferences = false)
        {
            // Unlike ToTemplateInfoDTO, this copies Title and Description unchanged, nulls and
            // full length included. A template with no component file gets null for both the
            // component path and its time instead of throwing. AdditionalFiles keeps only entries
            // of type AdditionalFile. DependentFiles unions the source template refs of the four
            // template kinds, whose paths come from each ref's Target file name, with the
            // InterviewImage and ImageInsert entries of AdditionalFiles, and each entry keeps its
            // dependency type. Missing files are passed on as bare file names, not joined to the
            // workspace folder.
            var metaData = new TranslationMetadataDTO
            {
                MetadataSource = TranslationMetadataSource.Database,
                TemplateFilePath = Path.Combine(workspaceFolderPath, template.FileName),
                TemplateId = template.TemplateId,
                Title = template.Title,
                Description = template.Description,
                IsAuxiliaryOnly = template.IsAuxiliaryOnly,
                TemplateLastModifedTime = template.LastModifiedTime.UtcDateTime,
                ConfigLastModifiedTime = template.ConfigLastModifiedTime.UtcDateTime,
                EffectiveCmpFilePath = template.ComponentFile == null ? null : Path.Combine(workspaceFolderPath, template.ComponentFile.FileName),
                ComponentFileLastModifiedTime = template.ComponentFile?.LastModifiedTime.UtcDateTime,
                TranslationError = template.TranslationError,
                ParserErrors = template.Errors.Select(e => e.ToParserErrorInfo()).ToList(),
                MissingFiles = template.MissingFiles.Select(mf => mf.FileName).ToList(),
                AdditionalFiles = template.AdditionalFiles
                    .Where(af => af.Type == FileDependencyType.AdditionalFile)
                    .Select(af => new FileDependencyDTO
                    {
                        FilePath = Path.Combine(workspaceFolderPath, af.FileName),
                        DependencyType = af.Type
                    })
                    .ToList(),
                DependentFiles = template.SourceTemplateRefs
                    .Where(dependentFile => dependentFile.TemplateType == (int)FileDependencyType.AdditionalTemplate || dependentFile.TemplateType == (int)FileDependencyType.TemplateInsert || dependentFile.TemplateType == (int)FileDependencyType.AssembleWithInterview || dependentFile.TemplateType == (int)FileDependencyType.Assemble)
                    .Select(df => new FileDependencyDTO
                    {
                        FilePath = Path.Combine(workspaceFolderPath, df.Target.FileName),
                        DependencyType = (FileDependencyType)df.TemplateType
                    })
                    .Union(template.AdditionalFiles
                        .Where(dependentFile => dependentFile.Type == FileDependencyType.InterviewImage || dependentFile.Type == FileDependencyType.ImageInsert)
                        .Select(af => new FileDependencyDTO
                        {
                            FilePath = Path.Combine(workspaceFolderPath, af.FileName),
                            DependencyType = af.Type
                        })
                        )
                    .ToList()
            };

            // A BaseCmpFile entry is always appended. Its FilePath is null when the template
            // has no component file.
            metaData.DependentFiles.Add(new FileDependencyDTO
            {
                FilePath = metaData.EffectiveCmpFilePath,
                DependencyType = FileDependencyType.BaseCmpFile
            });

            // A config-file entry (the template's rules) is always appended. Its path is the template
            // path followed by the config extension, whether or not that file exists.
            metaData.DependentFiles.Add(new FileDependencyDTO
            {
                FilePath = metaData.TemplateFilePath + Util.GetFileExt(FileType.ConfigFile),
                DependencyType = FileDependencyType.ConfigFile
            });

            // Both reference lists are assigned in either branch, so callers never see them null.
            if (includeReferences)
            {
                // Groups the template's component references by the component file that holds each
                // referenced component, giving one library entry per file that lists the names and
                // types used from it. For example, references to X and Y in lib1 and Z in lib2
                // yield two entries: lib1 [X, Y] and lib2 [Z].
                metaData.TemplateToComponentRefs = template.ComponentRefs
                    .GroupBy(cr => cr.ComponentFile)
                    .Select(t => new TargetComponentLibraryDTO
                    {
                        FilePath = Path.Combine(workspaceFolderPath, t.Key.FileName),
                        ReferencedComponents = t.Select(c => new ComponentIdDTO { Name = c.Name, Type = (Components.CompType)c.Type }).ToList()
                    }
                    )
                    .ToList();
                // Builds a three-level tree: source component file, then each source component in
                // that file, then the component files of that component's targets, each listing
                // its target components. For references A1→B1, A1→B2 and A1→C1, with A1 in library
                // A, B1 and B2 in B, and C1 in C, the result is one library A holding A1, whose
                // targets are B [B1, B2] and C [C1]. The grouping keys are the entity objects
                // themselves, so their equality decides which entries merge.
                metaData.ComponentToComponentRefs = template.ComponentToComponentRefs
                    .GroupBy(r => r.SourceComponent.ComponentFile)
                    .Select(cr => new SourceComponentLibraryDTO
                    {
                        FilePath = Path.Combine(workspaceFolderPath, cr.Key.FileName),
                        SourceComponents = cr.GroupBy(sc => sc.SourceComponent)
                            .Select(sc => new SourceComponentDTO
                            {
                                ComponentId = new ComponentIdDTO { Name = sc.Key.Name, Type = (Components.CompType)sc.Key.Type },
                                TargetComponentLibraries = sc.GroupBy(tcr => tcr.TargetComponent.ComponentFile)
                                    .Select(tcr => new TargetComponentLibraryDTO
                                    {
                                        FilePath = Path.Combine(workspaceFolderPath, tcr.Key.FileName),
                                        ReferencedComponents = tcr.Select(tc => new ComponentIdDTO { Name = tc.TargetComponent.Name, Type = (Components.CompType)tc.TargetComponent.Type }).ToList()
                                    })
                                    .ToList()
                            })
                            .ToList()
                    })
                    .ToList();
            }
            else
            {
                metaData.TemplateToComponentRefs = new List<TargetComponentLibraryDTO>();
                metaData.ComponentToComponentRefs = new List<SourceComponentLibraryDTO>();
            }

            return metaData;
        }
    }
}
