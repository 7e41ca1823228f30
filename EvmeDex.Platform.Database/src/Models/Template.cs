/*
 * Entity for a template row. Its scalar columns describe the template, and its virtual navigation
 * lists link it to errors, missing files, components, computations, additional files and other
 * templates through TemplateToTemplateRefs rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
    public class Template
    {
        /// <summary>
        /// Every list navigation starts empty, so a new instance can be filled with Add before
        /// saving without null checks. TranslationError and ComponentFile are left null.
        /// </summary>
        public Template()
        {
            AdditionalFiles = new List<AdditionalFile>();
            ComponentRefs = new List<Component>();
            ComputationRefs = new List<ComputationToTemplateRef>();
            CompFileToAdditionalTemplateRefs = new List<ComponentFile>();
            SourceTemplateRefs = new List<TemplateToTemplateRefs>();
            TargetTemplateRefs = new List<TemplateToTemplateRefs>();
            ComponentToComponentRefs = new List<ComponentToComponentRef>();
            Errors = new List<Error>();
            MissingFiles = new List<MissingFile>();
        }

        #region Columns

        /// <summary>
        /// Database-generated surrogate key. The string TemplateId below is a separate value that
        /// is not part of the key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string TemplateId { get; set; }

        public int TemplateType { get; set; }

        /// <summary>
        /// Required and capped at 255 characters, the same limit as MissingFile.FileName.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string FileName { get; set; }

        public System.DateTimeOffset LastModifiedTime { get; set; }

        public System.DateTimeOffset ConfigLastModifiedTime { get; set; }

        public string EvmeDexVersion { get; set; }

        /// <summary>
        /// Nullable, so a template may have no ComponentFile.
        /// </summary>
        public int? ComponentFileId { get; set; }

        [StringLength(255)]
        public string Title { get; set; }

        public string Description { get; set; }

        public virtual ComponentFile ComponentFile { get; set; }

        public bool IsAuxiliaryOnly { get; set; }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// The errors reported by this template.
        /// </summary>
        public virtual List<Error> Errors { get; set; }
        public virtual string TranslationError { get; set; }
        public virtual List<AdditionalFile> AdditionalFiles { get; set; }
        public virtual List<Component> ComponentRefs { get; set; }
        public virtual List<ComputationToTemplateRef> ComputationRefs { get; set; }
        public virtual List<ComponentFile> CompFileToAdditionalTemplateRefs { get; set; }
        /// <summary>
        /// Both this list and TargetTemplateRefs hold TemplateToTemplateRefs rows, whose Source and
        /// Target navigations point at Template, so a template can sit at either end of a link.
        /// </summary>
        public virtual List<TemplateToTemplateRefs> SourceTemplateRefs { get; set; }
        public virtual List<TemplateToTemplateRefs> TargetTemplateRefs { get; set; }
        public virtual List<ComponentToComponentRef> ComponentToComponentRefs { get; set; }

        /// <summary>
        /// The missing files that this template needs.
        /// </summary>
        public virtual List<MissingFile> MissingFiles { get; set; }

        #endregion
    }
}
