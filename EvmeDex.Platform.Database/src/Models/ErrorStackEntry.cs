/*
 * Maps one stack entry of an Error to a table whose composite key is ErrorId then Ordinal, in that
 * column order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvmeDex.Platform.Database.Models
{
    public class ErrorStackEntry
    {
        /// <summary>
        /// Neither key part is generated by the database, so the caller must set both before
        /// saving.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        [ForeignKey("Error")]
        [Column(Order = 0)]
        public int ErrorId { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        [Column(Order = 1)]
        public int Ordinal { get; set; }

        public string Type { get; set; }

        public int FieldPosition { get; set; }

        public int FieldNumber { get; set; }

        [Column(TypeName = "xml")]
        public string ParseContextStack { get; set; }

        public virtual Error Error { get; set; }
    }
}
