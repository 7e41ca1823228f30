/*
 * Entity for a named item that belongs to exactly one ComponentFile through ComponentFileId. It
 * carries its errors, template and additional-file links, and component-to-component references in
 * both directions; the constructor starts each list empty so they can be filled before saving.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
	public class Component
	{
		public Component()
		{
			ComputationToTemplateRefs = new List<ComputationToTemplateRef>();
			TemplateRefs = new List<Template>();
			AdditionalFileRef = new List<AdditionalFile>();
			MeAsSourceReferences = new List<ComponentToComponentRef>();
			MeAsTargetReferences = new List<ComponentToComponentRef>();
			Errors = new List<Error>();
		}

		/// <summary>
		/// Database-generated long identity, unlike the int keys of the other entities.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public long Id { get; set; }

		[Required]
		[StringLength(255)]
		public string Name { get; set; }

		public int Type { get; set; }

		/// <summary>
		/// Foreign key to ComponentFile.Id; the context makes this relationship required with no
		/// cascade delete.
		/// </summary>
		public int ComponentFileId { get; set; }

		public virtual ComponentFile ComponentFile { get; set; }

		public virtual List<Error> Errors { get; set; }

		public virtual List<ComputationToTemplateRef> ComputationToTemplateRefs { get; set; }

		public virtual List<Template> TemplateRefs { get; set; }

		public virtual List<AdditionalFile> AdditionalFileRef { get; set; }

		/// <summary>
		/// References where this component is the SourceComponent; the next list holds those where
		/// it is the TargetComponent.
		/// </summary>
		public virtual List<ComponentToComponentRef> MeAsSourceReferences { get; set; }
		public virtual List<ComponentToComponentRef> MeAsTargetReferences { get; set; }
	}
}
