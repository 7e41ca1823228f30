/*
 * Carries a confirmation dialog's title and message. The title is fixed at construction, while the
 * message stays settable.
 */
using System.ComponentModel.Design.Serialization;

using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ConfirmationInteractionRequest : RequestContextBase
    {
        public ConfirmationInteractionRequest(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public override string Title { get; }

        public string Message { get; set; }
    }
}
