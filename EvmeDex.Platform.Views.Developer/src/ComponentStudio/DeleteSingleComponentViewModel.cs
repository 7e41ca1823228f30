/*
 * Feeds a delete-confirmation dialog with the component being deleted and the components that
 * reference it, reading both from the dialog's Context.
 */
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class DeleteSingleComponentViewModel : DialogViewModelBase<DeleteSingleComponentInteractionRequest>
    {
        public Component Component => Context?.Component;

        public IEnumerable<ComponentReference> References => Context?.References;

        /// <summary>
        /// True only when References is non-null and contains at least one item.
        /// </summary>
        public bool HasReferences => (Context?.References != null) && (Context?.References?.Count() > 0);


        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            // All three properties are computed from Context, so they are re-announced after the
            // base handles the dialog parameters, which makes the bindings read them again.
            RaisePropertyChanged("Component");
            RaisePropertyChanged("References");
            RaisePropertyChanged("HasReferences");
        }
    }
}
