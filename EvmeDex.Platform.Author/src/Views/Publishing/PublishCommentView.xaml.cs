/*
 * Backs the publish comment dialog. The view model exposes the context's Comment for binding and
 * writes edits straight into that context, so the caller reads the text from the same object it
 * passed in. The code-behind only loads the XAML.
 */
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Windows;

namespace EvmeDex.Platform.Author.Views.Publishing
{
    public sealed class PublishCommentViewModel : DialogViewModelBase<PublishCommentRequestContext>
    {
        private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("PublishTemplatesViewResources");

        public string Comment
        {
            get
            {
                // Returns null while no context is attached; the setter ignores writes in that
                // case.
                return Context?.Comment;
            }
            set
            {
                if (Context != null && Context.Comment != value)
                {
                    Context.Comment = value;
                    RaisePropertyChanged(nameof(Comment));
                }
            }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            // Raised again after the base has handled opening, so bindings pick up the comment
            // already held by the context.
            RaisePropertyChanged(nameof(Comment));
        }
    }

    /// <summary>
    /// Interaction logic for PublishCommentView.xaml
    /// </summary>
    public partial class PublishCommentView : System.Windows.Controls.UserControl
    {
        public PublishCommentView()
        {
            InitializeComponent();
        }
    }
}
