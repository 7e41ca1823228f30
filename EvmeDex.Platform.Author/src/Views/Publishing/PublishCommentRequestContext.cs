/*
 * Request context for the publish comment dialog: the title is fixed at construction, and Comment
 * starts empty and later holds the text the dialog writes back.
 */
using EvmeDex.Platform.Views.Common;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Author.Views.Publishing
{
    public sealed class PublishCommentRequestContext : RequestContextBase
    {
        public PublishCommentRequestContext(string title)
        {
            Title = title;
        }

        public override string Title { get; }

        public string Comment { get; set; } = string.Empty;
    }
}
