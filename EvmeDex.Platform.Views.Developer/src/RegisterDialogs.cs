/*
 * Registers each dialog view together with its view model in a Prism container, so the dialog
 * service can create the pair when the dialog is requested. RegisterTypes is a static entry point
 * that receives the registry from the caller. It does nothing when that registry is null. Each
 * RegisterDialog call ties one view type to one view model type.
 */
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using Prism.Ioc;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>Responsible for registering all the MIF dialog views and their view models</summary>
    public static class RegisterDialogs
    {
        /// <summary>Register all the MIF dialog views and their view models</summary>
        /// <param name="containerRegistry">Container that the views and view models are registered with</param>
        public static void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A null registry is ignored rather than throwing, which means none of the dialogs
            // below get registered.
            if (containerRegistry == null) { return; }

            // No name is passed, so Prism registers each dialog under its view type's class name
            // (for example "AboutDialogView"). Code that opens a dialog must use that exact name.
            containerRegistry.RegisterDialog<AboutDialogView, AboutDialogViewModel>();
            containerRegistry.RegisterDialog<ConfirmationView, ConfirmationViewModel>();
            containerRegistry.RegisterDialog<SaveComponentsView, SaveComponentsViewModel>();
            containerRegistry.RegisterDialog<FindInComponentsView, FindInComponentsViewModel>();
            containerRegistry.RegisterDialog<ComponentFilePropertiesView, ComponentFilePropertiesViewModel>();
            containerRegistry.RegisterDialog<CreateNewComponentView, CreateNewComponentViewModel>();
            containerRegistry.RegisterDialog<RenameComponentsView, RenameComponentsViewModel>();
            containerRegistry.RegisterDialog<RenameComponentsProgressView, RenameComponentsProgressViewModel>();
            containerRegistry.RegisterDialog<ConfirmLinkedDialogChangeView, ConfirmLinkedDialogChangeViewModel>();
            containerRegistry.RegisterDialog<CreateFixedTableColumnView, CreateFixedTableColumnViewModel>();
            // This view model is named RenameLocalVM instead of following the ...ViewModel
            // pattern. Registration pairs the types directly, so the name has no effect here.
            containerRegistry.RegisterDialog<RenameLocalView, RenameLocalVM>();
            containerRegistry.RegisterDialog<CreateNewLocalView, CreateNewLocalViewModel>();
            containerRegistry.RegisterDialog<GoToLineNumberView, GoToLineNumberViewModel>();
            containerRegistry.RegisterDialog<DirectFieldEditorView, DirectFieldEditorViewModel>();
            containerRegistry.RegisterDialog<SelectNewComponentTypeView, SelectNewComponentTypeViewModel>();
            containerRegistry.RegisterDialog<DeleteComponentsView, DeleteComponentsViewModel>();
            containerRegistry.RegisterDialog<PopOutExpressionEditorView, PopOutExpressionEditorViewModel>();
            containerRegistry.RegisterDialog<ModalComponentEditorView, ModalComponentEditorViewModel>();
            containerRegistry.RegisterDialog<MessageBoxView, MessageBoxViewModel>();
            containerRegistry.RegisterDialog<TemplatePropertiesView, TemplatePropertiesViewModel>();
            containerRegistry.RegisterDialog<DeleteSingleComponentView, DeleteSingleComponentViewModel>();

        }
    }
}
