/*
 * Fixes the field-editor branch view's option type to InsertExternalContentOptionType for
 * subclasses.
 */
using System.Windows;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
    public abstract class InsertFromExternalFileUserControl : FieldEditorBranchView<InsertExternalContentOptionType>
    {
    }
}
