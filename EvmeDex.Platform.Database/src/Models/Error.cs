/*
 * Entity for an error message tied optionally to a template and a component, with its stack
 * entries. The message is required; the context makes both links nullable.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
	public class Error
	{
		public Error()
		{
			StackEntries = new List<ErrorStackEntry>();
		}

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public int Id { get; set; }

		[Required]
		public string ErrorMsg { get; set; }

		/// <summary>
		/// Not virtual, so Entity Framework cannot lazy-load it; use Include or load it explicitly,
		/// as with Component below.
		/// </summary>
		public Template Template { get; set; }

		public Component Component { get; set; }

		public virtual List<ErrorStackEntry> StackEntries { get; set; }
	}
}
