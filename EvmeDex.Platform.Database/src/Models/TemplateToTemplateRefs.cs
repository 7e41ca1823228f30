/*
 * Links a source template to a target template for a given TemplateType. The three columns
 * together form the key and are set by the caller, so the same pair can be linked once per type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
    public class TemplateToTemplateRefs
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Column(Order = 0)]
        public int SourceId { get; set; }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Column(Order = 1)]
        public int TargetId { get; set; }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Column(Order = 2)]
        public int TemplateType { get; set; }

        public virtual Template Source { get; set; }
        public virtual Template Target { get; set; }

    }
}
