/*
 * Gives merge field views a branch view base keyed by ExpressionValueFieldType.
 */
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
    public abstract class MergeFieldUserControl : FieldEditorBranchView<ExpressionValueFieldType>
    {
    }
}
