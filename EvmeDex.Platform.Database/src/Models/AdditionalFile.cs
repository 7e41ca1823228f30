/*
 * Entity for a file that templates, component files and components can depend on. The constructor
 * starts each navigation list empty so callers can add to them without null checks; each list is
 * one side of a many-to-many join table set up in the context.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvmeDex.Platform.Parser;

namespace EvmeDex.Platform.Database.Models
{
	public class AdditionalFile
	{
		public AdditionalFile()
		{
			TemplateRefs = new List<Template>();
			ComponentFileToAdditionalFileRefs = new List<ComponentFile>();
			DlgElementRefs = new List<Component>();
		}

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id { get; set; }

		public FileDependencyType Type { get; set; }

		/// <summary>
		/// Required with a 255-character limit, so a null or longer name fails validation at
		/// SaveChanges.
		/// </summary>
		[Required]
		[StringLength(255)]
		public string FileName { get; set; }

		public virtual List<Template> TemplateRefs { get; set; }

		public virtual List<ComponentFile> ComponentFileToAdditionalFileRefs { get; set; }

		public virtual List<Component> DlgElementRefs { get; set; }
	}
}
