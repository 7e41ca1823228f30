/*
 * Entity for a tracked file with a unique name and a modification time, owning its components and
 * linked to templates, additional files and other component files. The constructor creates each
 * list empty; the join tables behind the many-to-many lists are named in the context's
 * OnModelCreating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
	public class ComponentFile
	{
		public ComponentFile()
		{
			AdditionalFileRefs = new List<AdditionalFile>();
			Components = new List<Component>();
			Templates = new List<Template>();
			AdditionalTemplateRefs = new List<Template>();
			SourceComponentFiles = new List<ComponentFile>();
			TargetComponentFiles = new List<ComponentFile>();
		}

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id { get; set; }

		[Required]
		[StringLength(255)]
		public string FileName { get; set; }

		/// <summary>
		/// Stored with seven-digit fractional precision per the context, so the saved time compares
		/// equal to the value read back.
		/// </summary>
		public DateTimeOffset LastModifiedTime { get; set; }

		public int Type { get; set; }

		public virtual List<AdditionalFile> AdditionalFileRefs { get; set; }

		public virtual List<Component> Components { get; set; }

		public virtual List<Template> Templates { get; set; }

		public virtual List<Template> AdditionalTemplateRefs { get; set; }

		/// <summary>
		/// Self-referencing lists backed by the SharedCompFileRefs table; adding B to
		/// A.SourceComponentFiles shows A in B.TargetComponentFiles once saved and reloaded.
		/// </summary>
		public virtual List<ComponentFile> SourceComponentFiles { get; set; }

		public virtual List<ComponentFile> TargetComponentFiles { get; set; }
	}
}
