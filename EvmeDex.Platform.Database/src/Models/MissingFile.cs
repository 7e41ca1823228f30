/*
 * Records a file name that a Template needs, required and at most 255 characters long. The
 * database assigns Id, while the caller must set TemplateId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
    public class MissingFile
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        [StringLength(255)]
        public string FileName { get; set; }

        [Required]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [ForeignKey("Template")]
        public int TemplateId { get; set; }
        public virtual Template Template { get; set; }
    }
}
