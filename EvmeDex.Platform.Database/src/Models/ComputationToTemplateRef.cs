/*
 * Link row between a component and a template whose key is the triple (ComponentId, TemplateId,
 * ReferenceType), all caller-supplied rather than generated. The same component and template pair
 * may therefore appear once for each reference type; Column Order fixes the key's column order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
	public class ComputationToTemplateRef
	{
		[Key, Column(Order = 0)]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public long ComponentId { get; set; }

		[Key, Column(Order = 1)]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public int TemplateId { get; set; }

		[Key, Column(Order = 2)]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public int ReferenceType { get; set; }
	}
}
