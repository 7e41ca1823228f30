/*
 * Passes text update requests to markup. UpdateTextRequest.Raise wraps an
 * UpdateTextRequestContext, holding an UpdateOperation and its text, in event args and fires
 * UpdateText. UpdateTextTrigger listens for that event by name.
 */
using System;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Author.Triggers
{
    public sealed class UpdateTextEventArgs : EventArgs
    {
        public UpdateTextEventArgs(UpdateTextRequestContext context)
        {
            Context = context;
        }

        public UpdateTextRequestContext Context { get; }
    }

    public sealed class UpdateTextRequest
    {
        public event EventHandler<UpdateTextEventArgs> UpdateText;

        /// <summary>
        /// There is no null check on context here, so a null context reaches handlers. With no
        /// subscribers, nothing happens.
        /// </summary>
        public void Raise(UpdateTextRequestContext context)
        {
            UpdateText?.Invoke(this, new UpdateTextEventArgs(context));
        }
    }

    public sealed class UpdateTextTrigger : EventTrigger
    {
        protected override string GetEventName() => nameof(UpdateTextRequest.UpdateText);
    }

    public sealed class UpdateTextRequestContext
    {
        public UpdateTextRequestContext(UpdateOperation operation, string text)
        {
            Operation = operation;
            // Text may be empty but never null; any operation value is accepted.
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }

        public UpdateOperation Operation { get; }

        public string Text { get; }
    }
}
