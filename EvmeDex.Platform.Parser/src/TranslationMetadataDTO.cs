/*
 * Holds the metadata gathered when a template is translated, as a mutable set of properties whose
 * lists start empty. HasError and ToTranslationMetadata both look at the same two error sources,
 * TranslationError and ParserErrors. ToTranslationMetadata picks one of three TranslationMetadata
 * constructors, and a translation error takes precedence over parser errors.
 */
using EvmeDex.Platform.Parser;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace EvmeDex.Platform.Parser
{
    /// <summary>
    /// The debugger shows the template path in place of the type name.
    /// </summary>
    [DebuggerDisplay("{" + nameof(TemplateFilePath) + "}")]
    public class TranslationMetadataDTO
    {
        /// <summary>
        /// ParserErrors must stay non-null, because HasError and ToTranslationMetadata read its
        /// Count without checking.
        /// </summary>
        public TranslationMetadataDTO()
        {
            TemplateToComponentRefs = new List<TargetComponentLibraryDTO>();
            ComponentToComponentRefs = new List<SourceComponentLibraryDTO>();
            DependentFiles = new List<FileDependencyDTO>();
            GeneratedFiles = new List<FileDependencyDTO>();
            AdditionalFiles = new List<FileDependencyDTO>();
            ParserErrors = new List<ParserErrorInfoDTO>();
            MissingFiles = new List<string>();
        }

        public int TranslationMetadataDTOID { get; set; }
        public TranslationMetadataSource MetadataSource { get; set; }
        public string TemplateFilePath { get; set; }
        public DateTime? TranslationTime { get; set; }
        public string TemplateId { get; set; }
        public bool IsAuxiliaryOnly { get; set; }
        public string EffectiveCmpFilePath { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int WarningDays { get; set; }
        public int ExtensionDays { get; set; }
        public string TargetInterviewVersion { get; set; }
        public DateTime? TemplateLastModifedTime { get; set; }
        public DateTime? ConfigLastModifiedTime { get; set; }
        public DateTime? ComponentFileLastModifiedTime { get; set; }

        public List<TargetComponentLibraryDTO> TemplateToComponentRefs { get; set; }
        public List<SourceComponentLibraryDTO> ComponentToComponentRefs { get; set; }
        public virtual List<FileDependencyDTO> DependentFiles { get; set; }
        public virtual List<FileDependencyDTO> GeneratedFiles { get; set; }
        public virtual List<FileDependencyDTO> AdditionalFiles { get; set; }

        /// <summary>
        /// An empty TranslationError counts as no error, so zero parser errors with
        /// TranslationError set to "" gives false.
        /// </summary>
        public bool HasError => ParserErrors.Count > 0 || !string.IsNullOrEmpty(TranslationError);
        public virtual List<ParserErrorInfoDTO> ParserErrors { get; set; }
        public string TranslationError { get; set; }
        public virtual List<string> MissingFiles { get; set; }

        /// <summary>
        /// Order matters: a non-empty TranslationError returns first even when ParserErrors also
        /// has entries.
        /// </summary>
        public TranslationMetadata ToTranslationMetadata()
        {
            if (!string.IsNullOrEmpty(TranslationError))
            {
                // Only the time, the path and the error text are kept; all other properties are
                // left out.
                return new TranslationMetadata(TranslationTime, TemplateFilePath, TranslationError);
            }

            if (ParserErrors.Count > 0)
            {
                // Each parser error is converted with ToParserErrorInfo. The component references
                // and the dependent, generated and additional file lists are not passed here.
                return new TranslationMetadata(TranslationTime, TemplateId, TemplateFilePath, EffectiveCmpFilePath, Title, Description, IsAuxiliaryOnly,
                    TemplateLastModifedTime, ConfigLastModifiedTime, ComponentFileLastModifiedTime, ParserErrors.Select(pe => pe.ToParserErrorInfo()).ToList(),
                    MissingFiles, TargetInterviewVersion);
            }

            // With no errors of either kind, the whole object is handed over.
            return new TranslationMetadata(this);
        }
    }
}
