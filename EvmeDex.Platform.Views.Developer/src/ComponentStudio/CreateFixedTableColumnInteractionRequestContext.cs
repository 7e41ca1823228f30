/*
 * Holds the inputs and results of the create-fixed-table-column dialog, with a title fixed from
 * local resources in the constructor.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class CreateFixedTableColumnInteractionRequestContext : RequestContextBase
    {
        public CreateFixedTableColumnInteractionRequestContext()
        {
            Title = ComponentManagerViewResources.CreateTableFixedColumnTitle;
        }

        public override string Title { get; }
        public ValType ColumnType { get; set; }
        public string ColumnName { get; set; }
        public bool IsBuiltInTable { get; set; }

        /// <summary>
        /// Existing field definitions, which the dialog's view model checks for duplicate column
        /// names.
        /// </summary>
        public RecordFieldsDef RecordsFieldDef { get; set; }
    }
}
