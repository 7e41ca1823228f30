/*
 * Builds the two messages shown when the user confirms template removal: a singular or plural
 * confirmation, and a warning that only appears when other templates depend on the ones being
 * removed.
 */
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using System.Linq;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    public class ConfirmRemoveTemplatesViewModel : DialogViewModelBase<ConfirmRemoveTemplatesRequestContext>
    {
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Both messages are computed from Context, so they are re-raised after the base open
            // handling so bound views read them again for this request.
            RaisePropertyChanged(nameof(OtherTemplatesWillBeBrokenMessage));
            RaisePropertyChanged(nameof(ConfirmMessage));
        }

        public string ConfirmMessage
        {
            get
            {
                // A RemoveCount of exactly 1 picks the singular text; 0, 2 or more, or a null
                // Context (null == 1 is false), all pick the plural text.
                return Context?.RemoveCount == 1 ?
                    s_resourceAccessor.GetLocalizedString("ConfirmRemoveTemplateMessage") :
                    s_resourceAccessor.GetLocalizedString("ConfirmRemoveTemplatesMessage");
            }
        }

        public string OtherTemplatesWillBeBrokenMessage
        {
            get
            {
                if (Context == null)
                {
                    return string.Empty;
                }
                // The warning is non-empty only when at least one template in the deletion result
                // has dependents.
                return Context.TemplateDeletionInfo.TemplatesWithDependents.Count() > 0 ? s_resourceAccessor.GetLocalizedString("OtherTemplatesWillBeBrokenMessage") : string.Empty;
            }
        }

        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("WorkspaceViewResources");
    }
}
